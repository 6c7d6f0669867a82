/*
 * Holds the current global settings of a UDI data set as five objects, each pairing fixed bounds,
 * options and help text with mutable current values. Every current value starts at the default
 * handed to its constructor. UDIScriptBuilder reads these values into FlexiScript statements and
 * writes parsed values back. No code here checks a value against its minimum, maximum, increment
 * or options, so any number a caller or a parsed buffer supplies is stored as given.
 */
namespace NGUDIParsingCodec
{
    using System.Collections.Generic;

    /// <summary>
    /// The Global-Settings of a UDI data set
    /// </summary>
    public class UDIGlobalSettings
    {
        /// <summary>
        /// Each setting object is kept by reference, so a change to its current value is seen
        /// through every holder of this instance.
        /// </summary>
        public UDIGlobalSettings(UDISessionTimeout sessionTimeout, UDIPrioritizationTime prioritizationTime, UDIFieldFormat fieldFormat,
                                 UDIHyperLinkSettings hyperLinkSettings, UDIDiscardBarcodes discardBarcodes)
        {
            SessionTimeout = sessionTimeout;
            PrioritizationTime = prioritizationTime;
            FieldFormat = fieldFormat;
            HyperLinkSettings = hyperLinkSettings;
            DiscardBarcodes = discardBarcodes;
        }

        public UDISessionTimeout SessionTimeout { get; }
        public UDIPrioritizationTime PrioritizationTime { get; }
        public UDIFieldFormat FieldFormat { get; }
        public UDIHyperLinkSettings HyperLinkSettings { get; }
        public UDIDiscardBarcodes DiscardBarcodes { get; }
    }

    #region Settings

    /// <summary>
    /// ParsingSessionTimeout: Value is the current setting and starts at DefaultValue
    /// </summary>
    public class UDISessionTimeout
    {
        public UDISessionTimeout(double minValue, double maxValue, double defaultValue, List<UDISessionTimeRange> ranges, string helpText, string helpDesc)
        {
            MinValue = minValue;
            MaxValue = maxValue;
            DefaultValue = defaultValue;
            Value = defaultValue;
            Ranges = ranges;
            HelpText = helpText;
            HelpDesc = helpDesc;
        }

        public double MinValue { get; }
        public double MaxValue { get; }
        public double DefaultValue { get; }
        /// <summary>
        /// This is written back from a SESSION_TIMEOUT statement, parsed with the invariant
        /// culture, and the Ranges are not applied to it.
        /// </summary>
        public double Value { get; set; }
        /// <summary>
        /// Each range has its own bounds and increment, identified by Index, and the list is kept
        /// as passed.
        /// </summary>
        public List<UDISessionTimeRange> Ranges { get; }
        public string HelpText { get; }
        public string HelpDesc { get; }
    }

    /// <summary>
    /// One IncrementRange/Range of the session timeout
    /// </summary>
    public class UDISessionTimeRange
    {
        public UDISessionTimeRange(int index, double minValue, double maxValue, double increment)
        {
            Index = index;
            MinValue = minValue;
            MaxValue = maxValue;
            Increment = increment;
        }

        public int Index { get; }
        public double MinValue { get; }
        public double MaxValue { get; }
        public double Increment { get; }
    }

    /// <summary>
    /// ParsingPrioritizationTime: Value is the current setting and starts at DefaultValue
    /// </summary>
    public class UDIPrioritizationTime
    {
        public UDIPrioritizationTime(int minValue, int maxValue, int defaultValue, int increment, string helpText, string helpDesc)
        {
            MinValue = minValue;
            MaxValue = maxValue;
            DefaultValue = defaultValue;
            Value = defaultValue;
            Increment = increment;
            HelpText = helpText;
            HelpDesc = helpDesc;
        }

        public int MinValue { get; }
        public int MaxValue { get; }
        public int DefaultValue { get; }
        /// <summary>
        /// This is written back from a PRIORITIZATION_TIME statement as an int, so fractional text
        /// such as "1.5" makes int.Parse throw.
        /// </summary>
        public int Value { get; set; }
        public int Increment { get; }
        public string HelpText { get; }
        public string HelpDesc { get; }
    }

    /// <summary>
    /// AIField-Parenthesis, AIField-Number and Custom-Decimal-Point: each current setting starts at the XML's DefaultValue
    /// </summary>
    public class UDIFieldFormat
    {
        public UDIFieldFormat(bool parenthesis, string parenthesisHelpText, string parenthesisHelpDesc, bool number, string numberHelpText, string numberHelpDesc,
                              int decimalPoint, string decimalPointHelpText, string decimalPointHelpDesc, List<UDIOtherSettingsOption> decimalPointOptions)
        {
            Parenthesis = parenthesis;
            ParenthesisHelpText = parenthesisHelpText;
            ParenthesisHelpDesc = parenthesisHelpDesc;
            Number = number;
            NumberHelpText = numberHelpText;
            NumberHelpDesc = numberHelpDesc;
            DecimalPoint = decimalPoint;
            DecimalPointHelpText = decimalPointHelpText;
            DecimalPointHelpDesc = decimalPointHelpDesc;
            DecimalPointOptions = decimalPointOptions;
        }

        /// <summary>
        /// Parenthesis, Number and DecimalPoint are the only settable members. They map to the
        /// AI_FIELD_PARENTHESIS, AI_FIELD_NUMBER and DECIMAL_POINT statements.
        /// </summary>
        public bool Parenthesis { get; set; }
        public string ParenthesisHelpText { get; }
        public string ParenthesisHelpDesc { get; }
        public bool Number { get; set; }
        public string NumberHelpText { get; }
        public string NumberHelpDesc { get; }
        public int DecimalPoint { get; set; }
        public string DecimalPointHelpText { get; }
        public string DecimalPointHelpDesc { get; }
        /// <summary>
        /// The options list is stored as passed. This class does not tie DecimalPoint to any
        /// option's IsSelected or Value.
        /// </summary>
        public List<UDIOtherSettingsOption> DecimalPointOptions { get; }
    }

    /// <summary>
    /// One FieldOptions/Option of a setting
    /// </summary>
    public class UDIOtherSettingsOption
    {
        public UDIOtherSettingsOption(string name, bool isSelected, string groupName, int value)
        {
            Name = name;
            IsSelected = isSelected;
            GroupName = groupName;
            Value = value;
        }

        public string Name { get; }
        /// <summary>
        /// IsSelected is fixed at construction; this class gives no way to change which option is
        /// selected.
        /// </summary>
        public bool IsSelected { get; }
        public string GroupName { get; }
        public int Value { get; }
    }

    /// <summary>
    /// Transmit-Hyperlinks: the current setting starts at the XML's DefaultValue
    /// </summary>
    public class UDIHyperLinkSettings
    {
        public UDIHyperLinkSettings(bool transmitHyperlinks, string helpText, string helpDesc)
        {
            TransmitHyperlinks = transmitHyperlinks;
            HelpText = helpText;
            HelpDesc = helpDesc;
        }

        /// <summary>
        /// This maps to the TRANSMIT_HYPERLINKS statement and is written as "True" or "False".
        /// </summary>
        public bool TransmitHyperlinks { get; set; }
        public string HelpText { get; }
        public string HelpDesc { get; }
    }

    /// <summary>
    /// Discard-Nonmatching-Barcodes: the current setting starts at the XML's DefaultValue
    /// </summary>
    public class UDIDiscardBarcodes
    {
        public UDIDiscardBarcodes(int discardBarcodes, string helpText, string helpDesc, List<UDIOtherSettingsOption> options)
        {
            DiscardBarcodes = discardBarcodes;
            HelpText = helpText;
            HelpDesc = helpDesc;
            Options = options;
        }

        /// <summary>
        /// This maps to the DISCARD_BARCODES statement as an int; nothing here ties it to the
        /// Options list.
        /// </summary>
        public int DiscardBarcodes { get; set; }
        public string HelpText { get; }
        public string HelpDesc { get; }
        public List<UDIOtherSettingsOption> Options { get; }
    }

    #endregion
}
