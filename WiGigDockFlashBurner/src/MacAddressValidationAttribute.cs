/*
 * Checks that a property holds a MAC address written as six hex byte pairs, and appends the reason
 * to the error message on failure.
 */
using System.Text.RegularExpressions;

namespace WiGigDockFlashBurner
{
    public class MacAddressValidationAttribute : ValidationAttribute
    {
        public override bool Validate(object providedValue)
        {
            var macAddress = (string)providedValue;

            if (this.Optional && macAddress == null) 
            {
                return true;
            }
            
            if (string.IsNullOrWhiteSpace(macAddress))
            {
                ValidationErrorMessage += " Specified value is empty.";
                return false;
            }
            // Each separator is matched on its own, so "00:1a-2B:3c:4D:5e" passes, while
            // "001A2B3C4D5E" and a trailing separator fail.
            if (!Regex.IsMatch(macAddress, "^([0-9A-F]{2}[:-]){5}([0-9A-F]{2})$", RegexOptions.IgnoreCase))
            {
                ValidationErrorMessage += string.Format(_originalValueMessageFormat, macAddress);
                return false;
            }

            return true;
        }
    }
}
