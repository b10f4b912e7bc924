using APIConnectorInterfaces.Interfaces.Connector_Services;
using APIConnectorInterfaces.Tables_and_Data;
using APIConnectorInterfaces.Tables_and_Data.Parameters;

namespace APIConnectorInterfaces.Interfaces.Connector_Interfaces
{
    /// <summary>
    /// What the engine calls on a connector.
    /// </summary>
    public interface IAPIConnector
    {
        string ConnectorId { get; }
        ePriceBand GetPriceBand();
        void Initialise(IAPIConnectorServices services);
        TableSet GetTableSet();
        void OnRequestTable(RequestPackage request);
    }

    /// <summary>
    /// A connector that can say it needs no cache.
    /// </summary>
    public interface IRequireACache
    {
        bool NeedCache { get; }
    }

    public interface IWantToControlMyResponseFormats
    {
        /// <summary>
        /// The format used when the request names none; null leaves the engine's default.
        /// </summary>
        eResponseFormat? GetDefaultResponseFormat();
    }

    /// <summary>
    /// The engine loads only these four bands. The other names are the connectors' own spellings:
    /// Free where the name says free, Paid otherwise.
    /// </summary>
    public enum ePriceBand
    {
        Free,
        Experimental,
        Trial,
        Paid,
        FREE = Free, FREEMIUM = Free, FREE_OR_PAID = Free, Regular_AppEditorAlwaysFree = Free,
        AAA = Paid, ABOVE_H = Paid, Band1 = Paid, Band5 = Paid, Bronze_5 = Paid, CantSayItIsAFuckingMinefield = Paid,
        ChargeToUse_Token_OneOff = Paid, Commercial = Paid, CommercialPaid = Paid, D = Paid, Five = Paid,
        FourHundredAndFifty = Paid, INCLUDED_WITH_GARVOVEX_SENSE = Paid, Low = Paid, Medium = Paid,
        OfficialPlusExecutables = Paid, OneHundred = Paid, PREMIUM = Paid, PRICE_BAND_5 = Paid, PRICE_BAND_D = Paid,
        Premium = Paid, PremiumConnectors = Paid, PriceBand3_Items = Paid, PriceMid = Paid, ReportingAndSocialMedia = Paid,
        Silver = Paid, Simple = Paid, Size_Medium_30k_To_50k = Paid, Standard = Paid, Team = Paid, Tier3 = Paid,
        TierEnterpriseE = Paid, USDTIER4 = Paid, VeryExpensive = Paid, basic = Paid,
    }
}
