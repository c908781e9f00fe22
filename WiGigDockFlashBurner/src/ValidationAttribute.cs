/*
 * Base for the property checks that Validator runs. Subclasses return false and append details to
 * ValidationErrorMessage.
 */
using System;

namespace WiGigDockFlashBurner
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public abstract class ValidationAttribute : Attribute
    {
        /// <summary>
        /// The leading space lets it append straight onto the configured message.
        /// </summary>
        protected static readonly string _originalValueMessageFormat = " Specified value: '{0}'.";

        public abstract bool Validate(object providedValue);
        public bool Optional { get; set; }
        public string ValidationErrorMessage { get; set; }
    }
}
