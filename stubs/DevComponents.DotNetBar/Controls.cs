// Part of a stand-in for the DotNetBar library, written from this project's use of it.
// Namespace DevComponents.DotNetBar.Controls: input controls on their plain System.Windows.Forms counterparts.
using System.Windows.Forms;

namespace DevComponents.DotNetBar.Controls
{
    public class CheckBoxX : CheckBox
    {
        public ElementStyle BackgroundStyle { get; } = new ElementStyle();

        public eDotNetBarStyle Style { get; set; }

        public object CheckValue { get; set; }
    }

    public class ComboBoxEx : ComboBox
    {
        public eDotNetBarStyle Style { get; set; }

        /// <summary>
        /// Mono's ComboBox opens its list on any mouse button (its own MouseDown handler, subscribed
        /// first); the control this stands for opens it on the left button only.
        /// </summary>
        public ComboBoxEx()
        {
            var opener = typeof(ComboBox).GetMethod("OnMouseDownCB", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            if (opener == null)
            {
                return;
            }

            var handler = (MouseEventHandler)System.Delegate.CreateDelegate(typeof(MouseEventHandler), this, opener);
            MouseDown -= handler;
            MouseDown += (s, e) =>
            {
                if (e.Button == MouseButtons.Left)
                {
                    handler(s, e);
                }
            };
        }

        /// <summary>Owner-draw modes: paints each item's text, as the real control does, before any DrawItem handler.</summary>
        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            if (e.Index >= 0 && e.Index < Items.Count)
            {
                e.DrawBackground();
                TextRenderer.DrawText(e.Graphics, GetItemText(Items[e.Index]), e.Font, e.Bounds, e.ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.Left);
            }
            base.OnDrawItem(e);
        }
    }

    public class TextBoxX : TextBox
    {
        public ElementStyle Border { get; } = new ElementStyle();

        /// <summary>When true, Enter in a single-line box does not beep.</summary>
        public bool PreventEnterBeep { get; set; }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            if (PreventEnterBeep && !Multiline && e.KeyChar == '\r')
            {
                e.Handled = true;
            }
            base.OnKeyPress(e);
        }
    }

    public class DataGridViewX : DataGridView
    {
    }

    public class ReflectionLabel : Label
    {
        public ElementStyle BackgroundStyle { get; } = new ElementStyle();
    }
}
