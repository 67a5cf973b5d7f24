/*
 * Runs one drive test step by picking a handler from the step kind and returning a success flag
 * with optional error text. The log title comes from _stepDefaultTexts when the index is in range,
 * otherwise from the kind. Several kinds share a handler and differ only in the arguments passed.
 * Exceptions, including cancellation, come back as failure results instead of propagating.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Bravevia.IMotion.CAN.Common;
using Bravevia.IMotion.CAN.Localization;

namespace Bravevia.IMotion.CAN.BoardTest
{
    public partial class DriveTestFormBase : CanOffice2007FormBase
    {
        #region Step actions

        private async Task<(bool Success, string? Error)> ExecuteStepAsync(
            int stepIndex,
            DriveTestStepKind kind,
            HostComputer host,
            int driveIndex,
            CancellationToken ct,
            Action<string> log)
        {
            // Falls back to the kind's base title when the index is outside the array, for example
            // -1 or any value at or past its length.
            string logTitle = stepIndex >= 0 && stepIndex < _stepDefaultTexts.Length
                ? _stepDefaultTexts[stepIndex]
                : BaseTitleForStepKind(kind);

            try
            {
                switch (kind)
                {
                    case DriveTestStepKind.ParameterReset:
                        // Shares its handler with DriverFactoryReset, which passes true for the
                        // last argument instead of false.
                        return await StepDriverFactoryResetAsync(host, driveIndex, log, ct, logTitle, false);
                    case DriveTestStepKind.ParameterImportFromFile:
                        return await StepParameterImportFromFileAsync(host, driveIndex, log, ct, logTitle);
                    case DriveTestStepKind.SoftReboot:
                        return await StepSoftRebootAsync(host, driveIndex, log, ct, logTitle);
                    case DriveTestStepKind.EncoderZero:
                        return await StepEncoderZeroAsync(host, driveIndex, ct, log, logTitle);
                    case DriveTestStepKind.LowSpeedForwardReverse:
                        return await StepLowSpeedForwardReverseAsync(host, driveIndex, ct, log, logTitle);
                    case DriveTestStepKind.RunLowSpeed:
                        // The three speed-run kinds share StepSpeedRunAsync and differ only in the
                        // value passed: 700, 5000 or 10000.
                        return await StepSpeedRunAsync(host, driveIndex, 700, ct, log, logTitle);
                    case DriveTestStepKind.RunMediumSpeed:
                        return await StepSpeedRunAsync(host, driveIndex, 5000, ct, log, logTitle);
                    case DriveTestStepKind.RunHighSpeed:
                        return await StepSpeedRunAsync(host, driveIndex, 10000, ct, log, logTitle);
                    case DriveTestStepKind.WriteDriverNumber:
                        // This handler runs synchronously and gets no cancellation token, so it is
                        // not awaited and cannot be stopped partway.
                        return StepWriteNumber(host, driveIndex, log, logTitle);
                    case DriveTestStepKind.DriverFactoryReset:
                        return await StepDriverFactoryResetAsync(host, driveIndex, log, ct, logTitle, true);
                    default:
                        return (false, Ican.T("ICAN.DriveTest.Err.UnknownStep"));
                }
            }
            catch (OperationCanceledException)
            {
                // This catch must come before the general one, so a stop is reported with the
                // localized stopped text rather than the exception's own message.
                return (false, Ican.T("ICAN.DriveTest.Err.TestStopped"));
            }
            catch (Exception ex)
            {
                string error = ex.Message;
                return (false, error);
            }

        }
        #endregion
    }
}
