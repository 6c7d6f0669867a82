/*
 * Loads per-version UDI parsing settings from an XML codec file into cached data sets. It also
 * converts UDI parameter objects to and from space-separated hex byte strings through one shared
 * UDIScriptBuilder. LoadUDIDataSetVersions must run first: it creates the builder and reads each
 * UDIVersion node that matches a building block of the builder's first language definition. From
 * each such node it builds a data set of global settings, common formats, supported features and
 * standards. Loading order matters because the common-format loaders overwrite static default
 * modifiers and feature flags that the standards loader then reads for the version being built.
 * Most loaders catch their own exceptions, write them to Trace and return null, so a bad node
 * yields null parts rather than an exception.
 */
namespace NGUDIParsingCodec
{
    using FlexiScriptBuilder;
    using NGSolutionGlobals;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Xml;
    using NGUDIParsingCodec.Properties;

    /// <summary>
    /// Decodes and Encodes the GS1 UDI files for SCM application
    /// </summary>
    public static class UDICodec
    {
        #region Private Fields

        /// <summary>
        /// Dictionary of all UDI Codecs and their associated data file paths against a string representation of the version e.g. "0.91"
        /// </summary>
        private static Dictionary<string, IUDIParsingGlobalData> _udiParsingGlobalDataVersions;

        /// <summary>
        /// Indicates whether the UDI Data Set has been loaded from the xml or not.
        /// </summary>
        private static bool _isUDIDataSetLoaded = false;

        /// <summary>
        /// Represents the file path of the UDI Codec File as selected by the user
        /// </summary>
        private static string _codecFilePath = string.Empty;

        /// <summary>
        /// Indicates whether Date-Formatting feature is supported by current UDI Version
        /// </summary>
        private static bool _isDateFormattingSupported = false;

        /// <summary>
        /// Indicates whether Date-Seperators feature is supported by current UDI Version
        /// </summary>
        private static bool _isDateSeperatorsSupported = false;

        /// <summary>
        /// Indicates whether GRAI-Formatting feature is supported by current UDI Version
        /// </summary>
        private static bool _isGRAIFormattingSupported = false;

        /// <summary>
        /// Indicates whether Measure-Formatting feature is supported by current UDI Version
        /// </summary>
        private static bool _isMeasureFormattingSupported = false;

        /// <summary>
        /// Indicates whether Currency-Formatting feature is supported by current UDI Version
        /// </summary>
        private static bool _isCurrencyFormattingSupported = false;

        #region Default Modifiers

        /// <summary>
        /// Blank FORMAT_MODIFIER placeholders, so these references are non-null before any codec
        /// file is loaded. The date, date-separator, GRAI, GRAI-separator, measure and currency
        /// defaults are replaced by the matching list loaders further down. Because they are
        /// static, a version whose list fails to load keeps the default chosen for the version
        /// loaded before it.
        /// </summary>
        private static UDIParsingField _defaultDateFieldModifier = new UDIParsingField("", "", "", "", GlobalEnumerations.UDIFieldCategories.FORMAT_MODIFIER, "", null, null, null, "", "", "");
        private static UDIParsingField _defaultDateSeperator = new UDIParsingField("", "", "", "", GlobalEnumerations.UDIFieldCategories.FORMAT_MODIFIER, "", null, null, null, "", "", "");
        private static UDIParsingField _defaultGRAIFieldModifier = new UDIParsingField("", "", "", "", GlobalEnumerations.UDIFieldCategories.FORMAT_MODIFIER, "", null, null, null, "", "", "");
        private static UDIParsingField _defaultGRAISeparator = new UDIParsingField("", "", "", "", GlobalEnumerations.UDIFieldCategories.FORMAT_MODIFIER, "", null, null, null, "", "", "");
        private static UDIParsingField _defaultMeasureFormatModifier = new UDIParsingField("", "", "", "", GlobalEnumerations.UDIFieldCategories.FORMAT_MODIFIER, "", null, null, null, "", "", "");
        private static UDIParsingField _defaultCurrencyFormatModifier = new UDIParsingField("", "", "", "", GlobalEnumerations.UDIFieldCategories.FORMAT_MODIFIER, "", null, null, null, "", "", "");
        private static UDIParsingField _defaultTimeFormatModifier = new UDIParsingField("", "", "", "", GlobalEnumerations.UDIFieldCategories.FORMAT_MODIFIER, "", null, null, null, "", "", "");

        #endregion

        #endregion

        #region Public Properties

        /// <summary>
        /// Decides whether the Generated FLeciScript should be saved in Temp Directory or not
        /// </summary>
        private static bool _isEnableSavingFlexiScript;
        /// <summary>
        /// Passed unchanged as the argument of every TokenizeFlexiScript call, both when encoding
        /// in UdiDomToUdiBuffer and when measuring in UdiBufferMemory.
        /// </summary>
        public static bool EnableSavingFlexiScript
        {
            get { return _isEnableSavingFlexiScript; }
            set { _isEnableSavingFlexiScript = value; }
        }

        #endregion

        #region Private Methods
        
        /// <summary>
        /// Single builder shared by all codec calls. It is created only in LoadUDIDataSetVersions,
        /// so that method has to run before IsUdiProgrammed, UdiDomToUdiBuffer, UdiBufferToUdiDom
        /// or RefreshMemory. Each of those assigns ObjParaCat before using the builder, replacing
        /// the parameter object left by the previous call; the class takes no locks around this
        /// shared state.
        /// </summary>
        private static FlexiScriptBuilder.UDIScriptBuilder FSBuilder = null;

        #endregion

        #region Codec Methods

        /// <summary>
        /// Points the shared builder at paracat and returns the builder's IsValidCode result for
        /// buffer. Unlike the other codec methods it has no try/catch, so any exception from the
        /// builder, including one from a builder not yet created, reaches the caller.
        /// </summary>
        public static bool IsUdiProgrammed(UDIParsingParaCat paracat, string buffer)
        {
            FSBuilder.ObjParaCat = paracat;
            return FSBuilder.IsValidCode(buffer);
        }

        /// <summary>
        /// Converts a UDI DOM to its equivilant UDI Buffer Represented in Hexa-Decimal string format.
        /// The resulting hexi-decimal string can later be directly programmed in barcode.
        /// </summary>
        /// <param name="paraCat"></param>
        /// <returns></returns>
        public static string UdiDomToUdiBuffer(UDIParsingParaCat paraCat)
        {
            // Failure value, returned unchanged when tokenizing yields null or throws.
            // UdiBufferToUdiDom checks for text starting with this exact prefix, trailing space
            // included, and ignores it.
            string udiBuffer = "0x00 ";
            try
            {
                FSBuilder.ObjParaCat = paraCat;
                // The builder tokenizes the script generated for ObjParaCat into a byte array; a
                // null result signals that tokenizing failed.
                Byte[] tokenizedBuffer = FSBuilder.TokenizeFlexiScript(EnableSavingFlexiScript);
                if (tokenizedBuffer == null)
                {
                    Trace.WriteLine("Tokenize FlexiScript FAILED.");
                }
                else
                {
                    // Example: bytes {0x02, 0xA0} become "0x02 0xa0", the form UdiBufferToUdiDom
                    // later hands back to the builder.
                    udiBuffer = GetHexBufferFromByteArry(tokenizedBuffer);
                    Trace.WriteLine("Tokenize FlexiScript SUCCESS.");
                }
            }
            catch (Exception parsingEx)
            {
                // The full exception text with its stack trace is traced here, whereas the XML
                // loaders below trace only the message.
                Trace.WriteLine(parsingEx.ToString());
            }
            return udiBuffer;
        }

        /// <summary>
        /// Converts a UDI Buffer represented in Hexa-Decimal string format to its equivilant UDI DOM.
        /// This function behaves in opposite way as compared to UdiDomToUdiBuffer.
        /// </summary>
        /// <param name="paraCat"></param>
        /// <param name="udiBuffer"></param>
        public static void UdiBufferToUdiDom(ref UDIParsingParaCat paraCat, string udiBuffer)
        {
            try
            {
                // Returns early on the failure prefix produced by UdiDomToUdiBuffer. A null
                // udiBuffer throws here and is caught below, leaving paraCat untouched.
                if (udiBuffer.StartsWith("0x00 ")) return;

                FSBuilder.ObjParaCat = paraCat;
                // The builder parses the hex text into its TokBuffer. Within this method, only the
                // memory figures of paraCat are changed directly, using the buffer's byte count as
                // the memory used.
                FSBuilder.SetTokBufferFromHexString(udiBuffer);                
                UpdateMemory(ref paraCat, FSBuilder.TokBuffer.Length);

            }
            catch (Exception parsingEx)
            {
                Trace.WriteLine(parsingEx.ToString());
            }
        }

        /// <summary>
        /// Re-tokenizes the current DOM to measure how many bytes it would take, then records that
        /// size. A failed tokenize measures 0, which UpdateMemory ignores, so the earlier figures
        /// stay in place.
        /// </summary>
        public static void RefreshMemory(ref UDIParsingParaCat udiPraCat)
        {
            var memoryUsed = UdiBufferMemory(udiPraCat); 
            UpdateMemory(ref udiPraCat, memoryUsed);
        }

        /// <summary>
        /// Example: "AB" encodes to UTF-8 bytes 0x41 0x42 and returns "0x41 0x42", while "é" takes
        /// two bytes and returns "0xc3 0xa9". Null or empty input returns an empty string, not the
        /// "0x00 " failure value.
        /// </summary>
        public static string ConvertStringToHexBytes(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }
            else
            {
                return GetHexBufferFromByteArry(Encoding.UTF8.GetBytes(input));
            }
        }

        /// <summary>
        /// Reverses ConvertStringToHexBytes: "0x41 0x42" decodes to bytes 0x41 0x42 and then to
        /// "AB". Parsing errors from GetByteArryFromHexBuffer are not caught here and reach the
        /// caller.
        /// </summary>
        public static string ConvertHexBytesToString(string hexstring)
        {
            if (string.IsNullOrEmpty(hexstring))
            {
                return string.Empty;
            }
            else
            {
                var buffer = GetByteArryFromHexBuffer(hexstring);
                return Encoding.UTF8.GetString(buffer);
            }
        }

        #endregion        

        #region Private Methods

        /// <summary>
        /// Converts a byte array to its equivilant hex-decimal string
        /// </summary>
        /// <param name="byteArray"></param>
        /// <returns></returns>
        private static string GetHexBufferFromByteArry(Byte[] byteArray)
        {
            // Null and empty arrays give an empty string, which differs from the "0x00 " failure
            // value used by UdiDomToUdiBuffer.
            if (byteArray == null || byteArray.Count() <= 0)
            {
                return string.Empty;
            }
            else
            {
                // Each byte becomes "0x" plus two lowercase hex digits and a space. For example,
                // {0x0A, 0xFF} builds "0x0a 0xff " before Trim removes the trailing space.
                string bytesHexString = byteArray.Aggregate(string.Empty, (current, b) => current + ("0x" + b.ToString("x2") + " "));
                bytesHexString = bytesHexString.Trim();
                return bytesHexString;
            }
        }

        private static byte[] GetByteArryFromHexBuffer(string hexbuffer)
        {
            if (string.IsNullOrEmpty(hexbuffer))
            {
                return new byte[0];
            }
            else
            {
                // Strips every "0x" and every space, so "0x0a 0xff" becomes "0aff". The remaining
                // digits must come in pairs, because with an odd count the last Substring runs
                // past the end and throws.
                hexbuffer = hexbuffer.Replace("0x", string.Empty).Replace(" ", string.Empty).Trim();

                // Convert hex values to byte array
                byte[] byteArry = new byte[hexbuffer.Length / 2];
                for (int i = 0; i < hexbuffer.Length; i += 2)
                {
                    // Each pair is parsed in base 16, so "0a" gives 10 and "ff" gives 255; a pair
                    // that is not hex throws FormatException.
                    byteArry[i / 2] = Convert.ToByte(hexbuffer.Substring(i, 2), 16);                    
                }

                return byteArry;
            }
        }

        /// <summary>
        /// Build a BMTokenizedBuffer and return its length
        /// </summary>
        /// <param name="paraCat"></param>
        /// <returns></returns>
        private static int UdiBufferMemory(UDIParsingParaCat paraCat)
        {
            // Stays 0 when tokenizing returns null or throws, and UpdateMemory treats 0 as no
            // result.
            int length = 0;
            try
            {
                FSBuilder.ObjParaCat = paraCat;
                Byte[] tokenizedBuffer = FSBuilder.TokenizeFlexiScript(EnableSavingFlexiScript);
                length = tokenizedBuffer == null ? 0 : tokenizedBuffer.Length;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
            return length;
        }

        private static void UpdateMemory(ref UDIParsingParaCat udiPraCat, int memoryUsed)
        {
            // Sizes of 0 or 1 byte are ignored and leave both memory figures unchanged.
            if (memoryUsed > 1)
            {
                // TotalMemoryUsed records any size above 1, but MemoryUtilized takes it only when
                // it fits within Memory. Example: with Memory 100, a 40-byte buffer sets both
                // figures to 40. A 120-byte buffer sets TotalMemoryUsed to 120 and leaves
                // MemoryUtilized at its old value.
                udiPraCat.TotalMemoryUsed = memoryUsed;
                var memoryLeft = udiPraCat.Memory - memoryUsed;
                if (memoryLeft >= 0)
                {
                    udiPraCat.MemoryUtilized = memoryUsed;
                }
            }
        }        

        #region UDI-Dataset Versioning

        /// <summary>
        /// Loads the matching set of information from all supported UDI Versions from xml file e.g. UDICodec.xml
        /// </summary>
        /// <param name="UDICodecFilePath"></param>
        /// <returns></returns>
        public static Dictionary<string, IUDIParsingGlobalData> LoadUDIDataSetVersions(string UDICodecFilePath)
        {
            try
            {
                // After a successful load, every later call returns the cached dictionary,
                // whatever path is passed. The flag is set only at the end of the try block, so a
                // missing file or an exception leaves it false and the next call loads again.
                if (_isUDIDataSetLoaded) return _udiParsingGlobalDataVersions;

                if (!File.Exists(UDICodecFilePath))
                {
                    // A missing file returns null without creating the builder or touching the
                    // cached dictionary.
                    return null;
                }

                // Builder, dictionary and path are replaced before parsing, so a repeat load after
                // a failure starts from an empty dictionary.
                FSBuilder = new UDIScriptBuilder();
                _udiParsingGlobalDataVersions = new Dictionary<string, IUDIParsingGlobalData>();
                _codecFilePath = UDICodecFilePath;

                var xDoc = new XmlDocument();
                // With no resolver, XmlDocument does not fetch external resources, such as DTDs,
                // that the file refers to.
                xDoc.XmlResolver = null;
                var xmlBuffer = File.ReadAllText(UDICodecFilePath);
                xDoc.LoadXml(xmlBuffer);

                foreach (XmlNode versionNode in xDoc.SelectNodes("UDIData/UDIVersion"))
                {
                    if (versionNode.Attributes != null)
                    {
                        // A UDIVersion node without a version attribute throws here. That aborts
                        // the whole load through the catch below, and the dictionary holds only
                        // the versions already added.
                        var version = versionNode.Attributes["version"].InnerText;
                        // Only the first language definition is examined, because the break after
                        // the inner loop leaves this loop after one pass. Every building block in
                        // it whose CodecVersion equals the XML version yields its own data set, so
                        // one XML version can produce several entries.
                        foreach (var flexiScriptVersion in FSBuilder.LanguageDefinitions)
                        {
                            foreach (var buildingBlock in flexiScriptVersion.BuildingBlocks)
                            {
                                if (version == buildingBlock.CodecVersion)
                                {
                                    // The key joins the XML version with the matching FlexiScript
                                    // and building-block versions, so different block versions for
                                    // the same XML version stay separate entries.
                                    var uniqueSetKey = GetUniqueVersionKey(version, flexiScriptVersion.Version, buildingBlock.BuildingBlockVersion);
                                    var udiGlobalDataSet = LoadUDIGlobalDataSet(version, flexiScriptVersion.Version, buildingBlock.BuildingBlockVersion, versionNode); //loads all the xml data for the specified version in the provided node
                                    // Add throws on a duplicate key, which ends loading through
                                    // the catch. A null data set from a failed
                                    // LoadUDIGlobalDataSet is stored under its key as it is.
                                    _udiParsingGlobalDataVersions.Add(uniqueSetKey, udiGlobalDataSet);
                                }
                            }

                            break;
                        }
                    }
                }
                _isUDIDataSetLoaded = true;
            }
            catch (Exception dsEx)
            {
                // Only the message is traced. The partly filled dictionary is still returned
                // below, and the loaded flag stays false.
                Trace.WriteLine("UDICodec => LoadUDIDataSetVersions: " + dsEx.Message);
            }

            return _udiParsingGlobalDataVersions;
        }

        /// <summary>
        /// Creates a key string which can uniquily represents a set of UDI Codec data set.
        /// Each of the UDI version, FlexiScript version and BuildingBlock version is prefixed with "v".
        /// </summary>
        /// <param name="udiVersion"></param>
        /// <param name="flexiScriptVersion"></param>
        /// <param name="buildingBlocksVersion"></param>
        /// <returns></returns>
        private static string GetUniqueVersionKey(string udiVersion, string flexiScriptVersion, string buildingBlocksVersion)
        {
            // Example: UDI version "0.91", FlexiScript version "1.2" and building-block version
            // "3" give "v0.91v1.2v3". Lookups in the returned dictionary need the same three
            // values in the same order.
            return "v" + udiVersion + "v" +
                   flexiScriptVersion + "v" +
                   buildingBlocksVersion;
        }

        #endregion

        #region Load UDI Data From XMl

        /// <summary>
        /// Builds one version's data set, and the order of its steps is required.
        /// LoadUDICommonFormats replaces the static default modifiers, then the feature loop sets
        /// the static support flags from those formats. Only after that does LoadUDIStandards
        /// attach defaults to fields according to those flags.
        /// </summary>
        private static IUDIParsingGlobalData LoadUDIGlobalDataSet(string version, string flexiScriptVersion, string buildingBlocksVersion, XmlNode versionNode)
        {
            try
            {
                //Create Global-Data Version
                var versionInfo = new UDIVersion(version, flexiScriptVersion, buildingBlocksVersion);
                // Global settings and common formats are read from the same version node, and
                // neither depends on the feature flags.
                var globalSettings = LoadUDIGlobalSettings(versionNode);
                var commonFormats = LoadUDICommonFormats(versionNode);

                // Load Features
                _isDateFormattingSupported = _isDateSeperatorsSupported = _isGRAIFormattingSupported = _isMeasureFormattingSupported = _isCurrencyFormattingSupported = false;
                // The flags are cleared just above so that one version's features do not carry
                // into the next. A feature counts only when it is named in Supported-Features and
                // its matching format list is non-empty. Names are upper-cased before matching, so
                // "date_formatting" also matches, and unknown names are ignored.
                foreach (XmlNode featureNode in versionNode.SelectNodes("Supported-Features/Feature"))
                {
                    // A Feature node without a name attribute throws, and the catch below returns
                    // null for the whole data set.
                    switch (featureNode.Attributes["name"].InnerText.ToUpper())
                    {
                        case "DATE_FORMATTING":
                            if (commonFormats.DateFormats != null && commonFormats.DateFormats.Count > 0)
                            {
                                _isDateFormattingSupported = true;
                            }
                            break;
                        case "DATE_SEPERATORS":
                            if (commonFormats.DateSeperators != null && commonFormats.DateSeperators.Count > 0)
                            {
                                _isDateSeperatorsSupported = true;
                            }
                            break;
                        case "GRAI_FORMATTING":
                            if (commonFormats.GRAIFormats != null && commonFormats.GRAIFormats.Count > 0)
                            {
                                _isGRAIFormattingSupported = true;
                            }
                            break;
                        case "MEASURE_FORMATTING":
                            if (commonFormats.MeasureFormats != null && commonFormats.MeasureFormats.Count > 0)
                            {
                                _isMeasureFormattingSupported = true;
                            }
                            break;
                        case "CURRENCY_FORMATTING":
                            if (commonFormats.CurrencyFormats != null && commonFormats.CurrencyFormats.Count > 0)
                            {
                                _isCurrencyFormattingSupported = true;
                            }
                            break;
                    }
                }

                // Standards are loaded last because their field modifiers depend on the flags just
                // set. The flags are also passed into the data set, so it keeps this version's
                // values after the statics change for the next version.
                var udiStandards = LoadUDIStandards(versionNode, commonFormats);
                return new UDIParsingGlobalData(versionInfo, globalSettings, commonFormats, udiStandards, _isDateFormattingSupported,
                                                _isDateSeperatorsSupported, _isGRAIFormattingSupported, _isMeasureFormattingSupported, _isCurrencyFormattingSupported);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("UDICodec => LoadUDIGlobalDataSet: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Each part loader catches its own errors and returns null, so the settings object can
        /// hold null parts; this catch covers the constructor.
        /// </summary>
        private static UDIGlobalSettings LoadUDIGlobalSettings(XmlNode versionNode)
        {
            try
            {
                //Create Global-Settings
                var sessionTimeout = LoadUDISessionTimeoutSettings(versionNode);
                var prioritizationTime = LoadUDIPrioritizationTimeSettings(versionNode);
                var fieldFormat = LoadUDIFieldFormats(versionNode);
                var hyperLinkSettings = LoadUDIHyperLinkSettings(versionNode);
                var discardBarcodesSettings = LoadUDIDiscardBarcodesSettings(versionNode);

                return new UDIGlobalSettings(sessionTimeout, prioritizationTime, fieldFormat, hyperLinkSettings, discardBarcodesSettings);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("UDICodec => LoadUDIGlobalSettings: " + ex.Message);
                return null;
            }
        }

        private static UDISessionTimeout LoadUDISessionTimeoutSettings(XmlNode versionNode)
        {
            var sessionTimeRanges = new List<UDISessionTimeRange>();

            try
            {
                //Create SessionTimeout Settings e.g. min, max, default, message etc
                foreach (XmlNode sessionRangeNode in versionNode.SelectNodes("Global-Settings/ParsingSessionTimeout/IncrementRange/Range"))
                {
                    // Range attributes are read by exact name and converted with Convert, which
                    // uses the current culture's number format. A missing attribute or text that
                    // cannot be parsed throws, and the method returns null, discarding any ranges
                    // already read.
                    Double min = Convert.ToDouble(sessionRangeNode.Attributes["MinValue"].InnerText);
                    Double max = Convert.ToDouble(sessionRangeNode.Attributes["MaxValue"].InnerText);
                    int index = Convert.ToInt32(sessionRangeNode.Attributes["index"].InnerText);
                    Double increment = Convert.ToDouble(sessionRangeNode.Attributes["Increment"].InnerText);
                    // Ranges are kept in document order; the index attribute is stored with each
                    // range but is not used for sorting here.
                    sessionTimeRanges.Add(new UDISessionTimeRange(index, min, max, increment));
                }

                // Min, max and default are single child elements of ParsingSessionTimeout,
                // separate from the per-range limits collected above.
                var minTimeout = Convert.ToDouble(versionNode.SelectSingleNode("Global-Settings/ParsingSessionTimeout/MinValue").InnerText);
                var maxTimeout = Convert.ToDouble(versionNode.SelectSingleNode("Global-Settings/ParsingSessionTimeout/MaxValue").InnerText);
                var def = Convert.ToDouble(versionNode.SelectSingleNode("Global-Settings/ParsingSessionTimeout/DefaultValue").InnerText);
                var helpTextKey = versionNode.SelectSingleNode("Global-Settings/ParsingSessionTimeout/HelpDialogHeading").Attributes["text-id"].InnerText;
                var helpDescKey = versionNode.SelectSingleNode("Global-Settings/ParsingSessionTimeout/HelpDialogDesc").Attributes["text-id"].InnerText;
                // Help texts are looked up in the UDICodecRes resources under "K_" plus the
                // text-id. A missing or empty resource falls back to the element's own text in the
                // XML, and the other settings loaders use the same lookup-then-fallback pattern.
                var helpText = UDICodecRes.ResourceManager.GetString("K_" + helpTextKey);
                if (string.IsNullOrEmpty(helpText))
                {
                    helpText = versionNode.SelectSingleNode("Global-Settings/ParsingSessionTimeout/HelpDialogHeading").InnerText;
                }
                var helpDesc = UDICodecRes.ResourceManager.GetString("K_" + helpDescKey);
                if (string.IsNullOrEmpty(helpDesc))
                {
                    helpDesc = versionNode.SelectSingleNode("Global-Settings/ParsingSessionTimeout/HelpDialogDesc").InnerText;
                }

                return new UDISessionTimeout(minTimeout, maxTimeout, def, sessionTimeRanges, helpText, helpDesc);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("UDICodec => LoadUDIGlobalSettings: " + ex.Message);
                return null;
            }
        }

        private static UDIPrioritizationTime LoadUDIPrioritizationTimeSettings(XmlNode versionNode)
        {
            try
            {
                //Create ParsingPrioritizationTime Settings e.g. min, max, default, message etc
                var min = Convert.ToInt32(versionNode.SelectSingleNode("Global-Settings/ParsingPrioritizationTime/MinValue").InnerText);
                // Unlike the session timeout, these values are parsed as Int32, so decimal text
                // such as "1.5" throws and the method returns null.
                var max = Convert.ToInt32(versionNode.SelectSingleNode("Global-Settings/ParsingPrioritizationTime/MaxValue").InnerText);
                var def = Convert.ToInt32(versionNode.SelectSingleNode("Global-Settings/ParsingPrioritizationTime/DefaultValue").InnerText);
                var inc = Convert.ToInt32(versionNode.SelectSingleNode("Global-Settings/ParsingPrioritizationTime/Increment").InnerText);
                var helpTextKey = versionNode.SelectSingleNode("Global-Settings/ParsingPrioritizationTime/HelpDialogHeading").Attributes["text-id"].InnerText;
                var helpDescKey = versionNode.SelectSingleNode("Global-Settings/ParsingPrioritizationTime/HelpDialogDesc").Attributes["text-id"].InnerText;
                var helpText = UDICodecRes.ResourceManager.GetString("K_" + helpTextKey);
                if (string.IsNullOrEmpty(helpText))
                {
                    helpText = versionNode.SelectSingleNode("Global-Settings/ParsingPrioritizationTime/HelpDialogHeading").InnerText;
                }
                var helpDesc = UDICodecRes.ResourceManager.GetString("K_" + helpDescKey);
                if (string.IsNullOrEmpty(helpDesc))
                {
                    helpDesc = versionNode.SelectSingleNode("Global-Settings/ParsingPrioritizationTime/HelpDialogDesc").InnerText;
                }

                return new UDIPrioritizationTime(min, max, def, inc, helpText, helpDesc);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("UDICodec => LoadUDIGlobalSettings: " + ex.Message);
                return null;
            }
        }

        private static UDIFieldFormat LoadUDIFieldFormats(XmlNode versionNode)
        {
            try
            {
                //Create AIField Format e.g. AI Field Number, 
                var number = Convert.ToBoolean(versionNode.SelectSingleNode("Global-Settings/AIField-Number/DefaultValue").InnerText);
                // Heading and description keys come from the text-id attributes. The DefaultValue
                // above is parsed with Convert.ToBoolean, which accepts "true" or "false" in any
                // letter case and throws on anything else.
                var numberHelpKey = versionNode.SelectSingleNode("Global-Settings/AIField-Number/HelpDialogHeading").Attributes["text-id"].InnerText;
                var numberDescKey = versionNode.SelectSingleNode("Global-Settings/AIField-Number/HelpDialogDesc").Attributes["text-id"].InnerText;
                var numberHelpText = UDICodecRes.ResourceManager.GetString("K_" + numberHelpKey);
                if (string.IsNullOrEmpty(numberHelpText))
                {
                    numberHelpText = versionNode.SelectSingleNode("Global-Settings/AIField-Number/HelpDialogHeading").InnerText;
                }
                var numberHelpDesc = UDICodecRes.ResourceManager.GetString("K_" + numberDescKey);
                if (string.IsNullOrEmpty(numberHelpDesc))
                {
                    numberHelpDesc = versionNode.SelectSingleNode("Global-Settings/AIField-Number/HelpDialogDesc").InnerText;
                }

                //e.g. AI Field Parenthesis, 
                var parenthesis = Convert.ToBoolean(versionNode.SelectSingleNode("Global-Settings/AIField-Parenthesis/DefaultValue").InnerText);
                var parenthesisHelpKey = versionNode.SelectSingleNode("Global-Settings/AIField-Parenthesis/HelpDialogHeading").Attributes["text-id"].InnerText;
                var parenthesisDescKey = versionNode.SelectSingleNode("Global-Settings/AIField-Parenthesis/HelpDialogDesc").Attributes["text-id"].InnerText;
                var parenthesisHelpText = UDICodecRes.ResourceManager.GetString("K_" + parenthesisHelpKey);
                if (string.IsNullOrEmpty(parenthesisHelpText))
                {
                    parenthesisHelpText = versionNode.SelectSingleNode("Global-Settings/AIField-Parenthesis/HelpDialogHeading").InnerText;
                }
                var parenthesisHelpDesc = UDICodecRes.ResourceManager.GetString("K_" + parenthesisDescKey);
                if (string.IsNullOrEmpty(parenthesisHelpDesc))
                {
                    parenthesisHelpDesc = versionNode.SelectSingleNode("Global-Settings/AIField-Parenthesis/HelpDialogDesc").InnerText;
                }

                //Create Decimal Settings for DOM fields e.g. Currency-Decimal-Point
                var decimalPoint = Convert.ToInt32(versionNode.SelectSingleNode("Global-Settings/Custom-Decimal-Point/DefaultValue").InnerText);
                // The decimal-point default is an integer that the option loop below compares with
                // each option's value.
                var decimalPointHelpKey = versionNode.SelectSingleNode("Global-Settings/Custom-Decimal-Point/HelpDialogHeading").Attributes["text-id"].InnerText;
                var decimalPointDescKey = versionNode.SelectSingleNode("Global-Settings/Custom-Decimal-Point/HelpDialogDesc").Attributes["text-id"].InnerText;
                var decimalPointHelpText = UDICodecRes.ResourceManager.GetString("K_" + decimalPointHelpKey);
                if (string.IsNullOrEmpty(decimalPointHelpText))
                {
                    decimalPointHelpText = versionNode.SelectSingleNode("Global-Settings/Custom-Decimal-Point/HelpDialogHeading").InnerText;
                }
                var decimalPointHelpDesc = UDICodecRes.ResourceManager.GetString("K_" + decimalPointDescKey);
                if (string.IsNullOrEmpty(decimalPointHelpDesc))
                {
                    decimalPointHelpDesc = versionNode.SelectSingleNode("Global-Settings/Custom-Decimal-Point/HelpDialogDesc").InnerText;
                }

                var decimalPointGroupOptions = new List<UDIOtherSettingsOption>();
                foreach (XmlNode optionNode in versionNode.SelectNodes("Global-Settings/Custom-Decimal-Point/FieldOptions/Option"))
                {
                    var text_id = optionNode.Attributes["text-id"].InnerText;
                    var optionName = UDICodecRes.ResourceManager.GetString("K_" + text_id);
                    if (string.IsNullOrEmpty(optionName))
                    {
                        // Option display name is the "K_" resource for its text-id, or else the
                        // name attribute. The text-id, value and group-name attributes are
                        // required, and any of them missing throws.
                        optionName = optionNode.Attributes["name"].InnerText;
                    }
                    var optionValue = Convert.ToInt32(optionNode.Attributes["value"].InnerText);
                    var groupName = optionNode.Attributes["group-name"].InnerText;
                    // Marks as selected each option whose value equals the default. Example: a
                    // default of 2 with options valued 1, 2 and 3 selects only the option valued
                    // 2, and a default matching no option leaves all of them unselected.
                    var isSelected = decimalPoint == optionValue;

                    decimalPointGroupOptions.Add(new UDIOtherSettingsOption(optionName, isSelected, groupName, optionValue));
                }

                // The constructor takes the parenthesis settings before the number settings, the
                // reverse of the order in which they are read.
                return new UDIFieldFormat(parenthesis, parenthesisHelpText, parenthesisHelpDesc, number, numberHelpText, numberHelpDesc,
                                          decimalPoint, decimalPointHelpText, decimalPointHelpDesc, decimalPointGroupOptions);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("UDICodec => LoadUDIFieldFormats: " + ex.Message);
                return null;
            }
        }

        private static UDIHyperLinkSettings LoadUDIHyperLinkSettings(XmlNode versionNode)
        {
            try
            {
                //Create Transmit Hyperlinks e.g. Transmit Hyperlinks
                var transmitHyperlinks = Convert.ToBoolean(versionNode.SelectSingleNode("Global-Settings/Transmit-Hyperlinks/DefaultValue").InnerText);
                // Transmit-Hyperlinks holds a single boolean default with help texts and no list
                // of options.
                var transmitHyperlinksHelpKey = versionNode.SelectSingleNode("Global-Settings/Transmit-Hyperlinks/HelpDialogHeading").Attributes["text-id"].InnerText;
                var transmitHyperlinksDescKey = versionNode.SelectSingleNode("Global-Settings/Transmit-Hyperlinks/HelpDialogDesc").Attributes["text-id"].InnerText;
                var transmitHyperlinksHelpText = UDICodecRes.ResourceManager.GetString("K_" + transmitHyperlinksHelpKey);
                if (string.IsNullOrEmpty(transmitHyperlinksHelpText))
                {
                    transmitHyperlinksHelpText = versionNode.SelectSingleNode("Global-Settings/Transmit-Hyperlinks/HelpDialogHeading").InnerText;
                }
                var transmitHyperlinksHelpDesc = UDICodecRes.ResourceManager.GetString("K_" + transmitHyperlinksDescKey);
                if (string.IsNullOrEmpty(transmitHyperlinksHelpDesc))
                {
                    transmitHyperlinksHelpDesc = versionNode.SelectSingleNode("Global-Settings/Transmit-Hyperlinks/HelpDialogDesc").InnerText;
                }

                return new UDIHyperLinkSettings(transmitHyperlinks, transmitHyperlinksHelpText, transmitHyperlinksHelpDesc);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("UDICodec => LoadUDIHyperLinkSettings: " + ex.Message);
                return null;
            }
        }

        private static UDIDiscardBarcodes LoadUDIDiscardBarcodesSettings(XmlNode versionNode)
        {
            try
            {
                //Create Discard-Nonmatching-Barcodes
                var discardBarcodes = Convert.ToInt32(versionNode.SelectSingleNode("Global-Settings/Discard-Nonmatching-Barcodes/DefaultValue").InnerText);
                // The discard default is an integer, matched below against option values, rather
                // than a boolean.
                var discardBarcodesHelpKey = versionNode.SelectSingleNode("Global-Settings/Discard-Nonmatching-Barcodes/HelpDialogHeading").Attributes["text-id"].InnerText;
                var discardBarcodesDescKey = versionNode.SelectSingleNode("Global-Settings/Discard-Nonmatching-Barcodes/HelpDialogDesc").Attributes["text-id"].InnerText;
                var discardBarcodesHelpText = UDICodecRes.ResourceManager.GetString("K_" + discardBarcodesHelpKey);
                if (string.IsNullOrEmpty(discardBarcodesHelpText))
                {
                    discardBarcodesHelpText = versionNode.SelectSingleNode("Global-Settings/Discard-Nonmatching-Barcodes/HelpDialogHeading").InnerText;
                }
                var discardBarcodesHelpDesc = UDICodecRes.ResourceManager.GetString("K_" + discardBarcodesDescKey);
                if (string.IsNullOrEmpty(discardBarcodesHelpDesc))
                {
                    discardBarcodesHelpDesc = versionNode.SelectSingleNode("Global-Settings/Discard-Nonmatching-Barcodes/HelpDialogDesc").InnerText;
                }

                var discardBarcodesGroupOptions = new List<UDIOtherSettingsOption>();
                foreach (XmlNode optionNode in versionNode.SelectNodes("Global-Settings/Discard-Nonmatching-Barcodes/FieldOptions/Option"))
                {
                    var text_id = optionNode.Attributes["text-id"].InnerText;
                    var optionName = UDICodecRes.ResourceManager.GetString("K_" + text_id);
                    if (string.IsNullOrEmpty(optionName))
                    {
                        optionName = optionNode.Attributes["name"].InnerText;
                    }
                    var optionValue = Convert.ToInt32(optionNode.Attributes["value"].InnerText);
                    var groupName = optionNode.Attributes["group-name"].InnerText;

                    // Example: a default of 1 with options valued 0, 1 and 2 selects only the
                    // option valued 1.
                    var isSelected = discardBarcodes == optionValue; //e.g. True, False, Selective

                    discardBarcodesGroupOptions.Add(new UDIOtherSettingsOption(optionName, isSelected, groupName, optionValue));
                }

                return new UDIDiscardBarcodes(discardBarcodes, discardBarcodesHelpText, discardBarcodesHelpDesc, discardBarcodesGroupOptions);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("UDICodec => LoadUDIDiscardBarcodesSettings: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Builds one UDIStandard per Supported-Standards/Standard node. Each standard's name is
        /// placed into an XPath under UDI-Standards, so it has to be a valid XML element name. Its
        /// data fields come from DataFields/Group and its default fields from DefaultFields/Field.
        /// Any exception discards every standard built so far and returns null.
        /// </summary>
        private static ObservableCollection<UDIStandard> LoadUDIStandards(XmlNode versionNode, UDICommonFormats commonFormats)
        {
            var udiStandards = new ObservableCollection<UDIStandard>();
            try
            {
                //Create UDI-Standards
                foreach (XmlNode standardNode in versionNode.SelectNodes("Supported-Standards/Standard"))
                {
                    var udiFields = new List<UDIParsingField>();
                    // The name and rsm-attribute attributes are required; display-name is read
                    // only when no "K_" resource exists for the rsm-attribute value.
                    string standardName = standardNode.Attributes["name"].InnerText;
                    string standardAttributeName = standardNode.Attributes["rsm-attribute"].InnerText;
                    string standardText = UDICodecRes.ResourceManager.GetString("K_" + standardAttributeName);
                    if (string.IsNullOrEmpty(standardText))
                    {
                        standardText = standardNode.Attributes["display-name"].InnerText;
                    }

                    //Extracting typical UDI fields under each of them e.g. GTIN, Batch, Serial Number etc
                    foreach (XmlNode dataFieldGroupNode in versionNode.SelectNodes("UDI-Standards/" + standardName + "/DataFields/Group"))
                    {
                        // A group without text-id throws. The group display name is the "K_"
                        // resource for that id, or else the name attribute.
                        var groupTextId = dataFieldGroupNode.Attributes["text-id"].InnerText;

                        //Create Group Name e.g. Global Trade Item Number, Serial Number etc
                        var groupName = UDICodecRes.ResourceManager.GetString("K_" + groupTextId);
                        if (string.IsNullOrEmpty(groupName))
                        {
                            groupName = dataFieldGroupNode.Attributes["name"].InnerText;
                        }

                        foreach (XmlNode fieldNode in dataFieldGroupNode.SelectNodes("Fields/Field"))
                        {
                            // Field attributes are optional here; a missing one gives empty text,
                            // and a present one is trimmed.
                            var fieldTextId = fieldNode.Attributes["text-id"] != null ? fieldNode.Attributes["text-id"].InnerText.Trim() : "";

                            //Create Field Name e.g. UDI - GTIN - AI Format, UDI - GTIN - AI Format Unspecified AI
                            var fieldName = UDICodecRes.ResourceManager.GetString("U_" + fieldTextId);
                            // Field names use the "U_" resource prefix while descriptions below
                            // use "K_", both keyed on the same text-id.
                            if (string.IsNullOrEmpty(fieldName))
                            {
                                // Falls back to the name attribute, or to a fixed literal when
                                // that attribute is missing too.
                                fieldName = fieldNode.Attributes["name"] != null ? fieldNode.Attributes["name"].InnerText.Trim() : "To Do";
                            }

                            //Create Field Description e.g. UDI -GTIN - Not Locked In, Human Readable Interpretation Locked In
                            var fieldDesc = UDICodecRes.ResourceManager.GetString("K_" + fieldTextId);
                            if (string.IsNullOrEmpty(fieldDesc))
                            {
                                fieldDesc = fieldNode.Attributes["description"] != null ? fieldNode.Attributes["description"].InnerText.Trim() : "";
                            }

                            var fieldType = fieldNode.Attributes["type"] != null ? fieldNode.Attributes["type"].InnerText.Trim() : "";
                            var fieldValue = fieldNode.Attributes["value"] != null ? fieldNode.Attributes["value"].InnerText.Trim() : "";
                            var fieldFsValue = fieldNode.Attributes["fs-value"] != null ? fieldNode.Attributes["fs-value"].InnerText.Trim() : "";

                            // An empty or "0" type makes a data FIELD, and any other number makes
                            // a FORMAT_MODIFIER. The empty check comes first so Convert never sees
                            // empty text. Type text that is not numeric makes Convert.ToInt32
                            // throw, which ends the whole standards load.
                            var category = fieldType == "" || Convert.ToInt32(fieldType) == 0 ? GlobalEnumerations.UDIFieldCategories.FIELD : GlobalEnumerations.UDIFieldCategories.FORMAT_MODIFIER;
                            UDIParsingField udiFormatModifier = null;
                            UDIParsingField udiFormatModifierSeperator = null;
                            // Stays null for data fields; pause separators are attached only to
                            // separator fields in LoadUDISeperators.
                            UDIPauseSeperator udiPauseSeperator = null;
                            // Type "1" needs both date formatting and date separators to be
                            // supported, and types "2", "4" and "5" each need their own flag. Any
                            // other type, including "3", gets no modifier. The static default
                            // instance itself is what is passed to the field constructor.
                            switch (fieldType)
                            {
                                case "1": //FORMADE_DATE
                                    if (_isDateFormattingSupported && _isDateSeperatorsSupported)
                                    {
                                        udiFormatModifier = _defaultDateFieldModifier;
                                        udiFormatModifierSeperator = _defaultDateSeperator;
                                    }
                                    break;
                                case "2": //GRAI_COMPONENT
                                    if (_isGRAIFormattingSupported)
                                    {
                                        udiFormatModifier = _defaultGRAIFieldModifier;
                                        udiFormatModifierSeperator = null;
                                    }
                                    break;
                                case "4": //MEASURE
                                    if (_isMeasureFormattingSupported)
                                    {
                                        udiFormatModifier = _defaultMeasureFormatModifier;
                                        udiFormatModifierSeperator = null;
                                    }
                                    break;
                                case "5": //CURRENCY
                                    if (_isCurrencyFormattingSupported)
                                    {
                                        udiFormatModifier = _defaultCurrencyFormatModifier;
                                        udiFormatModifierSeperator = null;
                                    }
                                    break;
                                default: //Default GS1
                                    udiFormatModifier = null;
                                    udiFormatModifierSeperator = null;
                                    break;
                            }

                            var udiField = new UDIParsingField(fieldName, fieldDesc, fieldValue, groupName, category,
                                                                      fieldType, udiFormatModifier,
                                                                      udiFormatModifierSeperator, udiPauseSeperator, groupTextId, fieldTextId, fieldFsValue);
                            udiFields.Add(udiField);
                        }
                    }

                    //Extract Dafult Fields. e.g. AI_Prefix, GS1_Delimiter etc
                    var defaultFields = new List<UDIParsingField>();
                    // Default fields are resolved by value against earlier results. DATA_FIELD and
                    // CUSTOMIZABLE_FIELD search this standard's data fields, and SEPERATOR_FIELD
                    // searches commonFormats.FieldSeperators. Other types and unmatched values are
                    // skipped, so the default list can be shorter than the XML list.
                    foreach (XmlNode dfNode in versionNode.SelectNodes("UDI-Standards/" + standardName + "/DefaultFields/Field"))
                    {
                        string index = dfNode.Attributes["index"] != null ? dfNode.Attributes["index"].InnerText.Trim() : "";
                        string type = dfNode.Attributes["type"] != null ? dfNode.Attributes["type"].InnerText.Trim() : "";
                        string value = dfNode.Attributes["value"] != null ? dfNode.Attributes["value"].InnerText.Trim() : "";
                        UDIParsingField defaultField = null;
                        if (type == "DATA_FIELD" || type == "CUSTOMIZABLE_FIELD")
                        {
                            // Takes the first field whose FieldValue equals value, so a later
                            // field with the same value is never chosen.
                            defaultField = udiFields.Where(fld => fld.FieldValue == value)
                                                    .FirstOrDefault();
                        }
                        else if (type == "SEPERATOR_FIELD")
                        {
                            // A null commonFormats or a null FieldSeperators list throws here, and
                            // the standards load returns null.
                            defaultField = commonFormats.FieldSeperators.Where(fld => fld.FieldValue == value)
                                                    .FirstOrDefault();
                        }

                        if (defaultField != null)
                        {
                            // Index is written onto the matched object found by the query, so the
                            // same field reached through udiFields or FieldSeperators carries this
                            // index too. An index attribute that is empty or not numeric throws.
                            defaultField.Index = Convert.ToInt32(index);
                            defaultFields.Add(defaultField);
                        }
                    }

                    udiStandards.Add(new UDIStandard(false, true, standardName, standardText, standardAttributeName, udiFields, defaultFields));
                }
                return udiStandards;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("UDICodec => LoadUDIStandards: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// C# evaluates arguments left to right, so every list loader runs, and replaces its static
        /// default, before those default fields are read later in the same argument list. Each list
        /// loader returns null on its own failure.
        /// </summary>
        private static UDICommonFormats LoadUDICommonFormats(XmlNode versionNode)
        {
            try
            {
                return new UDICommonFormats(LoadUDISeperators(versionNode), LoadUDIDateFormats(versionNode), LoadUDIDateSeperators(versionNode), LoadUDIGRAIFormats(versionNode), LoadUDIGRAISeparators(versionNode),
                                            LoadUDIMeasureFormats(versionNode), LoadUDICurrencyFormats(versionNode), _defaultDateFieldModifier, _defaultDateSeperator, _defaultGRAIFieldModifier, _defaultGRAISeparator,
                                            _defaultCurrencyFormatModifier, _defaultTimeFormatModifier, _defaultMeasureFormatModifier);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("UDICodec => LoadUDICommonFormats: " + ex.Message);
                return null;
            }
        }

        private static ObservableCollection<UDIParsingField> LoadUDISeperators(XmlNode versionNode)
        {
            try
            {
                //Create UDI Seperators
                var udiFields = LoadList(versionNode, "SeperatorFields/Group", GlobalEnumerations.UDIFieldCategories.SEPERATOR);

                //Create Pause Seperator
                var min = Convert.ToInt32(versionNode.SelectSingleNode("PauseSettings/MinValue").InnerText);
                // Pause limits are read from PauseSettings directly under the version node, not
                // from SeperatorFields. A missing element throws, and the method returns null,
                // dropping the separator list as well.
                var max = Convert.ToInt32(versionNode.SelectSingleNode("PauseSettings/MaxValue").InnerText);
                var def = Convert.ToInt32(versionNode.SelectSingleNode("PauseSettings/DefaultValue").InnerText);
                var inc = Convert.ToInt32(versionNode.SelectSingleNode("PauseSettings/Increment").InnerText);
                var measure = versionNode.SelectSingleNode("PauseSettings/measurement").InnerText;

                // One pause object is assigned to every separator whose FieldType is
                // PAUSE_SEPARATE, so all of them share the same limits.
                var pauseSeperator = new UDIPauseSeperator(min, max, def, inc, measure);
                foreach (var parsingField in udiFields.Where(x => x.FieldType == GlobalEnumerations.UDIFieldType.PAUSE_SEPARATE).ToList())
                {
                    parsingField.PauseSeperator = pauseSeperator;
                }

                return udiFields;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("UDICodec => LoadUDISeperators: " + ex.Message);
                return null;
            }
        }

        private static ObservableCollection<UDIParsingField> LoadUDIDateFormats(XmlNode versionNode)
        {
            try
            {
                //Create UDI Date Formats
                var udiFields = LoadList(versionNode, "DateFormats/Group", GlobalEnumerations.UDIFieldCategories.FORMAT_MODIFIER);

                //Extract Default value for field
                var modifierDefaultValueNode = versionNode.SelectSingleNode("DateFormats/DefaultValue");
                // The default date format is the first entry whose FieldFsValue equals
                // DefaultValue. It falls back to the first entry when nothing matches or the
                // element is absent. An empty list makes udiFields[0] throw; the catch then
                // returns null and _defaultDateFieldModifier keeps whatever it held before.
                if (modifierDefaultValueNode != null)
                {
                    var value = modifierDefaultValueNode.InnerText.Trim();
                    UDIParsingField formatModifier = udiFields.Where(field => field.FieldFsValue == value)
                                                              .FirstOrDefault();
                    _defaultDateFieldModifier = formatModifier == null ? udiFields[0] : formatModifier;
                }
                else
                {
                    _defaultDateFieldModifier = udiFields[0];
                }

                return udiFields;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("UDICodec => LoadUDIDateFormats: " + ex.Message);
                return null;
            }
        }

        private static ObservableCollection<UDIParsingField> LoadUDIDateSeperators(XmlNode versionNode)
        {
            try
            {
                //Create UDI Date Seperators
                var udiFields = LoadList(versionNode, "DateSeperators/Group", GlobalEnumerations.UDIFieldCategories.FORMAT_MODIFIER);

                //Extract Default value for seperator
                var modifierDefaultValueNode = versionNode.SelectSingleNode("DateSeperators/DefaultValue");
                if (modifierDefaultValueNode != null)
                {
                    var value = modifierDefaultValueNode.InnerText.Trim();
                    // Date separators match the default on FieldValue, whereas date formats match
                    // on FieldFsValue.
                    UDIParsingField formatModifier = udiFields.Where(field => field.FieldValue == value)
                                                              .FirstOrDefault();
                    _defaultDateSeperator = formatModifier == null ? udiFields[0] : formatModifier;
                }
                else
                {
                    _defaultDateSeperator = udiFields[0];
                }

                return udiFields;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("UDICodec => LoadUDIDateSeperators: " + ex.Message);
                return null;
            }
        }

        private static ObservableCollection<UDIParsingField> LoadUDIGRAIFormats(XmlNode versionNode)
        {
            try
            {
                // Create UDI GRAI Formats
                var udiFields = LoadList(versionNode, "GRAIFormats/Group", GlobalEnumerations.UDIFieldCategories.FORMAT_MODIFIER);

                // Extract Default value for field
                var modifierDefaultValueNode = versionNode.SelectSingleNode("GRAIFormats/DefaultValue");
                if (modifierDefaultValueNode != null)
                {
                    var value = modifierDefaultValueNode.InnerText.Trim();
                    // Matched on FieldFsValue like date formats, with the same first-entry
                    // fallback and the same behaviour on an empty list.
                    UDIParsingField formatModifier = udiFields.Where(field => field.FieldFsValue == value)
                                                              .FirstOrDefault();
                    _defaultGRAIFieldModifier = formatModifier == null ? udiFields[0] : formatModifier;
                }
                else
                {
                    _defaultGRAIFieldModifier = udiFields[0];
                }

                return udiFields;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("UDICodec => LoadUDIGRAIFormats: " + ex.Message);
                return null;
            }
        }

        private static ObservableCollection<UDIParsingField> LoadUDIGRAISeparators(XmlNode versionNode)
        {
            try
            {
                //Create UDI GRAI Seperators
                var udiFields = LoadList(versionNode, "GRAISeperators/Group", GlobalEnumerations.UDIFieldCategories.FORMAT_MODIFIER);

                //Extract Default value for seperator
                var modifierDefaultValueNode = versionNode.SelectSingleNode("GRAISeperators/DefaultValue");
                if (modifierDefaultValueNode != null)
                {
                    var value = modifierDefaultValueNode.InnerText.Trim();
                    // FirstOrDefault with a predicate combined with ?? gives the same result as
                    // the Where form in the other loaders: the first match, or else the first
                    // entry. The match here is on FieldFsValue.
                    var formatModifier = udiFields.FirstOrDefault(field => field.FieldFsValue == value);
                    _defaultGRAISeparator = formatModifier ?? udiFields[0];
                }
                else
                {
                    _defaultGRAISeparator = udiFields[0];
                }

                return udiFields;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("UDICodec => LoadUDIGRAISeparators: " + ex.Message);
                return null;
            }
        }

        private static ObservableCollection<UDIParsingField> LoadUDIMeasureFormats(XmlNode versionNode)
        {
            try
            {
                //Create UDI Measure Formats
                var udiFields = LoadList(versionNode, "Measures-DecimalPointOptions/Group", GlobalEnumerations.UDIFieldCategories.FORMAT_MODIFIER);

                //Extract Default value for field
                var modifierDefaultValueNode = versionNode.SelectSingleNode("Measures-DecimalPointOptions/DefaultValue");
                if (modifierDefaultValueNode != null)
                {
                    var value = modifierDefaultValueNode.InnerText.Trim();
                    // Measure options match their default on FieldValue, like date separators and
                    // currency options.
                    UDIParsingField formatModifier = udiFields.Where(field => field.FieldValue == value)
                                                              .FirstOrDefault();
                    _defaultMeasureFormatModifier = formatModifier == null ? udiFields[0] : formatModifier;
                }
                else
                {
                    _defaultMeasureFormatModifier = udiFields[0];
                }

                return udiFields;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("UDICodec => LoadUDIMeasureFormats: " + ex.Message);
                return null;
            }
        }

        private static ObservableCollection<UDIParsingField> LoadUDICurrencyFormats(XmlNode versionNode)
        {
            try
            {
                //Create UDI Currency Formats
                var udiFields = LoadList(versionNode, "Currency-DecimalPointOptions/Group", GlobalEnumerations.UDIFieldCategories.FORMAT_MODIFIER);

                //Extract Default value for field
                var modifierDefaultValueNode = versionNode.SelectSingleNode("Currency-DecimalPointOptions/DefaultValue");
                if (modifierDefaultValueNode != null)
                {
                    var value = modifierDefaultValueNode.InnerText.Trim();
                    // Currency options follow the measure pattern: a match on FieldValue, or else
                    // the first entry.
                    UDIParsingField formatModifier = udiFields.Where(field => field.FieldValue == value)
                                                              .FirstOrDefault();
                    _defaultCurrencyFormatModifier = formatModifier == null ? udiFields[0] : formatModifier;
                }
                else
                {
                    _defaultCurrencyFormatModifier = udiFields[0];
                }

                return udiFields;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("UDICodec => LoadUDICurrencyFormats: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Shared builder for every flat list in the common formats. It reads the groups at
        /// xmlNodePath and their Fields/Field children in document order. Each field gets the given
        /// category, its group's name and text-id, an empty description and no modifiers or pause
        /// separator. A path with no matches returns an empty collection, which the callers that
        /// pick defaults then index at zero.
        /// </summary>
        private static ObservableCollection<UDIParsingField> LoadList(XmlNode versionNode, string xmlNodePath, GlobalEnumerations.UDIFieldCategories category)
        {
            var udiFields = new ObservableCollection<UDIParsingField>();
            try
            {
                //Create UDI Seperators
                foreach (XmlNode groupNode in versionNode.SelectNodes(xmlNodePath))
                {
                    // Groups must carry a text-id; a group without one throws, and the whole list
                    // becomes null.
                    var groupTextId = groupNode.Attributes["text-id"].InnerText;

                    //Create Seperator Group Name e.g. "Seperators", Measurements etc
                    var groupName = UDICodecRes.ResourceManager.GetString("K_" + groupTextId);
                    if (string.IsNullOrEmpty(groupName))
                    {
                        groupName = groupNode.Attributes["name"].InnerText;
                    }

                    foreach (XmlNode fieldNode in groupNode.SelectNodes("Fields/Field"))
                    {
                        var fieldTextId = fieldNode.Attributes["text-id"] != null ? fieldNode.Attributes["text-id"].InnerText.Trim() : "";

                        //Create Seperator Field Name e.g. "HYPHEN", "SOLIDUS", "SPECIAL", "METRE", "EACH" etc
                        var fieldName = UDICodecRes.ResourceManager.GetString("K_" + fieldTextId);
                        // Unlike data fields in LoadUDIStandards, list field names use the "K_"
                        // prefix and fall back to an empty name.
                        if (string.IsNullOrEmpty(fieldName))
                        {
                            fieldName = fieldNode.Attributes["name"] != null ? fieldNode.Attributes["name"].InnerText.Trim() : "";
                        }

                        var fieldType = fieldNode.Attributes["type"] != null ? fieldNode.Attributes["type"].InnerText.Trim() : "";
                        var fieldValue = fieldNode.Attributes["value"] != null ? fieldNode.Attributes["value"].InnerText.Trim() : "";
                        var fieldFsValue = fieldNode.Attributes["fs-value"] != null ? fieldNode.Attributes["fs-value"].InnerText.Trim() : "";

                        UDIParsingField formatModifier = null;
                        UDIParsingField formatModifierSeperator = null;
                        UDIPauseSeperator pauseSeperator = null;

                        var udiField = new UDIParsingField(fieldName, "", fieldValue, groupName, category, fieldType, formatModifier,
                                                                  formatModifierSeperator, pauseSeperator, groupTextId, fieldTextId, fieldFsValue);

                        udiFields.Add(udiField);
                    }
                }
                return udiFields;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("UDICodec => LoadList: " + ex.Message);
                return null;
            }
        }

        #endregion

        #endregion
    }
}
