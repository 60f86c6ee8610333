// Stand-in for the Umeng analytics SDK, which is not available. Tracked events go nowhere.
namespace UmengSDK
{
    public static class UmengAnalytics
    {
        public static void TrackEvent(string eventId)
        {
        }
    }
}
