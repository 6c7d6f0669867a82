/*
 * xUnit tests that drive UDICodec end to end on the shipped UDICodec.xml, covering loading, hex
 * conversion, encoding to a scanner buffer, memory accounting, decoding back into the DOM and
 * buffer validation. The constructor clears the codec's static loaded flag before every test, and
 * LoadDom then loads the single data set into a 4096-byte UDIParsingParaCat with the named
 * standards selected. Standard and Field look items up by name or FieldFsValue, and most tests
 * edit the DOM they return, then encode or decode it and compare the results.
 */
using System.Reflection;
using FlexiScriptBuilder;
using NGSolutionGlobals;
using NGUDIParsingCodec;
using Xunit;

// UDICodec keeps the loaded data set and its builder in static fields
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GS1DataParsing.Tests
{
    /// <summary>
    /// UDICodec on the shipped UDICodec.xml. Each test loads the data set afresh.
    /// </summary>
    public class UDICodecTests
    {
        /// <summary>
        /// Resolved against the test output directory, so UDICodec.xml must be present next to the
        /// test assembly at run time.
        /// </summary>
        private static readonly string CodecFile = Path.Combine(AppContext.BaseDirectory, "UDICodec.xml");

        public UDICodecTests()
        {
            // xUnit builds a new instance for every test method, so this reset runs before each
            // test and keeps the data set or edits of an earlier test from carrying over.
            ForgetLoadedDataSet();
        }

        private static void ForgetLoadedDataSet()
        {
            // The field is private and static, so it is reached by reflection with a null target.
            // If the field were renamed, GetField would return null and SetValue would throw,
            // failing every test at construction.
            typeof(UDICodec).GetField("_isUDIDataSetLoaded", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        }

        private static UDIParsingParaCat LoadDom(params string[] selectedStandards)
        {
            // Values.Single() fails unless the file yields exactly one data set.
            var paraCat = new UDIParsingParaCat(UDICodec.LoadUDIDataSetVersions(CodecFile).Values.Single(), 4096);
            foreach (var name in selectedStandards)
            {
                Standard(paraCat, name).IsSelected = true;
            }
            return paraCat;
        }

        /// <summary>
        /// Single throws when no standard or more than one standard has the name, so a typo fails
        /// loudly instead of returning null.
        /// </summary>
        private static UDIStandard Standard(UDIParsingParaCat paraCat, string name) => paraCat.GlobalData.UDIStandards.Single(std => std.Name == name);

        private static UDIParsingField Field(UDIStandard standard, string fsValue) => standard.Fields.Single(fld => fld.FieldFsValue == fsValue);

        #region Load

        [Fact]
        public void LoadUDIDataSetVersions_ReadsTheShippedDataSet()
        {
            // Assert.Single fails unless the shipped file holds exactly one data set.
            var dataSet = Assert.Single(UDICodec.LoadUDIDataSetVersions(CodecFile));
            Assert.Equal("v1.0v2.0v1.1", dataSet.Key);
            var data = dataSet.Value;
            var gs1 = data.UDIStandards.Single(std => std.Name == "GS1");
            var hibcc = data.UDIStandards.Single(std => std.Name == "HIBCC");
            Assert.False(gs1.IsSelected || hibcc.IsSelected);

            // texts from the resx where it has them, from the XML where it does not
            var gtin = Field(gs1, "AI01");
            Assert.Equal("GS1 UDI", gs1.DisplayText);
            Assert.Equal("GTIN - Global Trade Item Number", gtin.FieldName);
            Assert.Equal("Global Trade Item Number", gtin.FieldDesc);

            // fields and their default modifiers
            var expiry = Field(gs1, "AI17");
            Assert.Null(gtin.FormatModifier);
            Assert.Equal(GlobalEnumerations.UDIFieldType.FORMATTED_DATE, expiry.FieldType);
            Assert.Equal("DF_DDMMYY", expiry.FormatModifier.FieldFsValue);
            Assert.Equal("DS_SOLIDUS", expiry.FormatModifierSeperator.FieldFsValue);
            Assert.Equal("GF_SPLIT", Field(gs1, "AI8003").FormatModifier.FieldFsValue);
            Assert.Equal("MD_POINT", Field(gs1, "AI310N").FormatModifier.FieldFsValue);
            Assert.Equal("CD_POINT", Field(gs1, "AI390N").FormatModifier.FieldFsValue);
            // Assert.Same checks object identity, so the GS1 and HIBCC expiry fields hold one
            // shared date format instance rather than two equal copies.
            Assert.Same(Field(hibcc, "HIBC_EXP").FormatModifier, expiry.FormatModifier);

            // default fields in XML order, the pause separator with its settings
            Assert.Equal(new[] { "AI01", "SEP_HYPHEN", "AI17", "AI10", "SEP_PAUSE", "AI21" }, gs1.DefaultFields.Select(fld => fld.FieldFsValue));
            // Index follows the position in the default sequence, 0 to 5 for GS1's six default
            // fields.
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, gs1.DefaultFields.Select(fld => fld.Index));
            Assert.Equal(new[] { "HIBC_LIC", "HIBC_PCN", "SEP_SOLIDUS", "HIBC_LOT", "HIBC_EXP" }, hibcc.DefaultFields.Select(fld => fld.FieldFsValue));
            var pause = gs1.DefaultFields[4];
            Assert.Equal(GlobalEnumerations.UDIFieldType.PAUSE_SEPARATE, pause.FieldType);
            // Compared as one tuple so a failure shows all three pause settings at once.
            Assert.Equal((500, 2000, "ms"), (pause.PauseSeperator.Value, pause.PauseSeperator.MaxValue, pause.PauseSeperator.Measurement));
            Assert.Null(gs1.DefaultFields[1].PauseSeperator);

            // settings with their values and options, the default option selected
            var settings = data.GlobalSettings;
            Assert.Equal(10, settings.SessionTimeout.Value);
            Assert.Equal(new[] { 1.0, 5.0 }, settings.SessionTimeout.Ranges.Select(range => range.Increment));
            Assert.Equal("Time, in seconds, the scanner waits to collect every barcode of one UDI label.", settings.SessionTimeout.HelpDesc);
            Assert.Equal((200, 50), (settings.PrioritizationTime.Value, settings.PrioritizationTime.Increment));
            Assert.True(settings.FieldFormat.Number);
            Assert.False(settings.FieldFormat.Parenthesis || settings.HyperLinkSettings.TransmitHyperlinks);
            Assert.Equal("Dot (.)", settings.FieldFormat.DecimalPointOptions.Single(option => option.IsSelected).Name);
            Assert.Equal("Transmit them", settings.DiscardBarcodes.Options.Single(option => option.IsSelected).Name);
        }

        [Fact]
        public void LoadUDIDataSetVersions_TakesFeaturesAndFieldTypesFromThisDataSet()
        {
            // a data set without date formatting, loaded after one with it, and a field without a type
            UDICodec.LoadUDIDataSetVersions(CodecFile);
            // The shipped set is loaded first, so the rewritten file is read after a data set that
            // does support date formatting. With DATE_FORMATTING removed and AI01's type attribute
            // dropped, the checks show features come from the set just loaded and an untyped field
            // gets the FIELD category.
            ForgetLoadedDataSet();
            var file = Path.Combine(Path.GetTempPath(), "UDICodecWithoutDateFormatting.xml");
            File.WriteAllText(file, File.ReadAllText(CodecFile).Replace("<Feature name=\"DATE_FORMATTING\" />", "")
                                                               .Replace("type=\"0\" value=\"01\"", "value=\"01\""));

            var data = UDICodec.LoadUDIDataSetVersions(file).Values.Single();
            var gs1 = data.UDIStandards.Single(std => std.Name == "GS1");
            Assert.Null(Field(gs1, "AI17").FormatModifier);
            Assert.Equal(GlobalEnumerations.UDIFieldCategories.FIELD, Field(gs1, "AI01").Category);
        }

        [Fact]
        public void LoadUDIDataSetVersions_MissingFileGivesNull()
        {
            // A missing file gives null rather than an exception.
            Assert.Null(UDICodec.LoadUDIDataSetVersions(Path.Combine(AppContext.BaseDirectory, "Missing.xml")));
        }

        [Fact]
        public void HexConversions_RoundTripUtf8Text()
        {
            var hex = UDICodec.ConvertStringToHexBytes("GS1 Ü");
            // Each byte becomes a lowercase "0x" token and tokens are joined by single spaces. The
            // text is UTF-8 encoded, so "Ü" takes two bytes, 0xc3 and 0x9c.
            Assert.Equal("0x47 0x53 0x31 0x20 0xc3 0x9c", hex);
            Assert.Equal("GS1 Ü", UDICodec.ConvertHexBytesToString(hex));
            Assert.Equal("", UDICodec.ConvertStringToHexBytes(""));
            Assert.Equal("", UDICodec.ConvertHexBytesToString(""));
        }

        #endregion

        #region Encode

        [Fact]
        public void UdiDomToUdiBuffer_EachEditChangesTheBuffer()
        {
            var paraCat = LoadDom("GS1");
            var gs1 = Standard(paraCat, "GS1");
            var buffers = new List<string> { UDICodec.UdiDomToUdiBuffer(paraCat) };
            Assert.StartsWith("0x1a 0x03 ", buffers[0]);
            // A second encode of an unchanged DOM must give the same buffer, so the distinct count
            // at the end can only come from the edits.
            Assert.Equal(buffers[0], UDICodec.UdiDomToUdiBuffer(paraCat));

            Standard(paraCat, "HIBCC").IsSelected = true;
            buffers.Add(UDICodec.UdiDomToUdiBuffer(paraCat));
            gs1.DefaultFields.Reverse();
            buffers.Add(UDICodec.UdiDomToUdiBuffer(paraCat));
            Field(gs1, "AI17").FormatModifier = paraCat.GlobalData.CommonFormats.DateFormats[0];
            buffers.Add(UDICodec.UdiDomToUdiBuffer(paraCat));
            paraCat.GlobalData.GlobalSettings.PrioritizationTime.Value = 300;
            buffers.Add(UDICodec.UdiDomToUdiBuffer(paraCat));

            // Five buffers must be five distinct strings, so each edit (selecting HIBCC,
            // reordering GS1, changing the date format, changing prioritization time) reaches the
            // encoded output.
            Assert.Equal(buffers.Count, buffers.Distinct().Count());
        }

        [Fact]
        public void UdiDomToUdiBuffer_NothingToEncodeGivesZeroBuffer()
        {
            // Both an empty selection and a DOM with null global data encode to the single zero
            // byte.
            Assert.Equal("0x00 ", UDICodec.UdiDomToUdiBuffer(LoadDom()));
            Assert.Equal("0x00 ", UDICodec.UdiDomToUdiBuffer(new UDIParsingParaCat(null, 4096)));
        }

        [Fact]
        public void EnableSavingFlexiScript_WritesTheScriptToTheTempDirectory()
        {
            var file = Path.Combine(Path.GetTempPath(), UDIScriptBuilder.FlexiScriptFileName);
            // Deleting the file first means the assertion after the first encode proves nothing is
            // written while saving is off.
            File.Delete(file);
            var paraCat = LoadDom("GS1");
            // A fractional timeout shows how a non-integer value appears in the script ("7.5").
            paraCat.GlobalData.GlobalSettings.SessionTimeout.Value = 7.5;
            try
            {
                UDICodec.UdiDomToUdiBuffer(paraCat);
                Assert.False(File.Exists(file));
                UDICodec.EnableSavingFlexiScript = true;
                UDICodec.UdiDomToUdiBuffer(paraCat);
            }
            finally
            {
                // The flag is static, so it is reset in finally even when an assertion fails,
                // keeping later tests from writing the script.
                UDICodec.EnableSavingFlexiScript = false;
            }

            // The expected script is the version header, then one line per global setting, then
            // each selected standard's default fields in order. A field's modifier and separator
            // follow its name, the pause separator carries its value, and END closes the script.
            Assert.Equal(new[]
            {
                "FLEXISCRIPT 2.0 1.1 1.0",
                "SESSION_TIMEOUT 7.5",
                "PRIORITIZATION_TIME 200",
                "AI_FIELD_NUMBER True",
                "AI_FIELD_PARENTHESIS False",
                "DECIMAL_POINT 0",
                "TRANSMIT_HYPERLINKS False",
                "DISCARD_BARCODES 0",
                "STANDARD GS1",
                "FIELD AI01",
                "SEPARATOR SEP_HYPHEN",
                "FIELD AI17 DF_DDMMYY DS_SOLIDUS",
                "FIELD AI10",
                "SEPARATOR SEP_PAUSE 500",
                "FIELD AI21",
                "END"
            }, File.ReadAllLines(file));
        }

        [Fact]
        public void RefreshMemory_SetsMemoryUtilizedOnlyWhileItFits()
        {
            var fits = LoadDom("GS1");
            // The number of space-separated tokens in the buffer is the expected memory figure.
            var length = UDICodec.UdiDomToUdiBuffer(fits).Split(' ').Length;
            UDICodec.RefreshMemory(ref fits);
            Assert.Equal((length, length), (fits.TotalMemoryUsed, fits.MemoryUtilized));

            // One unit short of the encoded length: TotalMemoryUsed still reports the full length,
            // but MemoryUtilized drops to 0.
            var tooSmall = new UDIParsingParaCat(fits.GlobalData, length - 1);
            UDICodec.RefreshMemory(ref tooSmall);
            Assert.Equal((length, 0), (tooSmall.TotalMemoryUsed, tooSmall.MemoryUtilized));
        }

        #endregion

        #region Decode

        [Fact]
        public void UdiBufferToUdiDom_RestoresTheEncodedDom()
        {
            var paraCat = LoadDom("GS1", "HIBCC");
            var (gs1, hibcc) = (Standard(paraCat, "GS1"), Standard(paraCat, "HIBCC"));
            var settings = paraCat.GlobalData.GlobalSettings;
            var dateFormats = paraCat.GlobalData.CommonFormats.DateFormats;
            var expiry = Field(gs1, "AI17");
            var expirySeperator = expiry.FormatModifierSeperator;
            var pause = gs1.DefaultFields[4].PauseSeperator;
            // Every edit here moves the DOM away from its loaded defaults, so a decode that only
            // restored defaults would fail.
            gs1.DefaultFields.Reverse();
            expiry.FormatModifier = dateFormats[2];
            settings.SessionTimeout.Value = 30;
            settings.FieldFormat.Parenthesis = true;
            pause.Value = 800;
            // Snapshots are copied with ToList before the DOM is disturbed, so they keep the
            // encoded order.
            var (gs1Sequence, hibccSequence) = (gs1.DefaultFields.ToList(), hibcc.DefaultFields.ToList());
            var buffer = UDICodec.UdiDomToUdiBuffer(paraCat);

            // Each encoded value is now overwritten, including deselecting HIBCC, dropping one of
            // its fields and clearing the expiry separator, so the decode alone must bring them
            // back.
            hibcc.IsSelected = false;
            gs1.DefaultFields.Reverse();
            hibcc.DefaultFields.RemoveAt(0);
            expiry.FormatModifier = dateFormats[0];
            expiry.FormatModifierSeperator = null;
            settings.SessionTimeout.Value = 10;
            settings.FieldFormat.Parenthesis = false;
            pause.Value = 500;
            UDICodec.UdiBufferToUdiDom(ref paraCat, buffer);

            Assert.True(gs1.IsSelected && hibcc.IsSelected);
            Assert.Equal(gs1Sequence, gs1.DefaultFields);
            Assert.Equal(hibccSequence, hibcc.DefaultFields);
            Assert.Same(dateFormats[2], expiry.FormatModifier);
            Assert.Same(expirySeperator, expiry.FormatModifierSeperator);
            Assert.Equal((30.0, true, 800), (settings.SessionTimeout.Value, settings.FieldFormat.Parenthesis, pause.Value));
            var length = buffer.Split(' ').Length;
            // A successful decode also refreshes memory to the buffer's token count.
            Assert.Equal((length, length), (paraCat.TotalMemoryUsed, paraCat.MemoryUtilized));
            // Re-encoding the restored DOM must reproduce the buffer byte for byte.
            Assert.Equal(buffer, UDICodec.UdiDomToUdiBuffer(paraCat));
        }

        [Fact]
        public void IsUdiProgrammed_OnlyForAnEncodedBufferOfThisVersion()
        {
            var paraCat = LoadDom("GS1");
            var buffer = UDICodec.UdiDomToUdiBuffer(paraCat);
            Assert.True(UDICodec.IsUdiProgrammed(paraCat, buffer));

            var bytes = buffer.Split(' ');
            var otherCodecVersion = string.Join(" ", bytes.Take(13).Append("0x39").Concat(bytes.Skip(14))); // header codec "1.0" as "1.9"
            var truncated = string.Join(" ", bytes.SkipLast(1));
            // Rejected in turn: an empty string, the zero buffer, an unexpected leading byte, a
            // buffer missing its last byte, a different codec version and a buffer with extra
            // trailing bytes.
            foreach (var hex in new[] { "", "0x00", "0x99 0x00", truncated, otherCodecVersion, buffer + " 0x1b 0x00" })
            {
                Assert.False(UDICodec.IsUdiProgrammed(paraCat, hex), hex);
            }
        }

        [Fact]
        public void UdiBufferToUdiDom_InvalidBufferLeavesTheDomUnchanged()
        {
            var paraCat = LoadDom("GS1");
            var (gs1, hibcc) = (Standard(paraCat, "GS1"), Standard(paraCat, "HIBCC"));
            var buffer = UDICodec.UdiDomToUdiBuffer(paraCat);
            gs1.IsSelected = false;
            hibcc.IsSelected = true;
            gs1.DefaultFields.RemoveAt(0);
            var gs1Sequence = gs1.DefaultFields.ToList();
            paraCat.GlobalData.GlobalSettings.SessionTimeout.Value = 20;

            // Replacing the hex of "AI21" with "AI99" keeps the buffer well formed apart from
            // naming a field the data set does not have.
            var unknownField = buffer.Replace(UDICodec.ConvertStringToHexBytes("AI21"), UDICodec.ConvertStringToHexBytes("AI99"));
            // Three invalid inputs: an extra leading zero byte, the unknown field, and a buffer
            // cut short by five characters, which breaks off its final token.
            foreach (var hex in new[] { "0x00 " + buffer, unknownField, buffer.Substring(0, buffer.Length - 5) })
            {
                UDICodec.UdiBufferToUdiDom(ref paraCat, hex);
            }

            // The edits made after encoding all survive, so no part of any invalid buffer was
            // applied.
            Assert.False(gs1.IsSelected);
            Assert.True(hibcc.IsSelected);
            Assert.Equal(gs1Sequence, gs1.DefaultFields);
            Assert.Equal(20, paraCat.GlobalData.GlobalSettings.SessionTimeout.Value);
            // TotalMemoryUsed stays 0, so memory is not refreshed when decoding fails.
            Assert.Equal(0, paraCat.TotalMemoryUsed);
        }

        #endregion
    }
}
