/*
 * Defines two download priority values, APPEND and INSERT, numbered from zero.
 */
namespace LORVINOR.Base
{
    public enum DownloadPriority
    {
        APPEND, INSERT
    };
}
