/*
 * Holds the outcome of planning a post-factory-reset parameter import for one session and renders
 * it as a single log line; Kind decides which fields the summary reads.
 */
using System;
using System.Collections.Generic;
using Bravevia.IMotion.CAN.Localization;
using Bravevia.IMotion.CAN.Parameter;

namespace Bravevia.IMotion.CAN.BoardTest
{
    /// <summary>
    /// 「恢复出厂后导参」计划。
    /// 与 <see cref="BoardTestPostFactoryResetEntry.ModelPattern"/> 多段 <c>*</c> 通配匹配；GUI 可跳过。
    /// </summary>
    internal sealed class BoardTestPostFactoryResetImportPlan
    {
        /// <summary>本次会话计划类型。</summary>
        internal BoardTestPostFactoryResetImportPlanKind Kind { get; set; }
        internal string ModelAscii { get; set; }
        internal string MatchedModelPattern { get; set; }
        internal string ParameterFilePath { get; set; }
        internal bool WillImportAfterReset { get; set; }
        internal string SkipReason { get; set; }
        /// <summary>
        /// Writable rows loaded ahead of the reset by the planner; they are cleared when the user
        /// skips the import.
        /// </summary>
        internal List<ParameterCatalogRow> PreloadedRows { get; set; }

        internal string BuildSessionSummaryLine()
        {
            switch (Kind)
            {
                case BoardTestPostFactoryResetImportPlanKind.ImportAfterReset:
                    return Ican.F("ICAN.DriveTest.Log.PostResetPlanImportFmt",
                        ParameterFilePath ?? string.Empty,
                        MatchedModelPattern ?? string.Empty);
                case BoardTestPostFactoryResetImportPlanKind.SkippedAfterMatch:
                    // An empty reason falls back to the user-chose-factory-only text.
                    return Ican.F("ICAN.DriveTest.Log.PostResetPlanSkippedFmt",
                        string.IsNullOrEmpty(SkipReason) ? Ican.T("ICAN.DriveTest.Log.UserFactoryOnlyReason") : SkipReason);
                // Kind None, and any other value, reports the model as unconfigured; SkipReason
                // and the file path are ignored in this branch.
                default:
                    return Ican.F("ICAN.DriveTest.Log.PostResetPlanNotConfiguredFmt",
                        string.IsNullOrWhiteSpace(ModelAscii) ? Ican.T("ICAN.DriveTest.Log.EmptyParen") : ModelAscii.Trim());
            }
        }
    }
}
