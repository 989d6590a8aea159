/*
 * Tracks, through one private instance, whether the ProjectWise bridge was initialized and whether
 * ProjectWise use is switched on. IsPwBeingUsed is true only when both hold. InitializeSupport
 * calls the bridge and records success or error. Reset returns to the uninitialized state, so the
 * bridge is initialized again on the next call.
 */
using Bentley.DgnPlatformNET;
using Bentley.Interop.MicroStationDGN;
using pwbridge.net;
using System;
using System.Runtime.Versioning;
using System.Windows.Forms;

namespace TitleBlock.ProjectWise {
    enum ProjectWiseSupportStatus {
        Initialized,
        Uninitialized,
        Error
    }
    public class ProjectWiseManagement {
        private bool UseProjectWise;
        private ProjectWiseSupportStatus SupportStatus                           = ProjectWiseSupportStatus.Uninitialized;

        private ProjectWiseManagement()                                          {                                                                          }
        private static ProjectWiseManagement Instance { get; set; }              = new ProjectWiseManagement();

        public static bool InitializeSupport(bool usePw) {
            // A repeat call does not reinitialize the bridge; it only updates the usage flag and
            // reports success.
            if(Instance.SupportStatus == ProjectWiseSupportStatus.Initialized)   { TitleBlock.Program.Log("ProjectWiseManagement.InitializeSupport: PW is already initialized, skipping."); Instance.UseProjectWise = usePw; return true; }
            try {
                // On failure UseProjectWise keeps its previous value, but IsPwBeingUsed still
                // returns false. An Error status is retried on the next call, because only
                // Initialized returns early.
                if (PwBridge.InitPWSupport("TITLEBLOCK", false))                 { Instance.SupportStatus = ProjectWiseSupportStatus.Initialized;   Instance.UseProjectWise = usePw; }
                else                                                             { Instance.SupportStatus = ProjectWiseSupportStatus.Error;                                      }
            }
            catch (System.Exception exception)                                   { TitleBlock.Program.LogEx(exception); Instance.SupportStatus = ProjectWiseSupportStatus.Error; }
            return Instance.SupportStatus == ProjectWiseSupportStatus.Initialized;
        }
        /// <summary>
        /// The new instance starts Uninitialized with UseProjectWise false.
        /// </summary>
        public static void Reset()                                               { ProjectWiseManagement.Instance = new ProjectWiseManagement();            }
        public static bool IsPwBeingUsed()                                       { return Instance.SupportStatus == ProjectWiseSupportStatus.Initialized && Instance.UseProjectWise; }
        public static bool IsPwInitialized()                                     { return Instance.SupportStatus == ProjectWiseSupportStatus.Initialized;    }
        /// <summary>
        /// Can be set before initialization, but it only affects IsPwBeingUsed once the status is
        /// Initialized.
        /// </summary>
        public static void TogglePwUsage(bool usePw)                             { Instance.UseProjectWise = usePw;                                           }


    }
}
