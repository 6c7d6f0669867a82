/*
 * Models the entries of a UDI data set. One field type serves data fields, format modifiers and
 * separators, told apart by Category and FieldType and linked to each other through settable
 * references. A standard keeps its candidate fields in Fields and its output sequence in
 * DefaultFields, while modifiers and separators sit in the shared lists of the common formats.
 * UDIScriptBuilder finds entries by FieldFsValue, taking the first match in each list. It writes
 * selection, sequences, links and pause values back onto these same objects, so every list holding
 * an object sees the change.
 */
namespace NGUDIParsingCodec
{
    using NGSolutionGlobals;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    /// <summary>
    /// A data field, format modifier or separator of UDICodec.xml
    /// </summary>
    public class UDIParsingField
    {
        #region Constructor

        public UDIParsingField(string fieldName, string fieldDesc, string fieldValue, string groupName, GlobalEnumerations.UDIFieldCategories category,
                               string fieldType, UDIParsingField formatModifier, UDIParsingField formatModifierSeperator, UDIPauseSeperator pauseSeperator,
                               string groupTextId, string fieldTextId, string fieldFsValue)
        {
            FieldName = fieldName;
            FieldDesc = fieldDesc;
            FieldValue = fieldValue;
            GroupName = groupName;
            Category = category;
            // the numeric type of the XML; an empty or unknown type stays the default GS1 field
            Enum.TryParse(fieldType, out GlobalEnumerations.UDIFieldType type);
            // TryParse fails on null, empty or non-numeric text and leaves type at 0
            // (DEFAULT_GS1). It accepts member names such as "MEASURE" as well as numbers, and a
            // number outside the enum, such as "9", is kept as that value.
            FieldType = type;
            FormatModifier = formatModifier;
            FormatModifierSeperator = formatModifierSeperator;
            PauseSeperator = pauseSeperator;
            GroupTextId = groupTextId;
            FieldTextId = fieldTextId;
            FieldFsValue = fieldFsValue;
        }

        #endregion

        #region Public Properties

        public string FieldName { get; }
        public string FieldDesc { get; }
        public string FieldValue { get; }
        public string GroupName { get; }
        public GlobalEnumerations.UDIFieldCategories Category { get; }
        public GlobalEnumerations.UDIFieldType FieldType { get; }
        /// <summary>
        /// UDIScriptBuilder replaces FormatModifier and FormatModifierSeperator on each FIELD
        /// statement it reads, setting them to null when the statement names none. A null link is
        /// left out of the FlexiScript line.
        /// </summary>
        public UDIParsingField FormatModifier { get; set; }
        public UDIParsingField FormatModifierSeperator { get; set; }
        /// <summary>
        /// Only a separator with a pause object may take a pause value in a SEPARATOR statement.
        /// The builder changes that object's Value, not this reference.
        /// </summary>
        public UDIPauseSeperator PauseSeperator { get; set; }
        public string GroupTextId { get; }
        public string FieldTextId { get; }

        /// <summary>
        /// The name of this field in FlexiScript
        /// </summary>
        public string FieldFsValue { get; }

        /// <summary>
        /// Position in the standard's DefaultFields as the XML gives it
        /// </summary>
        public int Index { get; set; }

        #endregion
    }

    /// <summary>
    /// PauseSettings of the pause separator: Value is the current pause and starts at DefaultValue
    /// </summary>
    public class UDIPauseSeperator
    {
        public UDIPauseSeperator(int minValue, int maxValue, int defaultValue, int increment, string measurement)
        {
            MinValue = minValue;
            MaxValue = maxValue;
            DefaultValue = defaultValue;
            Value = defaultValue;
            Increment = increment;
            Measurement = measurement;
        }

        public int MinValue { get; }
        public int MaxValue { get; }
        public int DefaultValue { get; }
        /// <summary>
        /// This is written from a SEPARATOR statement's second operand. The object is shared by
        /// every sequence that uses the separator, so one pause value applies to all of them.
        /// </summary>
        public int Value { get; set; }
        public int Increment { get; }
        public string Measurement { get; }
    }

    /// <summary>
    /// A UDI standard (e.g. GS1, HIBCC): its data fields and its output sequence (DefaultFields)
    /// </summary>
    public class UDIStandard
    {
        public UDIStandard(bool isSelected, bool isEnabled, string name, string displayText, string rsmAttribute,
                           List<UDIParsingField> fields, List<UDIParsingField> defaultFields)
        {
            IsSelected = isSelected;
            IsEnabled = isEnabled;
            Name = name;
            DisplayText = displayText;
            RsmAttribute = rsmAttribute;
            Fields = fields;
            DefaultFields = defaultFields;
        }

        /// <summary>
        /// SetTokBufferFromHexString sets this to true exactly for the standards named by a
        /// STANDARD statement, and BuildFlexiScript writes only selected standards.
        /// </summary>
        public bool IsSelected { get; set; }
        public bool IsEnabled { get; }
        public string Name { get; }
        public string DisplayText { get; }
        public string RsmAttribute { get; }
        /// <summary>
        /// FIELD statements resolve against Fields. DefaultFields is the order written to
        /// FlexiScript and is cleared and refilled in place on read.
        /// </summary>
        public List<UDIParsingField> Fields { get; }
        public List<UDIParsingField> DefaultFields { get; }
    }

    /// <summary>
    /// The separators and format lists shared by all standards of a data set, with their defaults
    /// </summary>
    public class UDICommonFormats
    {
        public UDICommonFormats(ObservableCollection<UDIParsingField> fieldSeperators, ObservableCollection<UDIParsingField> dateFormats,
                                ObservableCollection<UDIParsingField> dateSeperators, ObservableCollection<UDIParsingField> graiFormats,
                                ObservableCollection<UDIParsingField> graiSeperators, ObservableCollection<UDIParsingField> measureFormats,
                                ObservableCollection<UDIParsingField> currencyFormats, UDIParsingField defaultDateFieldModifier,
                                UDIParsingField defaultDateSeperator, UDIParsingField defaultGRAIFieldModifier, UDIParsingField defaultGRAISeparator,
                                UDIParsingField defaultCurrencyFormatModifier, UDIParsingField defaultTimeFormatModifier, UDIParsingField defaultMeasureFormatModifier)
        {
            FieldSeperators = fieldSeperators;
            DateFormats = dateFormats;
            DateSeperators = dateSeperators;
            GRAIFormats = graiFormats;
            GRAISeperators = graiSeperators;
            MeasureFormats = measureFormats;
            CurrencyFormats = currencyFormats;
            DefaultDateFieldModifier = defaultDateFieldModifier;
            DefaultDateSeperator = defaultDateSeperator;
            DefaultGRAIFieldModifier = defaultGRAIFieldModifier;
            DefaultGRAISeparator = defaultGRAISeparator;
            DefaultCurrencyFormatModifier = defaultCurrencyFormatModifier;
            DefaultTimeFormatModifier = defaultTimeFormatModifier;
            DefaultMeasureFormatModifier = defaultMeasureFormatModifier;
        }

        /// <summary>
        /// FIELD modifiers are searched across the date, GRAI, measure and currency formats,
        /// modifier separators across the date and GRAI separators, and SEPARATOR statements across
        /// FieldSeperators. Within each search the first fs-value match wins.
        /// </summary>
        public ObservableCollection<UDIParsingField> FieldSeperators { get; }
        public ObservableCollection<UDIParsingField> DateFormats { get; }
        public ObservableCollection<UDIParsingField> DateSeperators { get; }
        public ObservableCollection<UDIParsingField> GRAIFormats { get; }
        public ObservableCollection<UDIParsingField> GRAISeperators { get; }
        public ObservableCollection<UDIParsingField> MeasureFormats { get; }
        public ObservableCollection<UDIParsingField> CurrencyFormats { get; }
        public UDIParsingField DefaultDateFieldModifier { get; }
        public UDIParsingField DefaultDateSeperator { get; }
        public UDIParsingField DefaultGRAIFieldModifier { get; }
        public UDIParsingField DefaultGRAISeparator { get; }
        public UDIParsingField DefaultCurrencyFormatModifier { get; }
        public UDIParsingField DefaultTimeFormatModifier { get; }
        public UDIParsingField DefaultMeasureFormatModifier { get; }
    }
}
