/*
 * Declares a custom exception type whose three constructors pass an optional message and inner
 * exception to Exception.
 */
using System;

namespace HNConfiguration.Model
{
    public class HNConfigurationException : Exception
    {
        public HNConfigurationException() { }
        public HNConfigurationException(string message) : base(message) { }
        public HNConfigurationException(string message, Exception inner) : base(message, inner) { }
    }
}
