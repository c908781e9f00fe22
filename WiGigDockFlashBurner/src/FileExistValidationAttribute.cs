/*
 * Checks that a property holds the path of an existing file, and appends the reason to the
 * attribute's error message when it does not.
 */
using System.IO;

namespace WiGigDockFlashBurner
{
    public class FileExistValidationAttribute : ValidationAttribute
    {
        public override bool Validate(object providedValue)
        {
            var filename = (string)providedValue;

            if (this.Optional && filename == null)
            {
                return true;
            }

            if (string.IsNullOrWhiteSpace(filename))
            {
                ValidationErrorMessage += " Specified value is empty.";
                return false;
            }

            // File.Exists is false for a directory path or a location the process cannot read, so
            // those fail here too.
            if (!File.Exists(filename))
            {
                ValidationErrorMessage += string.Format(_originalValueMessageFormat, filename);
                return false;
            }

            return true;
        }
    }
}
