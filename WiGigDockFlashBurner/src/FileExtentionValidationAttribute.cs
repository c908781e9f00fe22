/*
 * Checks that a property holds a file name whose extension matches the one given to the
 * constructor, ignoring case, and appends the reason to the error message on failure.
 */
using System;
using System.IO;

namespace WiGigDockFlashBurner
{
    public class FileExtentionValidationAttribute : ValidationAttribute
    {
        public FileExtentionValidationAttribute(string extention)
        {
            this.Extention = extention;
        }

        public string Extention { get; private set; }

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

            // Path.GetExtension keeps the leading dot, so with an extension of ".bin" the name
            // "fw.BIN" passes, while "fw" yields an empty extension and fails.
            if (!Path.GetExtension(filename).Equals(this.Extention, StringComparison.OrdinalIgnoreCase))
            {
                ValidationErrorMessage += string.Format(_originalValueMessageFormat, filename);
                return false;
            }

            return true;
        }
    }
}
