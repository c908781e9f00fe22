/*
 * Drives one burn of a dock package. Validate checks the parsed options, then Run copies the
 * package to a temporary file, opens the SDK and a dock management session, starts the upgrade and
 * blocks until the status callback signals the end. The wait event, the SDK wrapper and the
 * temporary path are fields so the callback and Dispose can reach what Run created. Dispose closes
 * the session, finalizes the SDK and deletes the copy, and skips whatever Run never reached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;

namespace WiGigDockFlashBurner
{
    class MainHandler : IDisposable
    {
        /// <summary>
        /// Set by the status callback once the burn ends. It is auto-reset, so a signal that
        /// arrives before the wait is kept until WaitOne consumes it.
        /// </summary>
        private AutoResetEvent _wait;
        private string _tempPackageFile;
        private WiGigSDKDockWrapper _sdk;
        public ArgumentsInfo Args { get; set; }
        public List<string> ValidationErrors { get; set; }
        public List<string> ExecutionErrors { get; set; }

        public MainHandler(ArgumentsInfo arguments)
        {
            Args = arguments;
            ValidationErrors = new List<string>();
        }

        public bool Validate()
        {
            // Replaces the list with the messages of every failed validation attribute, and an
            // empty list means the options are usable.
            ValidationErrors = Validator.Validate(Args);

            return ValidationErrors.Count == 0;
        }

        public void Run()
        {
            // Created before the SDK so the callback never finds it null.
            _wait = new AutoResetEvent(false);

            // The package is burned from a temporary copy that is made readable by everyone, and
            // deleted by Dispose.
            string tempPackageFile = _tempPackageFile = System.IO.Path.GetTempFileName();
            // GetTempFileName has already created an empty file, so the copy must overwrite it.
            File.Copy(Args.PackageFile, tempPackageFile, true);
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                var dInfo = new DirectoryInfo(tempPackageFile);
                var dSecurity = dInfo.GetAccessControl();
                dSecurity.AddAccessRule(new FileSystemAccessRule(
                    new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                    FileSystemRights.Read,
                    InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
                    PropagationFlags.NoPropagateInherit,
                    AccessControlType.Allow));
                dInfo.SetAccessControl(dSecurity);
            }

            // A null password gives an empty array and length 0. Otherwise the bytes are UTF-16 at
            // two per character while the length is the character count: "abc" gives 6 bytes and
            // length 3, and more than 255 characters makes Convert.ToByte throw OverflowException.
            byte passwordLength = 0;
            byte[] passwordBytes = new byte[0];
            if (Args.DockPassword != null)
            {
                passwordBytes = Encoding.Unicode.GetBytes(Args.DockPassword);
                passwordLength = Convert.ToByte(Args.DockPassword.Length);
            }
            eFwSlotId slotId = Args.IsFactorySlot ? eFwSlotId.FW_SLOT_ID_FACTORY : eFwSlotId.FW_SLOT_ID_CURRENT;

            _sdk = new WiGigSDKDockWrapper(DisplayUpgradeStatusMessage);

            if (!_sdk.Init())
            {
                throw new Exception(string.Format("SDK init has failed with error '{0}'. WIGIG status = '{1}'.", _sdk.ErrorString, _sdk.WiGigStatus));
            }

            byte[] dockMacAddress;
            if (!_sdk.ReadDockMacAddress(out dockMacAddress))
            {
                throw new Exception(string.Format("ReadDockMacAddress has failed with error '{0}'. WIGIG status = '{1}'.", _sdk.ErrorString, _sdk.WiGigStatus));
            }

            // Uses the MAC read just above, and the session handle it opens stays inside the
            // wrapper for the upgrade and for Dispose.
            if (!_sdk.InitDockManagementSession(dockMacAddress, passwordBytes, passwordLength, ePasswordType.PASSWORD_TYPE_DOCK))
            {
                throw new Exception(string.Format("InitDockManagementSession has failed with error '{0}'. WIGIG status = '{1}'.", _sdk.ErrorString, _sdk.WiGigStatus));
            }

            // The length passed is the path's character count, not the package size.
            if (!_sdk.UpgradeFwPackage(slotId, tempPackageFile, (uint)tempPackageFile.Length, Args.IsResetNeeded))
            {
                throw new Exception(string.Format("Upgrade package has failed with following error '{0}'. WIGIG status = '{1}'.", _sdk.ErrorString, _sdk.WiGigStatus));
            }

            // The upgrade command only starts the burn. Completion arrives through the callback,
            // which sets the event on the final status or on an error status.
            if (!_wait.WaitOne(new TimeSpan(0, 2, 0)))
            {
                throw new Exception("Timeout expired. Upgrade package has failed.");
            }
            // Error statuses start at 0x80000000, so this catches every error value the callback
            // reported as final.
            if (_sdk.UpgradeStatus >= eDockUpgradeStatus.DOCK_UPGRADE_STATUS_ERROR_UPGRADE_TIMEOUT)
            {
                throw new Exception(string.Format("Upgrade package has failed with status '{0}'.", _sdk.UpgradeStatus));
            }
        }

        /// <summary>
        /// Called by the wrapper for each status change. Exceptions are written out and swallowed
        /// so none reach the native callback.
        /// </summary>
        private void DisplayUpgradeStatusMessage(uint progress, string status, bool isDone)
        {
            try
            {
                Console.WriteLine("Upgrade status: '{0}' , Progress in %: '{1}'", status, progress);

                if (isDone)
                {
                    _wait.Set();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        public void Dispose()
        {
            if (_sdk != null)
            {
                _sdk.FiniDockManagementSession();

                _sdk.Fini();

                _sdk = null;
            }

            _wait?.Dispose();
            if (_tempPackageFile != null)
            {
                File.Delete(_tempPackageFile);
            }
        }
    }
}
