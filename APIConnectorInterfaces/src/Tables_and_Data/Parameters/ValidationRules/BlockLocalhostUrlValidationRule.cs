using APIConnectorInterfaces.Exceptions;

namespace APIConnectorInterfaces.Tables_and_Data.Parameters.ValidationRules
{
    /// <summary>
    /// When block is set, refuses a URL to this machine (localhost or a loopback address).
    /// </summary>
    public class BlockLocalhostUrlValidationRule : IValidationRule
    {
        private readonly bool _block;

        public BlockLocalhostUrlValidationRule(bool block = true)
        {
            _block = block;
        }

        public void Validate(string value)
        {
            if (_block && Helpers.Web.IsUriLocalHost(value))
            {
                throw new APIConnectorException($"'{value}' is a URL of this machine, which is not allowed here.", this);
            }
        }
    }
}
