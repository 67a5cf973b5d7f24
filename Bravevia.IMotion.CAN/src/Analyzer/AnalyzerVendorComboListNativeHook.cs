/*
 * Subclasses the dropdown list window of a DotNetBar ComboBoxEx so that a right-button release
 * over an item is reported as that item's index. AttachToComboList asks Win32 GetComboBoxInfo for
 * the current list handle and assigns it to this NativeWindow, first dropping any handle it
 * already holds. ReleaseListHandle and Dispose undo the subclassing. WndProc decodes the
 * WM_RBUTTONUP coordinates, and HitTestListItemIndex maps the Y value to an item index from the
 * combo's top index and item height. The callback receives only in-range indices, and every
 * message still reaches the list's own window procedure.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DevComponents.DotNetBar.Controls;

namespace Bravevia.IMotion.CAN.Analyzer
{
    /// <summary>
    /// <see cref="DevComponents.DotNetBar.Controls.ComboBoxEx"/> 下拉列表原生子类化：仅 COMBOLBOX 收到 WM_RBUTTONUP 时映射绘制项下标。
    /// </summary>
    internal sealed class AnalyzerVendorComboListNativeHook : NativeWindow, IDisposable
    {
        private const int WM_RBUTTONUP = 0x0205;
        /// <summary>
        /// Both query messages are sent to the combo box window itself, not to the list window.
        /// </summary>
        private const int CB_GETTOPINDEX = 0x015B;
        private const int CB_GETITEMHEIGHT = 0x0154;

        /// <summary>
        /// Sequential layout mirrors the native COMBOBOXINFO that GetComboBoxInfo fills; cbSize
        /// must hold the marshaled size before the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct COMBOBOXINFO
        {
            public int cbSize;
            public RECT rcItem;
            public RECT rcButton;
            public int stateButton;
            public IntPtr hwndCombo;
            public IntPtr hwndEdit;
            /// <summary>
            /// Dropdown list window handle that AttachToComboList subclasses; zero means the combo
            /// reported no list.
            /// </summary>
            public IntPtr hwndList;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left, Top, Right, Bottom;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern bool GetComboBoxInfo(IntPtr hwndCombo, ref COMBOBOXINFO pcbi);

        private readonly ComboBoxEx _combo;
        /// <summary>
        /// Called from inside WndProc, before the list's own window procedure handles the message,
        /// and only with an index between 0 and Items.Count - 1.
        /// </summary>
        private readonly Action<int> _onRightButtonUpItemIndex;

        public AnalyzerVendorComboListNativeHook(ComboBoxEx combo, Action<int> onRightButtonUpItemIndex)
        {
            _combo = combo ?? throw new ArgumentNullException(nameof(combo));
            _onRightButtonUpItemIndex = onRightButtonUpItemIndex ?? throw new ArgumentNullException(nameof(onRightButtonUpItemIndex));
        }

        /// <summary>挂接下拉列表句柄，每次实时调用 GetComboBoxInfo 获取列表句柄。</summary>
        public void AttachToComboList()
        {
            // Releasing first means a repeated call replaces the earlier subclassing instead of
            // stacking on it.
            ReleaseListHandle();
            var cbi = new COMBOBOXINFO { cbSize = Marshal.SizeOf(typeof(COMBOBOXINFO)) };
            // Reading _combo.Handle creates the combo's native window if it does not exist yet; on
            // failure the hook simply stays unattached.
            if (!GetComboBoxInfo(_combo.Handle, ref cbi))
            {
                return;
            }

            if (cbi.hwndList == IntPtr.Zero)
            {
                return;
            }

            // From here on, every message to the list window passes through WndProc.
            AssignHandle(cbi.hwndList);
        }

        /// <summary>释放列表句柄的子类化。</summary>
        public void ReleaseListHandle()
        {
            // Handle is zero when nothing is attached, so repeated release or Dispose calls do
            // nothing.
            if (Handle != IntPtr.Zero)
            {
                ReleaseHandle();
            }
        }

        public void Dispose()
        {
            ReleaseListHandle();
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_RBUTTONUP)
            {
                // lParam: 低 16 位 x，高 16 位 y（相对于列表客户区）
                int v = unchecked((int)m.LParam.ToInt64());
                int x = unchecked((short)(v & 0xFFFF));
                int y = unchecked((short)((v >> 16) & 0xFFFF));
                int idx = HitTestListItemIndex(new Point(x, y));
                if (idx >= 0)
                {
                    _onRightButtonUpItemIndex(idx);
                }
            }

            // Runs for every message, including the right-click, so the list keeps its normal
            // behaviour.
            base.WndProc(ref m);
        }

        private int HitTestListItemIndex(Point ptInListClient)
        {
            int count = _combo.Items.Count;
            if (count <= 0)
            {
                return -1;
            }

            // CB_GETTOPINDEX returns the first visible item; a negative (error) result is treated
            // as 0.
            int top = (int)(long)SendMessage(_combo.Handle, CB_GETTOPINDEX, IntPtr.Zero, IntPtr.Zero);
            if (top < 0)
            {
                top = 0;
            }

            // Height falls back from the native value, to the control's ItemHeight, to 18 pixels.
            int itemH = (int)(long)SendMessage(_combo.Handle, CB_GETITEMHEIGHT, IntPtr.Zero, IntPtr.Zero);
            if (itemH <= 0)
            {
                itemH = _combo.ItemHeight > 0 ? _combo.ItemHeight : 18;
            }

            // Example: top 5, item height 18 and y = 40 give 5 + 40 / 18 = 7. Results outside
            // 0..count-1 (click below the last item) return -1.
            int idx = top + (ptInListClient.Y / itemH);
            if (idx < 0 || idx >= count)
            {
                return -1;
            }

            return idx;
        }
    }
}
