using System;

namespace Bravevia.IMotion.CAN.Common.Device
{
    /// <summary>
    /// CAN FD 分析仪的统一接口（禾华盛、珠海创芯、智嵌物联、SLCAN）。
    /// </summary>
    public interface ICANFDAnalyzer
    {
        bool IsOpen { get; }

        string SerialNumber { get; }

        /// <summary>分析仪类型说明。</summary>
        string AnalyzerKindCaption { get; }

        /// <summary>为 true 时发送失败不弹窗。</summary>
        bool SuppressTransmitErrorDialog { get; set; }

        /// <summary>是否支持固件升级。</summary>
        bool SupportUpgrade { get; }

        /// <summary>可选收发录制器。</summary>
        CanTrafficRecorder TrafficRecorder { get; set; }

        /// <summary>收到一帧：逻辑 CAN ID 与 64 字节数据域。</summary>
        event Action<uint, byte[]> FrameCollected;

        bool Open(uint nomBaud, uint datBaud);

        bool Close();

        bool Transmit(uint canId, byte[] data);

        /// <summary>读取驱动缓存中的帧并逐帧触发 <see cref="FrameCollected"/>。</summary>
        void ReceiveFrames();
    }
}
