/*
 * Holds the settings used when upgrading a drive's firmware: the wait after flashing, the default
 * baud rate and its limits, the firmware file extension and the list of firmware types. The
 * constructor seeds the timing and baud values with built-in constants. Extract then reads the
 * first row of the Base table into these properties and builds FirmwareInfos from the Type table.
 * A missing or empty table leaves its properties as they were, so FileFormat and FirmwareInfos can
 * stay null.
 */
using System;
using System.Data;
using System.Linq;

using Bravevia.IMotion.Config;
using Bravevia.IMotion.Data;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// 固件配置
    /// </summary>
    public class FirmwareConfig : AbstractBaseConfig
    {
        #region 缺省字段

        /// <summary>
        /// These constants seed the properties in the constructor and are also passed to InitBase
        /// as fallbacks. With them the baud range is 115200 to 460800 bps, and the default sits at
        /// its lower end.
        /// </summary>
        private const int DEFAULTREBOOTTIME = 2000;
        private const int DEFAULTBAUDRATE = 115200;
        private const int DEFAULTMINBAUDRATE = 115200;
        private const int DEFAULTMAXBAUDRATE = 460800;

        #endregion

        #region 属性

        /// <summary>
        /// 升级固件后待机时间(ms)
        /// </summary>
        public int RebootTime { get; private set; }

        /// <summary>
        /// 默认波特率(bps)
        /// </summary>
        public int DefBaudRate { get; private set; }

        /// <summary>
        /// 支持的最大波特率(bps)
        /// </summary>
        public int MaxBaudRate { get; private set; }

        /// <summary>
        /// 支持的最小波特率(bps)
        /// </summary>
        public int MinBaudRate { get; private set; }

        /// <summary>
        /// 固件的文件扩展名
        /// </summary>
        public string FileFormat { get; private set; }

        /// <summary>
        /// 固件信息集
        /// </summary>
        public FirmwareInfo[] FirmwareInfos { get; private set; }

        #endregion

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="model"></param>
        public FirmwareConfig(DriveConfigItem model) : base(model, "Firmware")
        {
            this.RebootTime = DEFAULTREBOOTTIME;
            this.DefBaudRate = DEFAULTBAUDRATE;
            this.MinBaudRate = DEFAULTMINBAUDRATE;
            this.MaxBaudRate = DEFAULTMAXBAUDRATE;
        }

        public override void Extract(DataSet dataSet)
        {
            this.InitBase(dataSet.Tables["Base"]);
            this.InitType(dataSet.Tables["Type"]);
        }

        private void InitBase(DataTable dataTable)
        {
            // Nothing is read unless the table exists and has at least one row; only the first row
            // is used.
            if (dataTable != null && dataTable.Rows.Count > 0)
            {
                var row = dataTable.Rows[0];
                // The ResetTime column feeds RebootTime. Each numeric read passes its constant as
                // the fallback, while FileFormat is read with none.
                this.RebootTime = DataTableHelper.GetFieldContent(row, "ResetTime", DEFAULTREBOOTTIME);
                this.DefBaudRate = DataTableHelper.GetFieldContent(row, "DefBaudRate", DEFAULTBAUDRATE);
                this.MinBaudRate = DataTableHelper.GetFieldContent(row, "MinBaudRate", DEFAULTMINBAUDRATE);
                this.MaxBaudRate = DataTableHelper.GetFieldContent(row, "MaxBaudRate", DEFAULTMAXBAUDRATE);
                this.FileFormat = DataTableHelper.GetFieldContent<string>(row, "FileFormat");
            }
        }

        private void InitType(DataTable dataTable)
        {
            if (dataTable != null && dataTable.Rows.Count > 0)
            {
                // Creates one FirmwareInfo per row in table order, with 192 given as the fallback
                // for FrameLength.
                this.FirmwareInfos = dataTable.Select().Select(row => new FirmwareInfo
                {
                    Model = DataTableHelper.GetFieldContent<string>(row, "model_id"),
                    Description = DataTableHelper.GetFieldContent<string>(row, "FirmwareType"),
                    Code = DataTableHelper.GetFieldContent<int>(row, "FirmwareCode"),
                    FrameHeader = DataTableHelper.GetFieldContent<string>(row, "FrameHeader"),
                    FrameLength = DataTableHelper.GetFieldContent(row, "FrameLength", 192)
                }).ToArray();
            }
        }
    }
}
