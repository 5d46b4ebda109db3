using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.UniversalStore.HardwareWorkflow.InfReader
{
    /// <summary>
    /// Represents a section of an inf file: the directives under one [Name] header.
    /// </summary>
    public class GenericSection : List<GenericDirective>
    {
        private string _name = String.Empty;

        public GenericSection(IEnumerable<GenericDirective> directives)
            : base(directives)
        {
            // Directives resolve their key and values through their section's Inf.
            ForEach(d => d.Section = this);
        }

        public Inf Inf { get; internal set; }

        /// <summary>
        /// Localized section name
        /// </summary>
        public string Name
        {
            get { return Inf.ResolveString(_name); }
            internal set { _name = value; }
        }

        /// <summary>
        /// Original section name, as written
        /// </summary>
        public string OriginalName
        {
            get { return _name; }
        }

        /// <summary>
        /// The original name split on '.', e.g. "Models.NTamd64" gives "Models" and "NTamd64".
        /// </summary>
        public string[] NameParts
        {
            get { return OriginalName.Split('.'); }
        }

        /// <summary>
        /// The first directive whose original key matches, ignoring case; null when there is none.
        /// </summary>
        public GenericDirective GetDirective(string key)
        {
            return this.FirstOrDefault(d => String.Equals(d.OriginalKey, key, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The localized value of the directive with the given key; null when there is none.
        /// </summary>
        public string this[string key]
        {
            get
            {
                var directive = GetDirective(key);
                return directive != null ? directive.Value : null;
            }
        }
    }
}
