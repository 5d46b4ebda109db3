using System;
using System.Linq;

namespace Microsoft.UniversalStore.HardwareWorkflow.InfReader
{
    /// <summary>
    /// Represents a directive in an inf file
    /// 
    /// Key=Value
    /// </summary>
    public class GenericDirective
    {
        private string _key = String.Empty;
        private string[] _values = new string[] { };

        internal GenericSection Section { get; set; }

        /// <summary>
        /// Localized key that represents a variable
        /// 
        ///  'Key'
        /// </summary>
        public string Key
        {
            // Resolved through the owning Inf on every read, so Section and its Inf must be set
            // before Key is read.
            get { return Section.Inf.ResolveString(_key); }
            internal set { _key = value; }
        }

        /// <summary>
        /// Orignal key that represents a variable
        /// 
        /// 'Key'
        /// </summary>
        public string OriginalKey
        {
            get { return _key; }
        }

        /// <summary>
        /// Localized string value of the comma separated values
        /// 
        /// Value = 'Values';
        /// </summary>
        public string Value
        {
            get { return String.Join(",", Values); }
        }

        /// <summary>
        /// Original string value of the comma separated values
        /// 
        /// Value = 'Values';
        /// </summary>
        public string OriginalValue
        {
            get { return String.Join(",", OriginalValues); }
        }

        /// <summary>
        /// Localized comma separated values
        /// 
        /// 'Values','Value0','Value1'
        /// </summary>
        public string[] Values
        {
            // Each value is resolved separately on every read, producing a new array each time;
            // OriginalValues returns the stored array itself.
            get { return _values.Select(v => Section.Inf.ResolveString(v)).ToArray(); }
            internal set { _values = value; }
        }

        /// <summary>
        /// Original comma separated values
        /// 
        /// 'Values','Value0','Value1'
        /// </summary>
        public string[] OriginalValues
        {
            get { return _values; }
        }

        public override string ToString()
        {
            // Uses the resolved key and values, and so depends on the owning Inf as well.
            return Key != null ? $"{Key}={Value}" : Value;
        }
    }
}
