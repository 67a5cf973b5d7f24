/*
 * Builds a drive's I/O pin description from four tables: the full catalogue of pin function codes,
 * the subset this drive supports, the physical pin list, and the parameter that sets each pin.
 * Extract must keep its order of steps. The supported list is a join against PinFuncs, and the
 * parameter step updates the PinSetting objects created just before it.
 */
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;

using Bravevia.IMotion.Config;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// IO管脚配置
    /// </summary>
    public class PinConfig : AbstractBaseConfig
    {
        #region 属性

        /// <summary>
        /// 功能码
        /// </summary>
        public PinFunc[] PinFuncs { get; private set; }

        /// <summary>
        /// 支持的功能码
        /// </summary>
        public PinFunc[] SupportPinFuncs { get; private set; }

        /// <summary>
        /// IO管脚的设置
        /// </summary>
        public PinSetting[] PinSettings { get; private set; }

        #endregion

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="model"></param>
        public PinConfig(DriveConfigItem model) : base(model, "IOProtocol")
        {

        }

        /// <summary>
        /// Every table must exist, since none of the Initialize methods checks for null.
        /// </summary>
        public override void Extract(DataSet dataSet)
        {
            this.InitializeAllFuncCodes(dataSet.Tables["FuncCode"]);
            this.InitializeSupportFuncCodes(dataSet.Tables["IOFuncs"]);
            this.InitializePinSetting(dataSet.Tables["PinSign"]);
            this.InitializePinParams(dataSet.Tables["PinParam"]);
        }

        private void InitializeAllFuncCodes(DataTable table)
        {
            // Each row becomes one PinFunc. All three control modes are marked supported for every
            // function, while the four connect logics come from boolean columns.
            this.PinFuncs = table.Select().Select(row => new PinFunc
            {
                Index = DataTableHelper.GetFieldContent<int>(row, "Index"),
                Direction = DataTableHelper.GetFieldContent<Direction>(row, "DIR"),
                Code = DataTableHelper.GetFieldContent<int>(row, "CODE"),
                Token = DataTableHelper.GetFieldContent<string>(row, "TOKEN"),
                Name = DataTableHelper.GetFieldContent<string>(row, "NAME"),

                SupportedControlModes = new System.Collections.Generic.Dictionary<ControlMode, bool>
                {
                    [ControlMode.Position] = true,
                    [ControlMode.Speed] = true,
                    [ControlMode.Torque] = true
                },

                SupportedConnectLogics = new System.Collections.Generic.Dictionary<ConnectLogic, bool>
                {
                    [ConnectLogic.LOW_ACTIVE] = DataTableHelper.GetFieldContent<bool>(row, "LOWACTIVE"),
                    [ConnectLogic.ALL_INACTIVE] = DataTableHelper.GetFieldContent<bool>(row, "ALLINACTIVE"),
                    [ConnectLogic.HIGH_ACTIVE] = DataTableHelper.GetFieldContent<bool>(row, "HIGHACTIVE"),
                    [ConnectLogic.All_ACTIVE] = DataTableHelper.GetFieldContent<bool>(row, "ALLACTIVE"),
                }
            }).ToArray();
        }

        private void InitializeSupportFuncCodes(DataTable table)
        {
            // Pairs the direction of each IOFuncs row with its token; duplicate rows are kept and
            // produce duplicate entries in the join below.
            var supportedPinFuncs = table.Select().Select(row => (Direction: DataTableHelper.GetFieldContent<Direction>(row, "DIR"), Token: DataTableHelper.GetFieldContent<string>(row, "Token"))).ToArray();
            // The inner join keeps PinFuncs order and drops functions that have no matching row,
            // as well as rows that have no matching function. A match needs the same direction and
            // an exact, case-sensitive token.
            this.SupportPinFuncs = (from p in this.PinFuncs
                                    join q in supportedPinFuncs on (p.Direction, p.Token) equals (q.Direction, q.Token)
                                    select p).ToArray();
        }

        private void InitializePinSetting(DataTable table)
        {
            this.PinSettings = table.Select().Select(row => new PinSetting
            {
                Dir = DataTableHelper.GetFieldContent<Direction>(row, "DIR"),
                Index = DataTableHelper.GetFieldContent<int>(row, "INDEX"),
                Name = DataTableHelper.GetFieldContent<string>(row, "NAME"),
                Sign = DataTableHelper.GetFieldContent<string>(row, "SIGN"),
            }).ToArray();
        }

        private void InitializePinParams(DataTable table)
        {
            var pinParams = table.Select().Select(row =>
            {
                // ToArray parses every row at once, so any Param text that does not match the
                // pattern makes int.Parse throw, even for rows no pin uses. "Pr4.01" gives Index 4
                // and Subindex 1.
                var groups = new Regex(@"Pr(\d*).(\d*)").Match(DataTableHelper.GetFieldContent<string>(row, "Param")).Groups;
                return (Token: DataTableHelper.GetFieldContent<string>(row, "TOKEN"), Index: int.Parse(groups[1].Value), Subindex: int.Parse(groups[2].Value));
            }).ToArray();

            foreach (var item in this.PinSettings)
            {
                // A pin is matched by comparing its Name with the TOKEN column, and the first
                // matching row is used.
                var pp = pinParams.FirstOrDefault(p => p.Token == item.Name);
                // When nothing matches, FirstOrDefault on a value tuple returns (null, 0, 0). This
                // test then leaves Assortment and No unchanged for unmatched pins.
                if (!(pp.Token == null && pp.Index == 0 && pp.Subindex == 0))
                {
                    item.Assortment = pp.Index;
                    item.No = pp.Subindex;
                }
            }
        }
    }
}
