/*
 * Builds a board-test window on the drive-test base form, passing null as the base constructor's
 * last argument, and keeps its title as the board-test string whenever localized resources are
 * applied again.
 */
using System;
using Bravevia.IMotion.CAN.Common;
using Bravevia.IMotion.CAN.Localization;

namespace Bravevia.IMotion.CAN.BoardTest
{
    /// <summary>
    /// 板卡测试窗口：沿用驱动测试基类的测试逻辑，仅设置窗口标题。
    /// </summary>
    public sealed class DriveBoardTestForm : DriveTestFormBase
    {
        public DriveBoardTestForm(
            MainForm owner,
            string driveModelLineFromMain,
            string productionNoLineFromMain)
            : base(owner, driveModelLineFromMain, productionNoLineFromMain, null)
        {
            Text = Ican.T("ICAN.Main.Action.BoardTest");
        }

        protected override void ApplyIcanLocalizedResources()
        {
            // Resources are looked up under the base form's type, so this form reuses the
            // drive-test resource set.
            Localization.IcanWinFormsResourceApplier.Apply(this, typeof(DriveTestFormBase));
            ApplyIcanLocalizedResourcesCore();
        }

        protected override void ApplyIcanLocalizedResourcesCore()
        {
            base.ApplyIcanLocalizedResourcesCore();
            // Runs after the base call so the base's own text does not overwrite the board-test
            // title.
            Text = Ican.T("ICAN.Main.Action.BoardTest");
        }
    }
}
