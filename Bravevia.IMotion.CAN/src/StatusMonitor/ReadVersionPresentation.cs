/*
 * Turns a version reply body into display text: the first three bytes become a dotted number, and
 * any further bytes are listed as dash-separated hex.
 */
using System;
using System.Text;
using Bravevia.IMotion.CAN.Localization;

namespace Bravevia.IMotion.CAN.StatusMonitor
{
    /// <summary>读版本（0x01B3）应答正文格式化为 UI 文案：前 3 字节为版本号，其余字节原样以十六进制列出。</summary>
    internal static class ReadVersionPresentation
    {
        public static string Format(byte[] versionData)
        {
            if (versionData == null || versionData.Length == 0)
                return Ican.T("ICAN.Status.NoData");

            // One or two bytes are shown only as raw hex, e.g. {1, 2} gives "01-02". {1, 2, 3,
            // 0xAB} gives "1.2.3" with a second line listing "AB".
            if (versionData.Length < 3)
                return BitConverter.ToString(versionData);

            var sb = new StringBuilder();
            sb.Append(Ican.F("ICAN.Version.NumberFmt", string.Format("{0}.{1}.{2}", versionData[0], versionData[1], versionData[2])));
            if (versionData.Length > 3)
            {
                sb.AppendLine();
                sb.Append(Ican.F("ICAN.Version.ExtraFmt", BitConverter.ToString(versionData, 3)));
            }

            return sb.ToString();
        }
    }
}
