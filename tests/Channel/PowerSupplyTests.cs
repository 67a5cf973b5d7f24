/*
 * Checks HSPYChannel's voltage, current and output-switch commands against a simulated power
 * supply, wired through SimLink. The nested Supply class only attaches the transmitter. Setting
 * 24.0 V stores 240 in register 0x1000, tenths of a volt, and switching on stores 1 in register
 * 0x1004.
 */
using Bravevia.IMotion.Data;
using ServoSim;
using Xunit;

namespace Bravevia.IMotion.Tests.Channel
{
    /// <summary>
    /// HSPYChannel (Modbus RTU) against the power supply stand-in.
    /// </summary>
    public class PowerSupplyTests
    {
        private class Supply : HSPYChannel
        {
            public Supply(ITransmitter transmitter) => Transmitter = transmitter;
        }

        [Fact]
        public void VoltageCurrentAndSwitchAreSetAndReadBack()
        {
            var psu = new PowerSupply();
            var channel = new Supply(new SimLink(psu.Input, output => psu.Output = output));
            Assert.True(channel.SetVoltageAndCurrent(24.0, 2.5));
            Assert.Equal(240, psu.Registers[0x1000]);
            Assert.True(channel.ReadSetVoltageAndCurrent(out var volts, out var amps));
            Assert.Equal((24.0, 2.5), (volts, amps));
            Assert.True(channel.OperatePowerSwitch(true));
            Assert.Equal(1, psu.Registers[0x1004]);
        }
    }
}
