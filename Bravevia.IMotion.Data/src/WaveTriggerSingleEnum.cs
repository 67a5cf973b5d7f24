/*
 * A one-byte on/off switch for the waveform trigger: B1 is 0 for off and B2 is 1 for on.
 */
using System.ComponentModel;

namespace Bravevia.IMotion.Data
{
    public enum WaveTriggerSingleEnum : byte
    {
        [Description("OFF")]
        B1 = 0x00,
        [Description("ON")]
        B2 = 0x01,
    }
}
