/*
 * Holds one CatalogFile entry's file name and its OS decoration.
 */
namespace Microsoft.UniversalStore.HardwareWorkflow.InfReader
{
    public class CatalogFile
    {
        public string FileName { get; internal set; }

        public string OsDecoration { get; internal set; }
    }
}
