/*
 * Gathers the requirements of the chosen products into one shared list, signals when that is done,
 * and restarts the machine when a requirement asks for it. Callers set Soft and NoAddSoftware,
 * subscribe to Defined, then call Define. Each new requirement is configured and defined once, and
 * collection can stop early. A needed reboot writes a registry flag, enables the shutdown
 * privilege, requests a restart and ends the process.
 */
using System;
using System.Runtime.InteropServices;
using InstInterface;
using InstInterface.Requirements;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Linq;

namespace InstHostWpf.Services
{
    internal class RequirementService
    {
        private static RequirementService instance;
        public List<ProductRequirement> Requirements { get; } = new List<ProductRequirement>();
        /// <summary>
        /// Callback raised once collection ends and before any reboot starts; it may be null.
        /// </summary>
        public Action Defined;

        private RequirementService() { }

        [DllImport("advapi32.dll", EntryPoint = "InitiateSystemShutdownEx")]
        private static extern int InitiateSystemShutdown(string lpMachineName, string lpMessage, int dwTimeout,
                   bool bForceAppsClosed, bool bRebootAfterShutdown, uint dwReason);

        // Planned, for an application's installation (SHTDN_REASON_FLAG_PLANNED | MAJOR_APPLICATION | MINOR_INSTALLATION).
        private const uint ShutdownReasonInstallation = 0x80000000 | 0x00040000 | 0x00000002;

        public bool NoAddSoftware { get; set; }
        public List<IProductInstallInstruction> Soft { get; set; }

        public bool ContainsMissing
        {
            get
            {
                // True when any collected requirement is unavailable. An empty list gives false.
                return Requirements.Select(req => req.IsAvailable).Contains(false);
            }
        }

        public bool NeedReboot { get; set; }

        public static RequirementService GetInstance()
        {
            return instance ?? (instance = new RequirementService());
        }

        public void Define()
        {
            DefineRequirements();
        }

        void DefineRequirements()
        {
            // The list is rebuilt from Soft on each call. Soft must be set first, because it is
            // iterated.
            if (Soft != null) Requirements.Clear();
            bool stopFlag = false;
            foreach (var product in Soft)
            {
                if (stopFlag) break;
                foreach (var requirement in product.GetRequirements())
                {
                    // Duplicates across products are skipped through List.Contains, which relies
                    // on the requirement type's equality. A duplicate is neither defined again nor
                    // added.
                    if (!Requirements.Contains(requirement))
                    {
                        requirement.NoAddSoftware = NoAddSoftware;
                        requirement.Define();
                        Requirements.Add(requirement);
                        // A requirement with BreakProccess is added and then ends both loops, so
                        // later requirements and products are left out.
                        if (requirement.BreakProccess)
                        {
                            stopFlag = true;
                            break;
                        }
                    }
                }
            }
            foreach (var requirement in Requirements)
            {
                // NeedReboot is only ever set to true here. A true assigned earlier through the
                // setter also triggers the restart.
                if (requirement.NeedReboot)
                {
                    NeedReboot = true;
                    break;
                }
            }
            // Defined runs before the reboot branch, so subscribers see the final list even when
            // the process is about to exit.
            DefinedCall();
            if (NeedReboot)
            {
                NeedRebootToRegistry();
                SetPriv();
                // The restart is requested with a 10-second timeout and without forcing
                // applications closed. The process exits right after the call, whatever the call
                // returns.
                InitiateSystemShutdown(null, null, 10, false, true, ShutdownReasonInstallation);
                Environment.Exit(0);
            }
        }

        void DefinedCall()
        {
            if (Defined != null) Defined();
        }

        #region restart

        /// <summary>
        /// Store the information in Registry to indicate that reboot is needed.
        /// </summary>
        private void NeedRebootToRegistry()
        {
            try
            {
                RegistryKey reSwKey = Registry.CurrentUser.OpenSubKey(@"Software", true);
                if (reSwKey != null)
                {
                    // Opens the flag key for writing, or creates it. The current local time is
                    // then stored under NeedReboot as the 64-bit value from DateTime.ToBinary.
                    RegistryKey reSwRbKey = reSwKey.GetSubKeyNames().Contains("ZalbeTroRebootFlag")
                                               ? reSwKey.OpenSubKey("ZalbeTroRebootFlag", true)
                                               : reSwKey.CreateSubKey("ZalbeTroRebootFlag");
                    if (reSwRbKey != null)
                    {
                        reSwRbKey.SetValue("NeedReboot", DateTime.Now.ToBinary());
                        reSwRbKey.Close();
                    }
                    reSwKey.Close();
                }
            }
            catch (Exception ex)
            {
                Logger.Write("Exception in NeedRebootToRegistry: " + ex, ex);
            }
        }


        #region Privilege shutdown

        /// <summary>
        /// Matches the Win32 TOKEN_PRIVILEGES layout for one privilege: a count, the 64-bit LUID
        /// and its attributes, packed with no padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct TokPriv1Luid
        {
            public int Count;
            public long Luid;
            public int Attr;
        }

        internal const int SE_PRIVILEGE_ENABLED = 0x00000002;
        internal const int TOKEN_QUERY = 0x00000008;
        internal const int TOKEN_ADJUST_PRIVILEGES = 0x00000020;
        internal const string SE_SHUTDOWN_NAME = "SeShutdownPrivilege";


        [DllImport("kernel32.dll", ExactSpelling = true)]
        internal static extern IntPtr GetCurrentProcess();

        [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
        internal static extern bool OpenProcessToken(IntPtr h, int acc, ref IntPtr phtok);

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool LookupPrivilegeValue(string host, string name, ref long pluid);

        [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
        internal static extern bool AdjustTokenPrivileges(IntPtr htok, bool disall, ref TokPriv1Luid newst,
                            int len, IntPtr prev, IntPtr relen);


        /// <summary>
        /// Adjust this process privilege(from config "Shutdown the computer")
        /// </summary>
        private void SetPriv()
        {
            try
            {
                IntPtr htok = IntPtr.Zero;
                // InitiateSystemShutdownEx needs SeShutdownPrivilege enabled in the caller's
                // token. So the token is opened for adjust and query, the privilege's LUID is
                // looked up, and the single entry is switched on.
                if (OpenProcessToken(GetCurrentProcess(), TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, ref htok))
                {
                    TokPriv1Luid tokpriv1Luid;
                    tokpriv1Luid.Count = 1;
                    tokpriv1Luid.Attr = SE_PRIVILEGE_ENABLED;
                    tokpriv1Luid.Luid = 0;
                    LookupPrivilegeValue(null, SE_SHUTDOWN_NAME, ref tokpriv1Luid.Luid);
                    AdjustTokenPrivileges(htok, false, ref tokpriv1Luid, 0, IntPtr.Zero, IntPtr.Zero);
                }
            }
            catch (Exception ex)
            {
                Logger.Write("Exception in SetPriv: " + ex, ex);
            }
        }

        #endregion
        #endregion
    }
}
