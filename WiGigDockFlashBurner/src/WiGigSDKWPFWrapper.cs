/*
 * Wraps the native production SDK's start-up and shutdown. Init opens the SDK, keeps its handle in
 * the static SDK.WrapperHandle, then calls the subclass's EnableIndications. Fini calls
 * DisableIndications, closes the SDK with that same handle and clears it. Each Init failure is
 * recorded in ErrorString and WiGigStatus, which keep the last failure until the next one
 * overwrites it.
 */
using System;
using System.Runtime.InteropServices;

namespace WiGigCommon
{
    public enum WIGIG_STATUS
    {
        WIGIG_STATUS_SUCCESS = 0,
        /// <summary>
        /// Implicitly 1. The wrapper only tests results for equality with SUCCESS, so any other
        /// returned value counts as a failure.
        /// </summary>
        WIGIG_STATUS_FAILURE
    }
}

namespace WiGigSDKWPFWrapper
{
    public enum SDKWPFWrapperStatus
    {
        SUCCESS,
        GENERAL_ERROR
    }

    /// <summary>
    /// Holds the handle of the open native SDK, shared by every wrapper call.
    /// </summary>
    public static class SDK
    {
        public static IntPtr WrapperHandle { get; set; }
    }

    public abstract class WiGigSDKWPFWrapper
    {
        [DllImport("ProductionSdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern WiGigCommon.WIGIG_STATUS IntelWiGigSdk_Initialize(out IntPtr phWrapperHandle);

        [DllImport("ProductionSdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern WiGigCommon.WIGIG_STATUS IntelWiGigSdk_Finalize(IntPtr hWrapperHandle);

        public string ErrorString { get; private set; }
        public WiGigCommon.WIGIG_STATUS WiGigStatus { get; private set; }

        public abstract WiGigCommon.WIGIG_STATUS EnableIndications();
        public abstract bool DisableIndications();

        public bool Init()
        {
            IntPtr wrapperHandle;
            WiGigCommon.WIGIG_STATUS status = IntelWiGigSdk_Initialize(out wrapperHandle);
            if (status != WiGigCommon.WIGIG_STATUS.WIGIG_STATUS_SUCCESS)
            {
                SetLastError(SDKWPFWrapperStatus.GENERAL_ERROR, "Failed to initialize SDK.", status);

                return false;
            }

            // Stored before EnableIndications so the subclass's override can reach the shared
            // handle. If enabling then fails, the handle stays stored and the SDK stays open until
            // Fini.
            SDK.WrapperHandle = wrapperHandle;

            status = EnableIndications();
            if (status != WiGigCommon.WIGIG_STATUS.WIGIG_STATUS_SUCCESS)
            {
                SetLastError(SDKWPFWrapperStatus.GENERAL_ERROR, "Failed to enable indications.", status);

                return false;
            }

            return true;
        }

        public bool Fini()
        {
            DisableIndications();
            // The result of DisableIndications is ignored, so only the finalize status decides the
            // return value. The handle is cleared whatever that status is.
            WiGigCommon.WIGIG_STATUS status = IntelWiGigSdk_Finalize(SDK.WrapperHandle);
            SDK.WrapperHandle = IntPtr.Zero;

            return status == WiGigCommon.WIGIG_STATUS.WIGIG_STATUS_SUCCESS;
        }

        protected void SetLastError(SDKWPFWrapperStatus wrapperStatus, string errorString, WiGigCommon.WIGIG_STATUS wigigStatus)
        {
            ErrorString = errorString;
            WiGigStatus = wigigStatus;
        }
    }
}
