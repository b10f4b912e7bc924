/*
 * Builds JQL query clauses as text. Each operation stores a field and an operator, a subclass
 * supplies the value, and ToString joins the three. IsValid lets callers check that a value is
 * present before using the clause. Dates are quoted and formatted as year/month/day.
 */
using System;
using APIConnectorInterfaces;

// ReSharper disable InconsistentNaming
namespace JIRAConnector
{
    public class JqlDateOperation : JqlOperation
    {
        private readonly DateTime? _dateTime;

        public JqlDateOperation(string field, string theOperator, DateTime? dateTime) : base(field, theOperator)
        {
            _dateTime = dateTime;
        }

        /// <summary>
        /// A null date makes the clause invalid, and Value then yields an empty string.
        /// </summary>
        public override bool IsValid => _dateTime != null;

        protected override string Value => _dateTime != null ? ToDate(_dateTime) : "";

        internal static string ToDate(DateTime? dateTime)
        {
            if (dateTime == null)
            {
                return null;
            }

            // The formatted date is wrapped in double quotes, so the clause carries it as a quoted
            // string.
            return "\"" + dateTime.Value.EXT_ToStringInvariant("yyyy/MM/dd") + "\"";
        }
    }

    public class JqlIdOperation : JqlOperation
    {
        private readonly string _idOrKey;

        public JqlIdOperation(string field, string theOperator, string idOrKey) : base(field, theOperator)
        {
            _idOrKey = idOrKey;
        }

        /// <summary>
        /// A null or empty id or key makes the clause invalid.
        /// </summary>
        public override bool IsValid => !string.IsNullOrEmpty(_idOrKey);

        protected override string Value => _idOrKey;
    }

    public abstract class JqlOperation
    {
        private readonly string _field;
        private readonly string _operator;

        protected JqlOperation(string field, string theOperator)
        {
            _field = field;
            _operator = theOperator;
        }
        public abstract bool IsValid { get; }

        private string Field => _field;

        private string Operator => _operator;

        protected abstract string Value { get; }

        public override string ToString()
        {
            // The parts are joined with no separator, so any spacing must come from the operator
            // string.
            return Field + Operator + Value;
        }
    }
}
