/*
 * Binds a CAN adapter library addressed by device number. It covers scanning, opening, init,
 * filters, status, and CAN and CAN FD transmit and receive. Each transmit and receive entry point
 * is bound several ways: as a raw IntPtr, as a ref to one message, and, through private imports,
 * as a message array. Public wrappers expose the array form. A baud-rate overload of CAN_Init
 * fills the rate and two segment bytes from a table before calling the native init. A delegate
 * type lets managed code register a hot-plug callback.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace hcanbus
{
    public static class hcanbusdll
    {
        /// <summary>
        /// The native side keeps only a function pointer, so the delegate passed to
        /// Call_HotPlug_Func must stay referenced by the caller, or the garbage collector may free
        /// it while callbacks are still possible.
        /// </summary>
        public delegate void HotPlug_Func();

        private const string DLLPATH = @"Common\Device\HHSCAN\x86\hcanbus.dll";

        /// <summary>
        /// The managed name differs from the exported entry point Reg_HotPlug_Func.
        /// </summary>
        [DllImport(DLLPATH, EntryPoint = "Reg_HotPlug_Func")]
        public static extern int Call_HotPlug_Func(HotPlug_Func pfun);

        [DllImport(DLLPATH, EntryPoint = "CAN_ScanDevice")]
        public static extern int CAN_ScanDevice();

        [DllImport(DLLPATH, EntryPoint = "CAN_GetDevType")]
        public static extern int CAN_GetDevType(uint devNum);

        [DllImport(DLLPATH, EntryPoint = "CAN_GetDevPlck")]
        public static extern int CAN_GetDevPlck(uint devNum);

        [DllImport(DLLPATH, EntryPoint = "CAN_OpenDevice")]
        public static extern int CAN_OpenDevice(uint devNum);

        [DllImport(DLLPATH, EntryPoint = "CAN_CloseDevice")]
        public static extern int CAN_CloseDevice(uint devNum);

        [DllImport(DLLPATH, EntryPoint = "CAN_Init")]
        public static extern int CAN_Init(uint devNum, ref Can_Config InitConfig);

        /// <summary>
        ///  使用波特率作为参数的包装
        /// </summary>
        /// <param name="devNum"></param>
        /// <param name="baudRate"></param>
        /// <param name="InitConfig"></param>
        /// <returns></returns>
        public static int CAN_Init(uint devNum, uint baudRate, ref Can_Config InitConfig)
        {
            // An unlisted rate returns -1, leaving InitConfig unchanged and the device untouched.
            if (!BaudRateTimingMappings.TryGetValue(
                    baudRate,
                    out Tuple<byte, byte> BaudRateConfig))
            {
                return -1;
            }
            // Unlike the GCAN wrapper, this also stores the rate itself. For example, 125 gives
            // Baudrate 125, Tseg1 0x03 and Tseg2 0x1C.
            InitConfig.Baudrate = baudRate;
            InitConfig.Tseg1 = BaudRateConfig.Item1;
            InitConfig.Tseg2 = BaudRateConfig.Item2;
            // Without baudRate, this binds to the extern overload.
            return CAN_Init(devNum, ref InitConfig);
        }

        /// <summary>
        /// 从波特到参数一和参数二的映射关系
        /// </summary>
        /// <returns></returns>
        private static readonly Dictionary<uint, Tuple<byte, byte>>
            BaudRateTimingMappings = new Dictionary<uint, Tuple<byte, byte>>
            {
                { 1000u, Tuple.Create<byte, byte>(0, 0x14) }, // ≈75%
                { 800u, Tuple.Create<byte, byte>(0, 0x16) },  // ≈73%
                { 666u, Tuple.Create<byte, byte>(0x80, 0xB6) }, // ≈85%
                { 500u, Tuple.Create<byte, byte>(0, 0x1C) },
                { 400u, Tuple.Create<byte, byte>(0x80, 0xFA) },
                { 250u, Tuple.Create<byte, byte>(0x01, 0x1C) },
                { 200u, Tuple.Create<byte, byte>(0x81, 0xFA) },
                { 125u, Tuple.Create<byte, byte>(0x03, 0x1C) }, // < 57.6kbps时使用0x2F代替。0x1C ≈ 87.5%
                { 100u, Tuple.Create<byte, byte>(0x04, 0x1C) },
                { 80u, Tuple.Create<byte, byte>(0x83, 0xFF) }, // ≈80%
                { 50u, Tuple.Create<byte, byte>(0x09, 0x1C) }
            };

        [DllImport(DLLPATH, EntryPoint = "CAN_Reset")]
        public static extern int CAN_Reset(uint devNum);

        [DllImport(DLLPATH, EntryPoint = "CAN_SetFilter")]
        public static extern int CAN_SetFilter(uint devNum, byte number, byte type, uint ftID, uint ftMask,
            byte enable);

        [DllImport(DLLPATH, EntryPoint = "CAN_GetReceiveNum")]
        public static extern int CAN_GetReceiveNum(uint devNum);

        [DllImport(DLLPATH, EntryPoint = "CAN_ReadDevInfo")]
        public static extern int CAN_ReadDevInfo(uint devNum, ref Dev_Info devinfo);

        [DllImport(DLLPATH, EntryPoint = "CAN_GetStatus")]
        public static extern int CAN_GetStatus(uint devNum, ref Can_Status status);

        /// <summary>
        /// The IntPtr overloads expect frames already marshalled into unmanaged memory.
        /// </summary>
        [DllImport(DLLPATH, EntryPoint = "CAN_Transmit")]
        public static extern int CAN_Transmit(uint devNum, IntPtr Receive, ushort length, uint timeout);

        [DllImport(DLLPATH, EntryPoint = "CAN_Receive")]
        public static extern int CAN_Receive(uint devNum, IntPtr Receive, ushort length, uint timeout);

        [DllImport(DLLPATH, EntryPoint = "CANFD_Init")]
        public static extern int CANFD_Init(uint devNum, ref CanFD_Config InitConfig);

        [DllImport(DLLPATH, EntryPoint = "CANFD_Transmit")]
        public static extern int CANFD_Transmit(uint devNum, ref CanFD_Msg msg, ushort length, uint timeout);

        [DllImport(DLLPATH, EntryPoint = "CANFD_Receive")]
        public static extern int CANFD_Receive(uint devNum, ref CanFD_Msg msg, ushort length, uint timeout);

        /// <summary>
        /// Binds the same export as above. The ref form passes the address of one Can_Msg.
        /// </summary>
        [DllImport(DLLPATH, EntryPoint = "CAN_Transmit")]
        public static extern int CAN_Transmit(uint devNum, ref Can_Msg msg, ushort length, uint timeout);

        [DllImport(DLLPATH, EntryPoint = "CAN_Receive")]
        public static extern int CAN_Receive(uint devNum, ref Can_Msg msg, ushort length, uint timeout);

        /// <summary>
        /// [In, Out] makes the marshaller copy the array to native code and back, so frames written
        /// by the native call reach the managed array.
        /// </summary>
        [DllImport(DLLPATH, EntryPoint = "CAN_Transmit")]
        private static extern int CAN_TransmitArray(uint devNum, [In, Out] Can_Msg[] msg, ushort length, uint timeout);

        [DllImport(DLLPATH, EntryPoint = "CAN_Receive")]
        private static extern int CAN_ReceiveArray(uint devNum, [In, Out] Can_Msg[] msg, ushort length, uint timeout);

        [DllImport(DLLPATH, EntryPoint = "CANFD_Transmit")]
        private static extern int CANFD_TransmitArray(uint devNum, [In, Out] CanFD_Msg[] msgs, ushort length, uint timeout);

        [DllImport(DLLPATH, EntryPoint = "CANFD_Receive")]
        private static extern int CANFD_ReceiveArray(uint devNum, [In, Out] CanFD_Msg[] msgs, ushort length, uint timeout);

        /// <summary>
        /// The ref on the array is never used to reassign it. length is forwarded unchecked, so it
        /// must not exceed msg.Length.
        /// </summary>
        public static int CAN_Transmit(uint devNum, ref Can_Msg[] msg, ushort length, uint timeout)
        {
            return CAN_TransmitArray(devNum, msg, length, timeout);
        }

        /// <summary>
        /// Received frames are written into the caller's existing array, and the native return
        /// value is passed back as is.
        /// </summary>
        public static int CAN_Receive(uint devNum, ref Can_Msg[] msg, ushort length, uint timeout)
        {
            return CAN_ReceiveArray(devNum, msg, length, timeout);
        }

        /// <summary>
        /// Same pattern as CAN_Transmit but for CanFD_Msg arrays. msgs.Length bounds what length
        /// may be.
        /// </summary>
        public static int CANFD_Transmit(uint devNum, ref CanFD_Msg[] msgs, ushort length, uint timeout)
        {
            return CANFD_TransmitArray(devNum, msgs, length, timeout);
        }

        public static int CANFD_Receive(uint devNum, ref CanFD_Msg[] msgs, ushort length, uint timeout)
        {
            return CANFD_ReceiveArray(devNum, msgs, length, timeout);
        }

        /// <summary>
        /// These two load hcanbus.dll by bare name, so the loader resolves it through its normal
        /// search order rather than through DLLPATH.
        /// </summary>
        [DllImport("hcanbus.dll", EntryPoint = "CANFD_Transmit")]
        public static extern int CANFD_Transmit(uint devNum, IntPtr Receive, ushort length, uint timeout);

        [DllImport("hcanbus.dll", EntryPoint = "CANFD_Receive")]
        public static extern int CANFD_Receive(uint devNum, IntPtr Receive, ushort length, uint timeout);
    }
}
