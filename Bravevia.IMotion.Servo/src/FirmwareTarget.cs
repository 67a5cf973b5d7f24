/*
 * Runs firmware operations on a driver: switching between boot and normal mode, flashing a
 * firmware image, and passing upgrade progress to subscribers. ResetSoftware and Upgrade both
 * re-read the driver and boot versions in a finally block, so version data is refreshed even on
 * failure or exception. Upgrade refuses to run unless the driver is already in boot mode, so
 * ResetSoftware(true) must come first.
 */
using Bravevia.IMotion.Config;
using Bravevia.IMotion.Data;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.Servo
{
    [TargetDescription("Firmware", new[] { "firmware" })]
    public class FirmwareTarget : Target<FirmwareConfig>
    {
        public event System.EventHandler<UpgradeProgress> FirmwareUpgrading;

        public string UpgradingFirmware { get; set; }

        public FirmwareTarget(Driver driver) : base(driver) { }

        public bool ResetSoftware(bool bootMode, bool force = false)
        {
            try
            {
                // Skips the reset when the driver already has the requested mode flag, unless
                // force is set; e.g. bootMode true with Boot already set returns true without
                // resetting.
                if (force || !Driver.Mode.HasFlag(bootMode ? DriverMode.Boot : DriverMode.Normal))
                {
                    // For a Lambda-series drive on virtual communication, the mode is updated in
                    // place instead of sending a reset.
                    if (Driver.DriveModel.Series.IsLambda && Driver.DriveModel.Comm.Type == CommType.Virtual)
                    {
                        Driver.Update_Mode(bootMode, force);
                        return true;
                    }
                    return Driver.Communicator.ResetSoftware(bootMode, force,
                        Config.RebootTime, ExecuteMode.Sync);
                }
                return true;
            }
            finally
            {
                Driver.Communicator.ReadDriverVersion(ExecuteMode.Medium, out (DriverVersion, BootVersion) version);
            }
        }

        public bool Upgrade(Firmware firmware)
        {
            try
            {
                if (!Driver.Mode.HasFlag(DriverMode.Boot))
                {
                    LogHelper.Error($"{firmware.Description}固件升级失败", "驱动器未进入BOOT模式", LogLevel.Error);
                    return false;
                }
                // Holds the file name only while the synchronous upgrade runs; the finally block
                // clears it.
                UpgradingFirmware = firmware.FileName;
                return Driver.Communicator.UpgradeFirmware(firmware, ExecuteMode.Sync);
            }
            finally
            {
                UpgradingFirmware = null;
                Driver.Communicator.ReadDriverVersion(ExecuteMode.Medium, out (DriverVersion, BootVersion) version);
            }
        }

        public void InitUpgrade(UpgradeProgress progress)
        {
            FirmwareUpgrading?.Invoke(this, progress);
        }
    }
}
