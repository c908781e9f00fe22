/*
 * Runs the built burner executable as a child process and checks its exit code, standard output
 * and standard error. The tests cover a missing option, package validation, burning to the current
 * slot and burning to the factory slot with a password. They also call Validator directly on a
 * class whose properties carry the MAC-address and file-extension attributes. Package files are
 * created as temporary files with fixed sizes, so each burn's expected byte count is known.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace WiGigDockFlashBurner.Tests
{
    public class BurnerTests
    {
        /// <summary>
        /// Runs the built burner as users do, under mono, with the dock stand-in's password set.
        /// </summary>
        private static (int ExitCode, string Output, string Errors) Burner(string dockPassword, params string[] args)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WiGigDockFlashBurner.exe");
            // Each argument is wrapped in double quotes, so an empty value still reaches the
            // burner as its own argument; the empty-package case relies on this.
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // The child process gets the dock password through this variable. The factory test
            // expects a burn to succeed only when --password matches it.
            info.EnvironmentVariables["PRODUCTION_SDK_DOCK_PASSWORD"] = dockPassword;
            using (var process = Process.Start(info))
            {
                // Standard error is read asynchronously while standard output is read to the end.
                // This keeps either pipe from filling up and blocking the child while the other
                // one is being drained.
                var errors = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output, errors.Result);
            }
        }

        private static string WritePackage()
        {
            var package = Path.GetTempFileName();
            // 3000 bytes, so the current-slot test can expect the burner to report "burned 3000
            // bytes".
            File.WriteAllBytes(package, new byte[3000]);
            return package;
        }

        [Fact]
        public void MissingPackagePrintsUsage()
        {
            // With no arguments at all, the command-line parser reports the missing required
            // option and prints the option help to standard error, exiting with 1.
            var result = Burner("");

            Assert.Equal(1, result.ExitCode);
            Assert.Contains("Required option 'package' is missing.", result.Errors);
            Assert.Contains("Dock package file to burn.", result.Errors);
        }

        [Fact]
        public void PackageIsValidatedBeforeBurning()
        {
            var missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bin");

            var result = Burner("", "--package", missing);

            Assert.Equal(1, result.ExitCode);
            Assert.Contains("Can't start dock burning process. Reason:", result.Output);
            Assert.Contains("Dock package file does not exist. Specified value: '" + missing + "'.", result.Output);

            // An empty package value gets its own message, "Specified value is empty.", instead of
            // quoting an empty path.
            result = Burner("", "--package", "");

            Assert.Equal(1, result.ExitCode);
            Assert.Contains("Dock package file does not exist. Specified value is empty.", result.Output);
        }

        [Fact]
        public void BurnsPackageToCurrentSlot()
        {
            var result = Burner("", "--package", WritePackage());

            Assert.Equal(0, result.ExitCode);
            Assert.Contains("Upgrade status: 'DOCK_UPGRADE_STATUS_FILE_TRANSFER' , Progress in %: '100'", result.Output);
            Assert.Contains("Upgrade status: 'DOCK_UPGRADE_STATUS_ICS_UPDATE'", result.Output);
            Assert.EndsWith("Dock burning process has finished successfully !!!" + Environment.NewLine, result.Output);
            Assert.Contains("burned 3000 bytes to the current slot, no reset.", result.Errors);

            // GetTempFileName creates a zero-length file. The file exists, so it gets through
            // validation, but the upgrade is expected to fail verification and exit with 1.
            var empty = Path.GetTempFileName();
            result = Burner("", "--package", empty);

            Assert.Equal(1, result.ExitCode);
            Assert.Contains("Upgrade package has failed with status 'DOCK_UPGRADE_STATUS_ERROR_VERIFICATION'.", result.Output);
        }

        [Fact]
        public void BurnsToFactorySlotOnlyWithTheDockPassword()
        {
            var package = WritePackage();

            var result = Burner("s3cret", "--package", package, "--factory", "--password", "s3cret", "--reset");

            Assert.Equal(0, result.ExitCode);
            Assert.Contains("Dock burning process has finished successfully !!!", result.Output);
            Assert.Contains("to the factory slot, the dock resets.", result.Errors);

            // Same package and dock password, but a mismatched --password. The session is expected
            // to fail before any upgrade progress is printed.
            result = Burner("s3cret", "--package", package, "--factory", "--password", "wrong", "--reset");

            Assert.Equal(1, result.ExitCode);
            Assert.Contains("InitDockManagementSession has failed", result.Output);
            Assert.DoesNotContain("Upgrade status:", result.Output);
        }

        /// <summary>
        /// Properties expected to pass: mixed '-' and ':' separators with mixed-case hex, null when
        /// Optional, and an upper-case ".BIN" extension. Expected to fail: five pairs, an empty
        /// string even when Optional, and a name with no extension.
        /// </summary>
        public class ValidatedValues
        {
            [MacAddressValidation(ValidationErrorMessage = "Mixed.")]
            public string MixedSeparatorsAndCase { get; set; } = "00-11:22-aA:Bb-cc";

            [MacAddressValidation(ValidationErrorMessage = "Five pairs.")]
            public string FivePairs { get; set; } = "00:11:22:AA:BB";

            [MacAddressValidation(ValidationErrorMessage = "Optional null.", Optional = true)]
            public string OptionalNull { get; set; }

            [MacAddressValidation(ValidationErrorMessage = "Optional empty.", Optional = true)]
            public string OptionalEmpty { get; set; } = "";

            [FileExtentionValidation(".bin", ValidationErrorMessage = "Upper case.")]
            public string UpperCaseExtension { get; set; } = "dock.BIN";

            [FileExtentionValidation(".bin", ValidationErrorMessage = "No extension.")]
            public string NoExtension { get; set; } = "dock";
        }

        [Fact]
        public void ValidatorAppliesTheAttributeRules()
        {
            var errors = Validator.Validate(new ValidatedValues());

            // The errors are sorted ordinally before comparing, so the assertion does not depend
            // on the order Validator visits the properties. Each message is the attribute's text
            // followed by the quoted value, or by "Specified value is empty." when the value is
            // empty.
            Assert.Equal(new[]
            {
                "Five pairs. Specified value: '00:11:22:AA:BB'.",
                "No extension. Specified value: 'dock'.",
                "Optional empty. Specified value is empty.",
            }, errors.OrderBy(e => e, StringComparer.Ordinal));
        }
    }
}
