/*
 * Wraps one directive of a models section as a device: its resolved key is the description, its
 * first value names the install section, and its second value, lowercased, is the hardware ID.
 */
using System.Globalization;
using System.Linq;

namespace Microsoft.UniversalStore.HardwareWorkflow.InfReader
{
    public class Device
    {
        private readonly GenericDirective _directive;

        internal Device(GenericDirective directive, ModelsSection modelsSection)
        {
            _directive = directive;

            var architecture = "nt" + OsDecorator.GetArchitectureWithoutPlatformPrefix(modelsSection.OsDecorator.Architecture);

            // Looks for the most specific install section name first; e.g. "Inst" with
            // architecture "amd64" tries "Inst.ntamd64", then "Inst.nt", then "Inst", and
            // InstallSection stays null if none of them exists.
            var installSection = _directive.Section.Inf.GetSection(InstallSectionName + "." + architecture)
                              ?? _directive.Section.Inf.GetSection(InstallSectionName + ".nt")
                              ?? _directive.Section.Inf.GetSection(InstallSectionName);

            if (installSection != null)
                InstallSection = new InstallSection(installSection);
        }

        public string DeviceDescription
        {
            get { return _directive.Key; }
        }

        public string HardwareId
        {
            get
            {
                // Null when the directive has only one value.
                return _directive.Values
                    .Skip(1)
                    .Select(h => h.ToLower(CultureInfo.InvariantCulture))
                    .FirstOrDefault();
            }
        }

        public InstallSection InstallSection { get; private set; }

        private string InstallSectionName
        {
            get { return _directive.Values.First(); }
        }
    }
}
