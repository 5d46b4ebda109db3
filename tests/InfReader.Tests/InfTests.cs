/*
 * xUnit tests for the INF reader. Each test writes INF text into its own temp folder, loads it
 * with Inf.Load and checks the result. The areas covered are parsing and its error lines, version
 * facts, localized strings, manufacturers, choosing a models section per system, devices, catalog
 * files, folder scanning, validation and editing sections. Most tests share SampleInf. FindOs
 * turns a short decorator into one of the known systems.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.MarketplaceServices.Ingestion.HardwareDomainData;
using Microsoft.UniversalStore.HardwareWorkflow.InfReader;
using Xunit;

namespace InfReader.Tests
{
    public class InfTests
    {
        /// <summary>
        /// The keyed manufacturer lists three decorations. "NTamd64.10.0...19000" means amd64,
        /// major 10, minor 0, empty product type and suite mask, build 19000. "Install" has both a
        /// decorated and a plain section, and the strings come in a default and a 0407 culture.
        /// </summary>
        private const string SampleInf = @"[Version]
Signature = ""$Windows NT$""
Class = Net
ClassGuid = {4d36e972-e325-11ce-bfc1-08002be10318}
Provider = %Mfg%
ExtensionId = {11111111-2222-3333-4444-555555555555}
DriverVer = 01/02/2024,1.2.3.4
CatalogFile = contoso.cat
CatalogFile.NTamd64 = contoso64.cat

[Manufacturer]
%Mfg% = Contoso, NTamd64, NTamd64.10.0...19000, NTarm64
Fabrikam

[Contoso]
%Dev% = Install, PCI\VEN_1234&DEV_0001

[Contoso.NTamd64]
%Dev% = Install, PCI\VEN_1234&DEV_0002

[Contoso.NTamd64.10.0...19000]
%Dev% = Install, PCI\VEN_1234&DEV_0003
Other = Plain, PCI\VEN_1234&DEV_0004

[Contoso.NTarm64]
%Dev% = Install, PCI\VEN_1234&DEV_0005

[Install.NTamd64]
FeatureScore = 0x80

[Install]
FeatureScore = 0xFF

[Plain]
FeatureScore = 5

[TargetComputers]
{aaaaaaaa-1111-2222-3333-444444444444}

[Strings]
Mfg = ""Contoso Ltd""
Dev = ""Contoso Device""

[Strings.0407]
Mfg = ""Contoso GmbH""
";

        private static string NewFolder()
        {
            // A fresh GUID-named folder per call keeps the files of different tests apart, which
            // the folder-scanning and validation tests rely on.
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            return folder;
        }

        private static string WriteInf(string text, string folder = null, string name = "test.inf", Encoding encoding = null)
        {
            var path = Path.Combine(folder ?? NewFolder(), name);
            // The parent is created so that names with a subfolder, such as "sub/b.inf", can be
            // written.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text, encoding ?? new UTF8Encoding(false));
            return path;
        }

        private static OS FindOs(string shortDecorator)
        {
            // First throws when no known system has this decorator, so each decorator used must
            // exist in OperatingSystems.OSList.
            return OperatingSystems.OSList.First(o => OsDecorator.GetShortOperatingSystemDecorator(o) == shortDecorator);
        }

        [Fact]
        public void Load_ReadsSectionsAndEntries()
        {
            // The comment lines are skipped, and "[ Sample ]" is trimmed to "Sample". In the
            // quoted field, "" becomes one quote, and the comma and ';' inside the quotes stay.
            // The backslash joins "second" after dropping the trailing comment. "JustAValue" gets
            // no key, and x,,y keeps its empty middle field. "[sample]" matches "Sample" ignoring
            // case, so "Again" is read from the same section.
            var inf = Inf.Load(WriteInf(@"; a comment
[Version]
Signature = ""$Windows NT$"" ; a trailing comment
DriverVer = 01/02/2024,1.0

[ Sample ]
Quoted = ""a, """"b"""" ; c"", d
Continued = first, \ ; a comment after the backslash
    second
JustAValue
Empty = x,,y
[sample]
Again = z
"));

            var sample = inf.GetSection("Sample");
            Assert.Equal("$Windows NT$", inf.Signature);
            Assert.Equal(new[] { "a, \"b\" ; c", "d" }, sample.GetDirective("Quoted").OriginalValues);
            Assert.Equal(new[] { "first", "second" }, sample.GetDirective("Continued").OriginalValues);
            Assert.Null(sample[2].OriginalKey);
            Assert.Equal(new[] { "JustAValue" }, sample[2].OriginalValues);
            Assert.Equal(new[] { "x", "", "y" }, sample.GetDirective("Empty").OriginalValues);
            Assert.Equal("z", sample["Again"]);
        }

        [Fact]
        public void Load_ReadsUtf16Files()
        {
            // Encoding.Unicode writes UTF-16 little-endian with a byte order mark, and the lines
            // end in CRLF.
            var inf = Inf.Load(WriteInf("[Version]\r\nClass = Net\r\nDriverVer = 01/02/2024,1.0\r\n", encoding: Encoding.Unicode));

            Assert.Equal("Net", inf.Class);
        }

        [Theory]
        [InlineData("[Version]\nSignature = x\n[Broken\n", 3)]
        [InlineData("Signature = x\n[Version]\n", 1)]
        [InlineData("[Version]\n\nSignature = \"x\n", 3)]
        public void Load_BrokenSyntax_ThrowsWithTheLine(string text, int lineNumber)
        {
            var exception = Assert.Throws<InfLoadException>(() => Inf.Load(WriteInf(text)));

            // The parse error arrives wrapped: InfLoadException outside, ParsingException with the
            // line number inside.
            Assert.Equal(lineNumber, Assert.IsType<ParsingException>(exception.InnerException).LineNumber);
        }

        [Fact]
        public void Load_WithoutVersionSection_Throws()
        {
            Assert.Throws<InfLoadException>(() => Inf.Load(WriteInf("[Other]\nA = b\n")));
        }

        [Fact]
        public void VersionFacts()
        {
            var inf = Inf.Load(WriteInf(SampleInf));

            Assert.Equal("$Windows NT$", inf.Signature);
            Assert.Equal("Net", inf.Class);
            Assert.Equal("{4d36e972-e325-11ce-bfc1-08002be10318}", inf.ClassGuid);
            // Provider is written as %Mfg% and resolves through the default [Strings] section.
            Assert.Equal("Contoso Ltd", inf.Provider);
            Assert.Equal("{11111111-2222-3333-4444-555555555555}", inf.ExtensionId);
            Assert.Equal(new DateTime(2024, 1, 2), inf.DriverVer.Date);
            Assert.Equal(new Version(1, 2, 3, 4), inf.DriverVer.Version);

            // The date stays month/day/year on a day-first culture.
            var culture = CultureInfo.CurrentCulture;
            // en-GB reads dates day first, so 01/02 would become 1 February. The assertion shows
            // DriverVer is read month first on any culture, and finally restores the culture for
            // later tests.
            CultureInfo.CurrentCulture = new CultureInfo("en-GB");
            try
            {
                Assert.Equal(new DateTime(2024, 1, 2), Inf.Load(WriteInf(SampleInf)).DriverVer.Date);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void LocalizedStrings_ResolveThroughTheSelectedCulture()
        {
            var inf = Inf.Load(WriteInf(SampleInf));

            // Undecorated [Strings] counts as culture "", and [Strings.0407] as "0407". String
            // keys match ignoring case, so "mfg" finds Mfg.
            Assert.Equal(new[] { "", "0407" }, inf.Cultures);
            Assert.Equal("Contoso Ltd", inf.Strings["mfg"]);
            Assert.Equal("Contoso Device", inf.GetSection("Contoso").Single().Key);

            inf.SelectedCulture = "0407";
            Assert.Equal("0407", inf.SelectedCulture);
            Assert.Equal("Contoso GmbH", inf.ResolveString("%Mfg%"));
            // The 0407 section has no Dev entry, so the token stays unresolved rather than falling
            // back to the default strings.
            Assert.Equal("%Dev%", inf.ResolveString("%Dev%"));

            inf.SelectedCulture = "0409";
            // An unknown culture such as 0409 selects the default "".
            Assert.Equal("", inf.SelectedCulture);

            // Text around the variable stays, and a "$" in its value is kept as written.
            inf = Inf.Load(WriteInf("[Version]\nDriverVer = 01/02/2024,1.0\n[Strings]\nMfg = \"US$1 Co\"\n"));
            Assert.Equal("by US$1 Co", inf.ResolveString("by %Mfg%"));
        }

        [Fact]
        public void Manufacturers_KeyedAndBare()
        {
            var inf = Inf.Load(WriteInf(SampleInf));
            // Entries keep file order: the keyed Contoso line first, the bare Fabrikam line last.
            var keyed = inf.ManufacturerIdentifiers.First();
            var bare = inf.ManufacturerIdentifiers.Last();

            Assert.Equal("Contoso Ltd", keyed.Name);
            Assert.Equal("Contoso", keyed.ModelsSectionName);
            Assert.Equal(new[] { "NTamd64", "NTamd64.10.0...19000", "NTarm64" }, keyed.TargetOsVersions);
            // The models section names are the plain name followed by the name joined to each
            // decoration with '.'.
            Assert.Equal(new[] { "Contoso", "Contoso.NTamd64", "Contoso.NTamd64.10.0...19000", "Contoso.NTarm64" }, keyed.ModelsSectionNames);
            Assert.Equal("Fabrikam", bare.Name);
            Assert.Equal(new[] { "Fabrikam" }, bare.ModelsSectionNames);
            Assert.Equal("Fabrikam", inf.GetSection("Manufacturer").Last().ToString());
            // Four models sections, all Contoso; Fabrikam has no section in the file.
            Assert.Equal(4, inf.ModelsSections.Count);
        }

        /// <summary>
        /// x86 has no decoration, so it gets plain Contoso (0001). amd64 6.1 is older than 10.0
        /// build 19000, so it gets Contoso.NTamd64 (0002). amd64 10.0.19041 fits both amd64
        /// sections and gets the versioned one (0003). arm64 gets NTarm64 (0005). arm fits no
        /// decoration and gets null. Hardware IDs come back lowercased.
        /// </summary>
        [Theory]
        [InlineData("x86.10.0.19041", "pci\\ven_1234&dev_0001")]
        [InlineData("amd64.6.1.7600", "pci\\ven_1234&dev_0002")]
        [InlineData("amd64.10.0.19041", "pci\\ven_1234&dev_0003")]
        [InlineData("arm64.10.0.22621", "pci\\ven_1234&dev_0005")]
        [InlineData("arm.6.2.9200", null)]
        public void GetMostRelevantModelsSection_PicksTheBestFit(string shortDecorator, string hardwareId)
        {
            var modelsSection = Inf.Load(WriteInf(SampleInf)).GetMostRelevantModelsSection(FindOs(shortDecorator));

            Assert.Equal(hardwareId, modelsSection?.Devices.First().HardwareId);
        }

        [Fact]
        public void Load_UnknownArchitectureDecoration_Throws()
        {
            var exception = Assert.Throws<InfLoadException>(() => Inf.Load(WriteInf("[Version]\nDriverVer = 01/02/2024,1.0\n[Manufacturer]\nContoso = Contoso, NTmips\n[Contoso.NTmips]\n")));

            // An architecture the decoration parser does not know, here NTmips, makes loading fail
            // with another InfLoadException nested inside.
            Assert.IsType<InfLoadException>(exception.InnerException);
        }

        [Fact]
        public void Devices_FindTheirInstallSections()
        {
            var devices = Inf.Load(WriteInf(SampleInf)).GetMostRelevantModelsSection(FindOs("amd64.10.0.19041")).Devices.ToArray();

            // The device description is the resolved %Dev%.
            Assert.Equal("Contoso Device", devices[0].DeviceDescription);
            Assert.Equal("pci\\ven_1234&dev_0003", devices[0].HardwareId);
            // For amd64 the device finds Install.NTamd64 (0x80) rather than Install (0xFF).
            // FeatureScore is given as two hex digits, so 0x80 reads "80" and 5 reads "05".
            Assert.Equal("80", devices[0].InstallSection.FeatureScore);
            Assert.Equal(0x80, devices[0].InstallSection.FeatureScoreNumericValue);
            Assert.Equal("05", devices[1].InstallSection.FeatureScore);
            Assert.Equal(5, devices[1].InstallSection.FeatureScoreNumericValue);
        }

        [Fact]
        public void TargetComputers_AreGuids()
        {
            var inf = Inf.Load(WriteInf(SampleInf));

            // Each line of [TargetComputers] is a bare value parsed as a Guid.
            Assert.Equal(new[] { new Guid("aaaaaaaa-1111-2222-3333-444444444444") }, inf.TargetComputers);
        }

        [Fact]
        public void CatalogFiles_ComeFromTheVersionSection()
        {
            var catalogFiles = Inf.Load(WriteInf(SampleInf)).CatalogFiles;

            // The undecorated CatalogFile key gives an empty decoration; CatalogFile.NTamd64 gives
            // "NTamd64".
            Assert.Equal(new[] { "contoso.cat:", "contoso64.cat:NTamd64" }, catalogFiles.Select(c => c.FileName + ":" + c.OsDecoration));
        }

        [Fact]
        public void GetInfFilePathsFromDirectory_IsRecursiveWithoutAutoRun()
        {
            var folder = NewFolder();
            var top = WriteInf(SampleInf, folder, "a.inf");
            var nested = WriteInf(SampleInf, folder, Path.Combine("sub", "b.inf"));
            WriteInf(SampleInf, folder, "AutoRun.inf");
            WriteInf(SampleInf, folder, "readme.txt");

            // Subfolders are searched, while AutoRun.inf and non-.inf files are left out. The
            // paths are sorted before comparing, and "a.inf" sorts before "sub".
            Assert.Equal(new[] { top, nested }, Inf.GetInfFilePathsFromDirectory(folder).OrderBy(p => p));
        }

        [Fact]
        public async Task ValidateAsync_GivesTheVerdictAndNotes()
        {
            var good = WriteInf(SampleInf);
            var bad = WriteInf("[Strings]\n");

            // Each file sits in its own folder, so each verdict reflects only that file. The bad
            // file has no [Version] section.
            var goodResult = await new InfValidator(false).ValidateAsync(Path.GetDirectoryName(good));
            var badResult = await new InfValidator(true).ValidateAsync(Path.GetDirectoryName(bad));

            Assert.True(goodResult.Item1);
            Assert.Contains(good + ": ok", goodResult.Item2);
            Assert.False(badResult.Item1);
            // A folder of only whitespace throws ArgumentNullException.
            await Assert.ThrowsAsync<ArgumentNullException>(() => new InfValidator(false).ValidateAsync(" "));
        }

        [Fact]
        public void Sections_ReadAndEdit()
        {
            var inf = Inf.Load(WriteInf(SampleInf));
            // Section and key lookups ignore case.
            var provider = inf.GetSection("version").GetDirective("provider");

            // The indexer returns the raw field "0x80", not the two-digit FeatureScore form.
            Assert.Equal("0x80", inf.GetSection("install.ntamd64")["featurescore"]);
            Assert.Null(inf.GetSection("Install")["Missing"]);
            Assert.Equal("Contoso Device", inf.GetSection("Contoso").Single().Key);
            Assert.Equal("%Dev%", inf.GetSection("Contoso").Single().OriginalKey);
            Assert.Equal(new[] { "Contoso Ltd" }, provider.Values);
            Assert.Equal(new[] { "%Mfg%" }, provider.OriginalValues);
            Assert.Equal("%Mfg%", provider.OriginalValue);
            // ToString shows the original key and the resolved value, joined by '=' without
            // spaces.
            Assert.Equal("Provider=Contoso Ltd", provider.ToString());

            var target = Inf.Load(WriteInf("[Version]\nDriverVer = 01/02/2024,1.0\n"));
            // Sections are added from another Inf into this one.
            target.Add(inf.GetSection("Contoso.NTamd64.10.0...19000"));
            target.AddRange(new[] { inf.GetSection("Contoso.NTamd64"), inf.GetSection("Contoso.NTarm64") });
            target.Add(inf.GetSection("Install"));

            // NameParts splits on every '.', so "Contoso.NTamd64.10.0...19000" gives 7 parts,
            // including two empty ones. The expected sequence puts Version and Install (1 part)
            // first and the versioned section last, whatever order they were added in.
            Assert.Equal(new[] { 1, 1, 2, 2, 7 }, target.Select(s => s.NameParts.Length));
            // An added section is re-parented, so its Inf becomes the target and names resolve
            // through the target's strings.
            Assert.Same(target, target.GetSection("Install").Inf);
        }
    }
}
