/*
 * Compiles the selected UDI standards and global settings of a data set into FlexiScript text, one
 * space-separated statement a line, and packs each statement into bytes for the scanner. It also
 * reads such a byte buffer, given as hex text, back into the same data set. Both directions use
 * the keyword table of the first language definition and work on ObjParaCat. Without ObjParaCat,
 * tokenizing returns null, validation returns false and reading throws. Reading parses and
 * version-checks the whole buffer, then resolves every statement against the data set's lists, and
 * only then changes the DOM, so a failing buffer leaves the data set untouched.
 */
namespace FlexiScriptBuilder
{
    using NGSolutionGlobals;
    using NGUDIParsingCodec;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// A building block of a FlexiScript language definition and the UDI codec version it compiles
    /// </summary>
    public class FlexiScriptBuildingBlock
    {
        public FlexiScriptBuildingBlock(string buildingBlockVersion, string codecVersion)
        {
            BuildingBlockVersion = buildingBlockVersion;
            CodecVersion = codecVersion;
        }

        /// <summary>
        /// ParseTokBuffer compares BuildingBlockVersion with the header's second operand, and
        /// CodecVersion with the data set's UdiVersion.
        /// </summary>
        public string BuildingBlockVersion { get; }
        public string CodecVersion { get; }
    }

    /// <summary>
    /// A FlexiScript language version: its building blocks and the token byte of each keyword
    /// </summary>
    public class FlexiScriptLanguageDefinition
    {
        public FlexiScriptLanguageDefinition(string version, List<FlexiScriptBuildingBlock> buildingBlocks, Dictionary<string, byte> keywords)
        {
            Version = version;
            BuildingBlocks = buildingBlocks;
            Keywords = keywords;
        }

        /// <summary>
        /// ParseTokBuffer matches Version against the header's first operand. Every byte in
        /// Keywords must be distinct, because ParseTokBuffer inverts the map.
        /// </summary>
        public string Version { get; }
        public List<FlexiScriptBuildingBlock> BuildingBlocks { get; }
        public Dictionary<string, byte> Keywords { get; }
    }

    /// <summary>
    /// Compiles the UDI DOM (ObjParaCat) to FlexiScript, tokenizes it for the scanner, and reads a token buffer back into the DOM.
    /// A token is the keyword's byte, the count of its operands, then each operand as a length byte and its ASCII bytes.
    /// </summary>
    public class UDIScriptBuilder
    {
        #region Keywords

        /// <summary>
        /// Each keyword is both the first word of a FlexiScript line and the key of its token byte
        /// in the constructor's table.
        /// </summary>
        private const string HEADER = "FLEXISCRIPT";
        private const string END = "END";
        private const string SESSION_TIMEOUT = "SESSION_TIMEOUT";
        private const string PRIORITIZATION_TIME = "PRIORITIZATION_TIME";
        private const string AI_FIELD_NUMBER = "AI_FIELD_NUMBER";
        private const string AI_FIELD_PARENTHESIS = "AI_FIELD_PARENTHESIS";
        private const string DECIMAL_POINT = "DECIMAL_POINT";
        private const string TRANSMIT_HYPERLINKS = "TRANSMIT_HYPERLINKS";
        private const string DISCARD_BARCODES = "DISCARD_BARCODES";
        private const string STANDARD = "STANDARD";
        private const string FIELD = "FIELD";
        private const string SEPARATOR = "SEPARATOR";

        #endregion

        /// <summary>
        /// Name of the file in the temp directory that a saving tokenize writes the FlexiScript to
        /// </summary>
        public const string FlexiScriptFileName = "UDIFlexiScript.txt";

        #region Constructor

        public UDIScriptBuilder()
        {
            // Token bytes must stay distinct, since ParseTokBuffer builds a byte-to-keyword map
            // with ToDictionary, which throws on a duplicate. HEADER and END bracket every buffer,
            // settings use 0x20 to 0x26 and sequence statements use 0x30 to 0x32.
            var keywords = new Dictionary<string, byte>
            {
                { HEADER, 0x1a }, { END, 0x1b },
                { SESSION_TIMEOUT, 0x20 }, { PRIORITIZATION_TIME, 0x21 }, { AI_FIELD_NUMBER, 0x22 }, { AI_FIELD_PARENTHESIS, 0x23 },
                { DECIMAL_POINT, 0x24 }, { TRANSMIT_HYPERLINKS, 0x25 }, { DISCARD_BARCODES, 0x26 },
                { STANDARD, 0x30 }, { FIELD, 0x31 }, { SEPARATOR, 0x32 }
            };
            // There is a single language definition, 2.0, whose building block 1.1 compiles codec
            // 1.0. With it, a buffer is accepted only when its header reads 2.0 1.1 1.0 and the
            // data set's UdiVersion is 1.0.
            LanguageDefinitions = new List<FlexiScriptLanguageDefinition>
            {
                new FlexiScriptLanguageDefinition("2.0", new List<FlexiScriptBuildingBlock> { new FlexiScriptBuildingBlock("1.1", "1.0") }, keywords)
            };
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Tokenizing and parsing take their keyword table from the first entry only, while the
        /// version check in ParseTokBuffer looks through every entry.
        /// </summary>
        public List<FlexiScriptLanguageDefinition> LanguageDefinitions { get; }

        /// <summary>
        /// The DOM that is compiled, checked against or written to
        /// </summary>
        public UDIParsingParaCat ObjParaCat { get; set; }

        /// <summary>
        /// The last tokenized buffer
        /// </summary>
        public byte[] TokBuffer { get; private set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Writes the FlexiScript of ObjParaCat, saves it in the temp directory when asked, and tokenizes it.
        /// Returns null when ObjParaCat has no data set or no standard is selected.
        /// </summary>
        /// <param name="save"></param>
        /// <returns></returns>
        public byte[] TokenizeFlexiScript(bool save)
        {
            // globalData is null when ObjParaCat itself is null, so an unset DOM returns null here
            // rather than throwing.
            var globalData = ObjParaCat?.GlobalData;
            if (globalData == null || !globalData.UDIStandards.Any(std => std.IsSelected)) return null;

            var flexiScript = BuildFlexiScript(globalData);
            if (save)
            {
                // This overwrites any earlier file of that name in the temp directory.
                File.WriteAllText(Path.Combine(Path.GetTempPath(), FlexiScriptFileName), flexiScript);
            }

            var keywords = LanguageDefinitions[0].Keywords;
            var buffer = new List<byte>();
            using (var reader = new StringReader(flexiScript))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Operands are separated by single spaces, so one operand's text cannot hold a
                    // space. words[0] is always one of the keyword constants, since every line
                    // comes from BuildFlexiScript.
                    var words = line.Split(' ');
                    buffer.Add(keywords[words[0]]);
                    // Example: the line "SESSION_TIMEOUT 5" gives 0x20, 0x01 (one operand), 0x01
                    // (its length) and 0x35 (the character 5), and "END" gives 0x1b, 0x00. Counts
                    // and lengths are single bytes, so past 255 the cast keeps only the low 8
                    // bits.
                    buffer.Add((byte)(words.Length - 1));
                    foreach (var operand in words.Skip(1))
                    {
                        buffer.Add((byte)operand.Length);
                        // Each character is cast to a byte, keeping its low 8 bits, and
                        // ParseTokBuffer casts each byte back to a char.
                        buffer.AddRange(operand.Select(c => (byte)c));
                    }
                }
            }

            TokBuffer = buffer.ToArray();
            return TokBuffer;
        }

        /// <summary>
        /// Whether a hex buffer ("0x1a 0x03 ...") holds tokenized FlexiScript for the data set of ObjParaCat
        /// </summary>
        /// <param name="hexBuffer"></param>
        /// <returns></returns>
        public bool IsValidCode(string hexBuffer)
        {
            try
            {
                // This checks only the byte structure, the header and the versions. Fs-values and
                // numbers are not resolved here, so a buffer can pass this check and still make
                // SetTokBufferFromHexString throw.
                ParseTokBuffer(FromHexString(hexBuffer));
                return true;
            }
            catch (Exception ex)
            {
                // Every failure, including a malformed hex string or an unset ObjParaCat, is
                // reported through Trace and turned into false.
                Trace.WriteLine("UDIScriptBuilder => IsValidCode: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Keeps a hex buffer in TokBuffer and writes what it holds into the data set of ObjParaCat:
        /// selected standards, their output sequences, format modifiers, pause value and settings.
        /// Throws, writing nothing, when the buffer does not parse or names an fs-value the data set lacks.
        /// </summary>
        /// <param name="hexBuffer"></param>
        public void SetTokBufferFromHexString(string hexBuffer)
        {
            // TokBuffer takes the new bytes before parsing, so it holds them even when the rest of
            // this method throws.
            TokBuffer = FromHexString(hexBuffer);
            var statements = ParseTokBuffer(TokBuffer);

            var globalData = ObjParaCat.GlobalData;
            var settings = globalData.GlobalSettings;
            var formats = globalData.CommonFormats;
            // Format modifiers are searched in this order: date, GRAI, measure, currency. The
            // first field with a matching fs-value wins.
            var modifiers = formats.DateFormats.Concat(formats.GRAIFormats).Concat(formats.MeasureFormats).Concat(formats.CurrencyFormats).ToList();
            // A FIELD operand that matches a date or GRAI separator sets the field's modifier
            // separator, and any other operand must name a modifier.
            var modifierSeperators = formats.DateSeperators.Concat(formats.GRAISeperators).ToList();
            // Each selected standard's new output sequence is keyed by the standard object.
            // standard and sequence track the STANDARD statement read last.
            var sequences = new Dictionary<UDIStandard, List<UDIParsingField>>();
            List<UDIParsingField> sequence = null;
            UDIStandard standard = null;

            // resolve every statement first; the DOM is written only when all of them resolved
            var writes = new List<Action>();
            // The header and the END statement are skipped; ParseTokBuffer guarantees they come
            // first and last.
            foreach (var statement in statements.Skip(1).Take(statements.Count - 2))
            {
                var operands = statement.Value;
                switch (statement.Key)
                {
                    case SESSION_TIMEOUT:
                        // Numbers parse with the invariant culture, matching how BuildFlexiScript
                        // wrote them, so "2.5" always reads as 2.5. A statement with no operands
                        // throws here on operands[0].
                        var sessionTimeout = double.Parse(operands[0], CultureInfo.InvariantCulture);
                        writes.Add(() => settings.SessionTimeout.Value = sessionTimeout);
                        break;
                    case PRIORITIZATION_TIME:
                        var prioritizationTime = int.Parse(operands[0], CultureInfo.InvariantCulture);
                        writes.Add(() => settings.PrioritizationTime.Value = prioritizationTime);
                        break;
                    case AI_FIELD_NUMBER:
                        // bool.Parse accepts "True" or "False" in any letter case, which is how
                        // Convert.ToString writes a bool, and throws on anything else.
                        var number = bool.Parse(operands[0]);
                        writes.Add(() => settings.FieldFormat.Number = number);
                        break;
                    case AI_FIELD_PARENTHESIS:
                        var parenthesis = bool.Parse(operands[0]);
                        writes.Add(() => settings.FieldFormat.Parenthesis = parenthesis);
                        break;
                    case DECIMAL_POINT:
                        var decimalPoint = int.Parse(operands[0], CultureInfo.InvariantCulture);
                        writes.Add(() => settings.FieldFormat.DecimalPoint = decimalPoint);
                        break;
                    case TRANSMIT_HYPERLINKS:
                        var transmitHyperlinks = bool.Parse(operands[0]);
                        writes.Add(() => settings.HyperLinkSettings.TransmitHyperlinks = transmitHyperlinks);
                        break;
                    case DISCARD_BARCODES:
                        var discardBarcodes = int.Parse(operands[0], CultureInfo.InvariantCulture);
                        writes.Add(() => settings.DiscardBarcodes.DiscardBarcodes = discardBarcodes);
                        break;
                    case STANDARD:
                        // Names must match exactly. A second STANDARD for the same standard makes
                        // sequences.Add throw, and a FIELD or SEPARATOR before any STANDARD throws
                        // because standard and sequence are still null.
                        standard = globalData.UDIStandards.FirstOrDefault(std => std.Name == operands[0])
                                   ?? throw new InvalidDataException("Unknown UDI standard " + operands[0]);
                        sequence = new List<UDIParsingField>();
                        sequences.Add(standard, sequence);
                        break;
                    case FIELD:
                        // The field is looked up in the standard's Fields, and that same object
                        // goes into the sequence, so the deferred modifier write changes it
                        // wherever it is referenced. With several modifier operands the last of
                        // each kind wins; with none, both links are cleared.
                        var field = FindField(standard.Fields, operands[0]);
                        UDIParsingField modifier = null;
                        UDIParsingField modifierSeperator = null;
                        foreach (var fsValue in operands.Skip(1))
                        {
                            var seperatorField = modifierSeperators.FirstOrDefault(fld => fld.FieldFsValue == fsValue);
                            if (seperatorField != null)
                                modifierSeperator = seperatorField;
                            else
                                modifier = FindField(modifiers, fsValue);
                        }
                        sequence.Add(field);
                        writes.Add(() =>
                        {
                            field.FormatModifier = modifier;
                            field.FormatModifierSeperator = modifierSeperator;
                        });
                        break;
                    case SEPARATOR:
                        // Separators come from the shared FieldSeperators list, so one separator
                        // object can appear in several sequences. Its PauseSeperator is shared
                        // too, and the last pause value read is the one kept.
                        var seperator = FindField(formats.FieldSeperators, operands[0]);
                        sequence.Add(seperator);
                        if (operands.Length > 1)
                        {
                            // A second operand is allowed only on a separator that has a
                            // PauseSeperator, and operands after the second are ignored.
                            var pauseSeperator = seperator.PauseSeperator ?? throw new InvalidDataException(operands[0] + " is not a pause separator");
                            var pause = int.Parse(operands[1], CultureInfo.InvariantCulture);
                            writes.Add(() => pauseSeperator.Value = pause);
                        }
                        break;
                    default:
                        throw new InvalidDataException("Unexpected FlexiScript statement " + statement.Key);
                }
            }

            // Standards with no STANDARD statement in the buffer are deselected.
            foreach (var udiStandard in globalData.UDIStandards)
            {
                udiStandard.IsSelected = sequences.ContainsKey(udiStandard);
            }
            foreach (var selected in sequences)
            {
                // The DefaultFields list is refilled in place, so anything holding that list sees
                // the new sequence.
                selected.Key.DefaultFields.Clear();
                selected.Key.DefaultFields.AddRange(selected.Value);
            }
            // Deferred writes run last, in statement order, so for a setting given twice the later
            // statement wins.
            writes.ForEach(write => write());
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The FlexiScript text of a data set, one statement a line
        /// </summary>
        /// <param name="globalData"></param>
        /// <returns></returns>
        private static string BuildFlexiScript(IUDIParsingGlobalData globalData)
        {
            // The header carries the data set's own three version strings. ParseTokBuffer accepts
            // the result only if they match a language definition and building block and equal the
            // data set's UdiVersion.
            var version = globalData.Version;
            var settings = globalData.GlobalSettings;
            // Settings lines come in this fixed order after the header, but ParseTokBuffer does
            // not require that order.
            var lines = new List<string>
            {
                Statement(HEADER, version.FlexiScriptVersion, version.BuildingBlocksVersion, version.UdiVersion),
                Statement(SESSION_TIMEOUT, Invariant(settings.SessionTimeout.Value)),
                Statement(PRIORITIZATION_TIME, Invariant(settings.PrioritizationTime.Value)),
                Statement(AI_FIELD_NUMBER, Invariant(settings.FieldFormat.Number)),
                Statement(AI_FIELD_PARENTHESIS, Invariant(settings.FieldFormat.Parenthesis)),
                Statement(DECIMAL_POINT, Invariant(settings.FieldFormat.DecimalPoint)),
                Statement(TRANSMIT_HYPERLINKS, Invariant(settings.HyperLinkSettings.TransmitHyperlinks)),
                Statement(DISCARD_BARCODES, Invariant(settings.DiscardBarcodes.DiscardBarcodes))
            };

            // Standards appear in the data set's order, each followed by its DefaultFields in
            // sequence order; unselected standards write nothing.
            foreach (var standard in globalData.UDIStandards.Where(std => std.IsSelected))
            {
                lines.Add(Statement(STANDARD, standard.Name));
                foreach (var field in standard.DefaultFields)
                {
                    // Only separators are written as SEPARATOR, with their pause value as a second
                    // operand when they have a pause settings object.
                    if (field.Category == GlobalEnumerations.UDIFieldCategories.SEPERATOR)
                    {
                        lines.Add(field.PauseSeperator == null ? Statement(SEPARATOR, field.FieldFsValue)
                                                               : Statement(SEPARATOR, field.FieldFsValue, Invariant(field.PauseSeperator.Value)));
                    }
                    else
                    {
                        // A missing modifier or modifier separator drops out of the line through
                        // Statement. Reading tells the two apart by list membership, not by
                        // position.
                        lines.Add(Statement(FIELD, field.FieldFsValue, field.FormatModifier?.FieldFsValue, field.FormatModifierSeperator?.FieldFsValue));
                    }
                }
            }

            lines.Add(END);
            // The trailing newline ends the END line; StringReader.ReadLine returns the same lines
            // either way.
            return string.Join(Environment.NewLine, lines) + Environment.NewLine;
        }

        private static string Statement(params string[] words)
        {
            // Null words are dropped rather than written as empty operands.
            return string.Join(" ", words.Where(word => word != null));
        }

        private static string Invariant(object value)
        {
            // The invariant culture keeps a double such as 2.5 from being written as "2,5"; a bool
            // becomes "True" or "False".
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static byte[] FromHexString(string hexBuffer)
        {
            // Every "0x" and space is removed, so "0x1a 0x03" and "1a03" give the same two bytes.
            // Convert.FromHexString throws FormatException on an odd digit count or any other
            // character.
            return Convert.FromHexString(hexBuffer.Replace("0x", string.Empty).Replace(" ", string.Empty));
        }

        private static UDIParsingField FindField(IEnumerable<UDIParsingField> fields, string fsValue)
        {
            // FindField returns the first field with that fs-value. A missing one throws
            // InvalidDataException, which makes SetTokBufferFromHexString fail before it writes
            // anything.
            return fields.FirstOrDefault(fld => fld.FieldFsValue == fsValue)
                   ?? throw new InvalidDataException("Unknown FlexiScript value " + fsValue);
        }

        /// <summary>
        /// Reads a token buffer into its statements (keyword, operands): the header, then statements of known tokens
        /// with complete operands, ending with the end token and nothing after it. The header must name a language
        /// definition and building block of this builder for the codec version of ObjParaCat's data set.
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        private List<KeyValuePair<string, string[]>> ParseTokBuffer(byte[] buffer)
        {
            var keywords = LanguageDefinitions[0].Keywords.ToDictionary(kw => kw.Value, kw => kw.Key);
            var statements = new List<KeyValuePair<string, string[]>>();
            var position = 0;
            // Every read goes through Next, so a count or length that runs past the end throws
            // instead of yielding a short statement.
            byte Next() => position < buffer.Length ? buffer[position++] : throw new InvalidDataException("The FlexiScript buffer is truncated");

            // The loop stops after the first END statement or at the end of the buffer, and any
            // bytes left after END make the check below fail.
            while (position < buffer.Length && (statements.Count == 0 || statements[statements.Count - 1].Key != END))
            {
                var token = Next();
                if (!keywords.TryGetValue(token, out var keyword)) throw new InvalidDataException("Unknown FlexiScript token 0x" + token.ToString("x2"));
                // The operand count byte sizes the array, and each operand is a length byte
                // followed by that many bytes read as chars.
                var operands = new string[Next()];
                for (var i = 0; i < operands.Length; i++)
                {
                    operands[i] = new string(Enumerable.Range(0, Next()).Select(_ => (char)Next()).ToArray());
                }
                statements.Add(new KeyValuePair<string, string[]>(keyword, operands));
            }

            // An empty buffer fails here, as does one with only a header, a header without exactly
            // three operands, a missing END, or trailing bytes.
            if (statements.Count < 2 || statements[0].Key != HEADER || statements[0].Value.Length != 3 ||
                statements[statements.Count - 1].Key != END || position != buffer.Length)
            {
                throw new InvalidDataException("Not a FlexiScript buffer");
            }

            var header = statements[0].Value;
            var codecVersion = ObjParaCat.GlobalData.Version.UdiVersion;
            // Example: header 2.0 1.1 1.0 against a data set with UdiVersion 1.0 passes with the
            // constructor's definition. Header 2.0 1.1 1.1 fails whatever the data set's version,
            // since no building block names codec 1.1.
            if (header[2] != codecVersion || !LanguageDefinitions.Any(ld => ld.Version == header[0] &&
                ld.BuildingBlocks.Any(bb => bb.BuildingBlockVersion == header[1] && bb.CodecVersion == codecVersion)))
            {
                throw new InvalidDataException("The FlexiScript buffer is for another version: " + string.Join(" ", header));
            }
            return statements;
        }

        #endregion
    }
}
