/*
 * Gives dialog forms a shared base that fixes the Office2007 look in the constructor. On load it
 * recolors the control tree and, unless a derived form opts out, applies localized control
 * resources and subscribes to locale changes. The subscription made in OnLoad is removed in
 * OnFormClosed, so the two calls pair up. Locale notifications that arrive off the UI thread are
 * queued onto it before resources are reapplied. Static helpers give buttons, check boxes and
 * combo boxes the same Office2007 styling.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using DevComponents.DotNetBar.Controls;
using Bravevia.IMotion.CAN.Localization;

namespace Bravevia.IMotion.CAN.Common
{
    /// <summary>
    /// 对话框窗体的统一基类：构造时锁定 Office2007 视觉风格，并统一客户区底色。
    /// </summary>
    public class CanOffice2007FormBase : Office2007Form
    {
        /// <summary>
        /// Background shared by the form itself and by any control still left at the default system
        /// control color (see ApplyOffice2007Chrome).
        /// </summary>
        public static readonly Color FormBackColor = Color.FromArgb(0xC2, 0xD9, 0xF7);

        protected CanOffice2007FormBase()
        {
            EnableGlass = false;
            EnableCustomStyle = true;
            BackColor = FormBackColor;
        }

        /// <summary>
        /// Derived forms return false to skip resource application and the locale subscription;
        /// chrome is still applied. OnFormClosed reads this again, so it must return the same value
        /// at close as at load, or the handler is never removed.
        /// </summary>
        protected virtual bool UseIcanWinFormsResources
        {
            get { return true; }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Both branches are skipped in the designer, so a design surface is neither recolored
            // nor subscribed to the static event.
            if (!DesignMode && UseIcanWinFormsResources)
            {
                ApplyOffice2007Chrome(this);
                ApplyIcanLocalizedResources();
                // The static event keeps a reference to this form until OnFormClosed removes the
                // handler.
                IcanLocalization.LocaleChanged += OnIcanLocaleChanged;
            }
            else if (!DesignMode)
            {
                ApplyOffice2007Chrome(this);
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (UseIcanWinFormsResources)
            {
                IcanLocalization.LocaleChanged -= OnIcanLocaleChanged;
            }

            base.OnFormClosed(e);
        }

        /// <summary>
        /// 应用 iCAN WinForms 控件资源；语言变更时由
        /// <see cref="IcanLocalization.LocaleChanged"/> 触发重新应用。
        /// </summary>
        protected virtual void ApplyIcanLocalizedResources()
        {
            // Control resources are applied first, so the derived hook runs after the controls
            // already carry their localized text.
            IcanWinFormsResourceApplier.Apply(this, GetType());
            ApplyIcanLocalizedResourcesCore();
        }

        /// <summary>
        /// 派生类用这个钩子补充非控件对象的资源刷新。
        /// </summary>
        protected virtual void ApplyIcanLocalizedResourcesCore()
        {
        }

        private void OnIcanLocaleChanged(string locale)
        {
            // The static event can still fire for a form that has been disposed, so nothing is
            // touched then.
            if (IsDisposed)
            {
                return;
            }

            // Off the UI thread, reapplication is queued with BeginInvoke. If the window handle
            // does not exist, InvalidOperationException is swallowed and that notification is
            // dropped.
            if (InvokeRequired)
            {
                try
                {
                    BeginInvoke(new Action(ApplyIcanLocalizedResources));
                }
                catch (InvalidOperationException)
                {
                }

                return;
            }

            ApplyIcanLocalizedResources();
        }

        public static void ApplyOffice2007Chrome(Control root)
        {
            if (root == null)
            {
                return;
            }

            // Only controls still at SystemColors.Control are recolored, so an explicitly colored
            // control keeps its color. Its children are still visited: a white panel stays white,
            // but its default-colored children are recolored.
            if (root.BackColor == SystemColors.Control)
            {
                root.BackColor = FormBackColor;
            }

            foreach (Control child in root.Controls)
            {
                ApplyOffice2007Chrome(child);
            }
        }

        protected static void ApplyStandardButtonX(ButtonX button)
        {
            if (button == null)
            {
                return;
            }

            // Null input is ignored, so callers may pass designer fields that were never created.
            button.AccessibleRole = AccessibleRole.PushButton;
            button.ColorTable = eButtonColor.OrangeWithBackground;
            button.Style = eDotNetBarStyle.Office2007;
        }

        protected static void ApplyStandardCheckBoxX(CheckBoxX checkBox)
        {
            if (checkBox == null)
            {
                return;
            }

            checkBox.BackgroundStyle.CornerType = eCornerType.Square;
            checkBox.Style = eDotNetBarStyle.Office2007;
        }

        protected static void ApplyStandardComboBoxEx(ComboBoxEx comboBox)
        {
            if (comboBox == null)
            {
                return;
            }

            comboBox.Style = eDotNetBarStyle.Office2007;
        }
    }
}
