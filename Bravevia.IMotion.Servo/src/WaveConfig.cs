/*
 * Turns the rows of a DataSet's WaveItem table into wave entries, one per servo axis for each row,
 * and keeps the last base value handed in for each axis. Extract replaces WaveConfigItems as a
 * whole, while BaseValues is filled only through InitBaseValue and Extract leaves it alone.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Bravevia.IMotion.Config;
using Bravevia.IMotion.Data;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// 波形采集配置：每轴可采集的波形项
    /// </summary>
    public class WaveConfig : AbstractBaseConfig
    {
        public List<WaveConfigItem> WaveConfigItems { get; private set; } = new List<WaveConfigItem>();

        /// <summary>
        /// 各轴最近读到的基础值
        /// </summary>
        public Dictionary<byte, BaseValue> BaseValues { get; } = new Dictionary<byte, BaseValue>();

        public WaveConfig(DriveConfigItem model) : base(model, "Wave") { }

        public override void Extract(DataSet dataSet)
        {
            var table = dataSet.Tables["WaveItem"];
            // Without a WaveItem table the previous list stays as it was.
            if (table == null)
            {
                return;
            }
            // At least one axis: a missing model, or an axis count of zero or less, gives one copy
            // of each row.
            var axisNum = Math.Max(1, DriveModel?.ServoAxisNum ?? 1);
            WaveConfigItems = table.Select().SelectMany(row => Enumerable.Range(0, axisNum).Select(axis =>
            {
                // Each axis shifts the row's base address by its own multiple of AxisOffset:
                // Address 0x100 with AxisOffset 0x20 gives 0x100, 0x120 and 0x140 for axes 0 to 2.
                var address = row.GetFieldContent<uint>("Address") + (uint)(axis * row.GetFieldContent<uint>("AxisOffset"));
                var item = new WaveItem
                {
                    Address = address,
                    DataBits = row.GetFieldContent<byte>("DataBits"),
                    Position = row.GetFieldContent<int>("Position"),
                    Length = row.GetFieldContent<int>("Length"),
                    Signed = row.GetFieldContent<bool>("Signed"),
                };
                return new WaveConfigItem
                {
                    Axis = (byte)axis,
                    Name = row.GetFieldContent<string>("Name"),
                    Classification = row.GetFieldContent<string>("Classification"),
                    PickRate = row.GetFieldContent<decimal>("PickRate", 1m),
                    Func = (WaveFuncEnum)row.GetFieldContent<int>("Func"),
                    PickWaveItem = item,
                    TriggerAddress = item.WaveAddress,
                };
            })).ToList();
        }

        public void InitBaseValue(byte axis, BaseValue baseValue)
        {
            // A later call for the same axis replaces the earlier value.
            BaseValues[axis] = baseValue;
        }
    }
}
