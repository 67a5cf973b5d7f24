/*
 * Fills and reads two motion-control combo boxes. In the enable combo, the item index is sent as
 * the enable byte. In the other-mode combo, the index picks a control mode value from a fixed
 * table. The bind methods set the item order that the getters depend on, and a null combo is
 * ignored or yields a default value.
 */
using System.Windows.Forms;
using Bravevia.IMotion.CAN.Localization;

namespace Bravevia.IMotion.CAN.MotionControl
{
    /// <summary>
    /// 运动控制界面下拉框：使能（序号即 enable 字节：0 关、1 开）与其他模式（0x0113 控制模式）。
    /// </summary>
    internal static class MotionControlLayout
    {
        /// <summary>0x0113 控制模式：7 = 编码器校零。</summary>
        private static readonly (string Key, ushort Mode)[] OtherModes =
        {
            ("ICAN.Motion.OtherMode.EncoderZero", 0x0007)
        };

        /// <summary>填入「关 / 开」两项并选中「关」。</summary>
        public static void BindMotionEnableCombo(ComboBox combo)
        {
            if (combo == null)
            {
                return;
            }

            combo.Items.Clear();
            combo.Items.Add(Ican.T("ICAN.Motion.Enable.Off"));
            combo.Items.Add(Ican.T("ICAN.Motion.Enable.On"));
            combo.SelectedIndex = 0;
        }

        /// <summary>当前使能字节；未选中时为 0xFF。</summary>
        public static byte GetEnableByte(ComboBox combo)
        {
            if (combo == null || combo.SelectedIndex < 0)
            {
                return 0xFF;
            }

            // Index 0 (Off) yields byte 0 and index 1 (On) yields 1, so the item order in
            // BindMotionEnableCombo must stay as it is.
            return (byte)combo.SelectedIndex;
        }

        /// <summary>填入其他模式列表并选中第一项。</summary>
        public static void BindOtherModeControlModeCombo(ComboBox combo)
        {
            if (combo == null)
            {
                return;
            }

            combo.Items.Clear();
            foreach (var m in OtherModes)
            {
                combo.Items.Add(Ican.T(m.Key));
            }

            combo.SelectedIndex = 0;
        }

        /// <summary>所选其他模式的控制模式值；未选中时取第一项。</summary>
        public static ushort GetOtherModeControlModeValue(ComboBox combo)
        {
            var i = combo == null ? -1 : combo.SelectedIndex;
            if (i < 0 || i >= OtherModes.Length)
            {
                // A missing or out-of-range selection falls back to the first entry, which with
                // the current one-entry table always gives 0x0007.
                i = 0;
            }

            return OtherModes[i].Mode;
        }
    }
}
