/*
 * Drive series identifiers. None comes first, so default(SeriesType) is None with value 0.
 */
namespace Bravevia.IMotion.Config
{
    public enum SeriesType
    {
        None,
        WSDA,
        WSD_A2,
        WSD_B1,
        WSD_B1L,
        WSLM,
        WSD_M,
        WSD_H,
        WSDS,
        WSD_S1,
        WSD_V1,
        WSD_AL,
        WSFX,
        VT_1000S,
        MU2010,
        MFINGER,
        HJD,
        DriverNode,
        EngraverSeries,
        整机
    }
}
