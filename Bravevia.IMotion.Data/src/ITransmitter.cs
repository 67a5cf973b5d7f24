using System;

namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// Byte-level transport under a channel. Dispose must release the device even if Close was
    /// never called.
    /// </summary>
    public interface ITransmitter : IDisposable
    {
        /// <summary>
        /// Raised when the device opens, closes or is removed, so listeners should re-read IsOpen.
        /// </summary>
        event EventHandler StatusChanged;

        /// <summary>
        /// Tells callers which kind of transport this is, since DeviceID and the descriptions
        /// depend on it.
        /// </summary>
        DeviceType DeviceType { get; }

        /// <summary>
        /// 设备唯一ID 
        /// </summary>
        string DeviceID { get; }

        /// <summary>
        /// 设备名字
        /// </summary>
        string DeviceName { get; }

        /// <summary>
        /// 简短描述
        /// </summary>
        string SimpleDescription { get; }

        /// <summary>
        /// 完整描述
        /// </summary>
        string CompleteDescription { get; }

        /// <summary>
        /// 读超时
        /// </summary>
        uint ReadTimeout { get; }

        /// <summary>
        /// 写超时
        /// </summary>
        uint WriteTimeout { get; }

        /// <summary>
        /// 打开状态
        /// </summary>
        bool IsOpen { get; }

        /// <summary>
        /// 打开设备
        /// </summary>
        bool Open();

        /// <summary>
        /// 返回打开状态，可以反复调用
        /// </summary>
        /// <returns></returns>
        bool Close();

        /// <summary>
        /// 读数据
        /// </summary>
        /// <param name="data">数据</param>
        /// <param name="length">数据长度</param>
        /// <returns>实际读取的数据长度</returns>
        int Read(out byte[] data, int length);

        /// <summary>
        /// 读取一个字节
        /// </summary>
        /// <returns></returns>
        int ReadByte();

        /// <summary>
        /// 写数据
        /// </summary>
        /// <param name="data"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        int Write(byte[] data, int offset, int length);

        /// <param name="value"></param>
        /// <returns></returns>
        int WriteByte(byte value);

        /// <summary>
        /// 清除通道数据
        /// </summary>
        /// <returns></returns>
        bool FlushBuffer();

        /// <summary>
        /// The timeout is in the transport's own units. Reads that run past it return fewer bytes
        /// than asked, so callers must check the count Read returns.
        /// </summary>
        void SetReadTimeout(uint timeout);

        /// <summary>
        /// 设置发送数据超时
        /// </summary>
        /// <param name="timeout">Num</param>
        void SetWriteTimeout(uint timeout);
    }
}
