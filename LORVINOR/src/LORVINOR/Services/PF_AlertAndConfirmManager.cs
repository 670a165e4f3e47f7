/*
 * Declares two enums for alerts: confirmation kinds (None, Done, YesOrNO) and sizes (MINI, MID,
 * FULL), each starting at zero.
 */
namespace LORVINOR.Services
{
    public enum AlertConfirmType
    {
        None = 0, Done, YesOrNO
    }

    public enum AlertSizeType
    {
        MINI = 0, MID , FULL
    }
}
