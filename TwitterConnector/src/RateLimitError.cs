/*
 * Recognises a 429 Too Many Requests response inside any exception and works out when the rate
 * limit lifts. FromException finds and parses a WebException within the given exception and wraps
 * it only when its status is 429, returning null otherwise; IsRateLimitEx just tests that result
 * for null. UTCReset reads the x-rate-limit-reset header as Unix time. ResetInSeconds truncates
 * the remaining seconds and adds one, so 2.4 seconds left gives 3.
 */
using APIConnectorInterfaces.HTTP_and_Authorisation;
using System;
using System.Net;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.Helpers;

class RateLimitError
{
    const int TooManyRequestsStatusCode = 429;

    readonly WebException _webExcp;

    internal RateLimitError(WebException ex)
    {
        _webExcp = ex;
    }

    /// <summary>
    /// Gets the seconds to reset.
    /// </summary>
    internal int ResetInSeconds { get { return (int)(UTCReset - DateTime.UtcNow).TotalSeconds + 1; } }

    internal static bool IsRateLimitEx(Exception ex)
    {
        return FromException(ex) != null;
    }

    internal static RateLimitError FromException(Exception ex)
    {
        var wd = WebExceptionDetails.FindAndParseWebException(ex);
        if (wd != null && (int)wd.HttpStatusCode == TooManyRequestsStatusCode)
        {

            return new RateLimitError(wd.WebException);
        }
        return null;
    }

    internal DateTime UTCReset
    {
        get
        {
            if (_webExcp != null)
            {
                var ts = _webExcp.Response.Headers["x-rate-limit-reset"];
                return UnixTime.ConvertFromUnixTimeToUtc(int.Parse(ts));
            }
            throw new APIConnectorException(string.Format("WebException in {0} is null.", this.GetType().Name), this);
        }
    }
}
