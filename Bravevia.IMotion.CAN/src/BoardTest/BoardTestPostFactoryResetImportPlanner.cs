/*
 * Builds an import plan either from a file the user picked or by matching the drive model against
 * the JSON config. It then loads the file's writable rows up front, so a missing or unreadable
 * file shows up in the plan before the reset starts. A plan becomes ImportAfterReset only when
 * rows load. Every failure after a match, or with a chosen file, leaves it SkippedAfterMatch with
 * a reason, while no model or no matching rule leaves it None. ApplyUserSkipImport can later
 * downgrade a plan the GUI declines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bravevia.IMotion.CAN.Localization;
using Bravevia.IMotion.CAN.Parameter;

namespace Bravevia.IMotion.CAN.BoardTest
{
    /// <summary>
    /// 根据 ModelAscii 与 BoardTestPostFactoryResetParams.json 预解析导参文件。
    /// </summary>
    internal static class BoardTestPostFactoryResetImportPlanner
    {
        /// <summary>
        /// 指定导参文件路径时：校验文件存在并预加载可写参数行。
        /// </summary>
        internal static BoardTestPostFactoryResetImportPlan PrepareFromSelectedFile(string modelAscii, string parameterFilePath)
        {
            // The plan starts as skipped and is promoted only at the end, so every early return
            // carries a SkipReason; MatchedModelPattern stays null on this path.
            BoardTestPostFactoryResetImportPlan plan = new BoardTestPostFactoryResetImportPlan
            {
                ModelAscii = modelAscii ?? string.Empty,
                ParameterFilePath = parameterFilePath,
                Kind = BoardTestPostFactoryResetImportPlanKind.SkippedAfterMatch,
                WillImportAfterReset = false
            };

            if (string.IsNullOrWhiteSpace(parameterFilePath))
            {
                plan.SkipReason = Ican.T("ICAN.DriveTest.Err.ParamFilePathEmpty");
                return plan;
            }

            if (!File.Exists(parameterFilePath))
            {
                plan.SkipReason = Ican.F("ICAN.DriveTest.Err.ParamFileNotFoundFmt", parameterFilePath);
                return plan;
            }

            if (!TryLoadWritableParameterRows(parameterFilePath, out List<ParameterCatalogRow> rows, out string err))
            {
                plan.SkipReason = err ?? Ican.T("ICAN.DriveTest.Err.ParamFileLoadFail");
                return plan;
            }

            plan.PreloadedRows = rows;
            plan.Kind = BoardTestPostFactoryResetImportPlanKind.ImportAfterReset;
            plan.WillImportAfterReset = true;
            plan.SkipReason = null;
            return plan;
        }

        internal static BoardTestPostFactoryResetImportPlan PrepareForBoardTest(string modelAscii)
        {
            BoardTestPostFactoryResetImportPlan plan = new BoardTestPostFactoryResetImportPlan
            {
                ModelAscii = modelAscii ?? string.Empty,
                Kind = BoardTestPostFactoryResetImportPlanKind.None,
                WillImportAfterReset = false
            };

            string m = (modelAscii ?? string.Empty).Trim();
            // A blank model returns Kind None with no reason, which the summary reports as not
            // configured.
            if (string.IsNullOrEmpty(m))
                return plan;

            // A missing config file is not an error: TryLoad returns an empty rule list, so the
            // result is the no-match None plan.
            if (!BoardTestPostFactoryResetParamConfig.TryLoad(out BoardTestPostFactoryResetParamConfig cfg, out string loadError))
            {
                plan.Kind = BoardTestPostFactoryResetImportPlanKind.SkippedAfterMatch;
                plan.SkipReason = Ican.F("ICAN.DriveTest.Err.ConfigLoadFailFmt", loadError ?? Ican.T("ICAN.DriveTest.Log.UnknownError"));
                return plan;
            }

            // No matching rule also leaves Kind None; the matched index is not needed.
            if (!BoardTestModelPatternMatcher.TryResolveBestMatch(m, cfg.Entries, out BoardTestPostFactoryResetEntry entry, out int _))
                return plan;

            plan.MatchedModelPattern = entry.ModelPattern?.Trim();
            plan.ParameterFilePath = cfg.ResolveParameterFilePath(entry);
            // From here a rule has matched, so failures are SkippedAfterMatch and the summary
            // shows the reason instead of "not configured".
            plan.Kind = BoardTestPostFactoryResetImportPlanKind.SkippedAfterMatch;

            if (string.IsNullOrEmpty(plan.ParameterFilePath))
            {
                plan.SkipReason = Ican.T("ICAN.DriveTest.Err.ParamPathNotConfigured");
                return plan;
            }

            if (!File.Exists(plan.ParameterFilePath))
            {
                plan.SkipReason = Ican.F("ICAN.DriveTest.Err.ParamFileNotFoundFmt", plan.ParameterFilePath);
                return plan;
            }

            if (!TryLoadWritableParameterRows(plan.ParameterFilePath, out List<ParameterCatalogRow> rows, out string err))
            {
                plan.SkipReason = err ?? Ican.T("ICAN.DriveTest.Err.ParamFileLoadFail");
                return plan;
            }

            plan.PreloadedRows = rows;
            plan.Kind = BoardTestPostFactoryResetImportPlanKind.ImportAfterReset;
            plan.WillImportAfterReset = true;
            plan.SkipReason = null;
            return plan;
        }

        /// <summary>GUI「否，仅恢复出厂」：保留匹配到的路径便于日志，但不执行导参。</summary>
        internal static void ApplyUserSkipImport(BoardTestPostFactoryResetImportPlan plan, string reason)
        {
            if (plan == null)
                return;
            // Rows are dropped so no import can run from this plan; the path and pattern stay for
            // the log.
            plan.WillImportAfterReset = false;
            plan.PreloadedRows = null;
            // A None plan with no matched pattern stays None, so its summary keeps reporting the
            // model as unconfigured and the reason is not shown.
            if (plan.Kind == BoardTestPostFactoryResetImportPlanKind.ImportAfterReset
                || !string.IsNullOrEmpty(plan.MatchedModelPattern))
            {
                plan.Kind = BoardTestPostFactoryResetImportPlanKind.SkippedAfterMatch;
            }

            plan.SkipReason = reason;
        }

        internal static bool TryLoadWritableParameterRows(string filePath, out List<ParameterCatalogRow> rows, out string error)
        {
            rows = null;
            error = null;
            if (string.IsNullOrWhiteSpace(filePath))
            {
                error = Ican.T("ICAN.DriveTest.Err.ParamFilePathEmpty");
                return false;
            }

            if (!File.Exists(filePath))
            {
                error = Ican.F("ICAN.DriveTest.Err.ParamFileNotFoundFmt", filePath);
                return false;
            }

            // A parse failure and a null result share one message.
            if (!ParameterCatalogFileExchange.TryImport(filePath, out var loaded) || loaded == null)
            {
                error = Ican.T("ICAN.DriveTest.Err.CannotParseParamFile");
                return false;
            }

            // Null, useless and read-only rows are removed. For example, a file of ten rows with
            // three read-only ones yields seven, and a file with nothing writable fails.
            rows = loaded.Where(p => p != null && !p.IsAttributeUseless() && !p.IsAttributeReadOnly()).ToList();
            if (rows.Count == 0)
            {
                error = Ican.T("ICAN.DriveTest.Err.ParamFileNoWritable");
                return false;
            }

            return true;
        }
    }
}
