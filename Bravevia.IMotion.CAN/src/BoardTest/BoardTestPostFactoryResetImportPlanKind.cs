/*
 * Classifies what happens to the import plan after a factory reset.
 */
namespace Bravevia.IMotion.CAN.BoardTest
{
    /// <summary>出厂重置后的导入计划分类。</summary>
    internal enum BoardTestPostFactoryResetImportPlanKind
    {
        None = 0,

        ImportAfterReset,

        SkippedAfterMatch,
    }
}
