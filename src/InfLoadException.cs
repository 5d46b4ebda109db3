/*
 * Signals that an inf file could not be loaded; the protected constructor lets this serializable
 * exception be rebuilt from serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace Microsoft.UniversalStore.HardwareWorkflow.InfReader
{
    [Serializable]
    public class InfLoadException : Exception
    {
        public InfLoadException() { }
        public InfLoadException(string message) : base(message) { }
        public InfLoadException(string message, Exception inner) : base(message, inner) { }
        protected InfLoadException(
          SerializationInfo info,
          StreamingContext context)
            : base(info, context) { }
    }
}
