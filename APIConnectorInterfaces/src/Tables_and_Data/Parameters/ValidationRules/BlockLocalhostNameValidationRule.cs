using System;
using System.Net;
using APIConnectorInterfaces.Exceptions;

namespace APIConnectorInterfaces.Tables_and_Data.Parameters.ValidationRules
{
    /// <summary>
    /// Refuses a server name of this machine (localhost or a loopback address).
    /// </summary>
    public class BlockLocalhostNameValidationRule : IValidationRule
    {
        public void Validate(string value)
        {
            IPAddress ip;
            var host = (value ?? "").Trim().Trim('[', ']');
            if (host.EXT_AreSameLetters("localhost") || (IPAddress.TryParse(host, out ip) && IPAddress.IsLoopback(ip)))
            {
                throw new APIConnectorException($"'{value}' is a server of this machine, which is not allowed here.", this);
            }
        }
    }
}
