
/*
 * Holds the Windows WM_DEVICECHANGE message number and its device-arrival and removal-complete
 * event codes.
 */
namespace Bravevia.IMotion.Data
{
    public static class USBService
    {
        private const int WM_DEVICECHANGE = 0x219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
    }
}
