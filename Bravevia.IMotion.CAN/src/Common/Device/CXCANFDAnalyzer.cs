/*
 * Drives a ZCAN-style CAN FD adapter through ControlCANFD.dll: it opens a device by type and USB
 * index, writes FD baud settings through the device's property interface, then initialises and
 * starts one channel. Open and Close own two native handles, device then channel, and every
 * failure path releases whatever was already acquired. Transmit sends one 64-byte extended frame
 * with a retry loop. ReceiveFrames is polled by the caller; it drains a bounded batch, keeps only
 * extended data frames and hands them to the traffic recorder and the FrameCollected event. Device
 * details read after opening are cached so the summary text can be rebuilt for another language.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Bravevia.IMotion.CAN.Common.Device.CXCAN;
using Bravevia.IMotion.CAN.Localization;

namespace Bravevia.IMotion.CAN.Common.Device
{
    /// <summary>
    /// 珠海创芯 CAN FD — ControlCANFD.dll（ZCAN 设备 API），与同一 PC 上禾华盛 hcanbus 仅能选其一。
    /// </summary>
    public sealed class CXCANFDAnalyzer : ICANFDAnalyzer
    {
        /// <summary>
        /// A zero handle means that stage is not open; Open fills the device handle first and the
        /// channel handle second, and every failure path and Close set them back to zero.
        /// </summary>
        private IntPtr deviceHandle_ = IntPtr.Zero;
        private IntPtr channelHandle_ = IntPtr.Zero;
        /// <summary>
        /// Copy of the native property interface taken in Open; its SetValue delegate writes
        /// settings by path strings, "0/..." for channel 0 and "1/..." for channel 1, and returns 0
        /// on failure.
        /// </summary>
        private ControlCanFdNative.IProperty property_;
        /// <summary>
        /// Serialises ReceiveFrames so two pollers never read the native queue or share the receive
        /// buffer at the same time.
        /// </summary>
        private readonly object rxLock_ = new object();
        /// <summary>
        /// Upper bound on frames read in one poll; any larger backlog is left for the next call.
        /// </summary>
        private const int MaxReceiveBatch = 2000;

        /// <summary>
        /// Last successful device-info read, kept so RefreshLocalizedDeviceInfoSummary can rebuild
        /// the text without touching the device; null when closed or when the query failed.
        /// </summary>
        private ControlCanFdNative.ZCAN_DEVICE_INFO? lastDeviceInfo_;

        public byte Index { get; set; }

        /// <summary>ZCAN 设备类型 ID（如 USBCANFD-200U = 41）。</summary>
        public uint DeviceTypeId { get; set; }

        /// <summary>USB 上 ZCAN 设备索引（多台同型号时区分）。</summary>
        public byte UsbDeviceIndex { get; set; }

        /// <summary>ZCAN 通道号（非典型为 0，双通道卡可选 1）。</summary>
        public byte CanChannelIndex { get; set; }

        public bool IsOpen { get; private set; }

        public string SerialNumber { get; private set; }

        /// <summary>打开后查询设备信息（若可用）；关闭后清空。</summary>
        public string DeviceInfoSummary { get; private set; }

        /// <summary>枚举时预读的 ZCAN_DEVICE_INFO.str_hw_Type（英文 ASCII）。</summary>
        public string HardwareType { get; private set; }

        public string AnalyzerKindCaption => "珠海创芯 CAN FD（ControlCANFD.dll，ZCAN API）";

        public uint NomBaud { get; private set; }

        public uint DatBaud { get; private set; }

        public int Timeout { get; set; } = 1000;

        public bool SuppressTransmitErrorDialog { get; set; }

        public bool SupportUpgrade => true;

        /// <inheritdoc />
        public event Action<uint, byte[]> FrameCollected;

        /// <summary>可选录制器；由新建 MDI 窗口注入共享实例。新建后约 3 秒内不录制，避免与上一会话残留帧并窗 CSV。</summary>
        public CanTrafficRecorder TrafficRecorder { get; set; }

        public CXCANFDAnalyzer()
        {
        }

        private static void ShowError(string message)
        {
            MessageBox.Show(message, Ican.T("ICAN.Common.Msg.Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public bool Open(uint nomBaud, uint datBaud)
        {
            // Closing first releases handles from an earlier session and nulls SerialNumber, so a
            // reopen starts clean and the serial fallback at the end can apply.
            Close();

            // A zero type ID fails quietly, with no dialog and no native call.
            if (DeviceTypeId == 0)
                return false;

            deviceHandle_ = ControlCanFdNative.ZCAN_OpenDevice(DeviceTypeId, UsbDeviceIndex, 0);
            if (deviceHandle_ == IntPtr.Zero)
            {
                if (!SuppressTransmitErrorDialog)
                    ShowError(Ican.T("ICAN.Analyzer.Err.CxOpenDeviceFail"));
                return false;
            }

            IntPtr pIProperty = ControlCanFdNative.GetIProperty(deviceHandle_);
            if (pIProperty == IntPtr.Zero)
            {
                ControlCanFdNative.ZCAN_CloseDevice(deviceHandle_);
                deviceHandle_ = IntPtr.Zero;
                if (!SuppressTransmitErrorDialog)
                    ShowError(Ican.T("ICAN.Analyzer.Err.CxGetIPropertyFail"));
                return false;
            }

            // The interface is read into a managed struct so its SetValue delegate can be called
            // directly.
            property_ = (ControlCanFdNative.IProperty)Marshal.PtrToStructure(
                pIProperty, typeof(ControlCanFdNative.IProperty));

            // Baud properties are written on the device handle before the channel is initialised;
            // a failure here closes the device without showing a dialog.
            if (!TryApplyCanFdLinkProperties(nomBaud, datBaud))
            {
                ControlCanFdNative.ZCAN_CloseDevice(deviceHandle_);
                deviceHandle_ = IntPtr.Zero;
                return false;
            }

            var chCfg = new ControlCanFdNative.ZCAN_CHANNEL_INIT_CONFIG();
            chCfg.can_type = 1; // CAN FD（官方 ControlCAN.h 中 ZCAN_TYPE_CANFD=1）
            chCfg.canfd.mode = 0; // 正常模式；0 与梯形图 can/canfd 示例一致，勿误设为 listen-only
            chCfg.canfd.filter = 0; // 单滤波时官方推荐按此档位初始化后再设 canfd_filter_mode

            // The init config lives in unmanaged memory only for the InitCAN call and is freed in
            // every case, including when InitCAN fails.
            IntPtr pCfg = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(ControlCanFdNative.ZCAN_CHANNEL_INIT_CONFIG)));
            try
            {
                Marshal.StructureToPtr(chCfg, pCfg, false);
                channelHandle_ = ControlCanFdNative.ZCAN_InitCAN(deviceHandle_, CanChannelIndex, pCfg);
            }
            finally
            {
                Marshal.FreeHGlobal(pCfg);
            }

            if (channelHandle_ == IntPtr.Zero)
            {
                ControlCanFdNative.ZCAN_CloseDevice(deviceHandle_);
                deviceHandle_ = IntPtr.Zero;
                if (!SuppressTransmitErrorDialog)
                    ShowError(Ican.T("ICAN.Analyzer.Err.CxInitCanFail"));
                return false;
            }

            // StartCAN reports success as 1; any other result resets the channel and closes the
            // device before returning false.
            if (ControlCanFdNative.ZCAN_StartCAN(channelHandle_) != 1)
            {
                ControlCanFdNative.ZCAN_ResetCAN(channelHandle_);
                ControlCanFdNative.ZCAN_CloseDevice(deviceHandle_);
                channelHandle_ = IntPtr.Zero;
                deviceHandle_ = IntPtr.Zero;
                if (!SuppressTransmitErrorDialog)
                    ShowError(Ican.T("ICAN.Analyzer.Err.CxStartCanFail"));
                return false;
            }

            // 开启阶段不配置「本通道报文不经过滤波」：stk_set_rxfilter 文档中该档位仅对 STK 设备有效，
            // 珠海创芯 CANFD-200U（type 41）EndAll 即使返回 OK、再读属性也仍可能无符合滤波表之外的帧送达上层。
            // filter_clear → 按 ACK 门禁的硬件滤表 + 运行时软筛对齐官方多通道示例思路。
            TryClearChannelFilter();

            // State is set only after the channel has started, so IsOpen being true implies both
            // handles are non-zero.
            NomBaud = nomBaud;
            DatBaud = datBaud;
            IsOpen = true;

            TryReadDeviceInformation();

            // Fallback when the device reports no serial, e.g. type 41, USB index 0, channel 1
            // gives "USBCANFD-200U USB0 CH1".
            if (string.IsNullOrWhiteSpace(SerialNumber))
                SerialNumber = string.Format(
                    System.Globalization.CultureInfo.InvariantCulture,
                    "{0} USB{1} CH{2}",
                    FormatDeviceTypeShort(DeviceTypeId), UsbDeviceIndex, CanChannelIndex);

            return true;
        }

        /// <summary>
        /// Clears the cached info first, so a failed query leaves HardwareType, DeviceInfoSummary
        /// and the cache null; SerialNumber is changed only if the device returns one.
        /// </summary>
        private void TryReadDeviceInformation()
        {
            DeviceInfoSummary = null;
            lastDeviceInfo_ = null;
            HardwareType = null;

            if (deviceHandle_ == IntPtr.Zero)
                return;

            int infSize = Marshal.SizeOf(typeof(ControlCanFdNative.ZCAN_DEVICE_INFO));
            IntPtr buf = Marshal.AllocHGlobal(infSize);
            try
            {
                // The arrays are created at these lengths so the structure can be written into the
                // buffer as a zeroed input before the query.
                var emptyInfo = new ControlCanFdNative.ZCAN_DEVICE_INFO
                {
                    str_Serial_Num = new byte[20],
                    str_hw_Type = new byte[40],
                    reserved = new ushort[4],
                };
                Marshal.StructureToPtr(emptyInfo, buf, false);
                // The query reports success as 1; on any other value the method returns with the
                // fields still cleared.
                if (ControlCanFdNative.ZCAN_GetDeviceInf(deviceHandle_, buf) != 1)
                    return;

                var info = (ControlCanFdNative.ZCAN_DEVICE_INFO)Marshal.PtrToStructure(
                    buf, typeof(ControlCanFdNative.ZCAN_DEVICE_INFO));

                string hwTypeStr = SafeAscii(info.str_hw_Type);
                string serialStr = SafeAscii(info.str_Serial_Num);
                // Empty strings never overwrite a value, so Open can still apply its own serial
                // fallback.
                if (hwTypeStr.Length > 0)
                    HardwareType = hwTypeStr;
                if (serialStr.Length > 0)
                    SerialNumber = serialStr;

                lastDeviceInfo_ = info;
                DeviceInfoSummary = FormatDeviceInfoSummary(ref info, CanChannelIndex);
            }
            finally
            {
                Marshal.FreeHGlobal(buf);
            }
        }

        public void RefreshLocalizedDeviceInfoSummary()
        {
            if (lastDeviceInfo_ == null)
                return;
            var info = lastDeviceInfo_.Value;
            DeviceInfoSummary = FormatDeviceInfoSummary(ref info, CanChannelIndex);
        }

        /// <summary>
        /// Empty hardware or serial strings show as a dash. The channel is shown 1-based: active
        /// channel 0 on a device reporting can_Num 2 gives the pair (1, 2); can_Num 0 uses the
        /// single-channel text.
        /// </summary>
        private static string FormatDeviceInfoSummary(
            ref ControlCanFdNative.ZCAN_DEVICE_INFO info,
            byte activeChannelIndex)
        {
            string hwStr = SafeAscii(info.str_hw_Type);
            if (hwStr.Length == 0)
                hwStr = "—";
            string snStr = SafeAscii(info.str_Serial_Num);
            if (snStr.Length == 0)
                snStr = "—";

            string can = info.can_Num > 0
                ? Ican.F("ICAN.Analyzer.Fmt.ChannelPair", activeChannelIndex + 1, info.can_Num)
                : Ican.F("ICAN.Analyzer.Fmt.ChannelSingle", activeChannelIndex + 1);

            return Ican.F(
                "ICAN.Analyzer.Fmt.CxCanSummary",
                hwStr,
                snStr,
                FormatVersionWord(info.hw_Version),
                FormatVersionWord(info.fw_Version),
                can);
        }

        private static string FormatVersionWord(ushort ver)
        {
            // The high byte is the major and the low byte the minor number, with the minor padded
            // to two digits: 0x010A gives "V1.10", 0x0203 gives "V2.03".
            int major = (ver >> 8) & 0xFF;
            int minor = ver & 0xFF;
            return string.Format(
                System.Globalization.CultureInfo.InvariantCulture,
                "V{0}.{1:D2}",
                major,
                minor);
        }

        /// <summary>trim 空格与 \\0 后按 ASCII 解析；空串视为无信息。</summary>
        private static string SafeAscii(byte[] raw)
        {
            if (raw == null || raw.Length == 0)
                return string.Empty;
            // Only leading and trailing NUL and whitespace are removed, so a zero-padded field
            // such as "AB\0\0" becomes "AB"; a NUL in the middle stays.
            return System.Text.Encoding.ASCII.GetString(raw).Trim(new[] { '\0', ' ', '\t', '\r', '\n' });
        }

        /// <summary>
        /// Only types 41, 42 and 43 have names; any other ID is appended as a number, e.g. 50 gives
        /// "USBCANFD-50".
        /// </summary>
        private string FormatDeviceTypeShort(uint t)
        {
            if (t == 42)
                return "USBCANFD-100U";
            if (t == 41)
                return "USBCANFD-200U";
            if (t == 43)
                return "USBCANFD-MINI";
            return "USBCANFD-" + t.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// CAN FD：必须 canfd_standard=0（ISO）。USBCANFD-200U 实测：canfd_dbit_baud_rate 与 ACK 相同仍报「波特率参数错误」，
        /// 须将「数据相位」设为慢于仲裁相位。仲裁数字为 CAN_BaudRateTable 的 Zlg 档位码；仅数据相位为非档位真实 bps 字符串。
        /// </summary>
        private bool TryApplyCanFdLinkProperties(uint nomBaud, uint datBaud)
        {
            string bitRateNum = nomBaud.ToString(System.Globalization.CultureInfo.InvariantCulture);
            string datPhaseBps = datBaud.ToString(System.Globalization.CultureInfo.InvariantCulture);
            // On type 41 every setting is written for both channel paths, whatever CanChannelIndex
            // is; the first SetValue returning 0 ends the method with false, in the order
            // standard, arbitration rate, data rate.
            bool dualChannelCard = DeviceTypeId == 41;

            if (property_.SetValue("0/canfd_standard", "0") == 0)
                return false;
            if (dualChannelCard && property_.SetValue("1/canfd_standard", "0") == 0)
                return false;

            if (property_.SetValue("0/canfd_abit_baud_rate", bitRateNum) == 0)
                return false;
            if (dualChannelCard && property_.SetValue("1/canfd_abit_baud_rate", bitRateNum) == 0)
                return false;

            if (property_.SetValue("0/canfd_dbit_baud_rate", datPhaseBps) == 0)
                return false;
            if (dualChannelCard && property_.SetValue("1/canfd_dbit_baud_rate", datPhaseBps) == 0)
                return false;

            return true;
        }

        /// <summary>
        /// Reset runs before close so the channel is stopped before its device handle goes away;
        /// the result is always true.
        /// </summary>
        public bool Close()
        {
            if (channelHandle_ != IntPtr.Zero)
            {
                // Exceptions from the native calls are swallowed so the handle is still cleared
                // and Close never throws.
                try
                {
                    ControlCanFdNative.ZCAN_ResetCAN(channelHandle_);
                }
                catch
                {
                }

                channelHandle_ = IntPtr.Zero;
            }

            if (deviceHandle_ != IntPtr.Zero)
            {
                try
                {
                    ControlCanFdNative.ZCAN_CloseDevice(deviceHandle_);
                }
                catch
                {
                }

                deviceHandle_ = IntPtr.Zero;
            }

            IsOpen = false;
            DeviceInfoSummary = null;
            lastDeviceInfo_ = null;
            HardwareType = null;
            SerialNumber = null;
            return true;
        }

        public bool Transmit(uint canId, byte[] data)
        {
            if (!IsOpen)
                return false;

            // The payload is copied and padded with zeros, or cut, to exactly 64 bytes: 3 bytes of
            // input become 3 data bytes plus 61 zeros, and 70 bytes keep the first 64.
            byte[] frameBytes = data != null ? (byte[])data.Clone() : new byte[0];
            Array.Resize(ref frameBytes, 64);

            var dataSt = new ControlCanFdNative.ZCAN_TransmitFD_Data();
            // With eff set to 1 the ID goes out as an extended frame, bit 31 set; rtr and err stay
            // clear.
            dataSt.frame.can_id = MakeCanId(canId, 1, 0, 0);
            dataSt.frame.data = new byte[64];
            Array.Copy(frameBytes, dataSt.frame.data, frameBytes.Length);
            // CAN FD 最大有效载荷 64 字节；bit6=0 表示 BRS 关（波特不切）
            dataSt.frame.len = 64;
            dataSt.transmit_type = 0; // 正常发送；非 Pro（含 USBCANFD-200U）官方示例用 0
            dataSt.frame.flags = 0;

            // Retries once per millisecond until a send is accepted or Timeout milliseconds pass;
            // with Timeout at 0 or below no attempt is made and the call reports failure.
            DateTime deadline = DateTime.UtcNow.AddMilliseconds(Timeout);
            uint sendNum = 0;
            while (DateTime.UtcNow < deadline)
            {
                sendNum = ControlCanFdNative.ZCAN_TransmitFD(channelHandle_, ref dataSt, 1);
                if (sendNum != 0)
                    break;
                Thread.Sleep(1);
            }

            if (sendNum == 0)
            {
                if (!SuppressTransmitErrorDialog)
                    ShowError(Ican.T("ICAN.Analyzer.Err.CxTransmitFail"));
                return false;
            }

            // The recorder gets the padded length of 64 and the flags actually sent, which are
            // zero.
            TrafficRecorder?.OfferTransmit(canId, (byte)frameBytes.Length, frameBytes, dataSt.frame.flags, CanTrafficLogSourceFormatting.Format(this));
            return true;
        }

        /// <summary>
        /// Packs the flags into the top three bits: id 0x123 with eff 1 gives 0x80000123; rtr sets
        /// bit 30 and err bit 29.
        /// </summary>
        private uint MakeCanId(uint id, int eff, int rtr, int err)
        {
            uint eff2 = eff != 0 ? 1u : 0u;
            uint rtr2 = rtr != 0 ? 1u : 0u;
            uint err2 = err != 0 ? 1u : 0u;
            return id | (eff2 << 31) | (rtr2 << 30) | (err2 << 29);
        }

        public void ReceiveFrames()
        {
            if (!IsOpen)
                return;

            lock (rxLock_)
            {
                // The count is read first so the buffer can be sized to it, capped at
                // MaxReceiveBatch.
                uint receiveNum = ControlCanFdNative.ZCAN_GetReceiveNum(channelHandle_, 1);
                if (receiveNum == 0)
                    return;

                if (receiveNum > MaxReceiveBatch)
                    receiveNum = (uint)MaxReceiveBatch;

                int fdSz = Marshal.SizeOf(typeof(ControlCanFdNative.ZCAN_ReceiveFD_Data));
                // One contiguous block of fixed-size records is allocated; at most 2000 records,
                // so the product stays well within int range.
                IntPtr pRx = Marshal.AllocHGlobal((int)(receiveNum * (uint)fdSz));
                try
                {
                    // The count actually read, after waiting up to 50 ms, replaces the requested
                    // count and bounds the loop below.
                    receiveNum = ControlCanFdNative.ZCAN_ReceiveFD(
                        channelHandle_,
                        pRx,
                        receiveNum,
                        50);

                    for (int i = 0; i < receiveNum; i++)
                    {
                        IntPtr pItem = IntPtr.Add(pRx, i * fdSz);
                        var rxFrame = (ControlCanFdNative.ZCAN_ReceiveFD_Data)Marshal.PtrToStructure(
                            pItem, typeof(ControlCanFdNative.ZCAN_ReceiveFD_Data));

                        // Frames with the error bit 29 or the remote bit 30 set are skipped, and
                        // so are frames without the extended bit 31, matching the bits MakeCanId
                        // sets when sending.
                        uint raw = rxFrame.frame.can_id;
                        if ((raw & 0x20000000u) != 0)
                            continue;
                        if ((raw & 0x40000000u) != 0)
                            continue;
                        if ((raw & 0x80000000u) == 0)
                            continue;

                        // Payload bytes go into a zeroed 64-byte buffer, so listeners always
                        // receive 64 bytes, with the tail zero beyond the frame length.
                        int payloadBytes = GetReceivedPayloadByteCount(rxFrame.frame.len);
                        byte[] buf64 = new byte[64];
                        if (rxFrame.frame.data != null)
                            Array.Copy(rxFrame.frame.data, buf64, Math.Min(payloadBytes, buf64.Length));
                        uint logicalId = CanIdEncoding.ToLogicalId(rxFrame.frame.can_id);
                        TrafficRecorder?.OfferReceive(logicalId, (byte)payloadBytes, (uint)rxFrame.timestamp, buf64, payloadBytes, rxFrame.frame.flags, CanTrafficLogSourceFormatting.Format(this));
                        FrameCollected?.Invoke(logicalId, buf64);
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(pRx);
                }
            }
        }

        /// <summary>CANFD flags bit6 (BRS)=0 时帧长字段即有效字节数（与 ZCAN_frame.len 一致）。</summary>
        private static int GetReceivedPayloadByteCount(byte lenField)
        {
            // The field is a byte, so this branch only handles 0; values above 64 are clamped,
            // e.g. 70 gives 64.
            if (lenField <= 0)
                return 0;
            if (lenField > 64)
                return 64;
            return lenField;
        }

        private void TryClearChannelFilter()
        {
            // Without a SetValue delegate there is nothing to configure, so the method returns
            // quietly.
            if (property_.SetValue == null)
                return;
            // A failed clear on channel 0, or on channel 1 for type 41, stops the method before
            // the ACK settings are written.
            if (property_.SetValue("0/filter_clear", "0") == 0)
                return;
            if (DeviceTypeId == 41)
            {
                if (property_.SetValue("1/filter_clear", "0") == 0)
                    return;
            }

            // The results of the ACK writes are ignored, so Open continues even if these fail.
            property_.SetValue("0/filter_ack", "0");
            if (DeviceTypeId == 41)
                property_.SetValue("1/filter_ack", "0");
        }
    }
}
