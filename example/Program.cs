/*
 * Takes a folder and a short OS decorator from the command line. For each INF file in the folder
 * it prints the version facts, catalog files and manufacturers, then the devices of the models
 * section that best fits the chosen system. Last it validates the whole folder and prints the
 * verdict and its notes. A missing or unknown OS gives the usage text and exit code 1. A file that
 * fails to load is reported, and the loop goes on to the next file.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.MarketplaceServices.Ingestion.HardwareDomainData;
using Microsoft.UniversalStore.HardwareWorkflow.InfReader;

namespace InfReader.Example
{
    /// <summary>
    /// Reads the INF files of a folder for one Windows system, then validates the folder.
    /// </summary>
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            // The system is the first known one whose short decorator equals the second argument
            // exactly, e.g. "amd64.10.0.19041". With fewer than two arguments the lookup is
            // skipped and the usage path is taken.
            var operatingSystem = args.Length < 2
                ? null
                : OperatingSystems.OSList.FirstOrDefault(o => OsDecorator.GetShortOperatingSystemDecorator(o) == args[1]);
            if (operatingSystem == null)
            {
                Console.WriteLine("Usage: dotnet run --project example -- FOLDER OS, where OS is for example amd64.10.0.19041");
                return 1;
            }

            foreach (var path in Inf.GetInfFilePathsFromDirectory(args[0]))
            {
                Console.WriteLine(path);
                try
                {
                    // Load failures surface as InfLoadException and are caught per file, so one
                    // broken file still lets the rest be listed.
                    var inf = Inf.Load(path);
                    Console.WriteLine("  Provider: " + inf.Provider + ", Class: " + inf.Class);
                    Console.WriteLine("  DriverVer: " + inf.DriverVer.Date.ToShortDateString() + ", " + inf.DriverVer.Version);
                    foreach (var catalogFile in inf.CatalogFiles)
                    {
                        Console.WriteLine("  Catalog file: " + catalogFile.FileName + " " + catalogFile.OsDecoration);
                    }

                    foreach (var manufacturer in inf.ManufacturerIdentifiers)
                    {
                        Console.WriteLine("  Manufacturer: " + manufacturer.Name + ": " + String.Join(", ", manufacturer.ModelsSectionNames));
                    }

                    // Null when none of the manufacturer's decorations fits the system; such a
                    // file gets a note instead of a device list.
                    var modelsSection = inf.GetMostRelevantModelsSection(operatingSystem);
                    if (modelsSection == null)
                    {
                        Console.WriteLine("  No models section fits " + args[1]);
                        continue;
                    }

                    foreach (var device in modelsSection.Devices)
                    {
                        // InstallSection can be null; the null-conditional then yields null, and
                        // string concatenation prints nothing after "feature score".
                        Console.WriteLine("  Device: " + device.DeviceDescription + ", " + device.HardwareId + ", feature score " + device.InstallSection?.FeatureScore);
                    }
                }
                catch (InfLoadException ex)
                {
                    // The inner exception carries the cause, e.g. a ParsingException with its
                    // line; it may be absent, so its message is read null-safely.
                    Console.WriteLine("  " + ex.Message + ": " + ex.InnerException?.Message);
                }
            }

            // Validation is a separate pass over the same folder. Item1 is the overall verdict and
            // Item2 the per-file notes.
            var result = await new InfValidator(false).ValidateAsync(args[0]);
            Console.WriteLine("Valid: " + result.Item1);
            foreach (var note in result.Item2)
            {
                Console.WriteLine("  " + note);
            }

            // The exit code reports only usage errors; an invalid folder still returns 0 and shows
            // its verdict only in the output.
            return 0;
        }
    }
}
