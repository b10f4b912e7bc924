/*
 * Stores the client identifier and secret only as encrypted strings, exposed as assembly-wide
 * constants.
 */
namespace StravaConnector
{
    class OAuth
    {
        internal const string CLIENT_ID_ENCRYPTED = "FDhwLRzmCi/HKKZ1AE/OVQ==:1PhdvoamSTeYCvihjtqSQA==";

        internal const string CLIENT_SECRET_ENCRYPTED = "an2RpHdSwakg56OhZ380qw==:7TP77yV56EzeSZvhoIttenLV6ohTVzA7gjcbf2OjueYDLwPaKtAyirZr2LDdeYC+";
    }
}
