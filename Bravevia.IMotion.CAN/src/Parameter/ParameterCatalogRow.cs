/*
 * Models one row of a drive parameter table, built either from an XML parameter file or from
 * drive-config or EtherCAT info data rows. Each column (current value, minimum, maximum, default
 * and attribute) is kept both as a decoded long and as a little-endian byte buffer. Assigning a
 * buffer through a Buf* override decodes it into the matching long; for the current value, this
 * also seeds the session initial value and resets the staging value. Read flags are cleared before
 * a driver read, set per merged reply, and the session baseline is captured once the table is
 * filled. A static counter shared by every row mutes change notifications during bulk merges. The
 * packed attribute word decides visibility, read-only status and the other attribute tests.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Bravevia.IMotion.Lib;

// ReSharper disable once CheckNamespace
namespace Bravevia.IMotion.CAN.Parameter
{
    /// <summary>
    /// Index, SubIndex and DataLength are inherited from the base class, and the five Buf*
    /// properties override it. DataLength follows whichever buffer was assigned last.
    /// </summary>
    internal sealed class ParameterCatalogRow : DataInfo, INotifyPropertyChanged
    {

        /// <summary>存储当前值</summary>
        private long? eepValue;
        /// <summary>存储（标准参数）最小值</summary>
        private long? minValue;
        /// <summary>存储（标准参数）最大值</summary>
        private long? maxValue;
        /// <summary>存储（标准参数）默认值</summary>
        private long? defValue;
        /// <summary>存储（标准参数）属性</summary>
        private long? attrValue;
        /// <summary>暂存列当前值列表中对应显示的内容</summary>
        private long? stagingValue;
        /// <summary>存储EEP值对应的Buffer</summary>
        private byte[] bufValue;
        /// <summary>存储最小值对应的Buffer</summary>
        private byte[] bufMinValue;
        /// <summary>存储最大值对应的Buffer</summary>
        private byte[] bufMaxValue;
        /// <summary>存储默认值对应的Buffer</summary>
        private byte[] bufDefValue;
        /// <summary>存储（标准参数）属性对应的Buffer（按属性字 bit0–bit16 计算出来的位值）</summary>
        private byte[] bufAttribute;

        /// <summary>
        /// Suppression is a nesting count rather than a flag, so nested Enter calls need matching
        /// Leave calls before notifications resume. The count is static and therefore applies to
        /// every row at once.
        /// </summary>
        internal static void EnterBulkDriverMergeNotificationSuppress()
        {
            bulkDriverMergeNotificationSuppressDepth++;
        }

        internal static void LeaveBulkDriverMergeNotificationSuppress()
        {
            // Extra Leave calls are ignored, so the count never goes below zero.
            if (bulkDriverMergeNotificationSuppressDepth > 0)
                bulkDriverMergeNotificationSuppressDepth--;
        }

        private static int bulkDriverMergeNotificationSuppressDepth;

        private static bool BulkDriverMergeNotificationsSuppressed => bulkDriverMergeNotificationSuppressDepth > 0;

        // 属性字 bit0–bit16 位权
        internal const uint AttrPanelProt = 1u << 0;
        internal const uint AttrGainInhibit = 1u << 1;
        internal const uint AttrDefProt = 1u << 2;
        internal const uint AttrCmnAxis = 1u << 3;
        internal const uint AttrInitChange = 1u << 4;
        internal const uint AttrSpecialUser = 1u << 5;
        internal const uint AttrDisplayInh = 1u << 6;
        internal const uint AttrUseless = 1u << 7;
        internal const uint AttrReadOnly = 1u << 8;
        internal const uint AttrEepSave = 1u << 9;
        internal const uint AttrStopEffective = 1u << 16;

        /// <summary>参数值或属性变化时触发</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>当EEP值更新时触发</summary>
        public event EventHandler RequireWriteValue;

        /// <summary>参数名称</summary>
        public string Name { get; set; }

        /// <summary>正负符号</summary>
        public byte Sign { get; set; }

        /// <summary>当前行的来源类型：CAN PR 或 EtherCAT CoE（用于判断并切换到 SDO 读写）</summary>
        public ParameterCatalogKind CatalogKind { get; set; }

        /// <summary>EtherCAT 对象字典索引（ECIndex），例如 0x8063</summary>
        public int EtherCatIndex { get; set; }

        /// <summary>EtherCAT 对象字典子索引（ECSubIndex），例如 0x06</summary>
        public int EtherCatSubIndex { get; set; }

        /// <summary>用于排序的分类索引</summary>
        public int CategorySortKey { get; set; }

        /// <summary>CAN 设备上的主序号：可经 CAN 访问时为 PR 主序号（0–255）。纯 CoE 行为 65536 起的锚点。</summary>
        public int SortPrMain => SupportsCanBusAccess ? Index : 65536 + (EtherCatIndex & 0xFFFF);

        /// <summary>CAN 设备上的子序号：与 <see cref="SortPrMain"/> 对应；纯 CoE 为 CoE ECSubIndex。</summary>
        public int SortPrSub => SupportsCanBusAccess ? SubIndex : (EtherCatSubIndex & 0xFFFF);

        /// <summary>当前行所属轴号</summary>
        public int CatalogAxisIndex { get; set; }

        /// <summary>
        /// 当 <see cref="HasMergedExplicitCoE"/> 为真时记录的 EtherCAT 索引。
        /// </summary>
        public int MappedCoEIndex { get; set; }

        public int MappedCoESubIndex { get; set; }

        /// <summary>当前标准参数行是否已合并来自 EtherCAT 信息行的显式对象地址。纯 PR 表行为 false。</summary>
        public bool HasMergedExplicitCoE { get; set; }

        /// <summary>0x3000 + 设备轴号×0x800 + PR主序号。</summary>
        public static int CoEIndexFromPrMain(byte prMain, int axisIndex)
        {
            // For example, prMain 5 on axis 1 gives 0x3000 + 0x800 + 5 = 0x3805.
            return 0x3000 + axisIndex * 0x800 + prMain;
        }

        /// <summary>参数子索引完整地址：PRSubIndex + 1。</summary>
        public static int CoESubFromPrSub(byte prSub)
        {
            // PR sub-index 0 maps to CoE sub-index 1, so the CoE numbering is shifted by one.
            return prSub + 1;
        }

        /// <summary>显示用识别码：可经 CAN 访问时为 Pxxx.ss，纯 EtherCAT 元素显示「（无P）」。</summary>
        public string ParamIdDisplay
        {
            get
            {
                // Only EtherCAT rows without a CAN mapping get the placeholder. A CanPr row still
                // shows the P format even if SupportsCanBusAccess is false.
                if (CatalogKind == ParameterCatalogKind.EtherCat && !SupportsCanBusAccess)
                    return "（无P）";
                // Index 12 with SubIndex 3 renders as "P12.03".
                return string.Format(System.Globalization.CultureInfo.InvariantCulture, "P{0}.{1:D2}", Index, SubIndex);
            }
        }

        /// <summary>参数最小值</summary>
        public long? MinValue => minValue;

        /// <summary>参数最大值</summary>
        public long? MaxValue => maxValue;

        /// <summary>参数默认值</summary>
        public long? DEFValue => defValue;

        /// <summary>参数属性</summary>
        public long? AttributeValue => attrValue;

        /// <summary>本次编辑会话的现值快照；再读当前值时可相对此快照标记「已修改」。</summary>
        public long? InitialValue { get; private set; }

        /// <summary>本行是否参与「会话初始值」更新（可见且非只读、非无效）。</summary>
        internal bool ParticipatesInInitialDeviceBaseline => ShouldAppearOnParameterCatalogGrid() && !IsAttributeReadOnly() && !IsAttributeUseless();

        /// <summary>
        /// 参数读取状态：当前值 <see cref="IsCurrentValueColumnReaded"/>，默认 <see cref="IsDefaultColumnReaded"/>，Min/Max/Attribute 分别对应 <see cref="IsMinColumnReaded"/> / <see cref="IsMaxColumnReaded"/> / <see cref="IsAttributeColumnReaded"/>。
        /// </summary>
        public ParameterCatalogReadedStatus ReadedStatus { get; private set; }

        internal bool IsCurrentValueColumnReaded => (ReadedStatus & ParameterCatalogReadedStatus.CurrentValueReaded) != 0;

        internal bool IsDefaultColumnReaded => (ReadedStatus & ParameterCatalogReadedStatus.DefaultReaded) != 0;

        internal bool IsMinColumnReaded => (ReadedStatus & ParameterCatalogReadedStatus.MinReaded) != 0;

        internal bool IsMaxColumnReaded => (ReadedStatus & ParameterCatalogReadedStatus.MaxReaded) != 0;

        internal bool IsAttributeColumnReaded => (ReadedStatus & ParameterCatalogReadedStatus.AttributeReaded) != 0;

        /// <summary>脱机模式下把所有列标记为已读，表格显示真实数据而非「--」；同时通知 UI 重绘。</summary>
        internal void MarkAllColumnsReadedForOfflineDisplay()
        {
            // This overwrites any partial status instead of OR-ing into it.
            ReadedStatus = ParameterCatalogReadedStatus.AllReadedForDisplay;
            NotifyReadedStatusChanged();
        }

        /// <summary>读当前值任务开始时，清除「当前值已读」标记。</summary>
        internal static void PrepareRowsForCurrentValueRead(IEnumerable<ParameterCatalogRow> rows)
        {
            if (rows == null) return;
            foreach (var row in rows)
            {
                if (row == null) continue;
                // The complement mask keeps every other read flag and clears only the
                // current-value bit, so status 0x1F becomes 0x1E. This notification is raised even
                // while bulk suppression is active.
                row.ReadedStatus &= unchecked((ParameterCatalogReadedStatus)(byte)~(byte)ParameterCatalogReadedStatus.CurrentValueReaded);
                row.NotifyReadedStatusChanged();
            }
        }

        /// <summary>
        /// 整表回读前清空所有读取标记，并通知 UI 重绘。
        /// </summary>
        internal static void PrepareRowsForFullDriverRead(IEnumerable<ParameterCatalogRow> rows)
        {
            if (rows == null) return;
            foreach (var row in rows)
            {
                if (row == null) continue;
                // Unlike the current-value preparation, this resets all five flags.
                row.ReadedStatus = ParameterCatalogReadedStatus.None;
                row.NotifyReadedStatusChanged();
            }
        }

        private void NotifyReadedStatusChanged()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ReadedStatus)));
        }

        /// <summary>
        /// Each reply sets one more flag, so the status accumulates until all columns are read. A
        /// destination outside the switch changes nothing but still notifies.
        /// </summary>
        internal void OnDriverReadMerged(ParameterReadMergeDestination destination)
        {
            switch (destination)
            {
                case ParameterReadMergeDestination.Value:
                    ReadedStatus |= ParameterCatalogReadedStatus.CurrentValueReaded;
                    break;
                case ParameterReadMergeDestination.Default:
                    ReadedStatus |= ParameterCatalogReadedStatus.DefaultReaded;
                    break;
                case ParameterReadMergeDestination.Min:
                    ReadedStatus |= ParameterCatalogReadedStatus.MinReaded;
                    break;
                case ParameterReadMergeDestination.Max:
                    ReadedStatus |= ParameterCatalogReadedStatus.MaxReaded;
                    break;
                case ParameterReadMergeDestination.Attribute:
                    ReadedStatus |= ParameterCatalogReadedStatus.AttributeReaded;
                    break;
            }

            // During a bulk merge the per-row ReadedStatus notification is skipped, although the
            // flag itself is still set.
            if (!BulkDriverMergeNotificationsSuppressed)
                NotifyReadedStatusChanged();
        }

        /// <summary>
        /// 整表回填结束后调用，把 <see cref="ParticipatesInInitialDeviceBaseline"/> 为真的行的当前值写入 <see cref="InitialValue"/>。
        /// </summary>
        internal static void ApplySessionInitialFromDeviceForComparableRows(IEnumerable<ParameterCatalogRow> rows)
        {
            if (rows == null) return;
            foreach (var row in rows)
            {
                // Rows that do not participate keep whatever InitialValue they already had.
                if (row == null || !row.ParticipatesInInitialDeviceBaseline) continue;
                // Unlike the first-value rule in OnSessionEepDisplayValueChanged, this overwrites
                // an existing snapshot with the current device value.
                row.ReplaceSessionInitialValue(row.eepValue);
            }
        }

        internal void ReplaceSessionInitialValue(long? value)
        {
            // An unchanged value raises no event.
            if (InitialValue == value) return;
            InitialValue = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(InitialValue)));
        }

        /// <summary>
        /// Same as ReplaceSessionInitialValue but raises no PropertyChanged; SetBuffer uses it
        /// while bulk suppression is active.
        /// </summary>
        private void ReplaceSessionInitialValueSilent(long? value)
        {
            if (InitialValue == value) return;
            InitialValue = value;
        }

        /// <summary>第一次赋予有效显示值 → 会话初始基线；显示值被清空 → 清空会话初始值。</summary>
        private void OnSessionEepDisplayValueChanged(long? previous, long? newValue)
        {
            // Once a baseline exists, later values leave it alone, so edits are compared against
            // the first value. For example, null→100 sets the baseline to 100, 100→120 keeps it at
            // 100, and 120→null clears it.
            if (!newValue.HasValue)
                ReplaceSessionInitialValue(null);
            else if (!previous.HasValue)
                ReplaceSessionInitialValue(newValue);
        }

        /// <summary>
        /// The staging column is discarded and reset to the device value whenever the device value
        /// changes.
        /// </summary>
        private void SyncStagingToMatchDevice()
        {
            if (stagingValue == eepValue) return;
            stagingValue = eepValue;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StagingValue)));
        }

        private void SyncStagingToMatchDeviceSilent()
        {
            if (stagingValue == eepValue) return;
            stagingValue = eepValue;
        }

        /// <summary>暂存列当前值</summary>
        public long? StagingValue
        {
            get => stagingValue;
            set
            {
                if (stagingValue == value) return;
                stagingValue = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StagingValue)));
            }
        }

        /// <summary>当前值（EEP）显示值</summary>
        public long? EEPValue
        {
            // The setter raises both events even when the assigned value equals the old one. The
            // buffer path through BufValue never raises RequireWriteValue.
            get => eepValue;
            set
            {
                var previous = eepValue;
                eepValue = value;
                OnSessionEepDisplayValueChanged(previous, value);
                // Staging must be synced after the session baseline so that both reflect the new
                // device value before listeners hear about EEPValue.
                SyncStagingToMatchDevice();
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EEPValue)));
                RequireWriteValue?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>参数单位</summary>
        public string Unit { get; set; }

        /// <summary>参数选项约定（选项值=显示内容）</summary>
        public Dictionary<long, string> Options { get; set; }

        /// <summary>参数备注</summary>
        public string Remark { get; set; }

        /// <summary>
        /// The current value is encoded into DataLength little-endian bytes and assigned through
        /// BufValue, so SetBuffer decodes it back into eepValue with sign narrowing. For example,
        /// -2 with DataLength 2 becomes FE FF and decodes to -2. A null value leaves the buffer
        /// untouched.
        /// </summary>
        internal static void SyncBufValueFromEep(ParameterCatalogRow row)
        {
            if (row == null || !row.EEPValue.HasValue) return;
            var bytes = new byte[row.DataLength];
            for (var i = 0; i < bytes.Length; i++)
                bytes[i] = (byte)((row.EEPValue.Value >> (i * 8)) & 0xFF);
            row.BufValue = bytes;
        }

        /// <summary>与 <see cref="SyncBufValueFromEep"/> 相同，按暂存列当前显示值写入 <see cref="BufValue"/>。</summary>
        internal static void SyncBufValueFromStaging(ParameterCatalogRow row)
        {
            if (row == null || !row.StagingValue.HasValue) return;
            var bytes = new byte[row.DataLength];
            for (var i = 0; i < bytes.Length; i++)
                bytes[i] = (byte)((row.StagingValue.Value >> (i * 8)) & 0xFF);
            // Because this goes through SetBuffer, the staged number becomes the decoded current
            // value, and staging is then synced to it.
            row.BufValue = bytes;
        }

        public bool SupportsCanBusAccess { get; set; } = true;

        public string CategoryTreeTag { get; set; } = "PR:-1";

        public string CategoryDisplayName { get; set; } = "其它";

        /// <summary>
        /// Fields are assigned directly here, bypassing the setters, so no events fire during
        /// construction. Index and SubIndex are read as bytes, and DataLength defaults to 4.
        /// </summary>
        public ParameterCatalogRow(System.Xml.XmlNode root)
        {
            CatalogKind = ParameterCatalogKind.CanPr;
            SupportsCanBusAccess = true;
            CatalogAxisIndex = XmlHelper.GetFieldsContent<byte>(root, new[] { "Axis" });
            Index = XmlHelper.GetFieldsContent<byte>(root, new[] { "PrIndex" });
            SubIndex = XmlHelper.GetFieldsContent<byte>(root, new[] { "PrSubIndex" });
            EtherCatIndex = XmlHelper.GetFieldsContent<int>(root, new[] { "ECIndex" });
            EtherCatSubIndex = XmlHelper.GetFieldsContent<int>(root, new[] { "ECSubIndex" });
            Name = XmlHelper.GetFieldsContent<string>(root, new[] { "Name" });
            Unit = XmlHelper.GetFieldsContent<string>(root, new[] { "Unit" });
            DataLength = XmlHelper.GetFieldsContent<byte>(root, new[] { "DataLength" }, (byte)4);
            Sign = 1;
            // Only the decoded attribute is set, so bufAttribute stays null and
            // TryGetPackedAttributeBits falls back to this value.
            attrValue = XmlHelper.GetFieldsContent<long>(root, new[] { "Attribute" });
            InitialValue = stagingValue = eepValue = XmlHelper.GetFieldsContent<long>(root, new[] { "EEPValue" });//初始化后，暂存值、EEP值、初始值相同所以设置同一个值
            minValue = XmlHelper.GetFieldsContent<long>(root, new[] { "MinValue" });
            maxValue = XmlHelper.GetFieldsContent<long>(root, new[] { "MaxValue" });
            defValue = XmlHelper.GetFieldsContent<long>(root, new[] { "DEFValue" });
        }

        private ParameterCatalogRow()
        {
        }

        /// <summary>
        /// A non-empty Assortment cell that parses as an invariant integer wins. Otherwise the
        /// helper is asked for PrIndex or Assortment.
        /// </summary>
        internal static int ReadPrMainFromInfo(System.Data.DataRow dataRow)
        {
            var colAssort = DataTableHelper.GetDataColumn(dataRow.Table, "Assortment");
            if (colAssort != null && dataRow[colAssort] != null && dataRow[colAssort] != DBNull.Value)
            {
                var assortmentText = dataRow[colAssort].ToString().Trim();
                if (assortmentText.Length > 0 &&
                    int.TryParse(assortmentText, NumberStyles.Integer, CultureInfo.InvariantCulture, out var prMainFromAssortment))
                {
                    return prMainFromAssortment;
                }
            }

            return DataTableHelper.GetFieldsContent<int>(dataRow, new[] { "PrIndex", "Assortment" });
        }

        internal static int ReadPrSubFromInfo(System.Data.DataRow dataRow)
        {
            // This works like ReadPrMainFromInfo, with the No column preferred over PrSubIndex.
            var colNo = DataTableHelper.GetDataColumn(dataRow.Table, "No");
            if (colNo != null && dataRow[colNo] != null && dataRow[colNo] != DBNull.Value)
            {
                var numText = dataRow[colNo].ToString().Trim();
                if (numText.Length > 0 &&
                    int.TryParse(numText, NumberStyles.Integer, CultureInfo.InvariantCulture, out var prSubFromNo))
                {
                    return prSubFromNo;
                }
            }

            return DataTableHelper.GetFieldsContent<int>(dataRow, new[] { "PrSubIndex", "No" });
        }

        internal static int ReadWirePrMainFromInfo(System.Data.DataRow dataRow)
        {
            // int.MinValue marks a missing PrIndex. Only a PrIndex within 0..255 is taken
            // directly; anything else falls back to the Assortment-based read.
            var prIndexFromInfo = DataTableHelper.GetFieldContent(dataRow, "PrIndex", int.MinValue);
            if (prIndexFromInfo >= 0 && prIndexFromInfo <= 255) return prIndexFromInfo;

            return ReadPrMainFromInfo(dataRow);
        }

        internal static ParameterCatalogRow FromDriveConfigRow(System.Data.DataRow dataRow)
        {
            var prMainWire = ReadWirePrMainFromInfo(dataRow);
            var prSubWire = ReadPrSubFromInfo(dataRow);

            // Both numbers are narrowed to byte for the CAN address.
            var prIndex = (byte)prMainWire;
            var prSubIndex = (byte)prSubWire;
            var prName = DataTableHelper.GetFieldContent<string>(dataRow, "Name", null) ?? string.Empty;
            var unit = DataTableHelper.GetFieldContent<string>(dataRow, "Unit", null) ?? string.Empty;
            var min = DataTableHelper.GetFieldsContent<long>(dataRow, new[] { "MinValue", "Min" });
            var max = DataTableHelper.GetFieldsContent<long>(dataRow, new[] { "MaxValue", "Max" });
            // Default is read as an int and then widened, while min and max are read as longs.
            long def = DataTableHelper.GetFieldContent<int>(dataRow, "Default", 0);

            // Sign defaults to 1 and is clamped into the byte range 0..255.
            var sign = (byte)Math.Max(0, Math.Min(255, DataTableHelper.GetFieldsContent<int>(dataRow, new[] { "Sign" }, 1)));

            // BufValue is not assigned, so the current value stays null until a driver read fills
            // it. Each buffer setter runs SetBuffer, which decodes 4 bytes into the matching long.
            var item = new ParameterCatalogRow
            {
                CatalogKind = ParameterCatalogKind.CanPr,
                SupportsCanBusAccess = true,

                Index = prIndex,
                SubIndex = prSubIndex,
                Name = prName,
                Unit = unit,
                Sign = sign,
                DataLength = 4,

                CatalogAxisIndex = 0,

                BufMinValue = LongToLittleEndianBytes(min, 4),
                BufMaxValue = LongToLittleEndianBytes(max, 4),
                BufDefValue = LongToLittleEndianBytes(def, 4),
                // Bit0-Bit16 是编码字段，不是“为 1 才有效”的布尔位；0 也必须保留。
                BufAttribute = UIntToLittleEndianBytes(PackAttributeBits(dataRow), 4),
            };

            return item;
        }

        internal static ParameterCatalogRow FromEtherCatInfoRow(System.Data.DataRow dataRow)
        {
            var ecIndex = DataTableHelper.GetFieldsContent<int>(dataRow, new[] { "ECIndex" });
            var ecSubIndex = DataTableHelper.GetFieldsContent<int>(dataRow, new[] { "ECSubIndex" });
            // A default of -1 marks a missing PR address.
            var prIndex = DataTableHelper.GetFieldContent(dataRow, "PrIndex", -1);
            var prSubIndex = DataTableHelper.GetFieldContent(dataRow, "PrSubIndex", -1);
            var dataLength = DataTableHelper.GetFieldContent(dataRow, "Size", 4);
            // Size is clamped to 1..4 bytes, so a missing Size means 4 and a Size of 8 becomes 4.
            dataLength = Math.Max(1, Math.Min(4, dataLength));

            var min = DataTableHelper.GetFieldsContent<long>(dataRow, new[] { "MinValue", "Min" }, 0L);
            var max = DataTableHelper.GetFieldsContent<long>(dataRow, new[] { "MaxValue", "Max" }, 0L);
            var def = DataTableHelper.GetFieldsContent<long>(dataRow, new[] { "Default", "Def" }, 0L);
            var name = DataTableHelper.GetFieldContent<string>(dataRow, "Name", null) ?? string.Empty;
            var unit = DataTableHelper.GetFieldContent<string>(dataRow, "Unit", null) ?? string.Empty;
            var sign = (byte)Math.Max(0, Math.Min(255, DataTableHelper.GetFieldsContent<int>(dataRow, new[] { "Sign" }, 1)));

            var item = new ParameterCatalogRow
            {
                CatalogKind = ParameterCatalogKind.EtherCat,

                EtherCatIndex = ecIndex,
                EtherCatSubIndex = ecSubIndex,
                Name = name,
                Unit = unit,
                Sign = sign,

                CatalogAxisIndex = 0,
            };

            // A CAN mapping needs both numbers within 0..255; otherwise the row is reachable only
            // through CoE and its PR address is zeroed.
            var hasValidCanMapping = prIndex >= 0 && prSubIndex >= 0 && prIndex <= 255 && prSubIndex <= 255;
            if (hasValidCanMapping)
            {
                item.Index = (byte)prIndex;
                item.SubIndex = (byte)prSubIndex;
                item.SupportsCanBusAccess = true;
            }
            else
            {
                item.Index = 0;
                item.SubIndex = 0;
                item.SupportsCanBusAccess = false;
            }

            item.DataLength = (byte)dataLength;
            // Buffers use the row's own size, so a 2-byte row with max 65535 stores FF FF, which
            // SetBuffer decodes as -1.
            item.BufMinValue = LongToLittleEndianBytes(min, dataLength);
            item.BufMaxValue = LongToLittleEndianBytes(max, dataLength);
            item.BufDefValue = LongToLittleEndianBytes(def, dataLength);
            // EtherCAT 自己的属性尚未解析前，先保留有效 Attribute 缓冲区。
            // 不能保留 null：需要区分“EtherCAT 属性 0”和“属性数据缺失”。
            item.BufAttribute = UIntToLittleEndianBytes(0u, 4);
            // Assigning the 4-byte attribute buffer made SetBuffer set DataLength to 4. Restoring
            // it keeps 1- and 2-byte rows at their real size.
            item.DataLength = (byte)dataLength;

            return item;
        }

        internal static void MergeEtherCatOntoPrRow(ParameterCatalogRow prRow, System.Data.DataRow ecInfoRow, string description, Dictionary<long, string> options)
        {
            // The same ECIndex and ECSubIndex are read again below for the Remark text.
            prRow.HasMergedExplicitCoE = true;
            prRow.MappedCoEIndex = DataTableHelper.GetFieldsContent<int>(ecInfoRow, new[] { "ECIndex" });
            prRow.MappedCoESubIndex = DataTableHelper.GetFieldsContent<int>(ecInfoRow, new[] { "ECSubIndex" });
            // ECIndex 0x3805 with sub-index 2 renders as "0x3805:0x02".
            var coEText = string.Format(System.Globalization.CultureInfo.InvariantCulture, "0x{0:X4}:0x{1:X2}", DataTableHelper.GetFieldsContent<int>(ecInfoRow, new[] { "ECIndex" }) & 0xFFFF, DataTableHelper.GetFieldsContent<int>(ecInfoRow, new[] { "ECSubIndex" }) & 0xFF);
            var detailLine = "EtherCAT 对象：" + coEText;
            // CRLF in the description is normalized to LF, and the whole line is then joined with
            // CRLF.
            if (!string.IsNullOrEmpty(description)) detailLine = detailLine + "\r\n" + description.Replace("\r\n", "\n");
            // Each merge appends another line, so repeated merges accumulate in Remark.
            prRow.Remark = string.IsNullOrEmpty(prRow.Remark) ? detailLine : prRow.Remark + "\r\n" + detailLine;

            // The passed dictionary is adopted only when the row has no options of its own.
            if ((prRow.Options == null || prRow.Options.Count == 0) && options != null && options.Count > 0) prRow.Options = options;
        }

        private static byte[] LongToLittleEndianBytes(long value, int length)
        {
            // Length is clamped to 1..4 and higher bytes are dropped: 0x12345 with length 2 gives
            // 45 23.
            length = Math.Max(1, Math.Min(4, length));
            var bytes = new byte[length];
            for (var i = 0; i < length; i++) bytes[i] = (byte)((value >> (i * 8)) & 0xFF);
            return bytes;
        }

        private static byte[] UIntToLittleEndianBytes(uint value, int length)
        {
            length = Math.Max(1, Math.Min(4, length));
            var bytes = new byte[length];
            for (var i = 0; i < length; i++) bytes[i] = (byte)((value >> (i * 8)) & 0xFF);
            return bytes;
        }

        /// <summary>
        /// Each column is read as a byte and shifted into place without masking, so a value above 1
        /// spills into higher bits. Bit0=1 and Bit8=1 give 0x101, and Bit12_Bit15=5 gives 0x5000.
        /// </summary>
        private static uint PackAttributeBits(System.Data.DataRow dataRow)
        {
            uint bit0Panel = DataTableHelper.GetFieldContent<byte>(dataRow, "Bit0", 0);
            uint bit1Gain = DataTableHelper.GetFieldContent<byte>(dataRow, "Bit1", 0);
            uint bit2Def = DataTableHelper.GetFieldContent<byte>(dataRow, "Bit2", 0);
            uint bit3Cmn = DataTableHelper.GetFieldContent<byte>(dataRow, "Bit3", 0);
            uint bit4Init = DataTableHelper.GetFieldContent<byte>(dataRow, "Bit4", 0);
            uint bit5Special = DataTableHelper.GetFieldContent<byte>(dataRow, "Bit5", 0);
            uint bit6Disp = DataTableHelper.GetFieldContent<byte>(dataRow, "Bit6", 0);
            uint bit7Useless = DataTableHelper.GetFieldContent<byte>(dataRow, "Bit7", 0);
            uint bit8Ro = DataTableHelper.GetFieldContent<byte>(dataRow, "Bit8", 0);
            uint bit9Eep = DataTableHelper.GetFieldContent<byte>(dataRow, "Bit9", 0);
            uint bit10 = DataTableHelper.GetFieldContent<byte>(dataRow, "Bit10", 0);
            uint bit11 = DataTableHelper.GetFieldContent<byte>(dataRow, "Bit11", 0);
            uint bit12To15 = DataTableHelper.GetFieldContent<byte>(dataRow, "Bit12_Bit15", 0);
            uint bit16Stop = DataTableHelper.GetFieldContent<byte>(dataRow, "Bit16", 0);

            return bit0Panel
                   | (bit1Gain << 1)
                   | (bit2Def << 2)
                   | (bit3Cmn << 3)
                   | (bit4Init << 4)
                   | (bit5Special << 5)
                   | (bit6Disp << 6)
                   | (bit7Useless << 7)
                   | (bit8Ro << 8)
                   | (bit9Eep << 9)
                   | (bit10 << 10)
                   | (bit11 << 11)
                   | (bit12To15 << 12)
                   | (bit16Stop << 16);
        }

        /// <summary>
        /// The first property name passed to SetBuffer decides whether the session and staging
        /// logic runs, so only BufValue passes EEPValue.
        /// </summary>
        public override byte[] BufValue { get { return bufValue; } set { SetBuffer(ref bufValue, value, ref eepValue, nameof(EEPValue)); } }

        public override byte[] BufMinValue { get { return bufMinValue; } set { SetBuffer(ref bufMinValue, value, ref minValue, nameof(MinValue)); } }

        public override byte[] BufMaxValue { get { return bufMaxValue; } set { SetBuffer(ref bufMaxValue, value, ref maxValue, nameof(MaxValue)); } }

        public override byte[] BufDefValue { get { return bufDefValue; } set { SetBuffer(ref bufDefValue, value, ref defValue, nameof(DEFValue)); } }

        public override byte[] BufAttribute { get { return bufAttribute; } set { SetBuffer(ref bufAttribute, value, ref attrValue, nameof(AttributeValue)); } }

        /// <summary>从属性小端缓冲区读出 bit0–bit16 组合（参数文件读入的行没有缓冲区，取文件给出的属性值）；不足 4 字节时返回 false。</summary>
        public bool TryGetPackedAttributeBits(out uint attr)
        {
            attr = 0u;
            // Rows from an XML file have a decoded attribute but no buffer, so the decoded value
            // is used directly.
            if (bufAttribute == null && attrValue.HasValue)
            {
                attr = (uint)attrValue.Value;
                return true;
            }

            // A missing or short buffer means the attribute is unknown, and every attribute test
            // built on this returns false.
            if (bufAttribute == null || bufAttribute.Length < 4)
                return false;

            // Only the first four bytes are read, little-endian.
            attr = (uint)bufAttribute[0] | ((uint)bufAttribute[1] << 8) | ((uint)bufAttribute[2] << 16) | ((uint)bufAttribute[3] << 24);
            return true;
        }

        /// <summary>参数 bit6 代表显示禁止；只有读取到属性且 bit6 为真时才排除参数列表。</summary>
        public bool IsAttributeDisplayInhibited()
        {
            // An all-zero attribute, as set for new EtherCAT rows, reads successfully but has no
            // flag set.
            return TryGetPackedAttributeBits(out var attr) && (attr & AttrDisplayInh) != 0u;
        }

        /// <summary>只有读取到属性且专用用户位为真时返回 true。</summary>
        public bool IsAttributeResearch()
        {
            return TryGetPackedAttributeBits(out var attr) && (attr & AttrSpecialUser) != 0u;
        }

        public bool IsAttributeUseless()
        {
            return TryGetPackedAttributeBits(out var attr) && (attr & AttrUseless) != 0u;
        }

        public bool IsAttributeReadOnly()
        {
            return TryGetPackedAttributeBits(out var attr) && (attr & AttrReadOnly) != 0u;
        }

        /// <summary>
        /// 驱动器参数属性 bit16（停止中生效）。
        /// </summary>
        public bool IsAttributeStopEffective()
        {
            return TryGetPackedAttributeBits(out var attr) && (attr & AttrStopEffective) != 0u;
        }

        /// <summary>驱动器参数属性 bit4（初始化修改）。</summary>
        public bool IsAttributeInitChange()
        {
            return TryGetPackedAttributeBits(out var attr) && (attr & AttrInitChange) != 0u;
        }

        /// <summary>
        /// bit9 表示“不能 EEP”。
        /// </summary>
        public bool IsAttributeUnsaveable()
        {
            return TryGetPackedAttributeBits(out var attr) && (attr & AttrEepSave) != 0u;
        }

        /// <summary>
        /// 目录中的纯占位项（<c>未使用</c>、<c>预留</c>、<c>Unused</c> 等）：在属性可读时按
        /// <see cref="IsAttributeUseless"/> 可自然隐藏；属性读不到仍会出现在参数列表中，故需此名称判定补足。
        /// </summary>
        internal bool IsCatalogPlaceholderNameForUi()
        {
            // Names are trimmed and compared case-insensitively against a fixed set; an empty name
            // is never a placeholder.
            var trimmedName = (Name ?? string.Empty).Trim();
            if (trimmedName.Length == 0) return false;
            if (string.Equals(trimmedName, "未使用", StringComparison.OrdinalIgnoreCase)) return true;
            if (string.Equals(trimmedName, "预留", StringComparison.OrdinalIgnoreCase)) return true;
            if (string.Equals(trimmedName, "Unused", StringComparison.OrdinalIgnoreCase)) return true;
            if (string.Equals(trimmedName, "Reserved", StringComparison.OrdinalIgnoreCase)) return true;
            if (string.Equals(trimmedName, "（预留）", StringComparison.OrdinalIgnoreCase)) return true;
            if (string.Equals(trimmedName, "(预留)", StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        internal bool ShouldAppearOnParameterCatalogGrid()
        {
            if (IsAttributeDisplayInhibited()) return false;
            if (IsAttributeUseless()) return false;
            if (IsCatalogPlaceholderNameForUi()) return false;
            // Rows flagged for the special user are hidden only when
            // Program.ParameterUiCustomerBuild is true; all other visible rows show in every
            // build.
            return !IsAttributeResearch() || !Program.ParameterUiCustomerBuild;
        }

        private void SetBuffer(ref byte[] storage, byte[] newBuffer, ref long? decodedValue, params string[] properties)
        {
            // A null buffer is stored but returns early, so the decoded value and DataLength keep
            // their old contents.
            if ((storage = newBuffer) == null) return;
            DataLength = (byte)storage.Length;

            long v = 0;
            // Bytes are OR-ed little-endian into v.
            for (var i = 0; i < DataLength; i++) v |= (storage[i] << (i * 8));
            var previous = decodedValue;
            decodedValue = v;
            // The result is narrowed by buffer length to sign-extend: length 1 stays unsigned
            // (0xFF → 255), length 2 is signed (FF FF → -1), and lengths 3 and 4 are cast to int.
            if (DataLength == 1) decodedValue = (byte)v;
            if (DataLength == 2) decodedValue = (short)v;
            if (DataLength > 2 && DataLength <= 4) decodedValue = (int)v;

            var isEepPropertyUpdate = properties != null && properties.Length > 0 && string.Equals(properties[0], nameof(EEPValue), StringComparison.Ordinal);
            if (isEepPropertyUpdate)
            {
                // During a bulk merge the same first-value baseline and staging resync are applied
                // without raising any events.
                if (BulkDriverMergeNotificationsSuppressed)
                {
                    if (!decodedValue.HasValue)
                        ReplaceSessionInitialValueSilent(null);
                    else if (!previous.HasValue)
                        ReplaceSessionInitialValueSilent(decodedValue);

                    SyncStagingToMatchDeviceSilent();
                }
                else
                {
                    OnSessionEepDisplayValueChanged(previous, decodedValue);
                    SyncStagingToMatchDevice();
                }
            }

            // No per-property notifications are raised while suppression is active, including for
            // the current value.
            if (!BulkDriverMergeNotificationsSuppressed && properties != null && PropertyChanged != null)
            {
                for (var i = 0; i < properties.Length; i++)
                    PropertyChanged(this, new PropertyChangedEventArgs(properties[i]));
            }
        }
    }
}
