/*
 * Parses the DriverVer directive of the Version section into a date taken from its first value and
 * a version taken from its second.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Microsoft.UniversalStore.HardwareWorkflow.InfReader
{
    public class DriverVer
    {
        private readonly DateTime _date;
        private readonly Version _version;

        internal DriverVer(GenericDirective directive)
        {
            // The date is month/day/year whatever the current culture; an unparsable date leaves
            // Date as DateTime.MinValue.
            DateTime.TryParse(directive.Values.FirstOrDefault(), CultureInfo.InvariantCulture, DateTimeStyles.None, out _date);

            // The version is the second value; a directive with a single value has none.
            var dv = directive.Values.Skip(1).FirstOrDefault();

            if (!String.IsNullOrWhiteSpace(dv))
            {
                var versionArray = dv.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);

                // Version.TryParse needs at least major and minor parts, so "10" becomes "10.0"; a
                // missing or unparsable version leaves Version null.
                if (versionArray.Length < 2)
                {
                    dv += ".0";
                }
            }

            Version.TryParse(dv, out _version);
        }

        public DateTime Date
        {
            get { return _date; }
        }

        public Version Version
        {
            get { return _version; }
        }
    }
}
