/*
 * Pushes prepared parameter rows into a drive's RAM and then commits them to EEPROM, reporting
 * progress through the supplied log callback. It returns success, a user-facing error message and
 * the number of rows the transfer reported as eligible.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Bravevia.IMotion.CAN.Common;
using Bravevia.IMotion.CAN.Common.Protocol;
using Bravevia.IMotion.CAN.Localization;
using Bravevia.IMotion.CAN.Parameter;

namespace Bravevia.IMotion.CAN.BoardTest
{
    /// <summary>下发已加载参数行至驱动器 RAM，并写入 EEPROM。</summary>
    internal static class BoardTestParameterImportHelper
    {
        internal static async Task<(bool ok, string errorMessage, int eligible)> ImportParameterRowsToDeviceAsync(
            HostComputer host,
            int driveIndex,
            IList<ParameterCatalogRow> rows,
            Action<string> log,
            CancellationToken ct)
        {
            if (host == null)
                return (false, Ican.T("ICAN.DriveTest.Err.HostNotInitialized"), 0);
            if (rows == null || rows.Count == 0)
                return (false, Ican.T("ICAN.DriveTest.Err.NoParameterRows"), 0);

            ParameterIoDiagnostics transferDiag = new ParameterIoDiagnostics();
            int eligible = 0;
            // The synchronous transfer runs on the thread pool, and the token only stops it from
            // being scheduled, not once it has begun. Because of ConfigureAwait(false), log may be
            // called off the caller's context from here on.
            bool transferOk = await Task.Run(() => host.TryTransferCatalogParameterValues(driveIndex, rows, out eligible,
                transferDiag), ct).ConfigureAwait(false);
            if (!transferOk)
            {
                // The detailed diagnostics go only to the log; the caller gets a generic message
                // and an eligible count of 0.
                string detail = transferDiag != null && transferDiag.HasLines
                    ? transferDiag.BuildTextBody()
                    : Ican.T("ICAN.DriveTest.Err.ParamTransferFailed");
                log(detail);
                return (false, Ican.T("ICAN.DriveTest.Err.ParamTransferFailed"), 0);
            }

            log(Ican.F("ICAN.DriveTest.Log.ParamSentToRamFmt", eligible));
            log(Ican.T("ICAN.DriveTest.Log.ParamWritingEeprom"));
            Tuple<bool, byte> eep = await host.DriverParamSaveToEepromAsync(driveIndex, ct).ConfigureAwait(false);
            if (!eep.Item1)
            {
                string msg = Ican.F("ICAN.DriveTest.Log.ParamEepromFailFmt", DriverExecutionStatus.Format(eep.Item2));
                log(msg);
                // The values were already written to RAM at this point, so the eligible count is
                // still returned with the failure.
                return (false, msg, eligible);
            }

            log(Ican.T("ICAN.DriveTest.Log.ParamEepromOk"));
            return (true, null, eligible);
        }
    }
}
