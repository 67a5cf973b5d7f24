/*
 * Builds the short device label attached to traffic log rows from an analyzer. SLCAN adapters are
 * labelled from the port name alone, whether or not they are open. Other analyzers yield an empty
 * label unless they are open. An open HHSCANFDAnalyzer prefers its hardware type plus serial, and
 * any other analyzer falls back to its kind caption plus serial.
 */
using System;
using System.Globalization;

namespace Bravevia.IMotion.CAN.Common.Device
{
    /// <summary>
    /// 收发日志的设备描述：型号 + 序列号（SLCAN 为 COM 口名）。
    /// </summary>
    public static class CanTrafficLogSourceFormatting
    {
        public static string Format(ICANFDAnalyzer analyzer)
        {
            if (analyzer == null)
            {
                return string.Empty;
            }

            // The SLCAN SerialNumber holds the port name, a space, then the version line, and only
            // the text before the first space is kept: "COM5 xyz" yields "SLCAN COM5", while a
            // null serial yields just "SLCAN".
            if (analyzer is SlcanCanFdAnalyzer)
            {
                string raw = (analyzer.SerialNumber ?? string.Empty).Trim();
                int first = raw.IndexOf(' ');
                string portOnly = first > 0 ? raw.Substring(0, first) : raw;
                if (portOnly.Length == 0)
                {
                    portOnly = raw;
                }

                return string.IsNullOrEmpty(portOnly)
                    ? "SLCAN"
                    : string.Format(CultureInfo.InvariantCulture, "SLCAN {0}", portOnly);
            }

            if (!analyzer.IsOpen)
            {
                return string.Empty;
            }

            var hhs = analyzer as HHSCANFDAnalyzer;
            if (hhs != null)
            {
                string hw = (hhs.HardwareType ?? string.Empty).Trim();
                string serial = FormatDeviceCaption(hhs.SerialNumber);
                if (hw.Length > 0 && serial != "—")
                {
                    return hw + " " + serial;
                }

                if (hw.Length > 0)
                {
                    return hw;
                }
            }

            string kind = (analyzer.AnalyzerKindCaption ?? string.Empty).Trim();
            // A trailing full-width parenthesised part is dropped from the kind caption, so
            // "Kind（detail）" becomes "Kind"; a parenthesis at index 0 is left in place.
            int paren = kind.IndexOf('（');
            if (paren > 0)
            {
                kind = kind.Substring(0, paren).Trim();
            }

            string sn = FormatDeviceCaption(analyzer.SerialNumber);
            if (kind.Length > 0 && sn != "—")
            {
                return kind + " " + sn;
            }

            // With no kind caption this returns the serial or the "—" placeholder, so the result
            // is never empty once this line is reached.
            return kind.Length > 0 ? kind : sn;
        }

        private static string FormatDeviceCaption(string serialNumber)
        {
            string sn = (serialNumber ?? string.Empty).Trim();
            return sn.Length > 0 ? sn : "—";
        }
    }
}
