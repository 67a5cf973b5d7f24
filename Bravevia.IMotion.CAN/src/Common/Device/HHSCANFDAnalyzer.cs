/*
 * Wraps the hcanbus.dll CAN FD adapter, where every native call addresses the device by Index. A
 * static scan helper counts devices and opens and closes each in turn to read its type and clock
 * without leaving any open. Open opens the device, applies a CanFD_Config with both bit rates and
 * caches the device info for the summary text. Transmit always sends a 64-byte extended FD frame,
 * retrying until Timeout. ReceiveFrames is polled by the caller: it reads up to 1000 messages,
 * keeps the FD ones and passes each to the recorder and the FrameCollected event.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Bravevia.IMotion.CAN.Localization;
using hcanbus;

namespace Bravevia.IMotion.CAN.Common.Device
{
    /// <summary>
    /// 禾华盛 CAN FD — hcanbus.dll（专有帧格式 CanFD_Msg）。
    /// 同一 PC 仅能打开其中一个厂商 DLL（与 CXCANFDAnalyzer 二选一）。
    /// </summary>
    public sealed class HHSCANFDAnalyzer : ICANFDAnalyzer
    {
        /// <summary>hcanbus.CAN_GetDevType：0=经典 CAN；1=CAN FD。</summary>
        public const int DevTypeClassicCan = 0;

        /// <summary>hcanbus.CAN_GetDevType：0=经典 CAN；1=CAN FD。</summary>
        public const int DevTypeCanFd = 1;

        /// <summary>
        /// 由设备回读的 <c>CAN_GetDevPlck</c>（倍数、非 bps）换算仲裁比特率；当前不作换算，始终返回 false。
        /// </summary>
        public static bool TryConvertDeviceMainClockToNomBaud(uint mainClockHz, out uint nomBaudBps)
        {
            nomBaudBps = 0;
            if (mainClockHz == 0)
                return false;

            return false;
        }

        /// <summary>
        /// Indexed by DLC 0-15: DLC 0-8 map to the same byte count, DLC 9-15 to the CAN FD sizes 12
        /// up to 64.
        /// </summary>
        private static readonly byte[] DlcToDataLength = new byte[]
        {
            0, 1, 2, 3, 4, 5, 6, 7, 8, 12, 16, 20, 24, 32, 48, 64
        };

        public byte Index { get; set; }

        /// <summary>
        /// 打开后的设备说明（厂家/USB 信息）；关闭后清空。
        /// 与下层生成的帧载荷字符串无关，由调用方决定展示位置。
        /// </summary>
        public string DeviceInfoSummary { get; private set; }

        public int Timeout { get; set; } = 1000; // default 1000 ms

        public bool IsOpen { get; private set; }

        public string SerialNumber { get; private set; }

        /// <summary>CAN_ScanDevice 枚举后预读的 Dev_Info（CAN_ReadDevInfo），HW_Type 为镜像英文 ASCII。</summary>
        public string HardwareType { get; private set; }

        public string AnalyzerKindCaption => "禾华盛 CAN FD（hcanbus.dll，专有帧格式）";

        public uint NomBaud { get; private set; }

        public uint DatBaud { get; private set; }

        public bool SuppressTransmitErrorDialog { get; set; }

        public bool SupportUpgrade => true;

        private readonly object rxLock = new object();

        /// <inheritdoc />
        public event Action<uint, byte[]> FrameCollected;

        /// <summary>可选录制器；由新建 MDI 窗口注入共享实例。新建后约 3 秒内不录制，避免与上一会话残留帧并窗 CSV。</summary>
        public CanTrafficRecorder TrafficRecorder { get; set; }

        /// <summary>
        /// Last successful CAN_ReadDevInfo result, kept so the summary can be re-localised without
        /// touching the device; null when closed or when the read failed.
        /// </summary>
        private Dev_Info? lastDevInfo_;

        /// <summary>
        /// DLC 9 gives 12 bytes and 13 gives 32; any value of 16 or more is treated as 64.
        /// </summary>
        public static int GetDataByteCountForDlc(byte dlc)
        {
            if (dlc >= DlcToDataLength.Length)
                return 64;
            return DlcToDataLength[dlc];
        }

        private static void ShowError(string message)
        {
            MessageBox.Show(message, Ican.T("ICAN.Common.Msg.Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Any arguments are appended in parentheses, e.g. "X" with 1 and 2 becomes "X(1,2)"; with
        /// none the message is shown unchanged.
        /// </summary>
        private static void ShowError(string message, params object[] args)
        {
            if (args != null && args.Length > 0)
            {
                message = message + "(" + string.Join(",", args) + ")";
            }
            ShowError(message);
        }

        /// <summary>
        /// 扫描设备总数；按设备号读主时钟与 FD 标志。扫描会多次打开/关闭句柄，防止状态迷失，故关闭各句柄后再新建句柄。
        /// </summary>
        public static bool TryGetUsbScanLayout(
            out int totalDevices,
            out uint[] plckPerDevice,
            out bool[] isCanFd,
            out byte firstCanFdDevNum)
        {
            // A count of zero or below returns false with both arrays null.
            totalDevices = hcanbusdll.CAN_ScanDevice();
            plckPerDevice = null;
            isCanFd = null;
            firstCanFdDevNum = 0;
            if (totalDevices <= 0)
                return false;

            plckPerDevice = new uint[totalDevices];
            isCanFd = new bool[totalDevices];
            bool foundFd = false;
            // 扫描结束会关闭设备，需在此重新逐台打开以取主时钟
            for (int i = 0; i < totalDevices; i++)
            {
                uint n = (uint)i;
                if (hcanbusdll.CAN_OpenDevice(n) != 0)
                {
                    // A device that fails to open is recorded as clock 0 and not FD, and the scan
                    // goes on.
                    plckPerDevice[i] = 0;
                    isCanFd[i] = false;
                    continue;
                }

                try
                {
                    int t = hcanbusdll.CAN_GetDevType(n);
                    int p = hcanbusdll.CAN_GetDevPlck(n);
                    bool fd = t == DevTypeCanFd;
                    isCanFd[i] = fd;

                    // A zero or negative clock from the driver is stored as 0.
                    plckPerDevice[i] = p > 0 ? (uint)p : 0u;
                    if (fd && !foundFd)
                    {
                        // Only the first FD device is recorded. If none is found the value stays
                        // 0, so isCanFd[0] tells whether device 0 is really FD.
                        firstCanFdDevNum = (byte)i;
                        foundFd = true;
                    }
                }
                finally
                {
                    // Each device is closed even if reading its type or clock throws, so the scan
                    // leaves no handle open.
                    hcanbusdll.CAN_CloseDevice(n);
                }
            }

            return true;
        }

        public void RefreshLocalizedDeviceInfoSummary()
        {
            // Rebuilds only from cached data; before a successful Open, or after Close, nothing
            // changes.
            if (lastDevInfo_ == null)
                return;

            var devinfo = lastDevInfo_.Value;
            DeviceInfoSummary = FormatDevInfoSummary(ref devinfo);
        }

        /// <summary>
        /// 说明由 CAN_ReadDevInfo 得到的 Dev_Info 的字段含义。
        /// </summary>
        public static string FormatDevInfoSummary(ref Dev_Info devinfo)
        {
            // Each field is trimmed as ASCII; empty fields are passed through as empty strings,
            // with no placeholder.
            string hwTypeStr = SafeAscii(devinfo.HW_Type);
            string snStr = SafeAscii(devinfo.HW_Ser);
            string hwVer = SafeAscii(devinfo.HW_Ver);
            string fwVer = SafeAscii(devinfo.FW_Ver);
            string mfText = SafeAscii(devinfo.MF_Date);

            return Ican.F(
                "ICAN.Analyzer.Fmt.HhscanSummary",
                hwTypeStr,
                snStr,
                hwVer,
                fwVer,
                mfText);
        }

        /// <summary>trim 空格与 '\\0' 后按 ASCII 解析；空串视为无信息。</summary>
        private static string SafeAscii(byte[] raw)
        {
            if (raw == null || raw.Length == 0)
                return string.Empty;
            return System.Text.Encoding.ASCII.GetString(raw).Trim('\0', ' ', '\t', '\r', '\n');
        }

        /// <summary>
        /// 临时探测：打开读取序列号后关闭。
        /// </summary>
        public static bool TryProbeDevice(byte index, uint arbitrationAndDataBaud, out string serialNumber)
        {
            serialNumber = null;
            var probe = new HHSCANFDAnalyzer { Index = index };
            // The same rate is used for both phases. On success the probe instance is closed
            // again, so the device is left closed.
            if (!probe.Open(arbitrationAndDataBaud, arbitrationAndDataBaud))
                return false;

            serialNumber = probe.SerialNumber;
            probe.Close();
            return true;
        }

        public bool Open(uint nomBaud, uint datBaud)
        {
            int ret = hcanbusdll.CAN_OpenDevice(Index);
            if (ret != 0)
            {
                // Close is also called when opening fails, so the device index is not left
                // half-open.
                hcanbusdll.CAN_CloseDevice(Index);
                return false;
            }

            CanFD_Config Cfg = new CanFD_Config();
            Cfg.Model = 0;         // 正常模式
            Cfg.NomBaud = nomBaud; // 传入的仲裁相位比特率
            Cfg.DatBaud = datBaud; // 传入的数据相位比特率
            Cfg.Cantype = 1;       // 1=CAN FD
            Cfg.Config = 3;        // ISO 标准 + 自动重传

            // If CANFD_Init fails the device is closed and IsOpen stays false.
            if ((ret = hcanbusdll.CANFD_Init(Index, ref Cfg)) != 0)
            {
                hcanbusdll.CAN_CloseDevice(Index);
                return false;
            }

            IsOpen = true;
            NomBaud = nomBaud;
            DatBaud = datBaud;

            Dev_Info devinfo = new Dev_Info();
            // A failed info read still counts as a successful Open; the summary, cache and
            // hardware type are cleared in that case.
            if ((ret = hcanbusdll.CAN_ReadDevInfo(Index, ref devinfo)) == 0)
            {
                SerialNumber = SafeAscii(devinfo.HW_Ser);
                HardwareType = SafeAscii(devinfo.HW_Type);
                lastDevInfo_ = devinfo;
                DeviceInfoSummary = FormatDevInfoSummary(ref devinfo);
            }
            else
            {
                DeviceInfoSummary = null;
                lastDevInfo_ = null;
                HardwareType = null;
            }

            return true;
        }

        public bool Close()
        {
            // Only the first call's result decides the return value.
            int ret = hcanbusdll.CAN_CloseDevice(Index);
            hcanbusdll.CAN_CloseDevice(Index);
            hcanbusdll.CAN_CloseDevice(Index); // 官方 Demo 同样调用三次
            IsOpen = false;
            DeviceInfoSummary = null;
            lastDevInfo_ = null;
            HardwareType = null;
            return ret == 0;
        }

        public bool Transmit(uint canId, byte[] data)
        {
            byte[] frameBytes = data != null ? (byte[])data.Clone() : new byte[0];
            // The payload is padded with zeros, or cut, to 64 bytes, so LenToDlc below always
            // gives DLC 15.
            Array.Resize(ref frameBytes, 64);

            CanFD_Msg FD_Msg = new CanFD_Msg();
            FD_Msg.data = frameBytes;
            FD_Msg.ID = canId;
            FD_Msg.DLC = LenToDlc((byte)frameBytes.Length);
            FD_Msg.FrameType = 0x04;  // FD
            FD_Msg.ExternFlag = 1;    // 扩展帧

            DateTime deadline = DateTime.Now.AddMilliseconds(Timeout);
            int sendNum = 0;
            // Each attempt may itself wait up to Timeout inside the driver, and the loop retries
            // every millisecond while the count sent is zero or negative and the deadline has not
            // passed.
            while (DateTime.Now < deadline && (sendNum = hcanbusdll.CANFD_Transmit(
                (uint)Index,
                ref FD_Msg,
                (ushort)1,
                (uint)Timeout
            )) <= 0)
            {
                Thread.Sleep(1);
            }

            if (sendNum <= 0)
            {
                // The dialog text carries Index, the ID and the last driver result, for example a
                // negative error value.
                if (!SuppressTransmitErrorDialog)
                    ShowError(Ican.F("ICAN.Analyzer.Err.HhscanTransmitFmt", Index, canId, sendNum));
                return false;
            }

            // The recorder gets DLC 15 rather than the byte count, together with the padded
            // 64-byte payload.
            TrafficRecorder?.OfferTransmit(canId, FD_Msg.DLC, frameBytes, 0, CanTrafficLogSourceFormatting.Format(this));
            return true;
        }

        public void ReceiveFrames()
        {
            lock (rxLock)
            {
                // Space for 1000 messages is allocated on each poll and freed in finally, even if
                // marshalling throws.
                IntPtr pRx = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(typeof(CanFD_Msg)) * 1000);
                try
                {
                    // Waits up to Timeout for frames; a zero or negative result skips the loop.
                    int receiveNum = hcanbusdll.CANFD_Receive(
                        (uint)Index,
                        pRx,
                        (ushort)1000,
                        (uint)Timeout
                    );

                    for (int i = 0; i < receiveNum; i++)
                    {
                        IntPtr pItem = System.IntPtr.Add(pRx, i * System.Runtime.InteropServices.Marshal.SizeOf(typeof(CanFD_Msg)));
                        CanFD_Msg rxFrame = (CanFD_Msg)System.Runtime.InteropServices.Marshal.PtrToStructure(pItem, typeof(CanFD_Msg));

                        // Only messages with FD bit 0x04 set in FrameType are passed on; others
                        // are dropped.
                        if ((rxFrame.FrameType & 0x04) != 0x04)
                            continue;

                        // The byte count comes from the DLC, e.g. DLC 14 copies 48 bytes; the rest
                        // of the 64-byte buffer stays zero.
                        int payloadBytes = GetDataByteCountForDlc(rxFrame.DLC);
                        byte[] buf64 = new byte[64];
                        if (rxFrame.data != null)
                            Array.Copy(rxFrame.data, buf64, Math.Min(payloadBytes, buf64.Length));
                        // The driver's ID, DLC and timestamp are passed on unchanged, with flags
                        // 0.
                        TrafficRecorder?.OfferReceive(rxFrame.ID, rxFrame.DLC, rxFrame.TimeStamp, buf64, payloadBytes, 0, CanTrafficLogSourceFormatting.Format(this));
                        FrameCollected?.Invoke(rxFrame.ID, buf64);
                    }
                }
                finally
                {
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(pRx);
                }
            }
        }

        /// <summary>
        /// Rounds a length up to the next size a DLC can carry: 10 gives 9 (12 bytes), 33 gives 14
        /// (48 bytes), and anything over 48 gives 15.
        /// </summary>
        private static byte LenToDlc(byte len)
        {
            if (len <= 8) return len;
            else if (len <= 12) return 9;
            else if (len <= 16) return 10;
            else if (len <= 20) return 11;
            else if (len <= 24) return 12;
            else if (len <= 32) return 13;
            else if (len <= 48) return 14;
            else return 15;
        }
    }
}
