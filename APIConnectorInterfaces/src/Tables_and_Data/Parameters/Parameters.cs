using System.Collections.Generic;
using System.Linq;
using APIConnectorInterfaces.Exceptions;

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
    public class ParameterSimple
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
        /// The value of the request being handled (null when not given), set by
        /// TableSet.ValidateAndUpdateParameterCurrentValuesThreadSafe.
        /// </summary>
        public string CurrentValue { get; internal set; }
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
        public IList<ParameterSimple> Parameters { get; }

        /// <summary>
        /// Throws naming the first required parameter without a value.
        /// </summary>
        public void Validate(string tableName)
        {
            var missing = Required ? Parameters.FirstOrDefault(p => string.IsNullOrEmpty(p.CurrentValue)) : null;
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
    }
}
