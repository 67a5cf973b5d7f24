/*
 * Declares stdcall bindings to a CAN library loaded from an x86 folder, built around IntPtr
 * handles. ZCAN_OpenDevice returns a device handle that the device-level calls take. ZCAN_InitCAN
 * takes that handle plus a channel index and returns an IntPtr, the same kind of handle the start,
 * reset, transmit and receive calls take. Buffers for config, frames and info cross as IntPtr, so
 * callers allocate and marshal them. Ref overloads allow a single frame struct to be passed
 * directly.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ZLGCAN
{
    public class zlgcandll
    {
        const string PATH = @"Common\Device\ZQWLCAN\x86\zlgcan.dll";
        #region 基本函数
        [DllImport(PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ZCAN_OpenDevice(uint device_type, uint device_index, uint reserved);
        [DllImport(PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern uint ZCAN_CloseDevice(IntPtr device_handle);
        /// <summary>
        /// pInitConfig must point to unmanaged memory holding the config and must stay valid for
        /// the whole call.
        /// </summary>
        [DllImport(PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ZCAN_InitCAN(IntPtr device_handle, uint can_index, IntPtr pInitConfig);
        [DllImport(PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern uint ZCAN_IsDeviceOnLine(IntPtr device_handle);
        /// <summary>
        /// 设置设备属性 byte[]:字节节 
        /// </summary>
        /// <param name="device_handle"></param>
        /// <param name="path"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        [DllImport(PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern uint ZCAN_SetValue(IntPtr device_handle, string path, byte[] value);
        /// <summary>
        /// 设置设备属性 IntPtr:布尔
        /// </summary>
        /// <param name="device_handle"></param>
        /// <param name="path"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        [DllImport(PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern uint ZCAN_SetValue(IntPtr device_handle, string path, IntPtr value);
        [DllImport(PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern uint ZCAN_StartCAN(IntPtr channel_handle);
        [DllImport(PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern uint ZCAN_ResetCAN(IntPtr channel_handle);

        /// <summary>
        /// The IntPtr form suits frames already placed in unmanaged memory, with len giving how
        /// many frames are there.
        /// </summary>
        [DllImport(PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern uint ZCAN_Transmit(IntPtr channel_handle, IntPtr pTransmit, uint len);
        /// <summary>
        /// The ref form passes the address of one struct, which fits a send of a single frame.
        /// </summary>
        [DllImport(PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern uint ZCAN_Transmit(IntPtr channel_handle, ref ZCAN_Transmit_Data pTransmit, uint len);
        [DllImport(PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern uint ZCAN_TransmitFD(IntPtr channel_handle, IntPtr pTransmit, uint len);
        [DllImport(PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern uint ZCAN_TransmitFD(IntPtr channel_handle, ref ZCAN_TransmitFD_Data pTransmit, uint len);
        /// <summary>
        /// The byte type argument selects which receive queue is counted.
        /// </summary>
        [DllImport(PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern uint ZCAN_GetReceiveNum(IntPtr channel_handle, byte type);
        /// <summary>
        /// The caller's C# compiler fills in the default wait_time of -1 when it is omitted. data
        /// must point to room for len frames.
        /// </summary>
        [DllImport(PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern uint ZCAN_Receive(IntPtr channel_handle, IntPtr data, uint len, int wait_time = -1);
        [DllImport(PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern uint ZCAN_ReceiveFD(IntPtr channel_handle, IntPtr data, uint len, int wait_time = -1);
        /// <summary>
        /// pErrInfo must point to a buffer the caller allocated for the error data.
        /// </summary>
        [DllImport(PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern uint ZCAN_ReadChannelErrInfo(IntPtr channel_handle, IntPtr pErrInfo);

        [DllImport(PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr GetIProperty(IntPtr device_handle);

        [DllImport(PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern uint ZCAN_GetDeviceInf(IntPtr channel_handle, IntPtr pInfo);
        #endregion
    }
}
