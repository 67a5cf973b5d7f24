/*
 * Two sealed test windows share DriveTestFormBase. Each passes the owner and the two lines from
 * the main form to the base, with null as the fourth argument, and picks its test mode
 * (WholeMachine or WholeMachine2) through the Mode override. Each sets its window title from a
 * localized key in the constructor, and sets it again whenever localized resources are reapplied.
 */
using Bravevia.IMotion.CAN.Common;
using Bravevia.IMotion.CAN.Localization;

namespace Bravevia.IMotion.CAN.BoardTest
{
    /// <summary>整机测试窗口。</summary>
    public sealed class DriveWholeMachineTestForm : DriveTestFormBase
    {
        public DriveWholeMachineTestForm(MainForm owner, string driveModelLineFromMain, string productionNoLineFromMain)
            : base(owner, driveModelLineFromMain, productionNoLineFromMain, null)
        {
            Text = Ican.T("ICAN.Main.Action.MachineTest");
        }

        protected override DriveTestMode Mode => DriveTestMode.WholeMachine;

        protected override void ApplyIcanLocalizedResources()
        {
            // Resources are looked up under DriveTestFormBase rather than this class, then the
            // shared core step runs.
            IcanWinFormsResourceApplier.Apply(this, typeof(DriveTestFormBase));
            ApplyIcanLocalizedResourcesCore();
        }

        protected override void ApplyIcanLocalizedResourcesCore()
        {
            base.ApplyIcanLocalizedResourcesCore();
            // Set after the base call, so this mode's title is the last value written to Text.
            Text = Ican.T("ICAN.Main.Action.MachineTest");
        }
    }

    /// <summary>整机测试 2 窗口。</summary>
    public sealed class DriveWholeMachineTest2Form : DriveTestFormBase
    {
        public DriveWholeMachineTest2Form(MainForm owner, string driveModelLineFromMain, string productionNoLineFromMain)
            : base(owner, driveModelLineFromMain, productionNoLineFromMain, null)
        {
            Text = Ican.T("ICAN.Main.Action.MachineTest2");
        }

        /// <summary>
        /// Differs from the whole-machine window only in this mode and the title key.
        /// </summary>
        protected override DriveTestMode Mode => DriveTestMode.WholeMachine2;

        protected override void ApplyIcanLocalizedResources()
        {
            IcanWinFormsResourceApplier.Apply(this, typeof(DriveTestFormBase));
            ApplyIcanLocalizedResourcesCore();
        }

        protected override void ApplyIcanLocalizedResourcesCore()
        {
            base.ApplyIcanLocalizedResourcesCore();
            Text = Ican.T("ICAN.Main.Action.MachineTest2");
        }
    }
}
