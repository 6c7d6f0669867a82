// The README's example: encodes a UDI parsing rule to a scanner buffer and decodes it back into the DOM.
// Run from the repository root: dotnet run --project examples/UDIExample
using NGUDIParsingCodec;

var dataSet = UDICodec.LoadUDIDataSetVersions("src/GS1DataParsing/UDICodec.xml").Values.First();
var paraCat = new UDIParsingParaCat(dataSet, 4096);
var gs1 = dataSet.UDIStandards.First(std => std.Name == "GS1");
gs1.IsSelected = true;

var buffer = UDICodec.UdiDomToUdiBuffer(paraCat);
Console.WriteLine("Buffer: " + buffer);
Console.WriteLine("IsUdiProgrammed: " + UDICodec.IsUdiProgrammed(paraCat, buffer));

gs1.IsSelected = false;
UDICodec.UdiBufferToUdiDom(ref paraCat, buffer);
foreach (var standard in dataSet.UDIStandards)
{
    Console.WriteLine(standard.Name + " selected: " + standard.IsSelected);
}
foreach (var field in gs1.DefaultFields)
{
    Console.WriteLine("  " + field.FieldName + (field.FormatModifier == null ? "" : " [" + field.FormatModifier.FieldName + "]"));
}
Console.WriteLine("Memory used: " + paraCat.TotalMemoryUsed + " of " + paraCat.Memory + " bytes, utilized " + paraCat.MemoryUtilized);
