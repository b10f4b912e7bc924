namespace StravaConnector
{
    /// <summary>
    /// The connector's tables, by the names the connector switches on.
    /// </summary>
    internal enum eTable
    {
        CanAuthenticate,
        Stats,
        Activities,
        FriendsActivities,
        Athlete,
        Friends,
        Followers,
        KOMs,
        Gear,
        ListRoutes,
        Route,
        SegmentLeaderboards,
    }
}
