using System.Net;
using APIConnectorInterfaces.Exceptions;

namespace APIConnectorInterfaces.Tables_and_Data.Parameters.ValidationRules
{
    /// <summary>
    /// Refuses a host name of this machine (localhost or a loopback address).
    /// </summary>
    public class BlockLocalhostNameValidationRule : IValidationRule
    {
        public void Validate(string value)
        {
            Run(null, value, null);
        }

        /// <summary>
        /// Checks the host name given for the parameter key (labelled label).
        /// </summary>
        public void Run(string key, string value, string label)
        {
            IPAddress ip;
            string host = (value ?? "").Trim().Trim('[', ']');
            if (host.EXT_AreSameLetters("localhost") || (IPAddress.TryParse(host, out ip) && IPAddress.IsLoopback(ip)))
            {
                throw new APIConnectorInvalidParameterException($"'{value}'{(label == null ? "" : " (" + label + ")")} is a host name of this machine, which is not allowed here.", key, this);
            }
        }
    }
}
