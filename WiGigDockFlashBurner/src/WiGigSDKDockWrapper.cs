/*
 * Extends the SDK wrapper with the native calls a dock firmware upgrade needs: reading the dock
 * MAC address, opening and closing a dock management session, starting the upgrade and subscribing
 * to its status reports. The session handle is stored in the instance, so
 * InitDockManagementSession must run before UpgradeFwPackage and FiniDockManagementSession use it.
 * Status reports from native code arrive in CallToChanges, which records the last status and
 * forwards progress, a status name and a done flag to the caller's callback. The session, upgrade
 * and MAC methods record failures through SetLastError and return false.
 */
using System;
using System.Runtime.InteropServices;
using WiGigSDKWPFWrapper;

namespace WiGigDockFlashBurner
{
    /// <summary>
    /// Mirrors the native status codes as uint. Progress states count up from 0, and every error
    /// state has the top bit set.
    /// </summary>
    public enum eDockUpgradeStatus : uint
    {
        DOCK_UPGRADE_STATUS_NOT_STARTED_FROM_LAST_POWER_UP = 0,/* Default state                        */
        DOCK_UPGRADE_STATUS_STARTED,                            /* Got command, about to initiate copy  */
        DOCK_UPGRADE_STATUS_FILE_TRANSFER,                      /* Gradually transferring pre readed file parts from PC to Dock   */
        DOCK_UPGRADE_STATUS_VERIFICATION,                       /* Verification of the received package */
        DOCK_UPGRADE_STATUS_FLASH_PREPARE,                      /* Read protection removal              */
        DOCK_UPGRADE_STATUS_FW_BURN,                            /* Burn FW                              */
        DOCK_UPGRADE_STATUS_DB_BURN,                            /* Burn database                        */
        DOCK_UPGRADE_STATUS_OSD_BURN,                           /* Burn OSD                             */
        DOCK_UPGRADE_STATUS_ICS_UPDATE,                         /* UPdate ICS and other FW DBs          */
        DOCK_UPGRADE_STATUS_RESETING_DEVICE,                    /* Flash done, about to reset device    */

        /* Errors */
        DOCK_UPGRADE_STATUS_ERROR_UPGRADE_TIMEOUT = 0x80000000,
        /// <summary>
        /// The remaining members count up from 0x80000000, from 0x80000001 here to 0x80000005 for
        /// the count, so any error value compares greater than every progress state.
        /// </summary>
        DOCK_UPGRADE_STATUS_ERROR_FILE_TRANSFER,
        DOCK_UPGRADE_STATUS_ERROR_VERIFICATION,
        DOCK_UPGRADE_STATUS_ERROR_FLASH,
        DOCK_UPGRADE_STATUS_ERROR_BURNING,
        DOCK_UPGRADE_STATUS_COUNT
    };

    /// <summary>
    /// Reason the dock gives for refusing to start an upgrade, used only to build the failure
    /// message.
    /// </summary>
    public enum eFwUpgradeRejectReason
    {
        FW_UPGRADE_REJECTED_IT_BLOCK = 0,
        FW_UPGRADE_REJECTED_IN_PROCESS,
        FW_UPGRADE_REJECTED_SIZE_EXCEEDS_LIMIT,
        FW_UPGRADE_REJECTED_OTA_UPGRADE_TO_FACTORY_WITH_NO_EXISTING_MAIN,
        FW_UPGRADE_REJECTED_OTA_UPGRADE_TO_MAIN_WITH_NO_EXISTING_FACTORY,
        FW_UPGRADE_REJECTED_INVALID_SLOT_ID,
        FW_UPGRADE_REJECTED_COUNT
    } ;

    public enum ePasswordType
    {
        PASSWORD_TYPE_DOCK = 0,
        PASSWORD_TYPE_IT,
    };

    /// <summary>
    /// Slot the package is written to: 0 for factory, 1 for the current slot.
    /// </summary>
    public enum eFwSlotId
    {
        FW_SLOT_ID_FACTORY = 0,
        FW_SLOT_ID_CURRENT,
        FW_SLOT_ID_COUNT
    }

    public class WiGigSDKDockWrapper : WiGigSDKWPFWrapper.WiGigSDKWPFWrapper
    {
        /// <summary>
        /// Receives progress, status name and done flag, and the constructor rejects null.
        /// </summary>
        private Action<uint, string, bool> _upgradeStatusCallback;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void IndDockFWUpgradeStatusChanged(eDockUpgradeStatus upgradeStatus, uint progress);
        /// <summary>
        /// Kept in a field so the delegate handed to native code stays reachable for the wrapper's
        /// lifetime instead of being collected while the SDK can still call it.
        /// </summary>
        private IndDockFWUpgradeStatusChanged _changes;


        /// <summary>
        /// By default the file name is marshaled as an ANSI string and the bool as a 4-byte BOOL.
        /// </summary>
        [DllImport("ProductionSdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern WiGigCommon.WIGIG_STATUS IntelWiGigSdk_CmdStartDockFWUpgrade(IntPtr hWrapperHandle, IntPtr hDockManagementHandle, eFwSlotId slotId,
            string pFileName, uint fileNameLength, bool bIsResetNeeded, out eFwUpgradeRejectReason pRejectReason);

        /// <summary>
        /// Opens a session on the dock with the given MAC and password and returns its handle
        /// through the out parameter.
        /// </summary>
        [DllImport("ProductionSdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern WiGigCommon.WIGIG_STATUS IntelWiGigSdk_InitializeDockManagementSession(IntPtr hWrapperHandle,
            byte[] pDockMacAddress,
            byte[] pPassword, byte passwordLength, ePasswordType passwordType,
            out IntPtr phDockManagementHandle);

        [DllImport("ProductionSdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern WiGigCommon.WIGIG_STATUS IntelWiGigSdk_FinalizeDockManagementSession(IntPtr hWrapperHandle, IntPtr hDockManagementHandle);

        [DllImport("ProductionSdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern WiGigCommon.WIGIG_STATUS IntelWiGigSdk_SubscribeDockFWUpgradeStatus(IntPtr hWrapperHandle, IndDockFWUpgradeStatusChanged pCallback);

        [DllImport("ProductionSdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern WiGigCommon.WIGIG_STATUS IntelWiGigSdk_UnSubscribeDockFWUpgradeStatus(IntPtr hWrapperHandle);

        /// <summary>
        /// Fills the caller's buffer, whose size goes in buffLen as a byte.
        /// </summary>
        [DllImport("ProductionSdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern WiGigCommon.WIGIG_STATUS IntelWiGigSdk_ReadMacAddress(IntPtr hWrapperHandle, [Out, MarshalAs(UnmanagedType.LPArray)] byte[] pMacAddress,
                                                                                   byte buffLen);


        /// <summary>
        /// Written by InitDockManagementSession and passed to the upgrade and finalize calls.
        /// </summary>
        private IntPtr _dockManagementHandle = IntPtr.Zero;
        /// <summary>
        /// Chosen per upgrade, and decides which status CallToChanges treats as the last one.
        /// </summary>
        private bool _isResetNeeded;

        /// <summary>
        /// The last state that the dock reported for the upgrade.
        /// </summary>
        public eDockUpgradeStatus UpgradeStatus { get; private set; }

        /// <summary>
        /// The native-callable delegate is built once here, so the same instance is subscribed and
        /// kept alive.
        /// </summary>
        public WiGigSDKDockWrapper(Action<uint, string, bool> upgradeStatusCallback)
        {
            if (upgradeStatusCallback == null)
            {
                throw new ArgumentNullException("upgradeStatusCallback");
            }

            _upgradeStatusCallback = upgradeStatusCallback;
            _changes = new IndDockFWUpgradeStatusChanged(CallToChanges);
        }

        private void CallToChanges(eDockUpgradeStatus upgradeStatus, uint progress)
        {
            // The burn is done at its last state (the resetting state, or the ICS update when no
            // reset is needed) or at an error state.
            UpgradeStatus = upgradeStatus;
            // Example: with no reset, FILE_TRANSFER at 40 gives (40,
            // "DOCK_UPGRADE_STATUS_FILE_TRANSFER", false) and ICS_UPDATE gives done true. With
            // reset, ICS_UPDATE is not final and RESETING_DEVICE is.
            _upgradeStatusCallback(progress, upgradeStatus.ToString(), upgradeStatus >= eDockUpgradeStatus.DOCK_UPGRADE_STATUS_ERROR_UPGRADE_TIMEOUT ||
                upgradeStatus == (_isResetNeeded ? eDockUpgradeStatus.DOCK_UPGRADE_STATUS_RESETING_DEVICE : eDockUpgradeStatus.DOCK_UPGRADE_STATUS_ICS_UPDATE));
        }

        /// <summary>
        /// Subscribes the status delegate. If the native call throws, for example when the library
        /// cannot be loaded, it tries to unsubscribe and returns failure.
        /// </summary>
        public override WiGigCommon.WIGIG_STATUS EnableIndications()
        {
            WiGigCommon.WIGIG_STATUS dockIndSubscribeStatus = WiGigCommon.WIGIG_STATUS.WIGIG_STATUS_FAILURE;

            try
            {
                dockIndSubscribeStatus = IntelWiGigSdk_SubscribeDockFWUpgradeStatus(SDK.WrapperHandle, _changes);
            }
            catch (Exception)
            {
                DisableIndications();
            }
            return dockIndSubscribeStatus;
        }

        public override bool DisableIndications()
        {
            return IntelWiGigSdk_UnSubscribeDockFWUpgradeStatus(SDK.WrapperHandle) == WiGigCommon.WIGIG_STATUS.WIGIG_STATUS_SUCCESS;
        }

        public bool InitDockManagementSession(byte[] dockMacAddress, byte[] password, byte passwordLength, ePasswordType passwordType)
        {
            WiGigCommon.WIGIG_STATUS status = IntelWiGigSdk_InitializeDockManagementSession(SDK.WrapperHandle, dockMacAddress, password, passwordLength, passwordType, out _dockManagementHandle);
            if (status != WiGigCommon.WIGIG_STATUS.WIGIG_STATUS_SUCCESS)
            {
                SetLastError(SDKWPFWrapperStatus.GENERAL_ERROR, "Failed to init dock management session.", status);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false on failure without recording an error, and Dispose ignores the result and
        /// goes on to Fini.
        /// </summary>
        public bool FiniDockManagementSession()
        {
            return IntelWiGigSdk_FinalizeDockManagementSession(SDK.WrapperHandle, _dockManagementHandle) == WiGigCommon.WIGIG_STATUS.WIGIG_STATUS_SUCCESS;
        }

        public bool UpgradeFwPackage(eFwSlotId slotId, string fileName, uint fileNameLength, bool isResetNeeded)
        {
            eFwUpgradeRejectReason rejectReason;
            // Set before the start call so any status that arrives during it is judged against
            // this request's reset choice.
            _isResetNeeded = isResetNeeded;
            WiGigCommon.WIGIG_STATUS status = IntelWiGigSdk_CmdStartDockFWUpgrade(SDK.WrapperHandle, _dockManagementHandle, slotId, fileName, fileNameLength, isResetNeeded, out rejectReason);
            if (status != WiGigCommon.WIGIG_STATUS.WIGIG_STATUS_SUCCESS)
            {
                // The reject reason is read only here, and on success it is ignored.
                SetLastError(SDKWPFWrapperStatus.GENERAL_ERROR, "Failed to upgarde firmware package. Reason='" + rejectReason.ToString() + "'", status);

                return false;
            }

            SetLastError(SDKWPFWrapperStatus.SUCCESS, "Firmware package upgraded successfully.", status);

            return true;
        }

        public bool ReadDockMacAddress(out byte[] macAddress)
        {
            // A MAC address is six bytes. The buffer is allocated here and filled by the native
            // call, and the caller receives it even when the read fails.
            macAddress = new byte[6];
            WiGigCommon.WIGIG_STATUS status = IntelWiGigSdk_ReadMacAddress(SDK.WrapperHandle, macAddress, (byte)macAddress.Length);
            if (status != WiGigCommon.WIGIG_STATUS.WIGIG_STATUS_SUCCESS)
            {
                SetLastError(SDKWPFWrapperStatus.GENERAL_ERROR, "Failed to read dock mac address.", status);

                return false;
            }

            return true;
        }
    }
}
