using APIConnectorInterfaces.Exceptions;

namespace APIConnectorInterfaces.Tables_and_Data.Parameters.ValidationRules
{
    /// <summary>
    /// A given value must have at most maxLength characters (and at least minLength when given).
    /// </summary>
    public class LengthValidationRule : IValidationRule
    {
        private readonly int _maxLength;
        private readonly int _minLength;

        public LengthValidationRule(int maxLength, int minLength = 0)
        {
            _maxLength = maxLength;
            _minLength = minLength;
        }

        public void Validate(string value)
        {
            if (value.Length > _maxLength || value.Length < _minLength)
            {
                throw new APIConnectorException($"The value must have {(_minLength > 0 ? $"{_minLength} to " : "at most ")}{_maxLength} characters; it has {value.Length}.", this);
            }
        }
    }
}
