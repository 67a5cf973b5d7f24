using System.Collections.Generic;
using Bravevia.IMotion.CAN.Common.Device;

namespace Bravevia.IMotion.CAN.Common.Discovery
{
    /// <summary>
    /// 某一厂家的 CAN FD 通道发现：枚举通道，并按候选码率广播读版本收集应答节点。
    /// </summary>
    public interface ICanFdChannelDiscoveryProvider
    {
        IReadOnlyList<DiscoveredCanFdChannelRow> DiscoverChannels(
            IReadOnlyList<uint> arbitrationAndDataBaudCandidates,
            int listenMsPerBaud = 260,
            int settleMsBetweenOpens = 35,
            CanTrafficRecorder trafficRecorder = null);
    }
}
