/*
 * Target named "Register" that keeps the registration details on the Driver up to date. Each write
 * of registration or driver model data is followed by a fresh read, even when the write throws.
 * Motor model writes are followed by a read of the motor model. Refresh reads only for a real,
 * open driver in Normal mode.
 */
using Bravevia.IMotion.Config;
using Bravevia.IMotion.Data;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.Servo
{
    [TargetDescription("Register", "register")]
    public class RegisterTarget : Target
    {
        public RegisterTarget(Driver driver) : base(driver)
        {
        }

        public override void Refresh()
        {
            if ((Driver.DeviceType != DeviceType.Simu) && Driver.IsOpen && (Driver.Mode == DriverMode.Normal))
            {
                ReadRegisterInfo();
            }
        }
        public void ReadRegisterInfo()
        {
            if (Driver.Communicator.ReadRegisterInfo(Driver.OriginalModel, out RegisterInfo regInfo))
            {
                Driver.Company = regInfo.Company;
                Driver.RegisterCount = regInfo.Count;
                // A remaining value of 0xFFFF is shown as the localized "indefinite" text; any
                // other value is shown as its number.
                Driver.RemainingHour = regInfo.Remain == 0xFFFF ? Lang.GetText("indefinite") : regInfo.Remain.ToString();
            }
            else
            {
                // A failed read clears the company and count and sets the remaining hours to "0",
                // so stale values never stay.
                Driver.Company = string.Empty;
                Driver.RegisterCount = 0;
                Driver.RemainingHour = "0";
            }
        }
        public bool WriteRegisterInfo(string regCode, out object executeCode)
        {
            try
            {
                return Driver.Communicator.WriteRegisterInfo(regCode, out executeCode);
            }
            finally
            {
                // The finally block rereads the registration in every case, so the driver
                // properties reflect the device after the attempt.
                ReadRegisterInfo();
            }
        }
        public bool WriteDriverModel(bool isWrite, string model, ushort dateNum, ushort makeNum, ushort seriesNum, ExecuteMode mode, out int result)
        {
            try
            {
                // The model string is sent as ASCII bytes. Step is 1 when isWrite is set and 2
                // otherwise.
                DriverSn driverSn = new DriverSn
                {
                    Month = dateNum,
                    MakeNumber = makeNum,
                    Number = seriesNum,
                    DriverModel = System.Text.Encoding.ASCII.GetBytes(model),
                    Step = (byte)(isWrite ? 1 : 2)
                };
                return Driver.Communicator.WriteDriverModel(driverSn, mode, out result);
            }
            finally
            {
                ReadRegisterInfo();
            }
        }
        public bool WriteMotorModel(byte axis, string model, byte year, byte month, ushort makeNum, ExecuteMode mode)
        {
            // An unknown motor model returns false without any communication.
            if (!MotorConfig.TryGetModel(model, out var motorConfig))
            {
                return false;
            }
            MotorSn motorSn = new MotorSn(motorConfig)
            {
                Year = year,
                Month = month,
                Number = makeNum
            };
            // Motor constants are copied from the config only when it has a Parameter set;
            // otherwise the serial holds just the model, date and number.
            if (motorConfig.Parameter != null)
            {
                motorSn.MaxSpeedx1_2 = motorConfig.Parameter.MaxSpeedx1_2;
                motorSn.Current = motorConfig.Parameter.Current;
                motorSn.Torque = motorConfig.Parameter.Torque;
                motorSn.MaxTorque = motorConfig.Parameter.MaxTorque;
                motorSn.Inertia = motorConfig.Parameter.Inertia;
                motorSn.Bemf = motorConfig.Parameter.Bemf;
                motorSn.Resistance = motorConfig.Parameter.Resistance;
                motorSn.Inductance = motorConfig.Parameter.Inductance;
                motorSn.PolsePairs = motorConfig.Parameter.PolsePairs;
                motorSn.Angle = motorConfig.Parameter.Angle;
                motorSn.SetSpeed = motorConfig.Parameter.SetSpeed;
                motorSn.HotTimeConstant = motorConfig.Parameter.HotTimeConstant;
            }
            try
            {
                return Driver.Communicator.WriteMotorModel(axis, motorSn, mode);
            }
            finally
            {
                // Reads the motor model back at medium priority whatever the write result was.
                Driver.Communicator.ReadMotorModel(axis, ExecuteMode.Medium, out _);
            }
        }
    }
}
