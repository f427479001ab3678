// Stand-in for the Google Play services types (Com.Google.Android.Gms.*) that the interface files
// in src/Com name: empty declarations so those files compile. No Google service is reached.
namespace Com.Google.Android.Gms.Common.Api
{
    public class GoogleApiClient { }
    public class Status { }
    public class PendingResult<R> { }
}

namespace Com.Google.Android.Gms.Games.Stats
{
    public class PlayerStats { }
    public class Stats_LoadPlayerStatsResultObject { }
}
