namespace APIConnectorInterfaces
{
    /// <summary>
    /// What a connector's service allows in calls per period; APIConnectorBase.GetAPIQuotaInfo
    /// gives none.
    /// </summary>
    public class APIQuotaInfo
    {
    }
}
