/*
 * Implements the same analyzer interface through the native zlgcandll API rather than a serial
 * protocol. Open opens a device by Index, sets the CAN FD standard flag and both bit rates as
 * ASCII strings, then initialises and starts the channel with the same Index and reads the serial
 * number. Transmit sends one padded 64-byte extended frame, retrying until Timeout. ReceiveFrames
 * drains whatever the library has queued and reports each frame to TrafficRecorder and
 * FrameCollected. Close releases only the device handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Text;
using System.Globalization;
using ZLGCAN;

namespace Bravevia.IMotion.CAN.Common.Device
{
    /// <summary>
    /// ZQWL-USBCANFD：走 zlgcan 协议栈（ZLGCAN.dll 专有接口）。
    /// 通道设置 <b>canfd_standard=0</b>。
    /// </summary>
    public sealed class ZqwlUsbCanFdAnalyzer2 : ICANFDAnalyzer
    {
        /// <summary>
        /// Both handles come from Open; Transmit and ReceiveFrames use channel_handle_, and Close
        /// does not reset it.
        /// </summary>
        private IntPtr device_handle_;
        private IntPtr channel_handle_;

        public byte Index { get; set; }

        public bool IsOpen { get; private set; }

        public string SerialNumber { get; private set; }

        public string AnalyzerKindCaption
        {
            get { return "周立功 zlgcan 协议栈（ZLGCAN.dll，专有 API）"; }
        }

        /// <summary>标称仲裁域位速率（bps）</summary>
        public uint NomBaud { get; private set; }

        /// <summary>数据域位速率（bps）</summary>
        public uint DatBaud { get; private set; }

        /// <summary>批量发送时关闭发送失败弹窗。</summary>
        public bool SuppressTransmitErrorDialog { get; set; }

        public bool SupportUpgrade { get { return true; } }

        public event Action<uint, byte[]> FrameCollected;

        public CanTrafficRecorder TrafficRecorder { get; set; }

        private readonly object rxLock = new object();

        // DLC→字节数
        private static readonly byte[] DlcToDataLength =
        {
            0, 1, 2, 3, 4, 5, 6, 7, 8, 12, 16, 20, 24, 32, 48, 64
        };

        /// <summary>
        /// Maps a 4-bit DLC to its CAN FD byte count; for example, 9 gives 12 and 15 gives 64, and
        /// any value of 16 or more gives 64.
        /// </summary>
        public static int GetDataByteCountForDlc(byte dlc)
        {
            if (dlc >= DlcToDataLength.Length)
                return 64;
            return DlcToDataLength[dlc];
        }

        public int Timeout { get; set; } = 1000;

        private static void ShowError(string message)
        {
            MessageBox.Show(message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Appends the arguments in parentheses, so ShowError("CANFD_Transmit", 0, 0x123u, 0u)
        /// shows CANFD_Transmit(0,291,0).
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
        /// Succeeds only if a full Open works with the same rate for the arbitration and data
        /// phases; the device is closed again before returning.
        /// </summary>
        public static bool TryProbeDevice(byte index, uint arbitrationAndDataBaud, out string serialNumber)
        {
            serialNumber = null;
            ZqwlUsbCanFdAnalyzer2 probe = new ZqwlUsbCanFdAnalyzer2();
            probe.Index = index;
            if (!probe.Open(arbitrationAndDataBaud, arbitrationAndDataBaud))
                return false;

            serialNumber = probe.SerialNumber;
            probe.Close();
            return true;
        }

        public bool Open(uint nomBaud, uint datBaud)
        {
            // Index selects both the device here and the channel, in the value paths and in
            // ZCAN_InitCAN below.
            device_handle_ = zlgcandll.ZCAN_OpenDevice((uint)ZLGCAN.ZCAN_DEV_TYPE.ZCAN_USBCANFD_100U, Index, 0);

            // Every failure path below closes the device and returns false without setting IsOpen.
            if (IntPtr.Zero == device_handle_)
            {
                zlgcandll.ZCAN_CloseDevice(device_handle_);
                return false;
            }

            // Values are sent as ASCII text under the path "<Index>/name", and the library returns
            // 1 on success. For Index 0 and 500000, the key is 0/canfd_abit_baud_rate and the
            // value is the bytes of "500000".
            if (1 != zlgcandll.ZCAN_SetValue(device_handle_, Index.ToString() + "/canfd_standard", Encoding.ASCII.GetBytes("0")))
            {
                zlgcandll.ZCAN_CloseDevice(device_handle_);
                return false;
            }

            byte[] cfg_value = Encoding.ASCII.GetBytes(nomBaud.ToString(CultureInfo.InvariantCulture));

            if (1 != zlgcandll.ZCAN_SetValue(device_handle_, Index.ToString() + "/canfd_abit_baud_rate", cfg_value))
            {
                zlgcandll.ZCAN_CloseDevice(device_handle_);
                return false;
            }

            cfg_value = Encoding.ASCII.GetBytes(datBaud.ToString(CultureInfo.InvariantCulture));

            if (1 != zlgcandll.ZCAN_SetValue(device_handle_, Index.ToString() + "/canfd_dbit_baud_rate", cfg_value))
            {
                zlgcandll.ZCAN_CloseDevice(device_handle_);
                return false;
            }

            ZCAN_CHANNEL_INIT_CONFIG channel_init_config = new ZCAN_CHANNEL_INIT_CONFIG();
            channel_init_config.canfd.mode = 0; // 正常模式
            channel_init_config.can_type = (uint)ZCAN_TYPE.ZCAN_TYPE_CANFD;

            // The init struct is copied into unmanaged memory only for this call and freed
            // straight after, whether or not a channel handle came back.
            IntPtr pinitdata = Marshal.AllocHGlobal(Marshal.SizeOf(channel_init_config));
            Marshal.StructureToPtr(channel_init_config, pinitdata, true);

            channel_handle_ = zlgcandll.ZCAN_InitCAN(device_handle_, Index, pinitdata);

            Marshal.FreeHGlobal(pinitdata);

            if (IntPtr.Zero == channel_handle_)
            {
                zlgcandll.ZCAN_CloseDevice(device_handle_);
                return false;
            }

            if (1 != zlgcandll.ZCAN_StartCAN(channel_handle_))
            {
                zlgcandll.ZCAN_CloseDevice(device_handle_);
                return false;
            }

            IsOpen = true;
            NomBaud = nomBaud;
            DatBaud = datBaud;

            ZCAN_DEVICE_INFO device_info = new ZCAN_DEVICE_INFO();
            IntPtr ptrinfo = Marshal.AllocHGlobal(Marshal.SizeOf(device_info));
            Marshal.StructureToPtr(device_info, ptrinfo, true);
            // The serial field is read as ASCII with NUL characters trimmed from both ends; if the
            // query fails, SerialNumber keeps its previous value.
            if (1 == zlgcandll.ZCAN_GetDeviceInf(device_handle_, ptrinfo))
            {
                device_info = (ZCAN_DEVICE_INFO)Marshal.PtrToStructure(ptrinfo, typeof(ZCAN_DEVICE_INFO));
                SerialNumber = Encoding.ASCII.GetString(device_info.str_Serial_Num).Trim('\0');
            }
            Marshal.FreeHGlobal(ptrinfo);

            return true;
        }

        public bool Close()
        {
            // Closing an analyzer that is not open reports success without calling the library.
            if (!IsOpen)
                return true;
            uint ret = zlgcandll.ZCAN_CloseDevice(device_handle_);

            // IsOpen is cleared even when the library reports failure; the failure shows only in
            // the return value.
            IsOpen = false;

            return (1 == ret);
        }

        public bool Transmit(uint canId, byte[] data)
        {
            // Data is copied and then padded or cut to 64 bytes, so len is always DLC 15.
            byte[] dataField = data != null ? (byte[])data.Clone() : new byte[0];
            Array.Resize(ref dataField, 64);

            ZCAN_TransmitFD_Data frame;
            frame = new ZCAN_TransmitFD_Data();
            // Sets the extended-frame flag in bit 31; for example, 0x123 becomes 0x80000123.
            frame.frame.can_id = MakeCanId(canId, 1, 0, 0);
            frame.frame.data = dataField;
            frame.frame.len = LenToDlc((byte)dataField.Length);
            frame.transmit_type = 0;
            frame.frame.flags = 1; // 开 BRS

            // Retries every 1 ms until Timeout milliseconds pass, 1000 by default; if Timeout is
            // zero or negative, the loop never runs and ret 0 counts as failure.
            DateTime t0 = DateTime.Now.AddMilliseconds(Timeout);
            uint ret = 0u;
            while (DateTime.Now < t0)
            {
                ret = zlgcandll.ZCAN_TransmitFD(channel_handle_, ref frame, 1);
                if (1u == ret)
                    break;
                System.Threading.Thread.Sleep(1);
            }

            if (1u != ret)
            {
                if (!SuppressTransmitErrorDialog)
                    ShowError("CANFD_Transmit", Index, canId, ret);
                return false;
            }

            // Logged only after a confirmed send, with the DLC and flags actually placed in the
            // frame.
            TrafficRecorder?.OfferTransmit(canId, frame.frame.len, dataField, (byte)frame.frame.flags, CanTrafficLogSourceFormatting.Format(this));
            return true;
        }

        private uint MakeCanId(uint id, int eff, int rtr, int err)
        {
            // Sets bits 31, 30 and 29 from eff, rtr and err, where any non-zero argument counts as
            // set; the ID's own bits are ORed in unchanged.
            uint canid = id;
            uint eff_temp = Convert.ToBoolean(eff) ? 1u : 0u;
            uint rtr_temp = Convert.ToBoolean(rtr) ? 1u : 0u;
            uint err_temp = Convert.ToBoolean(err) ? 1u : 0u;
            canid |= (eff_temp << 31);
            canid |= (rtr_temp << 30);
            canid |= (err_temp << 29);
            return canid;
        }

        public void ReceiveFrames()
        {
            lock (rxLock)
            {
                // The array is rebuilt on every call, and only its first len entries are filled.
                ZCAN_ReceiveFD_Data[] receive_data = new ZCAN_ReceiveFD_Data[1000000];

                // Returns early when nothing is queued, before any unmanaged memory is taken.
                uint len = zlgcandll.ZCAN_GetReceiveNum(channel_handle_, (byte)ZCAN_TYPE.ZCAN_TYPE_CANFD);
                if (len == 0)
                    return;

                // Sized for the queued count; ZCAN_ReceiveFD is given Timeout, and its result
                // replaces len, which bounds the loop.
                IntPtr pt = Marshal.AllocHGlobal((int)len * Marshal.SizeOf(typeof(ZCAN_ReceiveFD_Data)));
                try
                {
                len = zlgcandll.ZCAN_ReceiveFD(channel_handle_, pt, len, Timeout);
                for (int i = 0; i < len; i++)
                {
                    receive_data[i] = (ZCAN_ReceiveFD_Data)Marshal.PtrToStructure(
                        (IntPtr)((long)pt + i * Marshal.SizeOf(typeof(ZCAN_ReceiveFD_Data))),
                        typeof(ZCAN_ReceiveFD_Data));

                    // The byte count comes from the DLC, and the copy is capped at 64 with the
                    // rest of data left zero; for example, DLC 10 fills 16 bytes.
                    int nbytes = GetDataByteCountForDlc(receive_data[i].frame.len);
                    byte[] data = new byte[64];
                    if (receive_data[i].frame.data != null)
                    {
                        Array.Copy(receive_data[i].frame.data, data, Math.Min(nbytes, data.Length));
                    }

                    uint logicalId = CanIdEncoding.ToLogicalId(receive_data[i].frame.can_id);

                    // The timestamp is truncated to its low 32 bits for the recorder.
                    uint ts32 = (uint)receive_data[i].timestamp;
                    TrafficRecorder?.OfferReceive(logicalId, receive_data[i].frame.len, ts32, data, nbytes,
                        receive_data[i].frame.flags, CanTrafficLogSourceFormatting.Format(this));
                    FrameCollected?.Invoke(logicalId, data);
                }
                }
                finally
                {
                    Marshal.FreeHGlobal(pt);
                }
            }
        }

        /// <summary>
        /// Rounds a byte length up to the next CAN FD DLC; for example, 10 gives 9 (12 bytes), and
        /// anything above 48 gives 15.
        /// </summary>
        private static byte LenToDlc(byte len)
        {
            if (len <= 8) return len;
            if (len <= 12) return 9;
            if (len <= 16) return 10;
            if (len <= 20) return 11;
            if (len <= 24) return 12;
            if (len <= 32) return 13;
            if (len <= 48) return 14;
            return 15;
        }
    }
}
