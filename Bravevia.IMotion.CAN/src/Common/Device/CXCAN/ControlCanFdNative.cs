using System;
using System.Runtime.InteropServices;

namespace Bravevia.IMotion.CAN.Common.Device.CXCAN
{
    /// <summary>
    /// 珠海创芯 ControlCANFD 库（ZCAN 设备 API）的平台调用声明，仅含 <see cref="CXCANFDAnalyzer"/> 与其发现流程用到的函数和结构。
    /// </summary>
    public static class ControlCanFdNative
    {
        private const string DllName = "ControlCANFD";

        /// <summary>IProperty.SetValue：路径与值均为 ASCII 字符串，成功返回 1，失败返回 0。</summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int SetValueFunc(
            [MarshalAs(UnmanagedType.LPStr)] string path,
            [MarshalAs(UnmanagedType.LPStr)] string value);

        /// <summary>GetIProperty 返回的属性接口（函数指针表）。</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct IProperty
        {
            public SetValueFunc SetValue;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct ZCAN_DEVICE_INFO
        {
            public ushort hw_Version;
            public ushort fw_Version;
            public byte can_Num;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public byte[] str_Serial_Num;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)]
            public byte[] str_hw_Type;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public ushort[] reserved;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct ZCAN_CANFD_INIT_CONFIG
        {
            public byte filter;
            public byte mode;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct ZCAN_CHANNEL_INIT_CONFIG
        {
            /// <summary>0 = CAN，1 = CAN FD。</summary>
            public uint can_type;
            public ZCAN_CANFD_INIT_CONFIG canfd;
        }

        /// <summary>CAN FD 帧：can_id 的 bit31/30/29 为扩展帧/远程帧/错误帧标志。</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct ZCANFD_FRAME
        {
            public uint can_id;
            public byte len;
            public byte flags;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] data;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct ZCAN_TransmitFD_Data
        {
            public ZCANFD_FRAME frame;
            public uint transmit_type;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct ZCAN_ReceiveFD_Data
        {
            public ZCANFD_FRAME frame;
            public ulong timestamp;
        }

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ZCAN_OpenDevice(uint device_type, uint device_index, uint reserved);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern uint ZCAN_CloseDevice(IntPtr device_handle);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern uint ZCAN_GetDeviceInf(IntPtr device_handle, IntPtr pInfo);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr GetIProperty(IntPtr device_handle);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ZCAN_InitCAN(IntPtr device_handle, uint can_index, IntPtr pInitConfig);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern uint ZCAN_StartCAN(IntPtr channel_handle);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern uint ZCAN_ResetCAN(IntPtr channel_handle);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern uint ZCAN_TransmitFD(IntPtr channel_handle, ref ZCAN_TransmitFD_Data pTransmit, uint len);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern uint ZCAN_GetReceiveNum(IntPtr channel_handle, byte type);

        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern uint ZCAN_ReceiveFD(IntPtr channel_handle, IntPtr data, uint len, int wait_time);
    }
}
