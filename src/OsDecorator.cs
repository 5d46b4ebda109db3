/*
 * Parses the decorator suffix of an INF models section, narrows the known OS list to the systems
 * it targets, and ranks it with one Score. Architecture, major and minor version, build number and
 * product type each filter the set and add to a specificity count. GetScore tells a caller whether
 * an OS is covered, and a lower Score means fewer matching systems or a more specific decorator.
 * The static helpers format an OS back into a short architecture.version string.
 */
namespace Microsoft.UniversalStore.HardwareWorkflow.InfReader
{
    using Microsoft.MarketplaceServices.Ingestion.HardwareDomainData;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>   Represents an Operation System decorator.</summary>
    /// <see cref="InfLoader.OperatingSystemToDecoratorMappings"/>
    public class OsDecorator
    {
        public OsDecorator(string name, string decorator)
        {
            const string Nt = "nt";

            // Represents the calculated score. The higher the number the better.
            // This number goes up as we find a proper match for the Architecture, MajorVersion, MinorVersion, BuildNumber or ProductType
            var score = 0;

            // The name must prefix the decorator, ignoring case, because only the remainder is
            // parsed.
            if (!decorator.StartsWith(name, StringComparison.OrdinalIgnoreCase))
            {
                throw new InfLoadException("The name does not match the decorator.");
            }

            // For example, name "Models" and decorator "Models.NTamd64.10.0" leave
            // ".ntamd64.10.0", which splits into "", "ntamd64", "10", "0". Index 0 holds whatever
            // precedes the first dot.
            var decoratorArray = decorator.Substring(name.Length).ToLower().Split('.');
            var architectureString = string.Empty;
            // A remainder with no dot has no architecture part and takes the empty case.
            if (decoratorArray.Count() > 1)
            {
                architectureString = decoratorArray[1];
            }

            OperatingSystems = new HashSet<OS>(global::Microsoft.MarketplaceServices.Ingestion.HardwareDomainData.OperatingSystems.OSList);

            // Both bare "nt" and "ntx86" map to Architecture.None, but they outrank an undecorated
            // section, so the more explicit form wins among those sections.
            switch (architectureString.ToLower())
            {
                case "":
                    Architecture = Architecture.None;
                    score = 0;
                    break;

                case Nt:
                    Architecture = Architecture.None;
                    score = 1;
                    break;

                case Nt + "x86":
                    Architecture = Architecture.None;
                    score = 2;
                    break;
                    
                case Nt + "amd64":
                    Architecture = Architecture.amd64;
                    break;

                case Nt + "ia64":
                    Architecture = Architecture.ia64;
                    break;

                case Nt + "arm":
                    Architecture = Architecture.arm;
                    break;

                case Nt + "arm64":
                    Architecture = Architecture.arm64;
                    break;

                default:
                    throw new InfLoadException("Invalid architecture in models section decorator specified: " + architectureString);
            }

            // Keeps only systems whose architecture equals the parsed one.
            OperatingSystems.RemoveWhere(o => o.Architecture != Architecture);

            int buildNumber = 0;

            // The version parts nest: the minor part is read only after the major, and the build
            // at index 6 only after the minor.
            if (decoratorArray.Count() > 2 && !string.IsNullOrWhiteSpace(decoratorArray[2]))
            {
                var majorVersion = int.Parse(decoratorArray[2]);

                score += 10;
                
                // A major version alone keeps every OS whose major is not below it, so 10 keeps
                // 10.x and higher.
                OperatingSystems.RemoveWhere(o => o.Version.Major < majorVersion);

                if (decoratorArray.Count() > 3 && !string.IsNullOrWhiteSpace(decoratorArray[3]))
                {
                    var minorVersion = int.Parse(decoratorArray[3]);

                    score += 10;
                    
                    OperatingSystems.RemoveWhere(o => o.Version < new Version(majorVersion, minorVersion));

                    if (decoratorArray.Count() > 6)
                    {
                        // Index 6 has no blank check, so whenever it is present it must parse as
                        // an integer.
                        buildNumber = int.Parse(decoratorArray[6]);

                        score += 10;

                        OperatingSystems.RemoveWhere(o => o.Version < new Version(majorVersion, minorVersion, buildNumber));
                    }
                }
            }

            // Product type at index 4 applies whether or not version parts exist. For example,
            // "0x1" becomes "1", which Enum.Parse accepts as a member's numeric value.
            if (decoratorArray.Count() > 4 && !string.IsNullOrWhiteSpace(decoratorArray[4]))
            {
                var productTypeString = decoratorArray[4];

                if (productTypeString.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                {
                    productTypeString = productTypeString.Substring(2);
                }
                else if (productTypeString.StartsWith("x", StringComparison.OrdinalIgnoreCase))
                {
                    productTypeString = productTypeString.Substring(1);
                }

                var productLine = (ProductLine)Enum.Parse(typeof(ProductLine), productTypeString);

                score += 10;

                OperatingSystems.RemoveWhere(o => o.ProductLine != productLine);
            }

            // Store the final score.
            // At this point, the smaller the OperationSystems count, the better.
            // The bigger the OperationSystems count, the score is too large and won't be representative.
            // To address this issue, we calculate the score based on the size of OperationSystems and select the inverse.
            Score = (OperatingSystems.Count * 100L - score) * int.MaxValue - buildNumber;
        }

        internal Architecture Architecture { get; private set; }

        private HashSet<OS> OperatingSystems { get; set; }

        public long Score { get; private set; }

        public static string GetShortOperatingSystemDecorator(OS operatingSystem)
        {
            // For example, amd64 with version 10.0 gives "amd64.10.0".
            return GetArchitectureWithoutPlatformPrefix(operatingSystem.Architecture) + "." + operatingSystem.Version;
        }

        public static string GetArchitectureWithoutPlatformPrefix(Architecture architecture)
        {
            var architectureString = string.Empty;
            switch (architecture)
            {
                // Specially handle None. This is used when generic endpoint is specified: Ex. [ManufacturerName.NTx86]
                case Architecture.None:
                    architectureString = "x86";
                    break;

                case Architecture.amd64:
                    architectureString = "amd64";
                    break;

                case Architecture.ia64:
                    architectureString = "ia64";
                    break;

                case Architecture.arm:
                    architectureString = "arm";
                    break;

                case Architecture.arm64:
                    architectureString = "arm64";
                    break;
            }

            // Architectures outside these cases produce an empty string.
            return architectureString;
        }

        internal long? GetScore(OS operatingSystem)
        {
            // Null means the OS is not targeted. Every covered OS receives the same decorator-wide
            // Score.
            return OperatingSystems.Contains(operatingSystem) ? Score : (long?)null;
        }
    }
}
