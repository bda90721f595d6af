/*
 * Options-dialog tab choices and a GPS started, stopped or none outcome.
 */
using ZendeTra.GPS;

namespace ZendeTra.UI
{
    public enum OptionsTab
    {
        General,
        GPS
    }

    public enum GpsAction
    {
        Started,
        Stopped,
        None
    }
}
