namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// Stands in for ChannelHelper.GetChannel while Channel.cs and ChannelHelper.cs are out of the
    /// build (their protocol frame classes come later): no channel exists yet, so none is given.
    /// Remove this file together with the two Compile Remove lines.
    /// </summary>
    public static class TransmitterChannel
    {
        public static IChannel GetChannel(this ITransmitter transmitter) => null;
    }
}
