/*
 * Runs node-protocol commands over a CAN FD analyzer for drives that are addressed by slot index,
 * and keeps each slot's assigned node ID and parameter table in memory. The commands cover node
 * assignment, parameter read/write, motion control, status and alarm, two-step device operations,
 * waveform and firmware upgrade. Nearly every command goes through Twoway, which registers the
 * expected reply ID, transmits, and blocks on a per-ID semaphore until OnFrameCollected stores a
 * matching frame and releases it. Open starts the background loop that polls the analyzer for
 * received frames. Slot-index overloads resolve the node through RequireAssignedNode, so a node
 * must be assigned or preseeded first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Bravevia.IMotion.CAN.Common.Device;
using Bravevia.IMotion.CAN.Common.Protocol;
using Bravevia.IMotion.CAN.Firmware;
using Bravevia.IMotion.CAN.Localization;
using Bravevia.IMotion.CAN.Parameter;
using Bravevia.IMotion.CAN.StatusMonitor;

namespace Bravevia.IMotion.CAN.Common
{
    public sealed partial class HostComputer
    {
        /// <summary>
        /// 当前使用的 CAN FD 通信分析器（收发帧接口）。
        /// </summary>
        private ICANFDAnalyzer analyzer;
        /// <summary>
        /// Returns whichever analyzer is current, so after ReplaceAnalyzer it yields the new
        /// instance; a reference read earlier keeps pointing at the old one.
        /// </summary>
        public ICANFDAnalyzer Analyzer => analyzer;

        /// <summary>
        /// Created by StartReceiveLoop and dropped by StopReceiveLoop; null while no loop has been
        /// started or after a stop.
        /// </summary>
        private Thread rxThread;
        /// <summary>
        /// Volatile so the loop thread sees a stop request written from another thread; setting it
        /// true ends ReceiveFramesLoop after its current pass.
        /// </summary>
        private volatile bool rxLoopQuit;

        /// <summary>
        /// 异步两步操作轮询间隔（50ms）。
        ///
        /// 设计说明：
        /// 两步操作可能需要设备侧执行一段时间，因此先发送“开始”，再周期性查询执行状态。
        /// </summary>
        private const int DriverAsyncCommandPollIntervalMs = 50;
        /// <summary>0x01B3 版本号应答 Data 载荷至少 3B。</summary>
        private const int ReadVersionMinPayloadBytes = 3;

        /// <summary>
        /// 驱动器索引 -> 槽位。
        /// </summary>
        private readonly Dictionary<int, DriveSlot> driveSlots = new Dictionary<int, DriveSlot>();

        /// <summary>
        /// 参数表全局模板：与驱动器编号无关；节点分配时若槽位参数表为空，则克隆模板初始化 Infos。
        /// </summary>
        private readonly List<DataInfo> parameterTemplate = new List<DataInfo>();

        /// <summary>
        /// 请求-响应等待相关集合的共享锁。
        /// <para>
        /// 按期望的 RX Id 把请求与响应配对起来，避免在多帧/异步场景下“串应答”。
        /// </para>
        /// </summary>
        private readonly object replyLock = new object();
        /// <summary>按期望 RX Id 的互斥对象，使得一条请求的完整收发过程不被另一条同 Id 请求交错。</summary>
        private readonly Dictionary<uint, object> twowayLocksByExpectedRx = new Dictionary<uint, object>();
        /// <summary>正在等待的期望 RX Id 集合（用于判定“这是不是我要的那一帧”）。</summary>
        private readonly HashSet<uint> pendingExpectedRxIds = new HashSet<uint>();
        /// <summary>等待响应帧：按期望 RX Id 的信号量。</summary>
        private readonly Dictionary<uint, SemaphoreSlim> rxGates = new Dictionary<uint, SemaphoreSlim>();
        /// <summary>等待响应帧：按期望 RX Id 收到的数据。</summary>
        private readonly Dictionary<uint, byte[]> rxPayloads = new Dictionary<uint, byte[]>();

        /// <summary>
        /// Per-request reply wait in milliseconds that most commands pass to Twoway; firmware data
        /// packets use a fixed 5000 ms and waveform transfer polls use WaveformPollTimeoutMs
        /// instead.
        /// </summary>
        public int ReplyTimeoutMs { get; set; } = 500;

        /// <summary>
        /// 波形传送轮询的应答等待毫秒。
        /// </summary>
        public int WaveformPollTimeoutMs { get; set; } = 2000;

        /// <summary>
        /// 两步操作总超时：到时主机侧停止继续轮询并返回失败。
        ///
        /// 设计说明：确保本主机逻辑不会被永久阻塞。
        /// </summary>
        public int DriverAsyncCommandTimeoutMs { get; set; } = 5000;

        /// <summary>
        /// Subscribes to frame events at once, but nothing is polled until Open starts the receive
        /// loop; a null analyzer throws before any subscription is made.
        /// </summary>
        public HostComputer(ICANFDAnalyzer analyzer)
        {
            this.analyzer = analyzer ?? throw new ArgumentNullException(nameof(analyzer));
            this.analyzer.FrameCollected += OnFrameCollected;
        }

        /// <summary>
        /// 更换通信分析器，不重建 <see cref="HostComputer"/>，
        /// 以便沿用 <see cref="driveSlots"/> 等内存状态。
        /// </summary>
        /// <param name="newAnalyzer">新的通信分析器。</param>
        public void ReplaceAnalyzer(ICANFDAnalyzer newAnalyzer)
        {
            // Validating first means a null argument leaves the current analyzer, its event
            // subscription and the receive loop untouched.
            if (newAnalyzer == null)
            {
                throw new ArgumentNullException(nameof(newAnalyzer));
            }

            // The loop is stopped before the swap so it is not calling ReceiveFrames while the
            // field changes; it is not restarted here, so Open must be called again to resume
            // polling with the new analyzer.
            StopReceiveLoop();

            if (analyzer != null)
            {
                // Unsubscribing keeps late frames from the old analyzer out of the reply matching
                // used with the new one.
                analyzer.FrameCollected -= OnFrameCollected;
            }

            analyzer = newAnalyzer;
            analyzer.FrameCollected += OnFrameCollected;
        }

        /// <summary>
        /// Polls continuously while the quit flag is clear; when the channel is closed it keeps
        /// spinning without reading, so polling resumes by itself once the analyzer reports open
        /// again.
        /// </summary>
        private void ReceiveFramesLoop()
        {
            while (!rxLoopQuit)
            {
                if (analyzer.IsOpen)
                {
                    analyzer.ReceiveFrames();
                }

                // Sleep(0) only yields the rest of the time slice to other ready threads, so this
                // loop keeps a core busy while it runs.
                Thread.Sleep(0);
            }
        }

        private void StartReceiveLoop()
        {
            // The flag is cleared before the liveness check, so a thread that was asked to stop
            // but has not exited yet keeps running and no second thread is started next to it.
            rxLoopQuit = false;
            if (rxThread != null && rxThread.IsAlive)
            {
                return;
            }

            // A background thread, so it does not keep the process alive at exit.
            rxThread = new Thread(ReceiveFramesLoop)
            {
                IsBackground = true,
                Name = "HostComputer-ReceiveFrames"
            };
            rxThread.Start();
        }

        private void StopReceiveLoop()
        {
            rxLoopQuit = true;
            if (rxThread != null)
            {
                if (rxThread.IsAlive)
                {
                    // Waits at most two seconds for the current pass to end; the reference is
                    // dropped either way, so the next StartReceiveLoop creates a new thread.
                    rxThread.Join(TimeSpan.FromSeconds(2));
                }

                rxThread = null;
            }
        }

        public bool Open(uint nomBaud, uint datBaud)
        {
            // When the analyzer is already open the baud rates are not reapplied and only the loop
            // is started; when opening fails the loop is stopped so nothing polls a closed
            // channel.
            if (!analyzer.IsOpen && !analyzer.Open(nomBaud, datBaud))
            {
                StopReceiveLoop();
                return false;
            }

            StartReceiveLoop();
            return true;
        }

        public bool Close()
        {
            try
            {
                // The loop is stopped before the channel is closed; drive slots, node IDs and
                // parameter tables stay in memory for the next Open.
                StopReceiveLoop();
                return analyzer.Close();
            }
            finally
            {
                // 设计说明：关闭通信通道时不清理驱动器的参数表缓存，便于重新打开通道后继续发送指令。
            }
        }

        /// <summary>
        /// 重建参数表模板（克隆传入的每一项）；不影响已分配驱动器槽位中的 <see cref="DriveSlot.Infos"/>。
        /// </summary>
        /// <param name="template">模板参数表（会复制为独立对象）。</param>
        public void SetInfosTemplate(IEnumerable<DataInfo> template)
        {
            // Clearing comes before the null check, so passing null leaves an empty template and
            // later node assignments seed nothing.
            parameterTemplate.Clear();

            if (template == null)
            {
                return;
            }

            foreach (var info in template)
            {
                // Each entry is deep-copied, so later edits to the caller's objects do not reach
                // the template; a null entry throws from CloneDataInfo after the template has
                // already been cleared.
                parameterTemplate.Add(CloneDataInfo(info));
            }

        }

        /// <summary>
        /// 用传入参数表的克隆替换指定驱动器槽位中的参数表（按 Index/SubIndex 建索引）。
        /// </summary>
        public void SetDriveInfos(int driveIndex, IEnumerable<DataInfo> items)
        {
            // Creates the slot if needed without assigning a node, so such a slot counts for
            // GetNextDriveIndexForNewAssignment but not for GetAssignedDriveIndices.
            var slot = GetOrCreateSlot(driveIndex);
            slot.Infos.Clear();

            if (items == null)
            {
                return;
            }

            foreach (var info in items)
            {
                var copy = CloneDataInfo(info);
                // Keyed by (Index, SubIndex): a later item with the same pair replaces an earlier
                // one, so two entries for 0x10/0x01 leave only the last copy.
                slot.Infos[(copy.Index, copy.SubIndex)] = copy;
            }
        }

        /// <summary>
        /// 等价于 <see cref="SetInfosTemplate"/>。
        /// </summary>
        public void SetInfos(IEnumerable<DataInfo> items)
        {
            SetInfosTemplate(items);
        }

        /// <summary>
        /// 返回指定驱动器已分配的节点 ID；槽位不存在时返回 null。
        /// </summary>
        public byte? GetAssignedNodeId(int driveIndex)
        {
            // Null covers both an absent slot and a slot that exists, for example one created by
            // SetDriveInfos, but has no node assigned yet.
            return driveSlots.TryGetValue(driveIndex, out var slot) ? slot.AssignedNodeId : (byte?)null;
        }

        /// <summary>
        /// 枚举所有已分配节点 ID 的驱动器索引列表（按索引升序返回）。
        /// <para>
        /// 设计说明：提供只读元数据枚举入口，调用方无需直接枚举内部
        /// <see cref="driveSlots"/> 字典（避免遍历时枚举器失效的风险）。
        /// </para>
        /// </summary>
        public IReadOnlyList<int> GetAssignedDriveIndices()
        {
            // Slots without an assigned node are filtered out, and the result is a new list, so
            // later slot changes do not alter it.
            return driveSlots
                .Where(kv => kv.Value.AssignedNodeId.HasValue)
                .OrderBy(kv => kv.Key)
                .Select(kv => kv.Key)
                .ToList();
        }

        /// <summary>
        /// 计算下一个可用的驱动器索引（用于自动发现设备下一个空闲槽位）。
        /// <para>
        /// 设计说明：若已有驱动器占据 0..N，则返回 N+1，避免覆盖已有槽位；
        /// 空集合返回 0。
        /// </para>
        /// </summary>
        public int GetNextDriveIndexForNewAssignment()
        {
            // An empty dictionary starts numbering at 0.
            if (driveSlots.Count == 0)
            {
                return 0;
            }

            // Uses the highest key rather than the first gap: slots {0, 2} give 3, and a single
            // slot at 5 gives 6.
            return driveSlots.Keys.Max() + 1;
        }

        /// <summary>
        /// 移除指定驱动器的槽位（用于设备移除事件）。
        /// </summary>
        public void ClearDriveAssignment(int driveIndex)
        {
            // Drops both the node assignment and the cached parameter table; an index that is not
            // present is ignored.
            driveSlots.Remove(driveIndex);
        }

        /// <summary>
        /// 返回指定驱动器槽位中的参数表；槽位不存在或为空时返回空集合。
        /// 返回的是新的只读列表，但其中的 <see cref="DataInfo"/> 对象与内部缓存共用。
        /// </summary>
        public IReadOnlyList<DataInfo> GetDriveInfos(int driveIndex)
        {
            // A missing slot and an empty table both give a fresh empty collection.
            if (!driveSlots.TryGetValue(driveIndex, out var slot) || slot.Infos.Count == 0)
            {
                return new ReadOnlyCollection<DataInfo>(new List<DataInfo>());
            }

            // The list is a snapshot in dictionary enumeration order, so entries added to the slot
            // afterwards do not appear in it.
            return new ReadOnlyCollection<DataInfo>(slot.Infos.Values.ToList());
        }

        // ---------------------------------------------------------------------
        // 节点协议
        // ---------------------------------------------------------------------

        /// <summary>
        /// 节点分配：向广播节点发送 0x0100 请求，等待设备以 0x0200 + 设备 ID 应答 1B（0 为成功）；
        /// 成功后记录节点 ID，并在槽位参数表为空时用模板初始化。
        /// </summary>
        public bool AssignNode(int driveIndex, byte deviceId)
        {
            // The request goes to node 0xFF with function 0x0100, while the reply ID is built with
            // BuildCanId from 0x0200 and the device ID rather than with BuildResponseCanId.
            var expectedTxCanId = NodeProtocolIds.BuildCanId(0x0100, 0xFF);
            var expectedRxCanId = NodeProtocolIds.BuildCanId(0x0200, deviceId);
            var txPayload = NodeProtocolPayload.BuildAssignNodeRequest(deviceId);

            if (!Twoway(expectedTxCanId, txPayload, expectedRxCanId, ReplyTimeoutMs, out var rxPayload))
            {
                return false;
            }

            // Exactly one data byte must follow the length; a longer or empty payload fails even
            // when its first byte is zero.
            if (!NodeProtocolPayload.TryGetPayloadAfterLength(rxPayload, out var payloadData) || payloadData.Length != 1)
            {
                return false;
            }

            if (payloadData[0] != 0x00)
            {
                return false;
            }

            // The slot is created only after a successful reply, so a failed assignment leaves
            // driveSlots unchanged.
            var slot = GetOrCreateSlot(driveIndex);
            slot.AssignedNodeId = deviceId;

            // 节点分配成功后用模板初始化参数表。
            if (slot.Infos.Count == 0 && parameterTemplate.Count > 0)
            {
                // Seeding only runs on an empty table, so a table set earlier through
                // SetDriveInfos survives reassignment; every entry is a fresh clone, so slots
                // never share DataInfo objects.
                foreach (var info in parameterTemplate)
                {
                    var copy = CloneDataInfo(info);
                    slot.Infos[(copy.Index, copy.SubIndex)] = copy;
                }
            }

            return true;
        }

        /// <summary>
        /// 用已知的节点 ID 直接填充驱动器槽位（自动发现成功后使用），不与设备通信。
        /// </summary>
        public void PreseedDriveSlotFromDiscovery(int driveIndex, byte knownAssignedNodeId)
        {
            // 0 and 0xFF are refused, the same node IDs ModifyNodeBaud refuses; 0xFF is the
            // broadcast ID used as a request target elsewhere in this class.
            if (knownAssignedNodeId == 0 || knownAssignedNodeId == 0xFF)
            {
                throw new ArgumentOutOfRangeException(nameof(knownAssignedNodeId));
            }

            // No frame is sent here, unlike AssignNode, so nothing confirms that a node answers at
            // this ID; template seeding follows the same empty-table rule.
            var slot = GetOrCreateSlot(driveIndex);
            slot.AssignedNodeId = knownAssignedNodeId;

            if (slot.Infos.Count == 0 && parameterTemplate.Count > 0)
            {
                foreach (var info in parameterTemplate)
                {
                    var copy = CloneDataInfo(info);
                    slot.Infos[(copy.Index, copy.SubIndex)] = copy;
                }
            }
        }

        /// <summary>修改波特率：设备回应内容仅 1B（{@code 0} 成功）。</summary>
        public bool ModifyNodeBaud(int driveIndex, byte[] dataField64, out byte setResult)
        {
            // RequireAssignedNode throws InvalidOperationException for an unassigned slot before
            // any check on dataField64 runs.
            return ModifyNodeBaud(RequireAssignedNode(driveIndex), dataField64, out setResult);
        }

        /// <summary>修改波特率：设备回应内容仅 1B（{@code 0} 成功）。</summary>
        public bool ModifyNodeBaud(byte targetNodeId, byte[] dataField64, out byte setResult)
        {
            // setResult starts at 0xFF so a communication or length failure can be told apart from
            // a device result of 0.
            setResult = 0xFF;
            // The 64-byte field is sent exactly as given, with no length prefix added here, so the
            // caller builds the whole data field.
            if (dataField64 == null || dataField64.Length != 64)
            {
                throw new ArgumentException(Ican.T("ICAN.Host.Err.DataField64Bytes"), nameof(dataField64));
            }

            if (targetNodeId == 0x00 || targetNodeId == 0xFF)
            {
                throw new ArgumentOutOfRangeException(nameof(targetNodeId));
            }

            // As with node assignment the request goes to 0xFF, but the reply is expected on the
            // target node's response ID, so only that node's answer completes the call.
            var expectedTxCanId = NodeProtocolIds.BuildCanId(0x0101, 0xFF);
            var expectedRxCanId = NodeProtocolIds.BuildResponseCanId(0x0101, targetNodeId);
            if (!Twoway(expectedTxCanId, dataField64, expectedRxCanId, ReplyTimeoutMs, out var rxPayload))
            {
                return false;
            }

            if (!NodeProtocolPayload.TryGetPayloadAfterLength(rxPayload, out var payloadData) || payloadData.Length != 1)
            {
                return false;
            }

            // Any single result byte is passed out through setResult, while only 0 makes the
            // method return true.
            setResult = payloadData[0];
            return setResult == 0x00;
        }

        /// <summary>写参数值（0x01A0），按已分配节点下发。</summary>
        public bool WriteValue(int driveIndex, IEnumerable<DataInfo> dataInfos, ParameterIoDiagnostics diagnostics = null)
        {
            var targetNodeId = RequireAssignedNode(driveIndex);
            return WriteValue(targetNodeId, dataInfos, diagnostics);
        }

        /// <summary>
        /// 从参数表行中筛选可写行，把 Staging 值同步到 <see cref="DataInfo.BufValue"/> 后按 0x01A0 写下发。
        /// <para>
        /// 仅 <see cref="ParameterCatalogRow.StagingValue"/> 有值且属性允许写入的行会被下发。
        /// </para>
        /// </summary>
        /// <param name="catalogRows">参数表全部行（本方法会筛选可写行）。</param>
        /// <param name="eligibleCount">可写行总数（与传给 <see cref="WriteValue(int,IEnumerable{DataInfo},ParameterIoDiagnostics)"/> 的条数一致）。</param>
        /// <param name="diagnostics">可选：收发与分块批次记录。</param>
        internal bool TryTransferCatalogParameterValues(
            int driveIndex,
            IEnumerable<ParameterCatalogRow> catalogRows,
            out int eligibleCount,
            ParameterIoDiagnostics diagnostics = null)
        {
            // eligibleCount is set before the null check, so it is 0 on that early failure path.
            eligibleCount = 0;
            if (catalogRows == null)
            {
                return false;
            }

            var eligible = new List<ParameterCatalogRow>();
            foreach (var r in catalogRows)
            {
                if (r == null)
                {
                    continue;
                }

                // Rows failing any eligibility check are skipped silently, as are null rows.
                if (!CatalogRowEligibleForTransfer(r))
                {
                    continue;
                }

                // 写下发读取的是 BufValue，因此先从 Staging 同步。
                ParameterCatalogRow.SyncBufValueFromStaging(r);
                eligible.Add(r);
            }

            // With no eligible rows nothing is sent and false is returned; callers can tell this
            // apart from a failed write because eligibleCount is 0.
            eligibleCount = eligible.Count;
            if (eligible.Count == 0)
            {
                return false;
            }

            // BufValue has already been overwritten from Staging for every eligible row, so a
            // failed write leaves those rows holding the staged bytes rather than the last value
            // read.
            return WriteValue(driveIndex, eligible, diagnostics);
        }

        /// <summary>
        /// Checks run in order and the first failing one decides; a row passes only when it is
        /// bus-accessible, has a staged value, and is not read-only, useless, display-inhibited or
        /// a placeholder name.
        /// </summary>
        private static bool CatalogRowEligibleForTransfer(ParameterCatalogRow r)
        {
            if (!r.SupportsCanBusAccess)
            {
                return false;
            }

            if (!r.StagingValue.HasValue)
            {
                return false;
            }

            if (r.IsAttributeReadOnly())
            {
                return false;
            }

            if (r.IsAttributeUseless())
            {
                return false;
            }

            if (r.IsAttributeDisplayInhibited())
            {
                return false;
            }

            if (r.IsCatalogPlaceholderNameForUi())
            {
                return false;
            }

            // In customer builds rows with the research attribute are also withheld; in other
            // builds they can be written.
            if (Program.ParameterUiCustomerBuild && r.IsAttributeResearch())
            {
                return false;
            }

            return true;
        }

        /// <summary>读当前值：0x01A1，每批最多 10 条，结果写入槽位参数表的 <see cref="DataInfo.BufValue"/>。</summary>
        public bool ReadValue(int driveIndex, IEnumerable<DataInfo> dataInfos)
        {
            // Read values merge into the slot's own DataInfo copies keyed by (Index, SubIndex),
            // not into the passed objects; a requested pair missing from the slot table still
            // counts as a failure for its batch.
            var targetNodeId = RequireAssignedNode(driveIndex);
            var slot = GetOrCreateSlot(driveIndex);
            return ReadParamTwoway(targetNodeId, 0x01A1, dataInfos, slot.Infos, ParameterReadMergeDestination.Value, null);
        }

        /// <summary>
        /// 批量读当前值（0x01A1），结果只写回传入集合中的对象，不使用槽位参数表。
        /// </summary>
        public bool ReadParameterCurrentValuesEphemeral(int driveIndex, IList<DataInfo> items)
        {
            // Null or empty input returns false without any traffic.
            if (items == null || items.Count == 0)
            {
                return false;
            }

            var targetNodeId = RequireAssignedNode(driveIndex);
            var target = BuildMergeTarget(items);
            // Items that are all null produce an empty target, which also returns false before
            // anything is sent.
            if (target.Count == 0)
            {
                return false;
            }

            // Because the merge target is built from the same objects, read values land directly
            // in the caller's items.
            return ReadParamTwoway(targetNodeId, 0x01A1, items, target, ParameterReadMergeDestination.Value, null);
        }

        /// <summary>读属性：0x01A2～0x01A5，结果写入槽位参数表的 BufDefValue / BufMinValue / BufMaxValue / BufAttribute。</summary>
        public bool ReadAttribute(int driveIndex, IEnumerable<DataInfo> dataInfos)
        {
            var targetNodeId = RequireAssignedNode(driveIndex);
            var slot = GetOrCreateSlot(driveIndex);
            // All four reads are issued even when an earlier one fails, because each result is
            // stored before they are combined; true needs default, min, max and attribute to
            // succeed.
            var ok1 = ReadParamTwoway(targetNodeId, 0x01A2, dataInfos, slot.Infos, ParameterReadMergeDestination.Default, null);
            var ok2 = ReadParamTwoway(targetNodeId, 0x01A3, dataInfos, slot.Infos, ParameterReadMergeDestination.Min, null);
            var ok3 = ReadParamTwoway(targetNodeId, 0x01A4, dataInfos, slot.Infos, ParameterReadMergeDestination.Max, null);
            var ok4 = ReadParamTwoway(targetNodeId, 0x01A5, dataInfos, slot.Infos, ParameterReadMergeDestination.Attribute, null);
            return ok1 && ok2 && ok3 && ok4;
        }

        /// <summary>按指定 DataInfo 集合读当前值（0x01A1）。</summary>
        public bool ReadValueInto(int driveIndex, IEnumerable<DataInfo> dataInfos, Dictionary<(byte index, byte subIndex), DataInfo> mergeTarget, ParameterIoDiagnostics diagnostics = null)
        {
            var targetNodeId = RequireAssignedNode(driveIndex);
            // The caller chooses the merge dictionary: requested pairs absent from it are reported
            // as unmatched and make the call return false, and a null dictionary validates the
            // reply without storing anything.
            return ReadParamTwoway(targetNodeId, 0x01A1, dataInfos, mergeTarget, ParameterReadMergeDestination.Value, diagnostics);
        }

        /// <summary>按指定 DataInfo 集合读属性（0x01A2～0x01A5）。</summary>
        public bool ReadAttributeInto(int driveIndex, IEnumerable<DataInfo> dataInfos, Dictionary<(byte index, byte subIndex), DataInfo> mergeTarget, ParameterIoDiagnostics diagnostics = null)
        {
            var targetNodeId = RequireAssignedNode(driveIndex);
            // Same four-phase sequence as ReadAttribute, with diagnostics passed to each phase so
            // every batch failure line names its phase.
            var ok1 = ReadParamTwoway(targetNodeId, 0x01A2, dataInfos, mergeTarget, ParameterReadMergeDestination.Default, diagnostics);
            var ok2 = ReadParamTwoway(targetNodeId, 0x01A3, dataInfos, mergeTarget, ParameterReadMergeDestination.Min, diagnostics);
            var ok3 = ReadParamTwoway(targetNodeId, 0x01A4, dataInfos, mergeTarget, ParameterReadMergeDestination.Max, diagnostics);
            var ok4 = ReadParamTwoway(targetNodeId, 0x01A5, dataInfos, mergeTarget, ParameterReadMergeDestination.Attribute, diagnostics);
            return ok1 && ok2 && ok3 && ok4;
        }

        /// <summary>驱动器软复位：mode 为复位模式；应答第 2 字节为执行标志，{@code 0} 表示成功。</summary>
        public bool SoftReboot(int driveIndex, byte mode, out byte execFlag)
        {
            var targetNodeId = RequireAssignedNode(driveIndex);
            return SoftReboot(targetNodeId, mode, out execFlag);
        }

        /// <summary>写参数值（0x01A0），每批最多 10 条。</summary>
        public bool WriteValue(byte targetNodeId, IEnumerable<DataInfo> dataInfos, ParameterIoDiagnostics diagnostics = null)
        {
            // The node ID is used as given; validation only happens in the slot overload through
            // RequireAssignedNode.
            var expectedTxCanId = NodeProtocolIds.BuildCanId(0x01A0, targetNodeId);
            var expectedRxCanId = NodeProtocolIds.BuildResponseCanId(0x01A0, targetNodeId);

            var chunkIndex = 0;
            var anySendFailed = false;
            var anyWriteResponseNotOk = false;
            // Items go out in batches of up to 10 per request: 23 items make requests of 10, 10
            // and 3, and chunkIndex numbers them from 1 for the diagnostic lines.
            foreach (var batch in BatchDataInfos(dataInfos, 10))
            {
                chunkIndex++;
                var txPayload = NodeProtocolPayload.BuildWriteParamRequest(batch);
                if (!Twoway(expectedTxCanId, txPayload, expectedRxCanId, ReplyTimeoutMs, out var rxPayload))
                {
                    diagnostics?.AddLine(Ican.F("ICAN.Host.Param.WriteBatchSendFailFmt", chunkIndex, ParameterIoDiagnostics.FormatPrBatch(batch)));
                    anySendFailed = true;
                    // A transport failure stops at once and later batches are not sent, whereas a
                    // device-side rejection only marks the result and the next batch is still
                    // written.
                    break;
                }

                if (!ParseWriteParamResponse(rxPayload, batch, diagnostics))
                {
                    diagnostics?.AddLine(Ican.F("ICAN.Host.Param.WriteBatchPartialFailFmt", chunkIndex, ParameterIoDiagnostics.FormatPrBatch(batch)));
                    anyWriteResponseNotOk = true;
                }
            }

            // The summary line appears only when every batch was delivered but some item failed;
            // after a send failure the per-batch line is the last one written.
            if (!anySendFailed && anyWriteResponseNotOk)
            {
                diagnostics?.AddLine(Ican.T("ICAN.Host.Param.WriteAllDoneWithFailures"));
            }

            return !anySendFailed && !anyWriteResponseNotOk;
        }

        /// <summary>读取参数Value。</summary>
        public bool ReadValue(byte targetNodeId, IEnumerable<DataInfo> dataInfos)
        {
            // The merge target is built from the requested objects, so values land in them
            // directly; duplicate pairs in the input map to the last object with that pair.
            return ReadParamTwoway(targetNodeId, 0x01A1, dataInfos, BuildMergeTarget(dataInfos), ParameterReadMergeDestination.Value, null);
        }

        /// <summary>读取Attribute。</summary>
        public bool ReadAttribute(byte targetNodeId, IEnumerable<DataInfo> dataInfos)
        {
            // 读属性依次请求 0x01A2～0x01A5（默认/最小/最大/属性）。
            var target = BuildMergeTarget(dataInfos);
            var ok1 = ReadParamTwoway(targetNodeId, 0x01A2, dataInfos, target, ParameterReadMergeDestination.Default, null);
            var ok2 = ReadParamTwoway(targetNodeId, 0x01A3, dataInfos, target, ParameterReadMergeDestination.Min, null);
            var ok3 = ReadParamTwoway(targetNodeId, 0x01A4, dataInfos, target, ParameterReadMergeDestination.Max, null);
            var ok4 = ReadParamTwoway(targetNodeId, 0x01A5, dataInfos, target, ParameterReadMergeDestination.Attribute, null);
            return ok1 && ok2 && ok3 && ok4;
        }

        /// <summary>
        /// Null items are skipped and a null sequence gives an empty dictionary; with duplicate
        /// pairs the later item owns the key.
        /// </summary>
        private static Dictionary<(byte index, byte subIndex), DataInfo> BuildMergeTarget(IEnumerable<DataInfo> items)
        {
            var target = new Dictionary<(byte index, byte subIndex), DataInfo>();
            if (items == null)
            {
                return target;
            }

            foreach (var it in items)
            {
                if (it != null)
                {
                    target[(it.Index, it.SubIndex)] = it;
                }
            }

            return target;
        }

        /// <summary>
        /// Only feeds diagnostic text; an unknown function code falls back to a format string
        /// filled with the code using the invariant culture.
        /// </summary>
        private static string DescribeReadParamPhase(ushort requestFunc)
        {
            if (requestFunc == 0x01A1)
            {
                return Ican.T("ICAN.Host.Param.ReadCurrent");
            }

            if (requestFunc == 0x01A2)
            {
                return Ican.T("ICAN.Host.Param.ReadDefault");
            }

            if (requestFunc == 0x01A3)
            {
                return Ican.T("ICAN.Host.Param.ReadMin");
            }

            if (requestFunc == 0x01A4)
            {
                return Ican.T("ICAN.Host.Param.ReadMax");
            }

            if (requestFunc == 0x01A5)
            {
                return Ican.T("ICAN.Host.Param.ReadAttr");
            }

            return string.Format(CultureInfo.InvariantCulture, Ican.T("ICAN.Host.Param.ReadCustomFmt"), requestFunc);
        }

        private bool ReadParamTwoway(byte targetNodeId, ushort requestFunc, IEnumerable<DataInfo> dataInfos,
            Dictionary<(byte index, byte subIndex), DataInfo> targetInfos, ParameterReadMergeDestination destination, ParameterIoDiagnostics diagnostics)
        {
            var phase = DescribeReadParamPhase(requestFunc);
            // Function code and node ID give one request ID and one reply ID for every batch of
            // the phase, so batches run strictly one after another through Twoway.
            var expectedTxCanId = NodeProtocolIds.BuildCanId(requestFunc, targetNodeId);
            var expectedRxCanId = NodeProtocolIds.BuildResponseCanId(requestFunc, targetNodeId);

            var batchIndex = 0;
            var anySendFailed = false;
            var anyParseFailed = false;
            // Batches hold up to 10 pairs; a send failure breaks out immediately, while a reply
            // that fails validation is logged and the next batch still runs, so values from
            // earlier batches stay merged either way.
            foreach (var batch in BatchDataInfos(dataInfos, 10))
            {
                batchIndex++;
                var txPayload = NodeProtocolPayload.BuildReadParamRequest(batch);
                if (!Twoway(expectedTxCanId, txPayload, expectedRxCanId, ReplyTimeoutMs, out var rxPayload))
                {
                    diagnostics?.AddLine(Ican.F("ICAN.Host.Param.ReadBatchSendFailFmt", phase, batchIndex, ParameterIoDiagnostics.FormatPrBatch(batch)));
                    anySendFailed = true;
                    break;
                }

                if (!ParseReadParamResponse(rxPayload, targetInfos, destination, batch, diagnostics))
                {
                    diagnostics?.AddLine(Ican.F("ICAN.Host.Param.ReadBatchParseFailFmt", phase, batchIndex, ParameterIoDiagnostics.FormatPrBatch(batch)));
                    anyParseFailed = true;
                }
            }

            if (!anySendFailed && anyParseFailed)
            {
                diagnostics?.AddLine(Ican.F("ICAN.Host.Param.ReadAllDoneWithFailuresFmt", phase));
            }

            return !anySendFailed && !anyParseFailed;
        }

        /// <summary>
        /// Being an iterator, none of this runs until enumeration starts, including the null and
        /// empty checks.
        /// </summary>
        private static IEnumerable<List<DataInfo>> BatchDataInfos(IEnumerable<DataInfo> items, int batchSize)
        {
            if (items == null)
            {
                yield break;
            }

            // An IList is indexed directly; any other sequence is copied once with ToList so a
            // lazy source is not enumerated twice.
            var list = items as IList<DataInfo> ?? items.ToList();
            if (list.Count == 0)
            {
                yield break;
            }

            for (var i = 0; i < list.Count; i += batchSize)
            {
                // n is the size of this batch: with 23 items and size 10 it is 10 at i = 0 and i =
                // 10, and 3 at i = 20.
                var n = Math.Min(batchSize, list.Count - i);
                var batch = new List<DataInfo>(n);
                for (var j = 0; j < n; j++)
                {
                    // Each batch is a new list but holds the same DataInfo references as the
                    // input.
                    batch.Add(list[i + j]);
                }

                yield return batch;
            }
        }

        /// <summary>驱动器软复位：mode 为模式；execFlag=0 成功。</summary>
        public bool SoftReboot(byte targetNodeId, byte mode, out byte execFlag)
        {
            // execFlag starts at 0 and stays 0 when the request or reply fails, so only the return
            // value separates success from failure.
            execFlag = 0;
            var expectedTxCanId = NodeProtocolIds.BuildCanId(0x01B0, targetNodeId);
            var expectedRxCanId = NodeProtocolIds.BuildResponseCanId(0x01B0, targetNodeId);

            var body = new[] { mode };
            // The one-byte body is the reboot mode, wrapped with a length prefix.
            var txPayload = NodeProtocolPayload.BuildBufferWithLengthPrefix(body);

            if (!Twoway(expectedTxCanId, txPayload, expectedRxCanId, ReplyTimeoutMs, out var rxPayload))
            {
                return false;
            }

            if (!NodeProtocolPayload.TryGetPayloadAfterLength(rxPayload, out var payloadData) || payloadData.Length < 2)
            {
                return false;
            }

            // The flag is the second data byte; the first byte is not checked, and a payload
            // shorter than 2 bytes fails.
            execFlag = payloadData[1];
            return execFlag == 0x00;
        }

        // ---------------------------------------------------------------------
        // 位置/速度/转矩控制 + 其他模式 / 状态1 / 运行位
        // ---------------------------------------------------------------------

        /// <summary>位置控制：0x0110，前 1B + 5 个 int32 LE = 21 B；设备应答首字节 {@code 0x00} 为成功。</summary>
        public bool PositionControl(int driveIndex, byte enable, IReadOnlyList<int> numericParameters)
        {
            return PositionControl(RequireAssignedNode(driveIndex), enable, numericParameters);
        }

        /// <summary>位置控制（直接指定 NodeId）；前置 1B 与 5×Int32。</summary>
        public bool PositionControl(byte targetNodeId, byte enable, IReadOnlyList<int> numericParameters)
        {
            // Exactly five values are required, giving a 1 + 5 × 4 = 21-byte body; a wrong count
            // throws before anything is sent.
            RequireMotionNumericCount(numericParameters, 5);
            return TwowayControlAck(0x0110, targetNodeId,
                NodeProtocolPayload.BuildBodyEnableByteThenInt32LittleEndianSequence(enable, numericParameters));
        }

        /// <summary>速度控制：0x0111，前 1B + 3 个 int32 LE = 13 B。设备应答首字节 {@code 0x00} 为成功。</summary>
        public bool SpeedControl(int driveIndex, byte enable, IReadOnlyList<int> numericParameters)
        {
            return SpeedControl(RequireAssignedNode(driveIndex), enable, numericParameters);
        }

        /// <summary>速度控制（直接指定 NodeId）；前置 1B 与 3×Int32。</summary>
        public bool SpeedControl(byte targetNodeId, byte enable, IReadOnlyList<int> numericParameters)
        {
            // Exactly three values: 1 + 3 × 4 = 13 bytes.
            RequireMotionNumericCount(numericParameters, 3);
            return TwowayControlAck(0x0111, targetNodeId,
                NodeProtocolPayload.BuildBodyEnableByteThenInt32LittleEndianSequence(enable, numericParameters));
        }

        /// <summary>转矩控制：0x0112，前 1B + 2 个 int32 LE = 9 B。设备应答首字节 {@code 0x00} 为成功。</summary>
        public bool TorqueControl(int driveIndex, byte enable, IReadOnlyList<int> numericParameters)
        {
            return TorqueControl(RequireAssignedNode(driveIndex), enable, numericParameters);
        }

        /// <summary>转矩控制（直接指定 NodeId）；前置 1B 与 2×Int32。</summary>
        public bool TorqueControl(byte targetNodeId, byte enable, IReadOnlyList<int> numericParameters)
        {
            // Exactly two values: 1 + 2 × 4 = 9 bytes.
            RequireMotionNumericCount(numericParameters, 2);
            return TwowayControlAck(0x0112, targetNodeId,
                NodeProtocolPayload.BuildBodyEnableByteThenInt32LittleEndianSequence(enable, numericParameters));
        }

        /// <summary>其他模式（0x0113）：使能 0/1 与工作模式；应答 {@code 0} 完成，{@code 1} 正在执行时发送查询直至完成或超时。</summary>
        public bool OtherModeControl(int driveIndex, byte enable, ushort controlMode)
        {
            // Uses the class-wide DriverAsyncCommandTimeoutMs as the total budget and discards the
            // final status.
            return OtherModeControl(RequireAssignedNode(driveIndex), enable, controlMode, DriverAsyncCommandTimeoutMs, out _);
        }

        /// <summary>其他模式异步命令；可得到最后一次应答状态。</summary>
        public bool OtherModeControl(int driveIndex, byte enable, ushort controlMode, out byte lastStatus)
        {
            return OtherModeControl(RequireAssignedNode(driveIndex), enable, controlMode, DriverAsyncCommandTimeoutMs, out lastStatus);
        }

        /// <summary>其他模式：可自定义 <paramref name="totalOperationTimeoutMs"/>，直至终态或总时间用尽。</summary>
        public bool OtherModeControl(int driveIndex, byte enable, ushort controlMode, int totalOperationTimeoutMs, out byte lastStatus)
        {
            return OtherModeControl(RequireAssignedNode(driveIndex), enable, controlMode, totalOperationTimeoutMs, out lastStatus);
        }

        public bool OtherModeControl(byte targetNodeId, byte enable, ushort controlMode)
        {
            return OtherModeControl(targetNodeId, enable, controlMode, DriverAsyncCommandTimeoutMs, out _);
        }

        public bool OtherModeControl(byte targetNodeId, byte enable, ushort controlMode, out byte lastStatus)
        {
            return OtherModeControl(targetNodeId, enable, controlMode, DriverAsyncCommandTimeoutMs, out lastStatus);
        }

        /// <param name="totalOperationTimeoutMs">包含轮询在内的总超时。</param>
        public bool OtherModeControl(byte targetNodeId, byte enable, ushort controlMode, int totalOperationTimeoutMs, out byte lastStatus)
        {
            return TwowayOtherModeControlAck(targetNodeId, enable, controlMode, totalOperationTimeoutMs, out lastStatus);
        }

        /// <summary>
        /// Null throws ArgumentNullException and a count mismatch throws ArgumentException naming
        /// the expected count, so malformed input never reaches the bus.
        /// </summary>
        private void RequireMotionNumericCount(IReadOnlyList<int> parameters, int expectedInt32Count)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            if (parameters.Count != expectedInt32Count)
            {
                throw new ArgumentException(Ican.F("ICAN.Host.Err.MotionNumericCountFmt", expectedInt32Count), nameof(parameters));
            }
        }

        /// <summary>读取状态1（驱动器状态及报警代码）：发送空载荷；响应剥离长度后需 ≥ 15B。</summary>
        public bool ReadStatus1(int driveIndex, out byte[] responseData)
        {
            return ReadStatus1(RequireAssignedNode(driveIndex), out responseData);
        }

        /// <summary>读取状态1（直接指定 NodeId）。</summary>
        public bool ReadStatus1(byte targetNodeId, out byte[] responseData)
        {
            // responseData stays null on any failure; even the empty body is sent with a length
            // prefix.
            responseData = null;
            var expectedTxCanId = NodeProtocolIds.BuildCanId(0x0120, targetNodeId);
            var expectedRxCanId = NodeProtocolIds.BuildResponseCanId(0x0120, targetNodeId);
            var txPayload = NodeProtocolPayload.BuildBufferWithLengthPrefix(new byte[0]);
            if (!Twoway(expectedTxCanId, txPayload, expectedRxCanId, ReplyTimeoutMs, out var rx))
            {
                return false;
            }

            return TryParseReadStatus1Response(rx, out responseData);
        }

        /// <summary>清除报警：应答首字节为执行状态。</summary>
        public bool ClearAlarm(int driveIndex, out byte lastStatus)
        {
            return ClearAlarm(RequireAssignedNode(driveIndex), out lastStatus);
        }

        /// <summary>清除报警（直接指定 NodeId）。</summary>
        public bool ClearAlarm(byte targetNodeId, out byte lastStatus)
        {
            // lastStatus stays 0xFF until a reply is parsed; the return value only says a status
            // byte was read, so true can come with a non-zero status.
            lastStatus = 0xFF;
            var expectedTxCanId = NodeProtocolIds.BuildCanId(0x0121, targetNodeId);
            var expectedRxCanId = NodeProtocolIds.BuildResponseCanId(0x0121, targetNodeId);
            var txPayload = NodeProtocolPayload.BuildBufferWithLengthPrefix(new byte[0]);
            if (!Twoway(expectedTxCanId, txPayload, expectedRxCanId, ReplyTimeoutMs, out var rx))
            {
                return false;
            }

            return DriverExecutionStatus.TryParseFirstByteFromLengthPrefixedFrame(rx, out lastStatus);
        }

        /// <summary>
        /// 先清除报警（应答须为 <c>0</c>），再读状态1确认报警代码为 0。
        /// <para><c>failureMessage</c> 为失败原因。</para>
        /// </summary>
        public bool TryClearAlarmThenConfirmNoAlarm(
            int driveIndex,
            out string failureMessage)
        {
            return TryClearAlarmThenConfirmNoAlarm(RequireAssignedNode(driveIndex), out failureMessage);
        }

        public bool TryClearAlarmThenConfirmNoAlarm(
            byte targetNodeId,
            out string failureMessage)
        {
            // Separate failure texts distinguish a transport failure, a clear the device refused,
            // a status that could not be read, and an alarm that is still present.
            failureMessage = null;
            if (!ClearAlarm(targetNodeId, out var clearStatus))
            {
                failureMessage = Ican.T("ICAN.Host.Alarm.ClearCommFail");
                return false;
            }

            if (clearStatus != 0x00)
            {
                failureMessage = Ican.F("ICAN.Host.Alarm.ClearNotOkFmt", DriverExecutionStatus.Format(clearStatus));
                return false;
            }

            // The status read is a separate request sent after the clear succeeds, so an alarm
            // raised again between the two still fails the check.
            if (!ReadStatus1(targetNodeId, out var statusData) || statusData == null)
            {
                failureMessage = Ican.T("ICAN.Host.Alarm.ClearStatusReadFail");
                return false;
            }

            // A non-zero alarm code means the alarm did not clear, and the code is put into the
            // message.
            var code = StatusRequest1Presentation.GetAlarmCodeUInt16LittleEndian(statusData);
            if (code != 0u)
            {
                failureMessage = Ican.F("ICAN.Host.Alarm.ClearStillAlarmFmt", code);
                return false;
            }

            return true;
        }

        /// <summary>读取驱动器版本（0x01B3）：发送空载荷；响应剥离长度后至少 <see cref="ReadVersionMinPayloadBytes"/> 字节。</summary>
        public bool ReadVersion(int driveIndex, out byte[] responseData)
        {
            return ReadVersion(RequireAssignedNode(driveIndex), out responseData);
        }

        /// <summary>读取驱动器版本（直接指定 NodeId）。</summary>
        public bool ReadVersion(byte targetNodeId, out byte[] responseData)
        {
            // Same empty-request pattern as ReadStatus1, but the reply needs only
            // ReadVersionMinPayloadBytes bytes and the whole payload is returned as a copy.
            responseData = null;
            var expectedTxCanId = NodeProtocolIds.BuildCanId(0x01B3, targetNodeId);
            var expectedRxCanId = NodeProtocolIds.BuildResponseCanId(0x01B3, targetNodeId);
            var txPayload = NodeProtocolPayload.BuildBufferWithLengthPrefix(new byte[0]);
            if (!Twoway(expectedTxCanId, txPayload, expectedRxCanId, ReplyTimeoutMs, out var rx))
            {
                return false;
            }

            return TryParseReadVersionResponse(rx, out responseData);
        }

        /// <summary>驱动器写型号和序列号（0x01AB）：两步操作，应答 {@code 0} 为成功。</summary>
        public bool DriverWriteNumber(int driveIndex, byte month, byte year, ushort productionOrder,
            ushort serialNumber, string modelAscii, out byte lastStatus)
        {
            return DriverWriteNumber(RequireAssignedNode(driveIndex), month, year, productionOrder, serialNumber, modelAscii, out lastStatus);
        }

        public bool DriverWriteNumber(byte targetNodeId, byte month, byte year, ushort productionOrder,
            ushort serialNumber, string modelAscii, out byte lastStatus)
        {
            // The step-one body built here must begin with 0x01, which
            // RunDriverAsyncTwoStepCommand checks before sending; polling then uses the shared
            // 0x02 query.
            var step1Body = NodeProtocolPayload.BuildDriverWriteNumberStep1Body(month, year, productionOrder, serialNumber, modelAscii);
            return RunDriverAsyncTwoStepCommand(0x01AB, targetNodeId, step1Body, out lastStatus);
        }

        /// <summary>读取驱动型号（0x01AC）：响应解包后至少 6B 时解析月/年/生产序号/序列号，其后最多 24 字节为 ASCII 型号。</summary>
        public bool ReadDriverModel(int driveIndex, out byte month, out byte year, out ushort productionOrder,
            out ushort serialNumber, out string modelAscii)
        {
            return ReadDriverModel(RequireAssignedNode(driveIndex), out month, out year, out productionOrder, out serialNumber, out modelAscii);
        }

        public bool ReadDriverModel(byte targetNodeId, out byte month, out byte year, out ushort productionOrder,
            out ushort serialNumber, out string modelAscii)
        {
            // Outputs are zeroed first so every early return leaves defaults.
            month = 0;
            year = 0;
            productionOrder = 0;
            serialNumber = 0;
            modelAscii = null;
            var expectedTxCanId = NodeProtocolIds.BuildCanId(0x01AC, targetNodeId);
            var expectedRxCanId = NodeProtocolIds.BuildResponseCanId(0x01AC, targetNodeId);
            var txPayload = NodeProtocolPayload.BuildBufferWithLengthPrefix(new byte[0]);
            // 应答无法解析时最多重试一次；通信超时直接返回失败。
            const int readModelAttempts = 2;
            // Two attempts: a reply that cannot be parsed is retried once after a 25 ms pause,
            // while a communication timeout returns at once without a retry.
            for (var attempt = 0; attempt < readModelAttempts; attempt++)
            {
                if (!Twoway(expectedTxCanId, txPayload, expectedRxCanId, ReplyTimeoutMs, out var rxPayload))
                {
                    return false;
                }

                if (TryParseReadDriverModelResponse(rxPayload, out month, out year, out productionOrder, out serialNumber, out modelAscii))
                {
                    return true;
                }

                if (attempt == 0)
                {
                    Thread.Sleep(25);
                }
            }

            month = 0;
            year = 0;
            productionOrder = 0;
            serialNumber = 0;
            modelAscii = null;
            return false;
        }

        /// <summary>把两步操作的应答状态格式化为文字。</summary>
        public static string FormatDriverAsyncStatus(byte status) => DriverExecutionStatus.Format(status);

        /// <summary>恢复出厂设置（应答：0 成功、1 正在执行）。</summary>
        public bool DriverFactoryReset(int driveIndex, out byte lastStatus)
        {
            return DriverFactoryReset(RequireAssignedNode(driveIndex), out lastStatus);
        }

        /// <summary>恢复出厂设置（直接指定 NodeId；应答 <c>0</c> 成功、<c>1</c> 正在执行）。</summary>
        public bool DriverFactoryReset(byte targetNodeId, out byte lastStatus)
        {
            // Uses the default step-one body of a single 0x01 byte.
            return RunDriverAsyncTwoStepCommand(0x01A9, targetNodeId, out lastStatus);
        }

        /// <summary>参数保存 EEPROM（应答：0 成功、1 正在执行）。</summary>
        public bool DriverParamSaveToEeprom(int driveIndex, out byte lastStatus)
        {
            return DriverParamSaveToEeprom(RequireAssignedNode(driveIndex), out lastStatus);
        }

        /// <summary>参数保存 EEPROM（直接指定 NodeId）。</summary>
        public bool DriverParamSaveToEeprom(byte targetNodeId, out byte lastStatus)
        {
            return RunDriverAsyncTwoStepCommand(0x01AA, targetNodeId, out lastStatus);
        }

        public Task<Tuple<bool, byte>> DriverFactoryResetAsync(int driveIndex, CancellationToken cancellationToken = default)
        {
            // The token only keeps the task from starting; once running, the operation continues
            // until it completes or times out. Arguments are evaluated left to right, so s already
            // holds the final status when the tuple is built.
            return Task.Run(() => Tuple.Create(DriverFactoryReset(driveIndex, out var s), s), cancellationToken);
        }

        public Task<Tuple<bool, byte>> DriverParamSaveToEepromAsync(int driveIndex, CancellationToken cancellationToken = default)
        {
            return Task.Run(() => Tuple.Create(DriverParamSaveToEeprom(driveIndex, out var s), s), cancellationToken);
        }

        private bool RunDriverAsyncTwoStepCommand(ushort requestFunc, byte targetNodeId, out byte lastStatus)
        {
            // Supplies the minimal step-one body, just the 0x01 start byte.
            return RunDriverAsyncTwoStepCommand(requestFunc, targetNodeId, new[] { (byte)0x01 }, out lastStatus);
        }

        private bool RunDriverAsyncTwoStepCommand(ushort requestFunc, byte targetNodeId, byte[] step1PayloadBody, out byte lastStatus)
        {
            // lastStatus is 0xFF for communication or parse failures and 0xFE when time runs out
            // while the device still reports 1.
            lastStatus = 0xFF;
            // The first body byte must be 0x01 because it marks the start request; the follow-up
            // queries send 0x02.
            if (step1PayloadBody == null || step1PayloadBody.Length < 1 || step1PayloadBody[0] != 0x01)
            {
                throw new ArgumentException(Ican.T("ICAN.Host.Err.Step1PayloadFirstByte"), nameof(step1PayloadBody));
            }

            var expectedTxCanId = NodeProtocolIds.BuildCanId(requestFunc, targetNodeId);
            var expectedRxCanId = NodeProtocolIds.BuildResponseCanId(requestFunc, targetNodeId);

            var tx1 = NodeProtocolPayload.BuildBufferWithLengthPrefix(step1PayloadBody);
            var tx2 = NodeProtocolPayload.BuildBufferWithLengthPrefix(new[] { (byte)0x02 });

            var step = 1;
            // The total budget comes from DriverAsyncCommandTimeoutMs, while each request inside
            // it still waits up to ReplyTimeoutMs.
            var totalDeadline = DateTime.Now.AddMilliseconds(DriverAsyncCommandTimeoutMs);

            while (DateTime.Now < totalDeadline)
            {
                lastStatus = 0xFF;
                // Only the first round starts the operation; every later round sends the 0x02
                // progress query.
                var ul = step == 1 ? tx1 : tx2;
                if (!Twoway(expectedTxCanId, ul, expectedRxCanId, ReplyTimeoutMs, out var rx))
                {
                    return false;
                }

                if (!DriverExecutionStatus.TryParseFirstByteFromLengthPrefixedFrame(rx, out lastStatus))
                {
                    return false;
                }

                if (lastStatus == 0x00)
                {
                    return true;
                }

                // Any status other than 0 or 1 ends the call with that status. A 1 keeps polling
                // only if another 50 ms wait still fits: with a 5000 ms budget and a reply of 1 at
                // 4960 ms, 4960 + 50 ≥ 5000, so the call returns false with 0xFE.
                if (lastStatus != 0x01 || DateTime.Now.AddMilliseconds(DriverAsyncCommandPollIntervalMs) >= totalDeadline)
                {
                    if (lastStatus == 0x01)
                    {
                        lastStatus = 0xFE;
                    }

                    return false;
                }

                step = 2;
                Thread.Sleep(DriverAsyncCommandPollIntervalMs);
            }

            // Reached when the deadline has passed at the loop check, for example after a slow
            // reply and the sleep used up the budget.
            lastStatus = 0xFE;
            return false;
        }

        /// <summary>波形控制（0x01A6）：载荷原样加长度前缀发送；无载荷时发送空载荷。应答首字节 {@code 0} 为成功。</summary>
        public bool WaveformControl01A6(int driveIndex, byte[] payloadAfterLength)
        {
            return WaveformControl01A6(RequireAssignedNode(driveIndex), payloadAfterLength);
        }

        /// <summary>波形控制（直接指定 NodeId）。</summary>
        public bool WaveformControl01A6(byte targetNodeId, byte[] payloadAfterLength)
        {
            // A null payload becomes an empty body, so the request carries only the length prefix.
            if (payloadAfterLength == null)
            {
                payloadAfterLength = new byte[] { };
            }

            var expectedTxCanId = NodeProtocolIds.BuildCanId(0x01A6, targetNodeId);
            var expectedRxCanId = NodeProtocolIds.BuildResponseCanId(0x01A6, targetNodeId);
            var txPayload = NodeProtocolPayload.BuildBufferWithLengthPrefix(payloadAfterLength);

            if (!Twoway(expectedTxCanId, txPayload, expectedRxCanId, ReplyTimeoutMs, out var rxPayload))
            {
                return false;
            }

            // Success needs at least one data byte and a first byte of 0.
            return TryParseSimpleAckFirstByteOk(rxPayload);
        }

        /// <summary>波形采集配置（0x01A7）：载荷原样加长度前缀发送。应答首字节 {@code 0} 为成功。</summary>
        public bool WaveformCapture01A7(int driveIndex, byte[] payloadAfterLength)
        {
            return WaveformCapture01A7(RequireAssignedNode(driveIndex), payloadAfterLength);
        }

        /// <summary>波形采集配置（直接指定 NodeId）。</summary>
        public bool WaveformCapture01A7(byte targetNodeId, byte[] payloadAfterLength)
        {
            if (payloadAfterLength == null)
            {
                payloadAfterLength = new byte[] { };
            }

            // Shares function 0x01A7 with WaveformTransferPoll; the poll sends an empty body and
            // reads waveform data from the reply instead of an acknowledgement.
            var expectedTxCanId = NodeProtocolIds.BuildCanId(0x01A7, targetNodeId);
            var expectedRxCanId = NodeProtocolIds.BuildResponseCanId(0x01A7, targetNodeId);
            var txPayload = NodeProtocolPayload.BuildBufferWithLengthPrefix(payloadAfterLength);

            if (!Twoway(expectedTxCanId, txPayload, expectedRxCanId, ReplyTimeoutMs, out var rxPayload))
            {
                return false;
            }

            return TryParseSimpleAckFirstByteOk(rxPayload);
        }

        /// <summary>波形触发条件设置（0x01A8）。应答首字节 {@code 0} 为成功。</summary>
        public bool WaveformSetTrigger(int driveIndex, byte[] triggerCondition)
        {
            return WaveformSetTrigger(RequireAssignedNode(driveIndex), triggerCondition);
        }

        /// <summary>波形触发条件设置（直接指定 NodeId）。</summary>
        public bool WaveformSetTrigger(byte targetNodeId, byte[] triggerCondition)
        {
            var expectedTxCanId = NodeProtocolIds.BuildCanId(0x01A8, targetNodeId);
            var expectedRxCanId = NodeProtocolIds.BuildResponseCanId(0x01A8, targetNodeId);
            // The trigger request is built by a dedicated helper rather than the plain
            // length-prefix wrapper used by the other waveform requests.
            var txPayload = NodeProtocolPayload.BuildWaveformSetTriggerRequest(triggerCondition);

            if (!Twoway(expectedTxCanId, txPayload, expectedRxCanId, ReplyTimeoutMs, out var rxPayload))
            {
                return false;
            }

            return TryParseSimpleAckFirstByteOk(rxPayload);
        }

        /// <summary>波形传送轮询（0x01A7，空载荷）；成功时返回应答中的波形数据。</summary>
        public bool WaveformTransferPoll(int driveIndex, out byte[] waveformPayloadAfterLength)
        {
            return WaveformTransferPoll(RequireAssignedNode(driveIndex), out waveformPayloadAfterLength);
        }

        /// <summary>波形传送轮询（直接指定 NodeId）。</summary>
        public bool WaveformTransferPoll(byte targetNodeId, out byte[] waveformPayloadAfterLength)
        {
            waveformPayloadAfterLength = null;
            var expectedTxCanId = NodeProtocolIds.BuildCanId(0x01A7, targetNodeId);
            var expectedRxCanId = NodeProtocolIds.BuildResponseCanId(0x01A7, targetNodeId);
            var txPayload = NodeProtocolPayload.BuildBufferWithLengthPrefix(new byte[] { });

            // Waits WaveformPollTimeoutMs, 2000 ms by default, instead of ReplyTimeoutMs for the
            // waveform reply.
            if (!Twoway(expectedTxCanId, txPayload, expectedRxCanId, WaveformPollTimeoutMs, out var rxPayload))
            {
                return false;
            }

            // waveformPayloadAfterLength stays null when the exchange fails before parsing.
            return NodeProtocolPayload.TryGetWaveform02A7PayloadBytes(rxPayload, out waveformPayloadAfterLength);
        }

        /// <summary>
        /// Shared path for single-reply commands: wraps the body with a length prefix, sends it to
        /// the node's request ID and accepts only a reply whose first data byte is 0; a null body
        /// is sent as empty.
        /// </summary>
        private bool TwowayControlAck(ushort func, byte node, byte[] body)
        {
            if (body == null)
            {
                body = new byte[0];
            }

            var expectedTxCanId = NodeProtocolIds.BuildCanId(func, node);
            var expectedRxCanId = NodeProtocolIds.BuildResponseCanId(func, node);
            var txPayload = NodeProtocolPayload.BuildBufferWithLengthPrefix(body);

            if (!Twoway(expectedTxCanId, txPayload, expectedRxCanId, ReplyTimeoutMs, out var rxPayload))
            {
                return false;
            }

            return TryParseSimpleAckFirstByteOk(rxPayload);
        }

        /// <summary>
        /// Same start-then-poll scheme as RunDriverAsyncTwoStepCommand, but the first request
        /// carries enable and mode, and the total budget comes from the caller.
        /// </summary>
        private bool TwowayOtherModeControlAck(byte targetNodeId, byte enable, ushort controlMode, int totalOperationTimeoutMs, out byte lastStatus)
        {
            lastStatus = 0xFF;
            // A budget below 1 ms is raised to 1 ms, so the loop can still send the start request
            // rather than returning without any traffic.
            if (totalOperationTimeoutMs < 1)
            {
                totalOperationTimeoutMs = 1;
            }

            var expectedTxCanId = NodeProtocolIds.BuildCanId(0x0113, targetNodeId);
            var expectedRxCanId = NodeProtocolIds.BuildResponseCanId(0x0113, targetNodeId);
            var txPayload1 = NodeProtocolPayload.BuildBufferWithLengthPrefix(
                NodeProtocolPayload.BuildBodyOtherModeControl(1, enable, controlMode));
            var txPayload2 = NodeProtocolPayload.BuildBufferWithLengthPrefix(
                NodeProtocolPayload.BuildBodyOtherModeControlQueryProgress());

            var step = 1;
            var totalDeadline = DateTime.Now.AddMilliseconds(totalOperationTimeoutMs);

            while (DateTime.Now < totalDeadline)
            {
                lastStatus = 0xFF;
                var ul = step == 1 ? txPayload1 : txPayload2;
                if (!Twoway(expectedTxCanId, ul, expectedRxCanId, ReplyTimeoutMs, out var rxPayload))
                {
                    return false;
                }

                if (!DriverExecutionStatus.TryParseFirstByteFromLengthPrefixedFrame(rxPayload, out lastStatus))
                {
                    return false;
                }

                if (lastStatus == 0x00)
                {
                    return true;
                }

                // Same terminal rules as the generic two-step loop: 0 succeeds, other values
                // besides 1 fail as reported, and a 1 that leaves no room for another poll becomes
                // 0xFE.
                if (lastStatus != 0x01
                    || DateTime.Now.AddMilliseconds(DriverAsyncCommandPollIntervalMs) >= totalDeadline)
                {
                    if (lastStatus == 0x01)
                    {
                        lastStatus = 0xFE;
                    }

                    return false;
                }

                step = 2;
                Thread.Sleep(DriverAsyncCommandPollIntervalMs);
            }

            lastStatus = 0xFE;
            return false;
        }

        /// <summary>
        /// Copies the unwrapped payload into a new array; fewer than 15 bytes fails.
        /// </summary>
        private static bool TryParseReadStatus1Response(byte[] data64, out byte[] statusPayload)
        {
            statusPayload = null;
            if (!NodeProtocolPayload.TryGetPayloadAfterLength(data64, out var data) || data.Length < 15)
            {
                return false;
            }

            statusPayload = new byte[data.Length];
            Buffer.BlockCopy(data, 0, statusPayload, 0, data.Length);
            return true;
        }

        private static bool TryParseReadVersionResponse(byte[] data64, out byte[] versionPayload)
        {
            versionPayload = null;
            if (!NodeProtocolPayload.TryGetPayloadAfterLength(data64, out var data) || data.Length < ReadVersionMinPayloadBytes)
            {
                return false;
            }

            versionPayload = new byte[data.Length];
            Buffer.BlockCopy(data, 0, versionPayload, 0, data.Length);
            return true;
        }

        /// <summary>
        /// Layout after the length: month, year, production order in bytes 2–3, serial number in
        /// bytes 4–5, then the model text; BitConverter reads the two ushorts in the host's byte
        /// order.
        /// </summary>
        private static bool TryParseReadDriverModelResponse(byte[] data64, out byte month, out byte year,
            out ushort productionOrder, out ushort serialNumber, out string modelAscii)
        {
            month = 0;
            year = 0;
            productionOrder = 0;
            serialNumber = 0;
            modelAscii = null;
            if (!NodeProtocolPayload.TryGetPayloadAfterLength(data64, out var data) || data.Length < 6)
            {
                return false;
            }

            month = data[0];
            year = data[1];
            productionOrder = BitConverter.ToUInt16(data, 2);
            serialNumber = BitConverter.ToUInt16(data, 4);
            // Model text is capped at 24 bytes: a 20-byte payload gives 14 characters and a
            // 40-byte payload still gives 24; trailing NULs and spaces are trimmed, and exactly 6
            // bytes yields an empty string.
            var modelLen = data.Length - 6;
            if (modelLen > 24)
            {
                modelLen = 24;
            }

            modelAscii = modelLen > 0 ? Encoding.ASCII.GetString(data, 6, modelLen).TrimEnd('\0', ' ') : string.Empty;
            return true;
        }

        public bool Upgrade(int driveIndex, byte[] firmware)
        {
            return Upgrade(driveIndex, firmware, null, CancellationToken.None, out _);
        }

        public bool Upgrade(int driveIndex, byte[] firmware, IProgress<FirmwareUpgradeProgress> progress, CancellationToken cancellationToken)
        {
            return Upgrade(driveIndex, firmware, progress, cancellationToken, out _);
        }

        public bool Upgrade(int driveIndex, byte[] firmware, IProgress<FirmwareUpgradeProgress> progress, CancellationToken cancellationToken, out string failureReason)
        {
            RequireAssignedNode(driveIndex);
            return UpgradeFirmware(firmware, progress, cancellationToken, out failureReason);
        }

        public bool Upgrade(byte targetNodeId, byte[] firmware)
        {
            return UpgradeFirmware(firmware, null, CancellationToken.None, out _);
        }

        public bool Upgrade(byte targetNodeId, byte[] firmware, IProgress<FirmwareUpgradeProgress> progress, CancellationToken cancellationToken)
        {
            return UpgradeFirmware(firmware, progress, cancellationToken, out _);
        }

        public bool Upgrade(byte targetNodeId, byte[] firmware, IProgress<FirmwareUpgradeProgress> progress, CancellationToken cancellationToken, out string failureReason)
        {
            return UpgradeFirmware(firmware, progress, cancellationToken, out failureReason);
        }

        /// <param name="firmware">完整固件文件（原始字节）。</param>
        /// <param name="progress">进度回调（可为 null）。</param>
        /// <param name="failureReason">失败时填入具体原因（供 UI 展示）。</param>
        private bool UpgradeFirmware(
            byte[] firmware,
            IProgress<FirmwareUpgradeProgress> progress,
            CancellationToken cancellationToken,
            out string failureReason)
        {
            // failureReason stays null on success and holds a localized text on every false
            // return; cancellation throws OperationCanceledException instead of returning false.
            failureReason = null;
            if (firmware == null || firmware.Length == 0)
            {
                failureReason = Ican.T("ICAN.Host.Firmware.EmptyFile");
                return false;
            }

            cancellationToken.ThrowIfCancellationRequested();

            const byte motherNodeId = 0xFF;
            const byte deviceNodeId = 0x01;
            var step1ExpectedTx = NodeProtocolIds.BuildCanId(0x01B1, motherNodeId);
            var step1ExpectedRx = NodeProtocolIds.BuildResponseCanId(0x01B1, deviceNodeId);
            var step1TxPayload = NodeProtocolPayload.BuildBufferWithLengthPrefix(new byte[0]);

            // The erase request is first transmitted once without waiting; the loop below then
            // resends the same request through Twoway until the device acknowledges with 0 or
            // three seconds pass.
            if (!analyzer.Transmit(step1ExpectedTx, step1TxPayload))
            {
                failureReason = Ican.F("ICAN.Host.Firmware.EraseSendFailFmt", step1ExpectedTx);
                return false;
            }

            var step1Deadline = DateTime.Now.AddMilliseconds(3000);
            var step1OkSeen = false;
            while (DateTime.Now < step1Deadline)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // A timeout or non-zero reply just leads to another attempt after a 50 ms pause;
                // each attempt can take up to ReplyTimeoutMs, so the last one may end after the
                // three-second deadline.
                if (Twoway(step1ExpectedTx, step1TxPayload, step1ExpectedRx, ReplyTimeoutMs, out var step1Rx)
                    && TryParseSimpleAckFirstByteOk(step1Rx))
                {
                    step1OkSeen = true;
                    break;
                }

                Thread.Sleep(DriverAsyncCommandPollIntervalMs);
            }

            if (!step1OkSeen)
            {
                failureReason = Ican.F("ICAN.Host.Firmware.EraseIncompleteFmt", deviceNodeId, step1ExpectedRx);
                return false;
            }

            var total = (long)firmware.Length;
            // Progress starts at 0 of the total bytes before any data packet is sent.
            progress?.Report(new FirmwareUpgradeProgress(0, total));

            var step2ExpectedTx = NodeProtocolIds.BuildCanId(0x01B2, motherNodeId);
            var step2ExpectedRx = NodeProtocolIds.BuildResponseCanId(0x01B2, deviceNodeId);

            const int pktMax = 59;
            // Firmware is cut into packets of at most 59 bytes, rounded up: 1000 bytes give (1000
            // + 58) / 59 = 17 packets, the last holding 56 bytes.
            var packageCount = (firmware.Length + pktMax - 1) / pktMax;
            // Packet numbers travel as ushort, so more than 65535 packets, over 3,866,565 bytes,
            // is refused before any data is sent.
            if (packageCount > ushort.MaxValue)
            {
                failureReason = Ican.T("ICAN.Host.Firmware.TooLong");
                return false;
            }

            for (var k = 0; k < packageCount; k++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var offset = k * pktMax;
                var seg = Math.Min(pktMax, firmware.Length - offset);
                var dataChunk = new byte[seg];
                Buffer.BlockCopy(firmware, offset, dataChunk, 0, seg);
                // Packet numbers are 1-based: the first chunk is sent as 1 of packageCount.
                var payload = NodeProtocolPayload.BuildFirmwareUpgradeDataField((ushort)(k + 1), (ushort)packageCount, dataChunk);

                // Each packet waits a fixed 5000 ms for its acknowledgement; one missing reply
                // aborts the whole upgrade without a resend.
                if (!Twoway(step2ExpectedTx, payload, step2ExpectedRx, 5000, out var rx))
                {
                    failureReason = Ican.F("ICAN.Host.Firmware.PacketTimeoutFmt", k + 1, packageCount, 5000, step2ExpectedTx, step2ExpectedRx);
                    return false;
                }

                if (!TryParseFirmwareUpgradeAckOk(rx))
                {
                    failureReason = DescribeFirmwareUpgradeAckFailure(rx, k + 1, packageCount);
                    return false;
                }

                // Reports the bytes sent so far: after packet 17 of a 1000-byte image, 16 × 59 +
                // 56 = 1000.
                progress?.Report(new FirmwareUpgradeProgress(offset + seg, total));
            }

            return true;
        }

        /// <summary>
        /// Reply layout used for the message: current packet in bytes 0–1 and total in bytes 2–3,
        /// both little-endian, and status in byte 4; fewer than 5 bytes gets its own message.
        /// </summary>
        private static string DescribeFirmwareUpgradeAckFailure(byte[] data64, int packageOneBased, int totalPackages)
        {
            if (!NodeProtocolPayload.TryGetPayloadAfterLength(data64, out var data) || data.Length < 5)
            {
                return Ican.F("ICAN.Host.Firmware.AckPayloadTooShortFmt", packageOneBased, totalPackages);
            }

            ushort cur = (ushort)(data[0] | (data[1] << 8));
            ushort tot = (ushort)(data[2] | (data[3] << 8));
            byte status = data[4];
            return Ican.F("ICAN.Host.Firmware.AckNotSuccessFmt", packageOneBased, totalPackages, status, cur, tot);
        }

        /// <summary>
        /// The length-prefixed payload must unwrap and its first byte must be 0; any further bytes
        /// are ignored.
        /// </summary>
        private static bool TryParseSimpleAckFirstByteOk(byte[] data64)
        {
            if (!NodeProtocolPayload.TryGetPayloadAfterLength(data64, out var data) || data.Length < 1)
            {
                return false;
            }

            return data[0] == 0x00;
        }

        /// <summary>
        /// Only the status in byte 4 decides success; the echoed packet numbers are not compared
        /// with the packet that was sent.
        /// </summary>
        private static bool TryParseFirmwareUpgradeAckOk(byte[] data64)
        {
            if (!NodeProtocolPayload.TryGetPayloadAfterLength(data64, out var data) || data.Length < 5)
            {
                return false;
            }

            return data[4] == 0x00;
        }

        // ---------------------------------------------------------------------
        // 槽位与双向通讯（请求-响应）
        // ---------------------------------------------------------------------

        private DriveSlot GetOrCreateSlot(int driveIndex)
        {
            // Creates an empty slot with no node on first use, so callers that read slot.Infos
            // never receive null.
            if (!driveSlots.TryGetValue(driveIndex, out var slot))
            {
                slot = new DriveSlot();
                driveSlots[driveIndex] = slot;
            }

            return slot;
        }

        /// <summary>
        /// Every slot-index overload resolves its node here, so an unknown slot or one without a
        /// node throws InvalidOperationException before any frame is sent.
        /// </summary>
        private byte RequireAssignedNode(int driveIndex)
        {
            if (!driveSlots.TryGetValue(driveIndex, out var slot) || !slot.AssignedNodeId.HasValue)
            {
                throw new InvalidOperationException(Ican.T("ICAN.Host.Err.NodeNotAssigned"));
            }

            return slot.AssignedNodeId.Value;
        }

        /// <summary>
        /// Copies the key fields and DataLength and deep-copies every buffer, so slot tables and
        /// the template never share arrays; the result is a plain DataInfo even when the source is
        /// a derived type.
        /// </summary>
        private static DataInfo CloneDataInfo(DataInfo src)
        {
            if (src == null)
            {
                throw new ArgumentNullException(nameof(src));
            }

            return new DataInfo
            {
                Index = src.Index,
                SubIndex = src.SubIndex,
                DataLength = src.DataLength,
                BufValue = CloneByteArray(src.BufValue),
                BufMinValue = CloneByteArray(src.BufMinValue),
                BufMaxValue = CloneByteArray(src.BufMaxValue),
                BufDefValue = CloneByteArray(src.BufDefValue),
                BufAttribute = CloneByteArray(src.BufAttribute)
            };
        }

        /// <summary>
        /// Null stays null and an empty array becomes a new empty array, keeping "no value"
        /// distinct from "zero-length value".
        /// </summary>
        private static byte[] CloneByteArray(byte[] src)
        {
            if (src == null || src.Length == 0)
            {
                return src == null ? null : new byte[0];
            }

            var copy = new byte[src.Length];
            Array.Copy(src, copy, src.Length);
            return copy;
        }

        /// <summary>
        /// A per-reply-ID lock serializes whole exchanges that expect the same reply ID, while
        /// replyLock guards the shared collections only for short sections, so OnFrameCollected is
        /// never blocked for the length of a wait.
        /// </summary>
        private bool Twoway(uint txCanId, byte[] txPayload64, uint expectedRxCanId, int timeoutMs, out byte[] rxCopy)
        {
            rxCopy = null;

            // Taken outside replyLock because it is held for the whole exchange including the
            // wait; exchanges for different reply IDs can run in parallel.
            var matchLock = LockObjectForExpectedRx(expectedRxCanId);
            lock (matchLock)
            {
                SemaphoreSlim gate;
                lock (replyLock)
                {
                    if (!rxGates.TryGetValue(expectedRxCanId, out gate))
                    {
                        // Maximum count 1: at most one pending signal per reply ID.
                        gate = new SemaphoreSlim(0, 1);
                        rxGates[expectedRxCanId] = gate;
                    }

                    // 清除上一次会话可能遗留的信号，避免误把旧应答当作本次应答。
                    while (gate.CurrentCount > 0)
                    {
                        gate.Wait(0);
                    }

                    // Registration happens before transmitting, so a reply that arrives before
                    // Transmit returns is still captured.
                    rxPayloads.Remove(expectedRxCanId);
                    pendingExpectedRxIds.Add(expectedRxCanId);
                }

                if (!analyzer.Transmit(txCanId, txPayload64))
                {
                    lock (replyLock)
                    {
                        // After a failed transmit the ID is unregistered at once, so later frames
                        // with it are ignored instead of being stored with no waiter.
                        pendingExpectedRxIds.Remove(expectedRxCanId);
                        rxPayloads.Remove(expectedRxCanId);
                    }

                    return false;
                }

                // Blocks up to timeoutMs; OnFrameCollected releases the gate only after it has
                // stored the payload.
                var signaled = gate.Wait(timeoutMs);

                byte[] payload;
                lock (replyLock)
                {
                    // Unregistering and taking the payload under one lock means a frame arriving
                    // after this point is dropped rather than left for the next exchange.
                    pendingExpectedRxIds.Remove(expectedRxCanId);
                    rxPayloads.TryGetValue(expectedRxCanId, out payload);
                    rxPayloads.Remove(expectedRxCanId);
                }

                // A release without a stored payload, or a stored null frame, is treated like a
                // timeout.
                if (!signaled || payload == null)
                {
                    return false;
                }

                // The caller gets its own copy of the payload taken out of the dictionary.
                rxCopy = (byte[])payload.Clone();
                return true;
            }
        }

        /// <summary>
        /// Lock objects are created on demand and never removed, one per distinct reply ID, so
        /// every call for the same ID gets the same monitor.
        /// </summary>
        private object LockObjectForExpectedRx(uint expectedRxCanId)
        {
            lock (replyLock)
            {
                if (!twowayLocksByExpectedRx.TryGetValue(expectedRxCanId, out var obj))
                {
                    obj = new object();
                    twowayLocksByExpectedRx[expectedRxCanId] = obj;
                }

                return obj;
            }
        }

        private void OnFrameCollected(uint canId, byte[] data64)
        {
            // 统一用逻辑 Id 比较。
            var logicalId = CanIdEncoding.ToLogicalId(canId);

            SemaphoreSlim gate;
            lock (replyLock)
            {
                // 只在确实在等该 RX Id 时处理；其余帧忽略。
                if (!pendingExpectedRxIds.Contains(logicalId))
                {
                    return;
                }

                // A newer matching frame replaces one not yet consumed; the data is copied so
                // later changes to the analyzer's array do not affect it.
                rxPayloads[logicalId] = data64 != null ? (byte[])data64.Clone() : null;
                // Twoway creates the gate before registering the ID, so a pending ID normally has
                // one; this check only guards the lookup.
                if (!rxGates.TryGetValue(logicalId, out gate))
                {
                    return;
                }
            }

            try
            {
                // Released outside replyLock. With maximum count 1, a second frame before the
                // waiter wakes makes Release throw SemaphoreFullException, which the empty catch
                // absorbs; the stored payload is then the later frame.
                gate.Release();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Expects one 3-byte record per requested item in request order: index, sub-index, status.
        /// A batch of 10 needs exactly 30 bytes, and any other length rejects the whole batch
        /// without looking at records.
        /// </summary>
        private bool ParseWriteParamResponse(byte[] data64, IEnumerable<DataInfo> requested, ParameterIoDiagnostics diagnostics)
        {
            if (!NodeProtocolPayload.TryGetPayloadAfterLength(data64, out var data) || data.Length < 1)
            {
                diagnostics?.AddLine(Ican.T("ICAN.Host.Param.WriteRespNoPayload"));
                return false;
            }

            var requestedList = requested as IList<DataInfo> ?? requested.ToList();
            var n = requestedList.Count;
            if (data.Length != 3 * n)
            {
                diagnostics?.AddLine(Ican.F("ICAN.Host.Param.WriteRespLenMismatchFmt", data.Length, n, 3 * n));
                return false;
            }

            var overallOk = true;
            var off = 0;
            for (var i = 0; i < n; i++)
            {
                var req = requestedList[i];
                var idx = data[off++];
                var sub = data[off++];
                var status = data[off++];
                // A record whose pair does not match its position skips the status check but does
                // not stop the loop, so every record gets its own diagnostic.
                if (idx != req.Index || sub != req.SubIndex)
                {
                    diagnostics?.AddLine(Ican.F("ICAN.Host.Param.WriteRespIndexMismatchFmt", i + 1, idx, sub, req.Index, req.SubIndex));
                    overallOk = false;
                    continue;
                }

                // Any non-zero status marks that item as rejected; the status value is logged but
                // not interpreted.
                if (status != 0x00)
                {
                    diagnostics?.AddLine(Ican.F("ICAN.Host.Param.WriteItemFailFmt", req.Index, req.SubIndex, status));
                    overallOk = false;
                }
            }

            return overallOk;
        }

        private bool ParseReadParamResponse(
            byte[] data64,
            Dictionary<(byte index, byte subIndex), DataInfo> targetInfos,
            ParameterReadMergeDestination destination,
            IList<DataInfo> batch,
            ParameterIoDiagnostics diagnostics)
        {
            // Each reply group is 6 bytes: index, sub-index, then a 4-byte value, so a batch of 10
            // expects 60 bytes. Mismatches are logged and fail the batch, yet every group whose
            // pair was requested is still merged.
            if (!NodeProtocolPayload.TryGetPayloadAfterLength(data64, out var data) || data.Length < 1)
            {
                diagnostics?.AddLine(Ican.T("ICAN.Host.Param.ReadRespNoPayload"));
                return false;
            }

            // An empty batch accepts any non-empty payload without inspecting it.
            if (batch == null || batch.Count == 0)
            {
                return true;
            }

            // A length not divisible by 6 rejects the whole reply before anything is merged.
            if (data.Length % 6 != 0)
            {
                diagnostics?.AddLine(Ican.F("ICAN.Host.Param.ReadRespNotMultipleOf6Fmt", data.Length));
                return false;
            }

            var reqSet = new HashSet<(byte index, byte subIndex)>();
            foreach (var r in batch)
            {
                if (r == null)
                {
                    continue;
                }

                reqSet.Add((r.Index, r.SubIndex));
            }

            var groups = data.Length / 6;
            // This flag records that a problem was found; the method returns its negation.
            var overallOk = false;
            // A group count different from the batch size is logged, and parsing continues with
            // the groups received.
            if (groups != batch.Count)
            {
                diagnostics?.AddLine(Ican.F("ICAN.Host.Param.ReadRespGroupCountFmt", batch.Count, groups, data.Length));
                overallOk = true;
            }

            var seen = new HashSet<(byte index, byte subIndex)>();
            for (var k = 0; k < groups; k++)
            {
                var off = k * 6;
                var idx = data[off];
                var sub = data[off + 1];
                // Pairs that were not requested are skipped and never merged.
                if (!reqSet.Contains((idx, sub)))
                {
                    diagnostics?.AddLine(Ican.F("ICAN.Host.Param.ReadRespUnknownGroupFmt", k + 1, idx, sub));
                    overallOk = true;
                    continue;
                }

                // A duplicate is logged yet still merged, so the later group's value overwrites
                // the earlier one.
                if (seen.Contains((idx, sub)))
                {
                    diagnostics?.AddLine(Ican.F("ICAN.Host.Param.ReadRespDuplicateFmt", idx, sub));
                    overallOk = true;
                }
                else
                {
                    seen.Add((idx, sub));
                }

                // Order is checked only for positions that exist in the batch; a reordered reply
                // is logged, but each value still goes to its own (index, sub-index) key.
                if (k < batch.Count)
                {
                    var req = batch[k];
                    if (req != null && (idx != req.Index || sub != req.SubIndex))
                    {
                        diagnostics?.AddLine(Ican.F("ICAN.Host.Param.ReadRespOrderMismatchFmt", k + 1, idx, sub, req.Index, req.SubIndex));
                        overallOk = true;
                    }
                }

                // A fresh 4-byte array per group, so no two DataInfo objects share a buffer.
                var u32 = new byte[4];
                Array.Copy(data, off + 2, u32, 0, 4);

                if (targetInfos != null && targetInfos.TryGetValue((idx, sub), out var mergeInfo))
                {
                    switch (destination)
                    {
                        case ParameterReadMergeDestination.Value:
                            mergeInfo.BufValue = u32;
                            break;
                        case ParameterReadMergeDestination.Default:
                            mergeInfo.BufDefValue = u32;
                            break;
                        case ParameterReadMergeDestination.Min:
                            mergeInfo.BufMinValue = u32;
                            break;
                        case ParameterReadMergeDestination.Max:
                            mergeInfo.BufMaxValue = u32;
                            break;
                        case ParameterReadMergeDestination.Attribute:
                            mergeInfo.BufAttribute = u32;
                            break;
                    }

                    // Catalog rows get a callback naming the merged destination after the field
                    // has been set.
                    if (mergeInfo is ParameterCatalogRow catalogRow)
                    {
                        catalogRow.OnDriverReadMerged(destination);
                    }
                }
                else if (targetInfos != null)
                {
                    diagnostics?.AddLine(Ican.F("ICAN.Host.Param.ReadRespMergeNotFoundFmt", idx, sub));
                    overallOk = true;
                }
            }

            // Every requested pair that never appeared in the reply is logged and fails the batch.
            foreach (var req in batch)
            {
                if (req == null)
                {
                    continue;
                }

                if (!seen.Contains((req.Index, req.SubIndex)))
                {
                    diagnostics?.AddLine(Ican.F("ICAN.Host.Param.ReadRespMissingInBatchFmt", req.Index, req.SubIndex));
                    overallOk = true;
                }
            }

            return !overallOk;
        }

        /// <summary>
        /// AssignedNodeId is null until AssignNode or PreseedDriveSlotFromDiscovery succeeds, and
        /// Infos maps (Index, SubIndex) to this slot's own DataInfo copies.
        /// </summary>
        private sealed class DriveSlot
        {
            public byte? AssignedNodeId { get; set; }

            public Dictionary<(byte index, byte subIndex), DataInfo> Infos { get; } = new Dictionary<(byte index, byte subIndex), DataInfo>();
        }
    }
}
