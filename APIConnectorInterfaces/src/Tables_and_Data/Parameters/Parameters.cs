using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using APIConnectorInterfaces.Exceptions;
using APIConnectorInterfaces.HTTP_and_Authorisation.OAuth2;
using APIConnectorInterfaces.Tables_and_Data.Parameters.ValidationRules;

namespace APIConnectorInterfaces.Tables_and_Data.Parameters
{
    /// <summary>
    /// Where a parameter's value is taken from: the request URL, the connector's saved settings, or both.
    /// The other names are the connectors' own spellings: an ordinary input is given on the URL,
    /// the "Always" and load-script ones fall back on the settings, a hidden one is only in them.
    /// </summary>
    public enum eInputParameterMode
    {
        OnlyTryUrlInWebServerOnlyTrySettingsInUI,
        TryUrlFallBackOnSettings,
        TrySettingsOnly,
        ADDITIONAL = OnlyTryUrlInWebServerOnlyTrySettingsInUI, Dynamic = OnlyTryUrlInWebServerOnlyTrySettingsInUI,
        ExplicitOrSelect = OnlyTryUrlInWebServerOnlyTrySettingsInUI, MANDATORY = OnlyTryUrlInWebServerOnlyTrySettingsInUI,
        Mandatory = OnlyTryUrlInWebServerOnlyTrySettingsInUI, MandatoryUserValue = OnlyTryUrlInWebServerOnlyTrySettingsInUI,
        OPTIONAL = OnlyTryUrlInWebServerOnlyTrySettingsInUI, Optional = OnlyTryUrlInWebServerOnlyTrySettingsInUI,
        optional = OnlyTryUrlInWebServerOnlyTrySettingsInUI, REQUIRED = OnlyTryUrlInWebServerOnlyTrySettingsInUI,
        Required = OnlyTryUrlInWebServerOnlyTrySettingsInUI, RequiredInput = OnlyTryUrlInWebServerOnlyTrySettingsInUI,
        SINGLE = OnlyTryUrlInWebServerOnlyTrySettingsInUI, Simple = OnlyTryUrlInWebServerOnlyTrySettingsInUI,
        Tile = OnlyTryUrlInWebServerOnlyTrySettingsInUI,
        OptionalAlways = TryUrlFallBackOnSettings, RequiredAlways = TryUrlFallBackOnSettings, StaticLoadScript = TryUrlFallBackOnSettings,
        MANDATORY_HIDDEN = TrySettingsOnly,
    }

    /// <summary>
    /// The kind of value a parameter takes; the other names are the connectors' own spellings.
    /// </summary>
    public enum eInputParameterType
    {
        String,
        Integer,
        Decimal,
        Boolean,
        Date,
        DateTime,
        Json,
        ANY_VALUE = String, Authentication = String, FreeForm = String, Mandatory = String, MandatorySingle = String,
        NORMAL = String, NOT_ENUM = String, OptionalSingleValue = String, OptionalValueWithDefault = String,
        REQUIRED = String, REQUIRED_TEXT = String, RequiredSingleValue = String, STRING = String, Simple = String,
        SingleLineText = String, Static = String, StringType = String, TEXT = String, Text = String,
        XmlOutputFormat = String, session = String, txt = String,
        ANY_INTEGER = Integer, INT = Integer, INTEGER = Integer, INTEGER_NUMBER = Integer, Int = Integer, IntType = Integer,
        PositiveInteger = Integer, SingleLineInt = Integer, integer = Integer,
        DecimalType = Decimal, Number = Decimal, Numeric = Decimal, num = Decimal,
        BOOL = Boolean, Bool = Boolean, BooleanType = Boolean, Toggle = Boolean, YesOrNo = Boolean, boolean = Boolean,
        DATE = Date, SingleLineDate = Date,
        DATETIME = DateTime, OPTIONAL_DATETIME = DateTime,
        JSON = Json,
    }

    /// <summary>
    /// How a user interface shows a parameter; the other names are the connectors' own spellings.
    /// </summary>
    public enum eParameterExUIType
    {
        TextBox,
        MultiLine,
        Password,
        DropDown,
        MultiSelect,
        Textbox = TextBox, TxtBox = TextBox, Text = TextBox, Auto = TextBox, Alias = TextBox, Editable = TextBox,
        DynamicText = TextBox, ConnectionString = TextBox,
        MULTILINE = MultiLine, Multiline = MultiLine, MultiLineString = MultiLine, MultilineString = MultiLine,
        TEXTAREA = MultiLine, TextArea = MultiLine, LargeString = MultiLine, LongInput = MultiLine, SQLQuery = MultiLine,
        JSON = MultiLine,
        Password1 = Password, PasswordString = Password, SensitiveData = Password, TextboxWithEye = Password,
        AliasAndPassword = Password, Credentials = Password,
        Combo = DropDown, ComboBox = DropDown, DROPDOWN = DropDown, Dropdown = DropDown, DropDownListBox = DropDown,
        drop_down = DropDown, Select = DropDown, List = DropDown, ListBox = DropDown, DynamicList = DropDown,
        PICKER = DropDown, EditableDropdown = DropDown,
        STRING_ARRAY = MultiSelect,
    }

    /// <summary>
    /// One input of a connector's tables, read from the request's query by its Key.
    /// </summary>
    public class ParameterSimple : ParameterBase
    {
        public ParameterSimple(string key)
        {
            Key = key;
        }

        public string Key { get; }
        public string Label { get; set; }
        public string Notes { get; set; }
        public eInputParameterType Type { get; set; }
        public eParameterExUIType UiType { get; set; }
        public eInputParameterMode ParameterMode { get; set; }

        /// <summary>
        /// Earlier names of the parameter, still read when the request does not give Key.
        /// </summary>
        public string[] OldKeys { get; set; }
        /// <summary>
        /// The value when the request gives none.
        /// </summary>
        public string DefaultValue { get; set; }
        /// <summary>
        /// The bounds of an integer value, checked when a value is given.
        /// </summary>
        public int? Minimum { get; set; }
        public int? Maximum { get; set; }
        /// <summary>
        /// Not shown by user interfaces.
        /// </summary>
        public bool Hidden { get; set; }
        /// <summary>
        /// Kept encrypted where the value is saved.
        /// </summary>
        public bool Encrypted { get; set; }
        /// <summary>
        /// Part of the connection (credentials, server) rather than of one table's query.
        /// </summary>
        public bool IsConnectionParam { get; set; }
        /// <summary>
        /// The values a user interface offers.
        /// </summary>
        public List<PossibleParameterValue> PossibleValues { get; } = new List<PossibleParameterValue>();

        private readonly List<IValidationRule> _rules = new List<IValidationRule>();

        /// <summary>
        /// The value of the request being handled (null when not given), set by
        /// TableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe.
        /// </summary>
        public string CurrentValue { get; internal set; }

        public ParameterSimple SetPossibleValues(params string[] values)
        {
            PossibleValues.Clear();
            PossibleValues.AddRange(values.Select(v => new PossibleParameterValue(v)));
            return this;
        }

        /// <summary>
        /// A rule that a given value must pass.
        /// </summary>
        public ParameterSimple AddValidationRule(IValidationRule rule)
        {
            _rules.Add(rule);
            return this;
        }

        /// <summary>
        /// The value as an integer; null when none is given or it is not one.
        /// </summary>
        public int? CurrentValueAsInt()
        {
            int i;
            return int.TryParse(CurrentValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : (int?)null;
        }

        public int CurrentValueAsInt(int defaultValue) => CurrentValueAsInt() ?? defaultValue;

        /// <summary>
        /// Sets CurrentValue from the query: Key, else an old key, else DefaultValue.
        /// </summary>
        internal virtual void ReadValue(NameValueCollection query)
        {
            CurrentValue = query?.EXT_FirstMatch(new[] { Key }.Concat(OldKeys ?? new string[0]).ToArray()) ?? DefaultValue;
        }

        /// <summary>
        /// Checks a given value: within Minimum..Maximum when either is set, and passing every rule.
        /// </summary>
        internal void ValidateValue()
        {
            if (string.IsNullOrEmpty(CurrentValue))
            {
                return;
            }
            var i = CurrentValueAsInt();
            if ((Minimum != null || Maximum != null) && (i == null || i < Minimum || i > Maximum))
            {
                throw new APIConnectorInvalidParameterException($"Parameter '{Key}' ({Label ?? Key}) must be a whole number" +
                    (Minimum != null ? $", at least {Minimum}" : "") + (Maximum != null ? $", at most {Maximum}" : "") + ".", Key, this);
            }
            foreach (var rule in _rules)
            {
                try
                {
                    rule.Validate(CurrentValue);
                }
                catch (APIConnectorInvalidParameterException e) when (e.ParameterKey == null)
                {
                    throw new APIConnectorInvalidParameterException($"Parameter '{Key}' ({Label ?? Key}): {e.Message}", Key, this);
                }
            }
        }

        /// <summary>
        /// A given value must be one of PossibleValues (in any case).
        /// </summary>
        public ParameterSimple SetValidateAgainstPossibleVals()
        {
            return AddValidationRule(new CustomValidationRule(value =>
            {
                if (!PossibleValues.Any(v => string.Equals(v.Value, value, StringComparison.OrdinalIgnoreCase)))
                {
                    throw new APIConnectorInvalidParameterException($"Parameter '{Key}' ({Label ?? Key}) must be one of: {string.Join(", ", PossibleValues.Select(v => v.Value))}.", Key, this);
                }
            }));
        }

        /// <summary>
        /// The height (pixels) of the value's input box in a user interface.
        /// </summary>
        public int InputHeight { get; set; }

        /// <summary>
        /// The parameter's own name where several share a Key (its uniqueId); else the Key.
        /// </summary>
        public string Name => UniqueId ?? Key;

        /// <summary>
        /// uniqueId tells apart parameters that share a Key (e.g. one "period" per list of periods).
        /// </summary>
        public ParameterSimple(string key, string uniqueId) : this(key)
        {
            UniqueId = uniqueId;
        }

        public string UniqueId { get; }

        /// <summary>
        /// Fills PossibleValues when a user interface asks for them (e.g. from the signed-in account).
        /// </summary>
        public Action PopulatePossibleValues { get; set; }

        public ParameterSimple SetPossibleValues(params PossibleParameterValue[] values)
        {
            PossibleValues.Clear();
            PossibleValues.AddRange(values);
            return this;
        }

        /// <summary>
        /// The value as a date and time (read as UTC unless it names its zone); null when none is
        /// given or it is not one.
        /// </summary>
        public DateTime? CurrentValueAsDate()
        {
            DateTime d;
            return DateTime.TryParse(CurrentValue, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out d) ? d : (DateTime?)null;
        }

        /// <summary>
        /// True for "true" (any case) or "1".
        /// </summary>
        public bool CurrentValueAsBool()
        {
            return CurrentValue.EXT_AreSameLetters("true") || CurrentValue == "1";
        }

        /// <summary>
        /// Whether a user interface puts the parameter into the table URLs it builds.
        /// </summary>
        public eIncludeInAdditionalUrlParametersMode AdditionalUrlParameterMode { get; set; }

        /// <summary>
        /// The value as a member of T, in any case; null when none is given.
        /// </summary>
        public T? CurrentValueAsEnum<T>() where T : struct
        {
            if (string.IsNullOrEmpty(CurrentValue))
            {
                return null;
            }
            T value;
            if (!Enum.TryParse(CurrentValue, true, out value) || !Enum.IsDefined(typeof(T), value))
            {
                throw new APIConnectorInvalidParameterException($"Parameter '{Key}' ({Label ?? Key}) must be one of {string.Join(", ", Enum.GetNames(typeof(T)))}.", Key, this);
            }
            return value;
        }

        /// <summary>
        /// The value as a number (invariant culture); null when none is given or it is not one.
        /// </summary>
        public double? CurrentValueAsDouble()
        {
            double d;
            return double.TryParse(CurrentValue, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : (double?)null;
        }

        /// <summary>
        /// Where PossibleValues come from: LIVE ones from the service, by PopulatePossibleValues.
        /// </summary>
        public enum ePossibleValueSource
        {
            STATIC,
            LIVE,
        }

        public ePossibleValueSource PossibleValueSource { get; set; }

        /// <summary>
        /// A parameter with its label, notes, default, mode, type and minimum given by name.
        /// </summary>
        public ParameterSimple(string key, string label = null, string notes = null, string defaultValue = null,
            eInputParameterMode parameterMode = default(eInputParameterMode), eInputParameterType type = default(eInputParameterType), int? minimum = null) : this(key)
        {
            Label = label;
            Notes = notes;
            DefaultValue = defaultValue;
            ParameterMode = parameterMode;
            Type = type;
            Minimum = minimum;
        }
    }

    public class PossibleParameterValue
    {
        public PossibleParameterValue(string value, string friendlyName = null)
        {
            Value = value;
            FriendlyName = friendlyName ?? value;
        }

        public string Value { get; }
        public string FriendlyName { get; }
    }

    /// <summary>
    /// The OAuth2 access token of a connector's tables, read like any parameter (key access_token).
    /// It carries the connector's OAuth2 implementation, through which a user signs in and the
    /// code of the sign-in becomes a token (ConvertCodeToToken).
    /// </summary>
    public class ParameterOAuth2Token : ParameterSimple
    {
        public ParameterOAuth2Token(IOAuth2Implementation oauth2Implementation) : base("access_token")
        {
            OAuth2Implementation = oauth2Implementation;
            Label = "OAuth2 access token";
            IsConnectionParam = true;
        }

        public IOAuth2Implementation OAuth2Implementation { get; }

        public string access_token => CurrentValue;

        /// <summary>
        /// The value, for implementations whose sign-in gives a refresh token (IOAuth2ImplementationRefreshToken).
        /// </summary>
        public string refresh_token => CurrentValue;

        /// <summary>
        /// Parameters whose values the token was given for (e.g. the client id): the token holds for those values only.
        /// </summary>
        public List<ParameterSimple> DependentParameters { get; } = new List<ParameterSimple>();
    }

    /// <summary>
    /// Parameters under one rule: each required one must have a value, optional ones may.
    /// </summary>
    public class ParameterSet
    {
        internal ParameterSet(bool required, ParameterSimple[] parameters)
        {
            Required = required;
            Parameters = parameters;
        }

        public bool Required { get; }
        /// <summary>
        /// At least one of the parameters should have a value: user interfaces show the rule, the
        /// connector checks it.
        /// </summary>
        public bool AtLeastOne { get; internal set; }
        /// <summary>
        /// Exactly one of the parameters should have a value: user interfaces show the rule, the
        /// connector checks it.
        /// </summary>
        public bool ExactlyOne { get; internal set; }
        public IList<ParameterSimple> Parameters { get; }

        /// <summary>
        /// Throws naming the first required parameter without a value, or the first given value
        /// that its parameter refuses. A missing OAuth2 token is the connector's to answer (e.g.
        /// CanAuthenticate reports it as a row).
        /// </summary>
        public void Validate(string tableName)
        {
            foreach (var p in Parameters)
            {
                p.ValidateValue();
            }
            var missing = Required ? Parameters.FirstOrDefault(p => string.IsNullOrEmpty(p.CurrentValue) && !(p is ParameterOAuth2Token)) : null;
            if (missing != null)
            {
                throw new APIConnectorException($"Parameter '{missing.Key}' ({missing.Label ?? missing.Key}) is required for table {tableName}.", this);
            }
        }
    }

    public static class ParameterSetCreator
    {
        public static ParameterSet Required(params ParameterSimple[] parameters) => new ParameterSet(true, parameters);

        public static ParameterSet Optional(params ParameterSimple[] parameters) => new ParameterSet(false, parameters);

        public static ParameterSet AtLeastOneOf(params ParameterSimple[] parameters) => new ParameterSet(false, parameters) { AtLeastOne = true };

        public static ParameterSet ExactlyOneOf(params ParameterSimple[] parameters) => new ParameterSet(false, parameters) { ExactlyOne = true };
    }
}

namespace APIConnectorInterfaces.Tables_and_Data.Parameters.ValidationRules
{
    /// <summary>
    /// Checks a given value of a parameter; throws (e.g. APIConnectorInvalidParameterException) to refuse it.
    /// </summary>
    public interface IValidationRule
    {
        void Validate(string value);
    }

    /// <summary>
    /// A given value must look like an email address (name@domain.tld).
    /// </summary>
    public class EmailValidationRule : IValidationRule
    {
        private static readonly System.Text.RegularExpressions.Regex EMAIL = new System.Text.RegularExpressions.Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        public void Validate(string value)
        {
            if (!EMAIL.IsMatch(value))
            {
                throw new APIConnectorInvalidParameterException($"'{value}' is not an email address.", null, this);
            }
        }
    }

    public class CustomValidationRule : IValidationRule
    {
        private readonly Action<string> _validate;

        public CustomValidationRule(Action<string> validate)
        {
            _validate = validate;
        }

        public void Validate(string value) => _validate(value);
    }
}
