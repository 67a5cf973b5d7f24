/*
 * Opens a URL with the system's default handler and ignores blank input.
 */
using System.Diagnostics;

namespace Bravevia.IMotion.CAN.Common
{
    public static class DalnetorUpdateChecker
    {
        public const string WebsiteUrl = "https://www.vendor.example";
        public const string DownloadsUrl = "https://www.vendor.example/Downloads/";

        public static void OpenUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                return;
            // If the plain Process.Start(string) call throws, a second attempt forces
            // UseShellExecute. When that also fails, its exception propagates to the caller.
            try
            {
                Process.Start(url);
            }
            catch
            {
                try
                {
                    Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                }
                catch
                {
                    throw;
                }
            }
        }
    }
}
