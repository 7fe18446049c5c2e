/*
 * An exception type with no added state; each constructor passes its arguments unchanged to
 * Exception.
 */
using System;

namespace DalleMex.Common{
    public class HNTypeLoadException : Exception { 
		public HNTypeLoadException()
            : base() {
        }

        public HNTypeLoadException(string message) : base(message) {
        }

        /// <summary>
        /// Keeps the causing exception available as InnerException.
        /// </summary>
        public HNTypeLoadException(string message, Exception innerException)
            : base(message, innerException) {
        }
    }
}
