using System.Globalization;
using APIConnectorInterfaces.Exceptions;

namespace APIConnectorInterfaces.Tables_and_Data.Parameters.ValidationRules
{
    /// <summary>
    /// Refuses a value that is not a number (invariant culture, e.g. -1 or 12.5).
    /// </summary>
    public class NumericValidationRule : IValidationRule
    {
        public void Validate(string value)
        {
            decimal d;
            if (!decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out d))
            {
                throw new APIConnectorInvalidParameterException($"'{value}' is not a number.", null, this);
            }
        }
    }
}
