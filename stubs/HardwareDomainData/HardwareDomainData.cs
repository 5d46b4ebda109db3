// Stand-in for the outside HardwareDomainData package, which no registry serves: only the members
// that the INF reader calls, with a plain table of Windows releases.
namespace Microsoft.MarketplaceServices.Ingestion.HardwareDomainData
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>   The processor architecture of a system; 32-bit x86 systems carry None.</summary>
    public enum Architecture
    {
        None,
        amd64,
        ia64,
        arm,
        arm64
    }

    /// <summary>   The product type of a system, numbered as in INF decorations.</summary>
    public enum ProductLine
    {
        Workstation = 1,
        DomainController = 2,
        Server = 3
    }

    /// <summary>   One Windows release on one architecture and product line.</summary>
    public class OS
    {
        public OS(Architecture architecture, Version version, ProductLine productLine)
        {
            Architecture = architecture;
            Version = version;
            ProductLine = productLine;
        }

        public Architecture Architecture { get; private set; }

        public Version Version { get; private set; }

        public ProductLine ProductLine { get; private set; }
    }

    /// <summary>   The known systems, built once so that each is a single instance.</summary>
    public static class OperatingSystems
    {
        public static readonly IReadOnlyList<OS> OSList = new[]
        {
            Release(ProductLine.Workstation, "6.0.6000", Architecture.None, Architecture.amd64),
            Release(ProductLine.Workstation, "6.1.7600", Architecture.None, Architecture.amd64),
            Release(ProductLine.Workstation, "6.2.9200", Architecture.None, Architecture.amd64, Architecture.arm),
            Release(ProductLine.Workstation, "6.3.9600", Architecture.None, Architecture.amd64, Architecture.arm),
            Release(ProductLine.Workstation, "10.0.10240", Architecture.None, Architecture.amd64),
            Release(ProductLine.Workstation, "10.0.14393", Architecture.None, Architecture.amd64),
            Release(ProductLine.Workstation, "10.0.16299", Architecture.None, Architecture.amd64, Architecture.arm64),
            Release(ProductLine.Workstation, "10.0.17763", Architecture.None, Architecture.amd64, Architecture.arm64),
            Release(ProductLine.Workstation, "10.0.19041", Architecture.None, Architecture.amd64, Architecture.arm64),
            Release(ProductLine.Workstation, "10.0.22000", Architecture.amd64, Architecture.arm64),
            Release(ProductLine.Workstation, "10.0.22621", Architecture.amd64, Architecture.arm64),
            Release(ProductLine.Workstation, "10.0.26100", Architecture.amd64, Architecture.arm64),
            Release(ProductLine.Server, "6.0.6001", Architecture.None, Architecture.amd64, Architecture.ia64),
            Release(ProductLine.Server, "6.1.7600", Architecture.amd64, Architecture.ia64),
            Release(ProductLine.Server, "6.2.9200", Architecture.amd64),
            Release(ProductLine.Server, "6.3.9600", Architecture.amd64),
            Release(ProductLine.Server, "10.0.14393", Architecture.amd64),
            Release(ProductLine.Server, "10.0.17763", Architecture.amd64),
            Release(ProductLine.Server, "10.0.20348", Architecture.amd64),
            Release(ProductLine.Server, "10.0.26100", Architecture.amd64)
        }.SelectMany(r => r).ToList().AsReadOnly();

        private static IEnumerable<OS> Release(ProductLine productLine, string version, params Architecture[] architectures)
        {
            return architectures.Select(a => new OS(a, Version.Parse(version), productLine)).ToArray();
        }
    }
}
