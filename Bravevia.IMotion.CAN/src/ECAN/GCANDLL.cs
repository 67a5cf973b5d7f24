/*
 * Binds the functions of a CAN adapter library and adds a wrapper that sets up a channel from a
 * baud rate instead of raw timing bytes. Each call names the adapter by device type and device
 * index. Channel-level calls also take a CAN channel index. The wrapper looks up the two timing
 * bytes, writes them into the caller's config and then calls the native InitCAN.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ECAN
{
    public static class GCANDLL
    {
        /// <summary>
        /// A relative path with a folder part, so the library is looked for in a GCAN subfolder,
        /// not by bare name.
        /// </summary>
        private const string GcanDll = @"GCAN\ECanVci.dll";

        [DllImport(GcanDll, EntryPoint = "OpenDevice")]
        public static extern GCAN_STATUS OpenDevice(uint DeviceType, uint DeviceInd, uint Reserved);

        [DllImport(GcanDll, EntryPoint = "CloseDevice")]
        public static extern GCAN_STATUS CloseDevice(uint DeviceType, uint DeviceInd);

        [DllImport(GcanDll, EntryPoint = "InitCAN")]
        public static extern GCAN_STATUS InitCAN(uint DeviceType, uint DeviceInd, uint CANInd, ref GCAN_INIT_CONFIG InitConfig);

        [DllImport(GcanDll, EntryPoint = "StartCAN")]
        public static extern GCAN_STATUS StartCAN(uint DeviceType, uint DeviceInd, uint CANInd);

        [DllImport(GcanDll, EntryPoint = "ResetCAN")]
        public static extern GCAN_STATUS ResetCAN(uint DeviceType, uint DeviceInd, uint CANInd);

        /// <summary>
        /// Send is passed by reference, so the native side receives the address of the caller's
        /// frame struct rather than a copy of its value.
        /// </summary>
        [DllImport(GcanDll, EntryPoint = "Transmit")]
        public static extern GCAN_STATUS Transmit(uint DeviceType, uint DeviceInd, uint CANInd, ref GCAN_OBJ Send, ushort length);

        /// <summary>
        /// The out parameter gives room for one GCAN_OBJ, filled by the native call.
        /// </summary>
        [DllImport(GcanDll, EntryPoint = "Receive")]
        public static extern GCAN_STATUS Receive(uint DeviceType, uint DeviceInd, uint CANInd, out GCAN_OBJ Receive, uint length, uint WaitTime);

        [DllImport(GcanDll, EntryPoint = "ReadErrInfo")]
        public static extern GCAN_STATUS ReadErrInfo(uint DeviceType, uint DeviceInd, uint CANInd, out GCAN_ERR_INFO ReadErrInfo);

        [DllImport(GcanDll, EntryPoint = "ReadBoardInfo")]
        public static extern GCAN_STATUS ReadBoardInfo(uint DeviceType, uint DeviceInd, out GCAN_BOARD_INFO ReadErrInfo);

        /// <summary>
        ///  使用波特率作为参数的包装
        /// </summary>
        /// <param name="DeviceType"></param>
        /// <param name="DeviceInd"></param>
        /// <param name="CANInd"></param>
        /// <param name="BaudRate"></param>
        /// <param name="InitConfig"></param>
        /// <returns></returns>
        public static GCAN_STATUS InitCAN(uint DeviceType, uint DeviceInd, uint CANInd, uint BaudRate, ref GCAN_INIT_CONFIG InitConfig)
        {
            // An unlisted rate such as 300 returns STATUS_ERR before InitConfig is touched or the
            // device is called.
            if (!BaudRateTimingMappings.TryGetValue(
                    BaudRate,
                    out ValueTuple<byte, byte> BaudRateConfig))
            {
                return GCAN_STATUS.STATUS_ERR;
            }
            // Writes into the caller's struct through ref, so the caller sees the chosen timing
            // afterwards. For example, 250 sets Timing0 to 0x01 and Timing1 to 0x1C.
            InitConfig.Timing0 = BaudRateConfig.Item1;
            InitConfig.Timing1 = BaudRateConfig.Item2;
            // Without the BaudRate argument, this resolves to the extern overload rather than
            // recursing.
            return InitCAN(DeviceType, DeviceInd, CANInd, ref InitConfig);
        }

        /// <summary>
        /// 从波特到参数一和参数二的映射关系
        /// </summary>
        private static readonly Dictionary<uint, ValueTuple<byte, byte>>
            BaudRateTimingMappings = new Dictionary<uint, ValueTuple<byte, byte>>
            {
                { 1000u, new ValueTuple<byte, byte>(0, 0x14) },
                { 800u, new ValueTuple<byte, byte>(0, 0x16) },
                { 666u, new ValueTuple<byte, byte>(0x80, 0xB6) },
                { 500u, new ValueTuple<byte, byte>(0, 0x1C) },
                { 400u, new ValueTuple<byte, byte>(0x80, 0xFA) },
                { 250u, new ValueTuple<byte, byte>(0x01, 0x1C) },
                { 200u, new ValueTuple<byte, byte>(0x81, 0xFA) },
                { 125u, new ValueTuple<byte, byte>(0x03, 0x1C) },
                { 100u, new ValueTuple<byte, byte>(0x04, 0x1C) },
                { 80u, new ValueTuple<byte, byte>(0x83, 0xFF) },
                { 50u, new ValueTuple<byte, byte>(0x09, 0x1C) }
            };
    }
}
