/*
 * Runs every ValidationAttribute found on the object's public properties and collects the messages
 * of those that fail.
 */
using System.Collections.Generic;
using System.Reflection;

namespace WiGigDockFlashBurner
{
    public static class Validator
    {
        public static List<string> Validate<T>(T args) where T : class, new()
        {
            var validationErrors = new List<string>();

            // DeclaredOnly skips properties inherited from base classes, and the runtime type is
            // used rather than T.
            var properties = args.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);

            foreach (var property in properties)
            {
                // A property may carry several different validation attributes, and each failing
                // one adds its own message.
                foreach (ValidationAttribute validationAttribute in property.GetCustomAttributes(typeof(ValidationAttribute), true))
                {
                    if (!validationAttribute.Validate(property.GetValue(args, null)))
                    {
                        validationErrors.Add(validationAttribute.ValidationErrorMessage);
                    }
                }
            }

            return validationErrors;
        }
    }
}
