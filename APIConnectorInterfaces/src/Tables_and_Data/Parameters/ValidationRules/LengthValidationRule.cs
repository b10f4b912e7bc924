using APIConnectorInterfaces.Exceptions;

namespace APIConnectorInterfaces.Tables_and_Data.Parameters.ValidationRules
{
    /// <summary>
    /// Refuses a value longer than maxLength characters.
    /// </summary>
    public class LengthValidationRule : IValidationRule
    {
        private readonly int _maxLength;

        public LengthValidationRule(int maxLength)
        {
            _maxLength = maxLength;
        }

        public void Validate(string value)
        {
            if (value != null && value.Length > _maxLength)
            {
                throw new APIConnectorInvalidParameterException($"The value may be at most {_maxLength} characters long.", null, this);
            }
        }
    }
}
