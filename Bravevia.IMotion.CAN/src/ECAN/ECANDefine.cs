/*
 * Declares structures and a status enum that mirror a native CAN device library's data layouts for
 * platform invoke. The structures cover a CAN frame object, an initialization configuration and
 * error information. The ByValArray attributes lay the byte arrays out inline at fixed sizes of 8
 * and 3 bytes, not as pointers.
 */
using System;
using System.Runtime;
using System.Runtime.InteropServices;

namespace ECAN
{
    public struct GCAN_OBJ
    {
        public uint ID;
        public uint TimeStamp;
        public byte TimeFlag;
        public byte SendType;
        public byte RemoteFlag;
        public byte ExternFlag;
        public byte DataLen;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] data;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] Reserved;
    }

    public struct GCAN_INIT_CONFIG
    {
        public uint AccCode;
        public uint AccMask;
        public uint Reserved;
        public byte Filter;
        public byte Timing0;
        public byte Timing1;
        public byte Mode;
    }

    public struct GCAN_ERR_INFO
    {
        public uint ErrCode;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] Passive_ErrData;
        public byte ArLost_ErrData;
    }
    public struct GCAN_BOARD_INFO
    {
        public ushort hw_Version;
        public ushort fw_Version;
        public byte can_Num;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public byte[] str_Serial_Num;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)]
        public byte[] str_hw_Type;
    }

    [Flags]
    public enum GCAN_STATUS : uint
    {
        STATUS_ERR = 0,
        STATUS_OK = 1
    }
}
