/*
 * A Modbus client for a power-supply module on a serial port, built on ModbusChannel's Request. It
 * reads and writes the voltage and current setpoints, switches the output and changes the slave
 * address, each through one request to a fixed holding-register offset. Values travel as integers
 * scaled to tenths for voltage and thousandths for current.
 */
using System.IO.Ports;
using System.Linq;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.Data
{
    //电源管理模块通讯协议
    public class HSPYChannel : ModbusChannel
    {
        /// <summary>
        /// These are the standard Modbus function codes: 0x03 reads holding registers and 0x10
        /// writes multiple registers.
        /// </summary>
        public const byte READREGISTERDATA = 0x03;
        public const byte WRITEMULTIREGISTERDATA = 0x10;

        /// <summary>
        /// Opens the first serial port name the system lists, at 9600 baud, and addresses slave 1.
        /// </summary>
        public HSPYChannel()
        {
            var portName = SerialPort.GetPortNames().FirstOrDefault();
            this.Transmitter = new SerialPortTransmitter(portName) { BaudRate = 9600 };
            SlaveAddress = 1; //默认设备地址
        }

        public bool ReadSetVoltageAndCurrent(out double voltage, out double current)
        {
            voltage = current = 0;

            // Reads two registers starting at 0x1000: voltage first, then current.
            var requestModel = new HSPYReadRequestModel(SlaveAddress, 0x1000, 2);
            HSPYReadResponseModel response;
            if (Request(requestModel, out response))
            {
                // A raw 120 becomes 12.0 and a raw 1500 becomes 1.5; both outputs stay 0 when the
                // request fails.
                voltage = response.Values[0] / 10.0;
                current = response.Values[1] / 1000.0;
                return true;
            }
            else
                return false;
        }

        public bool SetVoltageAndCurrent(double voltage, double current)
        {
            // The casts truncate, so 12.34 is written as 123 and any precision below one step is
            // lost.
            var values = new ushort[] { (ushort)(voltage * 10), (ushort)(current * 1000) };
            var requestModel = new HSPYWriteRequestModel(SlaveAddress, 0x1000, values);
            HSPYWriteResponseModel response;
            return Request(requestModel, out response);
        }

        public bool OperatePowerSwitch(bool open)
        {
            var values = new ushort[] { (ushort)(open ? 1 : 0) };
            // Register 0x1004 holds the output switch: 1 for on, 0 for off.
            var requestModel = new HSPYWriteRequestModel(SlaveAddress, 0x1004, values);
            HSPYWriteResponseModel response;
            return Request(requestModel, out response);
        }

        public bool SetSlaveAddress(byte slaveAddress)
        {
            var values = new ushort[] { slaveAddress };
            // The request still goes to the current address, and the cached SlaveAddress changes
            // only after the device confirms, so later requests reach the new address.
            var requestModel = new HSPYWriteRequestModel(SlaveAddress, 0x1005, values);
            HSPYWriteResponseModel response;
            if (Request(requestModel, out response))
            {
                SlaveAddress = slaveAddress;
                return true;
            }
            else return false;
        }
    }
}
