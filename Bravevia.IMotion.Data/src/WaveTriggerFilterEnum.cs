/*
 * A one-byte waveform trigger filter count whose value equals the count in its Description, from
 * None at 0 up to 8 times at 0x08; member names run one ahead, so D3 is 2 times.
 */
using System.ComponentModel;

namespace Bravevia.IMotion.Data
{
    public enum WaveTriggerFilterEnum : byte
    {
        [Description("None")]
        D1 = 0x00,
        [Description("Once")]
        D2 = 0x01,
        [Description("2 times")]
        D3 = 0x02,
        [Description("3 times")]
        D4 = 0x03,
        [Description("4 times")]
        D5 = 0x04,
        [Description("5 times")]
        D6 = 0x05,
        [Description("6 times")]
        D7 = 0x06,
        [Description("7 times")]
        D8 = 0x07,
        [Description("8 times")]
        D9 = 0x08,
    }
}
