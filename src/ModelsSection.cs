using System.Collections.Generic;
using System.Linq;

namespace Microsoft.UniversalStore.HardwareWorkflow.InfReader
{
    /// <summary>
    /// Represents a models section of a manufacturer, with its OS decoration and its devices.
    /// </summary>
    public class ModelsSection
    {
        internal ModelsSection(ManufacturerIdentifier manufacturerIdentifier, GenericSection genericSection)
        {
            OsDecorator = new OsDecorator(manufacturerIdentifier.ModelsSectionName, genericSection.Name);
            // Devices read OsDecorator, so they are built once it is set.
            Devices = genericSection.Select(d => new Device(d, this)).ToArray();
        }

        public OsDecorator OsDecorator { get; private set; }

        public IEnumerable<Device> Devices { get; private set; }
    }
}
