/*
 * Holds the command-line options that the parser fills from the process arguments. MainHandler
 * reads them to pick the package, slot, password and reset flag, and Validator checks the package
 * path.
 */
using CommandLine;

namespace WiGigDockFlashBurner
{
    class ArgumentsInfo
    {
        [FileExistValidation(ValidationErrorMessage = "Dock package file does not exist.")]
        [Option("package", Required = true, HelpText = "Dock package file to burn.")]
        public string PackageFile { get; set; }

        [Option("factory", Required = false, HelpText = "Optional. Burn to factory slot. If not specified - current slot is selected.")]
        public bool IsFactorySlot { get; set; }

        /// <summary>
        /// Stays null when the option is absent, and MainHandler then sends an empty password with
        /// length zero.
        /// </summary>
        [Option("password", Required = false, HelpText = "Optional. Dock password. If not specified - empty password is provided.")]
        public string DockPassword { get; set; }

        [Option("reset", Required = false, HelpText = "Optional. Is reset needed when burn is done. If not specified - no reset is needed.")]
        public bool IsResetNeeded { get; set; }
    }
}
