using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using InstInterface;
using Microsoft.Win32;

namespace Part001
{
    /// <summary>
    /// The host side of an installation as the installation page plays it: an error starts the
    /// rollback; the user may cancel at a given progress report.
    /// </summary>
    internal class Processor : IProductInstallInstructionProcessor
    {
        public IProductInstallInstruction Instruction { get; set; }
        public string InstallPath { get; set; }
        public string ChosenPath { get; set; }
        public bool IsAbortedByUser { get; set; }
        public int CancelAtReport { get; set; } = -1;
        public List<int> Progress { get; } = new List<int>();
        public string Error { get; private set; }
        public bool? Done { get; private set; }

        public void ReportProgress(string operationName, int progressState, bool writeToLog = true)
        {
            Progress.Add(progressState);
            IsAbortedByUser |= Progress.Count == CancelAtReport;
        }

        public void InstallProcessError(string errorTitle, string errorMessage)
        {
            Error = errorMessage;
            Instruction.RollbackActions();
        }

        public void InstallProcessDone(bool isSuccess)
        {
            Done = isSuccess;
        }
    }

    internal static class Host
    {
        public const string ProductKey = @"Software\CyneRex\en\CyneRex Sample";

        /// <summary>
        /// A clean registry for the built-in product and fresh services, as at a new start.
        /// </summary>
        public static void Restart()
        {
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\CyneRex", false);
            InstHost.AppSettings.Instance.Uninstall = false;
            foreach (var name in new[] { "InstructionLoader", "PathValidationService", "RequirementService", "AuthorizationService" })
            {
                typeof(InstHostWpf.EntryPoint).Assembly.GetType("InstHostWpf.Services." + name)
                    .GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }
        }

        public static string NewFolder()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "p001-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
