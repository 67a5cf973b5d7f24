/*
 * Rewrites captions on the waveform settings window after it is built, finding controls by name.
 * For en-US or ja-JP it sets fixed translated text, and for any other locale it leaves the
 * designer text. It always rebuilds the vertical-mode combo box with catalog captions and keeps
 * the selected mode. Missing names, or names on another control type, are skipped silently, so
 * renaming a designer control stops its translation without any error.
 */
namespace Bravevia.IMotion.CAN.Localization
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;
    using DevComponents.DotNetBar;
    using DevComponents.DotNetBar.Controls;
    using Bravevia.IMotion.Component.WaveControl;
    using Bravevia.IMotion.CAN.Wave;

    /// <summary>
    /// 波形设置窗体在 InitializeComponent 之后按当前语言（en-US / ja-JP）按控件名刷新文本；未知项保留 designer 文本。
    /// </summary>
    internal static class IcanWaveSettingFormLocalizer
    {
        public static void Apply(WaveSettingForm form)
        {
            if (form is null)
                return;

            // Reading CurrentLocale also runs localization initialization if it has not run yet.
            string locale = IcanLocalization.CurrentLocale;
            if (string.Equals(locale, IcanLocale.EnUs, StringComparison.OrdinalIgnoreCase))
                ApplyEnglish(form);
            else if (string.Equals(locale, IcanLocale.JaJp, StringComparison.OrdinalIgnoreCase))
                ApplyJapanese(form);

            // Runs for every locale, including zh-CN, because the combo captions come from the
            // catalog rather than from fixed text.
            ApplyVerticalModeCombo(form);
        }

        /// <summary>
        /// Delegates straight to Apply, so it applies whichever locale is active, not only English.
        /// </summary>
        public static void ApplyIfEnglish(WaveSettingForm form) => Apply(form);

        private static void ApplyEnglish(WaveSettingForm form)
        {
            form.Text = "Waveform Settings";

            // Each helper checks the control's type before setting text, so a name found on a
            // different kind of control is ignored.
            ApplyLabel(form, "labelX1", "Predefined legend colors:");
            ApplyLabel(form, "labelX2", "Custom legend colors:");
            ApplyLabel(form, "labelX3", "Maximum display points:");
            ApplyLabel(form, "labelX4", "Background color:");
            ApplyLabel(form, "labelX6", "Range (1~2147483647)");
            ApplyLabel(form, "labelX7", "Vertical axis display mode:");
            ApplyLabel(form, "labelX8", "Show grid lines:");
            ApplyLabel(form, "labelX9", "Maximum reserved points:");
            ApplyLabel(form, "labelX16", "Range (1~2147483647)");
            ApplyLabel(form, "labelX17", "After reaching maximum reserved points:");

            ApplyRadio(form, "radioContinueCollecting", "Continue collecting");
            ApplyRadio(form, "radioStopCollecting", "Stop collecting");
            ApplyRadio(form, "radioShowGridLine", "Yes");
            ApplyRadio(form, "radioHideGridLine", "No");
            ApplyButton(form, "btnSave", "Save");
            ApplyButton(form, "btnCancel", "Cancel");
            ApplySuperTab(form, "superTabItem1", "Global Settings");
        }

        private static void ApplyJapanese(WaveSettingForm form)
        {
            form.Text = "波形設定";

            ApplyLabel(form, "labelX1", "定義済み凡例色：");
            ApplyLabel(form, "labelX2", "カスタム凡例色：");
            ApplyLabel(form, "labelX3", "最大表示点数：");
            ApplyLabel(form, "labelX4", "背景色：");
            ApplyLabel(form, "labelX6", "範囲 (1~2147483647)");
            ApplyLabel(form, "labelX7", "縦軸表示モード：");
            ApplyLabel(form, "labelX8", "グリッド線表示：");
            ApplyLabel(form, "labelX9", "最大保持点数：");
            ApplyLabel(form, "labelX16", "範囲 (1~2147483647)");
            ApplyLabel(form, "labelX17", "最大保持点数到達後：");

            ApplyRadio(form, "radioContinueCollecting", "収集を継続");
            ApplyRadio(form, "radioStopCollecting", "収集を停止");
            ApplyRadio(form, "radioShowGridLine", "はい");
            ApplyRadio(form, "radioHideGridLine", "いいえ");
            ApplyButton(form, "btnSave", "保存");
            ApplyButton(form, "btnCancel", "キャンセル");
            ApplySuperTab(form, "superTabItem1", "全体設定");
        }

        /// <summary>
        /// The current selection is captured before rebinding because clearing DataSource drops it.
        /// JointMode is used when nothing is selected or the value isn't a VerticalMode.
        /// </summary>
        private static void ApplyVerticalModeCombo(WaveSettingForm form)
        {
            var combo = FindControl(form, "cmbVerticalMode") as ComboBoxEx;
            if (combo is null)
                return;

            VerticalMode selected = VerticalMode.Joint;
            if (combo.SelectedValue is VerticalMode current)
                selected = current;

            // Clearing the source and member names first lets the new list bind cleanly with fresh
            // DisplayMember and ValueMember settings.
            combo.DataSource = null;
            combo.DisplayMember = string.Empty;
            combo.ValueMember = string.Empty;
            combo.DataSource = Enum.GetValues(typeof(VerticalMode))
                .OfType<VerticalMode>()
                .Select(mode => Tuple.Create(GetVerticalModeCaption(mode), mode))
                .ToArray();
            // Item1 and Item2 are the Tuple property names: the caption is displayed, and the
            // VerticalMode value is what SelectedValue reads and writes.
            combo.DisplayMember = "Item1";
            combo.ValueMember = "Item2";
            combo.SelectedValue = selected;
        }

        /// <summary>
        /// Any value other than IndependentMode or ClassifiedMode, including JointMode, gets the
        /// Joint caption. A missing key shows as the key text itself.
        /// </summary>
        private static string GetVerticalModeCaption(VerticalMode mode)
        {
            switch (mode)
            {
                case VerticalMode.Alone:
                    return Ican.T("ICAN.Wave.VerticalMode.Alone");

                case VerticalMode.Classified:
                    return Ican.T("ICAN.Wave.VerticalMode.Classified");

                default:
                    return Ican.T("ICAN.Wave.VerticalMode.Joint");
            }
        }

        private static void ApplyLabel(Control root, string name, string text)
        {
            if (FindControl(root, name) is LabelX label)
                label.Text = text;
        }

        private static void ApplyRadio(Control root, string name, string text)
        {
            if (FindControl(root, name) is RadioButton radio)
                radio.Text = text;
        }

        private static void ApplyButton(Control root, string name, string text)
        {
            if (FindControl(root, name) is ButtonX button)
                button.Text = text;
        }

        /// <summary>
        /// Tab items are not controls, so they are found through FindSuperTabItems. Every item with
        /// the name gets the text, not only the first.
        /// </summary>
        private static void ApplySuperTab(Control root, string name, string text)
        {
            foreach (var tab in FindSuperTabItems(root))
            {
                if (tab is not null && tab.Name == name)
                    tab.Text = text;
            }
        }

        /// <summary>
        /// A depth-first search that checks the root itself before its children and returns the
        /// first match.
        /// </summary>
        private static Control? FindControl(Control? root, string name)
        {
            if (root is null)
                return null;

            if (root.Name == name)
                return root;

            foreach (Control child in root.Controls)
            {
                Control? found = FindControl(child, name);
                if (found is not null)
                    return found;
            }

            return null;
        }

        /// <summary>
        /// Yields the tabs of every SuperTabControl in the tree, the root's own tabs first, then
        /// recurses through all child controls, including those of a SuperTabControl.
        /// </summary>
        private static IEnumerable<SuperTabItem> FindSuperTabItems(Control? root)
        {
            if (root is SuperTabControl stc)
            {
                foreach (SuperTabItem item in stc.Tabs)
                    yield return item;
            }

            if (root is null)
                yield break;

            foreach (Control child in root.Controls)
            {
                foreach (SuperTabItem item in FindSuperTabItems(child))
                    yield return item;
            }
        }
    }
}
