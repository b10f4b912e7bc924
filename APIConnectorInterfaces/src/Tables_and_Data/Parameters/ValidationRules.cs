using System.Linq;
using APIConnectorInterfaces.Exceptions;

namespace APIConnectorInterfaces.Tables_and_Data.Parameters.ValidationRules
{
    /// <summary>
    /// A value of digits 0-9 only, e.g. an id that goes into a URL path.
    /// </summary>
    public class NumericValidationRule : IValidationRule
    {
        public void Validate(string value)
        {
            if (value != null && !value.All(c => c >= '0' && c <= '9'))
            {
                throw new APIConnectorInvalidParameterException($"The value '{value}' must be a number.", null, this);
            }
        }
    }

    /// <summary>
    /// A value of letters a-z, A-Z and digits 0-9 only.
    /// </summary>
    public class AlphaNumericValidationRule : IValidationRule
    {
        public void Validate(string value)
        {
            if (value != null && !value.All(c => (c >= '0' && c <= '9') || (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z')))
            {
                throw new APIConnectorInvalidParameterException($"The value '{value}' must hold only letters and digits.", null, this);
            }
        }
    }
}
