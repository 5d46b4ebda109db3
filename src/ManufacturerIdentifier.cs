/*
 * Wraps one directive from the manufacturer section. From the directive's key and values it
 * derives the manufacturer name, its models section name, and every OS-decorated variant of that
 * section name.
 */
namespace Microsoft.UniversalStore.HardwareWorkflow.InfReader
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>   Represents a name-value pair directive in the %Manufacturer% section of an INF file.</summary>
    /// <see cref="InfLoader.Manufacturers"/>
    public class ManufacturerIdentifier
    {
        private readonly GenericDirective _manufacturerIdentifier;

        internal ManufacturerIdentifier(GenericDirective directive)
        {
            if (directive == null)
            {
                throw new System.ArgumentNullException("directive");
            }

            _manufacturerIdentifier = directive;
        }

        public string Name
        {
            get
            {
                // A directive without a key is a bare value, and that value then serves as both
                // name and models section name.
                return _manufacturerIdentifier.Key ?? _manufacturerIdentifier.Value;
            }
        }

        public string ModelsSectionName
        {
            get
            {
                // With a key, the first value names the models section, and any later values are
                // target OS decorations.
                return _manufacturerIdentifier.Key == null ? _manufacturerIdentifier.Value : _manufacturerIdentifier.Values.FirstOrDefault();
            }
        }

        public IEnumerable<string> ModelsSectionNames
        {
            get
            {
                yield return ModelsSectionName;
                foreach (var targetOsVersion in TargetOsVersions)
                {
                    // For example, values "Models" and "NTamd64" yield "Models" and then
                    // "Models.NTamd64".
                    yield return string.Join(".", this.ModelsSectionName, targetOsVersion);
                }
            }
        }

        public IEnumerable<string> TargetOsVersions
        {
            get
            {
                return _manufacturerIdentifier.Values.Skip(1);
            }
        }
    }
}
