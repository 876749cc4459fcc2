using System;

namespace ChromiumConcept.DataLayer.Exceptions
{
    /// <summary>
    /// A registry key of the driver could not be read or written.
    /// </summary>
    public class RegistryException : Exception
    {
        public RegistryException(string message, string keyName) : base(message)
        {
            KeyName = keyName;
        }

        /// <summary>
        /// The name of the key that failed.
        /// </summary>
        public string KeyName { get; }
    }
}
