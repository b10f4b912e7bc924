using System;
using System.Linq;

using APIConnectorInterfaces;
using APIConnectorInterfaces.Exceptions;

namespace MailChimpConnectorV2 {
  class MailChimpAPIKey {
    /// <summary>
    /// Constructor, to split the API Key up into its element parts.
    /// </summary>
    /// <param name="apiKey"></param>
    internal MailChimpAPIKey(string apiKey) {
      // Validate the API key.
      if (apiKey.Split('-').Count() != 2) {
        // Keys of four characters or fewer are shown only as five asterisks, so a short key is
        // never echoed in the error.
        var censoredKey = "*****";
        if (apiKey.Length > 4) {
          // Masks all but the last four characters, e.g. a 10-character key becomes six asterisks
          // then its last four.
          censoredKey = "".PadLeft(apiKey.Length - 4, '*') + apiKey.Substring(apiKey.Length - 4);
        }
        throw new APIConnectorException(string.Format("MailChimp API Key {0} does not contain -XX at the end to represent data centre.", censoredKey), this, null);
      }
      // Assign and split out the API key.
      this.APIKey = apiKey;
      // Only exactly one hyphen reaches here, so index 1 is the text after it.
      this.DataCentre = apiKey.Split('-')[1];
    }

    /// <summary>
    /// Data centre in the API key
    /// </summary>
    internal readonly string DataCentre;

    /// <summary>
    /// The API key itself
    /// </summary>
    internal readonly string APIKey;

    /// <summary>
    /// The calculated root
    /// </summary>
    internal string APIRoot {
      get {
        // The data centre becomes the host prefix.
        return string.Format("https://{0}.api.mailchimp.com/3.0/", DataCentre);
      }
    }
  }
}
