/*
 * Sequential-layout structs for a second native CAN interface: device information, classical and
 * FD initialisation parameters, classical and FD message frames, and bus status. Fields are
 * marshalled in declaration order, and each ByValArray field occupies exactly its SizeConst bytes
 * inline. The classical and FD message structs share the same header fields and differ only in the
 * length of the data array (8 against 64). The device information fields are byte buffers, so
 * callers turn them into text themselves.
 */
using System.Runtime.InteropServices;

namespace hcanbus
{
    /// <summary>CAN_ReadDevInfo 读出的设备信息（ASCII）。</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Dev_Info
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] HW_Type;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] HW_Ser;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] HW_Ver;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] FW_Ver;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] MF_Date;
    }

    /// <summary>经典 CAN 初始化参数。</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Can_Config
    {
        public uint Baudrate;
        public byte Tseg1;
        public byte Tseg2;
    }

    /// <summary>CAN FD 初始化参数。</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CanFD_Config
    {
        public uint NomBaud;
        public uint DatBaud;
        public byte Model;
        public byte Cantype;
        public byte Config;
    }

    /// <summary>经典 CAN 帧，数据域 8 字节。</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Can_Msg
    {
        public uint ID;
        public uint TimeStamp;
        public byte FrameType;
        /// <summary>
        /// In a classical frame DLC gives the number of meaningful bytes in data; the array itself
        /// is always 8 long.
        /// </summary>
        public byte DLC;
        public byte ExternFlag;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] data;
    }

    /// <summary>CAN FD 帧，数据域 64 字节。</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CanFD_Msg
    {
        public uint ID;
        public uint TimeStamp;
        public byte FrameType;
        public byte DLC;
        public byte ExternFlag;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] data;
    }

    /// <summary>CAN_GetStatus 读出的总线状态。</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Can_Status
    {
        public byte BusStatus;
        public byte RxErrCnt;
        public byte TxErrCnt;
    }
}
