/*
 * Sequential-layout enums and structs that mirror a native CAN device interface, so they can be
 * passed to and from unmanaged calls. Field order is the marshalled layout order, so reordering or
 * inserting fields changes what the native side reads. Each ByValArray field is laid out inline at
 * its SizeConst length. The frame structs are embedded by value inside the transmit and receive
 * wrappers, so a whole wrapper crosses the boundary as one block.
 */
using System.Runtime.InteropServices;

namespace ZLGCAN
{
    public enum ZCAN_DEV_TYPE : uint
    {
        ZCAN_USBCANFD_100U = 42
    }

    public enum ZCAN_TYPE : uint
    {
        ZCAN_TYPE_CAN = 0,
        ZCAN_TYPE_CANFD = 1
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct ZCAN_DEVICE_INFO
    {
        public ushort hw_Version;
        public ushort fw_Version;
        public byte can_Num;
        /// <summary>
        /// Serial number and hardware type are raw fixed-length byte buffers, not strings, so
        /// readable text has to be decoded from the bytes by the caller.
        /// </summary>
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
        public uint can_type;
        public ZCAN_CANFD_INIT_CONFIG canfd;
    }

    /// <summary>经典 CAN 帧，数据域 8 字节。</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ZCAN_CAN_FRAME
    {
        public uint can_id;
        /// <summary>
        /// For a classical frame this length code, not the 8-byte array length, tells how many data
        /// bytes are meaningful.
        /// </summary>
        public byte can_dlc;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] data;
    }

    /// <summary>CAN FD 帧，数据域 64 字节。</summary>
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
    public struct ZCAN_Transmit_Data
    {
        public ZCAN_CAN_FRAME frame;
        public uint transmit_type;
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
        /// <summary>
        /// The receive wrapper adds a 64-bit timestamp after the frame; the transmit wrappers carry
        /// a transmit type there instead.
        /// </summary>
        public ulong timestamp;
    }
}
