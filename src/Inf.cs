/*
 * Loads an inf file, read as XML of sections, items and fields, into a list of GenericSection and
 * exposes its Version values, catalogs, manufacturers, models sections and localized strings.
 * Load(path) parses the XML and merges same-named sections. The private constructor then links
 * every section back to this Inf, builds the per-culture string tables, and reads DriverVer,
 * manufacturers and models sections in that order. Directive keys and values resolve %name%
 * variables through ResolveString, which uses the tables of SelectedCulture and caches each result
 * per culture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace Microsoft.UniversalStore.HardwareWorkflow.InfReader
{
    public class Inf : List<GenericSection>
    {
        /// <summary>
        /// Needs at least one non-percent character between the signs, so "%%" never matches;
        /// ResolveString uses only the first match.
        /// </summary>
        internal static Regex VariableRegex = new Regex("%(?<variable>[^%]+)%", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// Orders sections by how many NameParts they have, fewest first; Add and AddRange apply
        /// it, the constructor does not.
        /// </summary>
        internal static Comparison<GenericSection> SectionNameLengthComparison = (section, otherSection) => section.NameParts.Length.CompareTo(otherSection.NameParts.Length);

        private readonly GenericSection _manufacturerSection;
        /// <summary>
        /// Per culture, the raw entries of a Strings section, key to OriginalValue, with "" as the
        /// culture of an undecorated Strings section.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> _localizedStrings;
        /// <summary>
        /// Per culture, a cache of ResolveString results filled as strings are resolved; it has the
        /// same culture keys as _localizedStrings.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> _resolvedStrings;
        private readonly GenericSection _targetComputersSection;
        private readonly GenericSection _versionSection;

        private Inf(IEnumerable<GenericSection> sections)
            : base(sections)
        {
            // Each section must point back to this Inf before any directive's Key or Values is
            // read, because those getters resolve through Section.Inf.
            ForEach(s => s.Inf = this);

            // Strings must be loaded before DriverVer and the manufacturer identifiers are built,
            // since they read resolved Values that depend on SelectedCulture.
            LoadStrings();

            _versionSection = this.FirstOrDefault(s => s.Name.Equals("version", StringComparison.OrdinalIgnoreCase));
            // When reached through Load(path), this exception is caught there and wrapped again
            // with the path.
            if (_versionSection == null) { throw new InfLoadException("Version section is missing from inf"); }
            _targetComputersSection = this.FirstOrDefault(s => s.Name.Equals("targetcomputers", StringComparison.OrdinalIgnoreCase));

            DriverVer = new DriverVer(_versionSection.GetDirective("driverver"));

            _manufacturerSection = this.FirstOrDefault(s => s.Name.Equals("manufacturer", StringComparison.OrdinalIgnoreCase));
            // Each directive of the Manufacturer section becomes one identifier; with no such
            // section the list is empty and no models sections load.
            ManufacturerIdentifiers = _manufacturerSection != null
                                          ? _manufacturerSection.Select(d => new ManufacturerIdentifier(d)).ToArray()
                                          : new List<ManufacturerIdentifier>();

            LoadModelsSections();
        }

        public DriverVer DriverVer { get; private set; }

        public string Signature
        {
            get { return _versionSection["Signature"]; }
        }

        public string Class
        {
            get { return _versionSection["Class"]; }
        }

        public string ClassGuid
        {
            get { return _versionSection["ClassGuid"]; }
        }

        public string Provider
        {
            get { return _versionSection["Provider"]; }
        }

        public string ExtensionId
        {
            get { return _versionSection["ExtensionId"]; }
        }

        public IEnumerable<CatalogFile> CatalogFiles
        {
            get
            {
                // CatalogFile names the catalog of every system, CatalogFile.<decoration> the
                // catalog of the systems that the decoration names.
                return _versionSection
                    .Select(d => new { Directive = d, KeyParts = (d.OriginalKey ?? String.Empty).Split(new[] { '.' }, 2) })
                    .Where(d => d.KeyParts[0].Equals("CatalogFile", StringComparison.OrdinalIgnoreCase))
                    .Select(d => new CatalogFile { FileName = d.Directive.Value, OsDecoration = d.KeyParts.Length > 1 ? d.KeyParts[1] : String.Empty })
                    .ToArray();
            }
        }

        public IEnumerable<ManufacturerIdentifier> ManufacturerIdentifiers { get; private set; }

        public List<ModelsSection> ModelsSections { get; private set; }

        public ModelsSection GetMostRelevantModelsSection(Microsoft.MarketplaceServices.Ingestion.HardwareDomainData.OS operatingSystem)
        {
            // Sections whose decorator gives no score for the OS are dropped; the lowest score
            // wins, ties keep list order because OrderBy is stable, and null means none applies.
            return ModelsSections.Where(ms => ms.OsDecorator.GetScore(operatingSystem).HasValue)
                                 .OrderBy(ms => ms.OsDecorator.GetScore(operatingSystem).Value)
                                 .FirstOrDefault();
        }

        private void LoadModelsSections()
        {
            ModelsSections = new List<ModelsSection>();

            if (ManufacturerIdentifiers.Any())
            {
                // Only the first manufacturer identifier is used, and models section names with no
                // matching section are skipped through GetSection returning null.
                var mi = ManufacturerIdentifiers.First();
                var modelsGenericSections = mi.ModelsSectionNames
                    .Select(GetSection).Where(d => d != null);

                foreach (var genericSection in modelsGenericSections)
                {
                    ModelsSections.Add(new ModelsSection(mi, genericSection));
                }
            }
        }

        public IEnumerable<string> Cultures
        {
            // Keys are lowercased so they match the lowercased SelectedCulture; an inf without
            // strings sections yields the single culture "".
            get { return _localizedStrings.Keys.Select(k => k.ToLower()).ToArray(); }
        }

        public IEnumerable<Guid> TargetComputers
        {
            get
            {
                // The Select is lazy, so a directive whose Value is not a GUID throws
                // FormatException when the result is enumerated, not here.
                return _targetComputersSection != null
                    ? _targetComputersSection.Select(d => Guid.Parse(d.Value))
                    : new List<Guid>();
            }
        }

        private string _selectedCulture = "";

        public string SelectedCulture
        {
            get { return _selectedCulture; }
            // An unknown culture falls back to the first entry of Cultures; the stored value is
            // lowercase so ResolvedStrings and Strings can find it.
            set { _selectedCulture = Cultures.Contains(value.ToLower()) ? value.ToLower() : Cultures.First(); }
        }

        private Dictionary<string, string> ResolvedStrings
        {
            get { return _resolvedStrings[SelectedCulture]; }
        }

        public Dictionary<string, string> Strings
        {
            get { return _localizedStrings[SelectedCulture]; }
        }

        /// <summary>
        /// Returns null or whitespace input unchanged and otherwise serves a cached result for the
        /// selected culture; failing that, it substitutes the first %name% match if that name is a
        /// key of Strings, caching the outcome either way.
        /// </summary>
        public string ResolveString(string @string)
        {
            if (String.IsNullOrWhiteSpace(@string))
            {
                return @string;
            }

            if (ResolvedStrings.ContainsKey(@string))
            {
                return ResolvedStrings[@string];
            }

            var match = VariableRegex.Match(@string);

            if (match.Success && Strings.ContainsKey(match.Groups["variable"].Value))
            {
                // The string's value replaces the matched variable; the text around it stays.
                var resolvedString = @string.Remove(match.Index, match.Length).Insert(match.Index, Strings[match.Groups["variable"].Value]);

                // Example: with Strings["Mfg"] = "Foo", "%Mfg% Device" becomes "Foo Device" and is
                // cached under "%Mfg% Device"; the inserted text is not resolved again.
                ResolvedStrings.Add(@string, resolvedString);
                @string = resolvedString;
            }
            else
            {
                // Caching misses as well keeps later lookups of text that cannot be resolved away
                // from the regex.
                ResolvedStrings.Add(@string, @string);
            }

            return @string;
        }

        public GenericSection GetSection(string name)
        {
            // Returns null when no section has the name, which Device and LoadModelsSections rely
            // on to try other names or to skip one.
            return this.FirstOrDefault(e => String.Equals(e.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Hides List.Add, so the link to this Inf and the re-sort happen only when called through
        /// an Inf-typed reference, not through List&lt;GenericSection&gt;.
        /// </summary>
        public new void Add(GenericSection value)
        {
            base.Add(value);
            value.Inf = this;
            Sort(SectionNameLengthComparison);
        }

        /// <summary>
        /// Hides List.AddRange in the same way; all sections are sorted, then each is linked to
        /// this Inf.
        /// </summary>
        public new void AddRange(IEnumerable<GenericSection> sections)
        {
            base.AddRange(sections);
            Sort(SectionNameLengthComparison);
            ForEach(s => s.Inf = this);
        }

        public static Inf Load(string path)
        {
            if (String.IsNullOrWhiteSpace(path)) { throw new ArgumentNullException("path"); }

            // Any failure inside, including the missing-Version InfLoadException from the
            // constructor, is rethrown as InfLoadException carrying the path and the original as
            // InnerException.
            try
            {
                using (var reader = new InfReader(path))
                {
                    reader.Read();
                    return Parse(reader.ReadOuterXml());
                }
            }
            catch (Exception ex)
            {
                throw new InfLoadException("Could not load the Inf file: " + path, ex);
            }
        }

        private static Inf Parse(string xml)
        {
            var doc = new XmlDocument();
            // With no resolver, loading does not fetch external DTDs or entities.
            doc.XmlResolver = null;
            doc.LoadXml(xml);

            return Load(doc);
        }

        private void LoadStrings()
        {
            // ToDictionary throws on a duplicate key within one strings section or on two sections
            // giving the same culture, which Load(path) reports as InfLoadException.
            var localizedStrings = this
                .Where(s => s.OriginalName.StartsWith("strings", StringComparison.OrdinalIgnoreCase))
                .Select(s =>
                {
                    // Every section whose name starts with "strings" counts, and its culture is
                    // the text after the first dot; e.g. "Strings.de-DE" gives "de-DE" and
                    // "Strings" gives "".
                    var nameParts = s.OriginalName.Split('.');

                    return new
                    {
                        Culture = nameParts.Skip(1).FirstOrDefault() ?? "",
                        Strings = s.ToDictionary(e => e.OriginalKey, e => e.OriginalValue, StringComparer.OrdinalIgnoreCase)
                    };
                })
                .ToDictionary(s => s.Culture, s => s.Strings, StringComparer.OrdinalIgnoreCase);

            if (localizedStrings.Any())
            {
                _resolvedStrings = localizedStrings
                    .Keys
                    .ToDictionary(k => k, v => new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase), StringComparer.OrdinalIgnoreCase);
                _localizedStrings = localizedStrings;
            }
            else
            {
                // Without any strings section, a single "" culture keeps SelectedCulture, Strings
                // and ResolveString usable.
                _resolvedStrings = new Dictionary<string, Dictionary<string, string>>
                {
                    {
                        String.Empty,
                        new Dictionary<string, string>()
                    }
                };
                _localizedStrings = new Dictionary<string, Dictionary<string, string>>
                {
                    {
                        String.Empty,
                        new Dictionary<string, string>()
                    }
                };
            }
            // Starts on the first culture found; setting SelectedCulture later changes what every
            // Key and Values getter returns.
            SelectedCulture = Cultures.First();
        }

        /// <summary>
        /// Expects /inf/section elements with a name attribute, holding item elements with an
        /// optional key attribute and field children whose inner text becomes the directive values.
        /// </summary>
        private static Inf Load(XmlDocument doc)
        {
            // A null document yields no sections, so the constructor then throws for the missing
            // Version section.
            var sections = doc == null
                ? new List<GenericSection>()
                : doc.SelectNodes("/inf/section")
                    .Cast<XmlElement>()
                    .Select(s => new
                    {
                        Name = s.GetAttribute("name"),
                        Items = s.SelectNodes("item").Cast<XmlElement>().Select(i => new
                        {
                            Key = i.HasAttribute("key") ? i.GetAttribute("key") : null,
                            Fields = i.SelectNodes("field").Cast<XmlElement>().Select(f => f.InnerText).ToArray()
                        }).ToArray()
                    })
                    .GroupBy(s => s.Name.ToLower())
                    .Select(s => new GenericSection(s.SelectMany(d => d.Items.Select(i => new GenericDirective { Key = i.Key, Values = i.Fields.ToArray() })))
                    {
                        // Sections whose names differ only in case are merged, with their items
                        // concatenated in document order under the first occurrence's name; e.g.
                        // [Version] and [version] become one section.
                        Name = s.First().Name
                    })
                    .ToList();

            return new Inf(sections);
        }
        /// <summary>
        /// Searches all subdirectories; GetFiles itself throws if the directory does not exist.
        /// </summary>
        public static IEnumerable<string> GetInfFilePathsFromDirectory(string directory)
        {
            if (directory == null)
            {
                throw new ArgumentNullException("directory");
            }

            // The extension check keeps only paths whose extension is exactly .inf, which the
            // wildcard pattern alone does not guarantee, and AutoRun.inf is excluded by name in
            // any folder.
            var files = Directory
                .GetFiles(directory, "*.inf", SearchOption.AllDirectories)
                .Where(p => String.Equals(Path.GetExtension(p), ".inf", StringComparison.OrdinalIgnoreCase))
                .Where(p => !String.Equals(Path.GetFileName(p), "AutoRun.inf", StringComparison.OrdinalIgnoreCase));

            return files;
        }
    }
}
