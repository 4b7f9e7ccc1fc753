using System.Collections.Generic;
using InstInterface.Requirements;

namespace InstInterface
{
    /// <summary>
    /// An installation instruction for one product. The host finds it by reflection and creates it
    /// with its parameterless constructor; DoActions and RollbackActions run on threads of their own.
    /// </summary>
    public interface IProductInstallInstruction
    {
        ProductDescription ProductDescription { get; }

        ProductInstructionStatusEnum Status { get; set; }

        IProductInstallInstructionProcessor InstructionProcessor { get; set; }

        /// <summary>
        /// The installed product that an update replaces.
        /// </summary>
        ProductDescription UpdatedProduct { get; set; }

        bool OnlyUpdateOldVersion { get; }

        bool UninstallIsDeleteFromProgramFiles { set; }

        bool UninstallIsDeleteFromAppData { set; }

        string OldExternalAssembliesPath { set; }

        string SaleId { set; }

        List<ILicense> Licenses { get; }

        List<ShortcutItem> ProductShortcuts { get; }

        string GetCustomParam(string name);

        void AddCustomParam(string name, string value);

        IEnumerable<ProductRequirement> GetRequirements();

        RunAfterProcess GetRunAfterProcess();

        /// <summary>
        /// Installs, updates or uninstalls, and ends with InstallProcessDone, or with
        /// InstallProcessError on error or abort.
        /// </summary>
        void DoActions();

        /// <summary>
        /// Undoes what DoActions did, then ends with InstallProcessDone(false).
        /// </summary>
        void RollbackActions();
    }

    /// <summary>
    /// The host side of an installation, which the instruction reports to.
    /// </summary>
    public interface IProductInstallInstructionProcessor
    {
        /// <summary>
        /// The folder chosen for the installation.
        /// </summary>
        string InstallPath { get; set; }

        /// <summary>
        /// The folder of the installed product, found in the registry.
        /// </summary>
        string ChosenPath { get; set; }

        bool IsAbortedByUser { get; set; }

        void ReportProgress(string operationName, int progressState, bool writeToLog = true);

        void InstallProcessError(string errorTitle, string errorMessage);

        void InstallProcessDone(bool isSuccess);
    }

    /// <summary>
    /// A licence for the product, saved with the installed files.
    /// </summary>
    public interface ILicense
    {
        byte[] Data { get; }
    }

    /// <summary>
    /// The program started when the user closes the success page.
    /// </summary>
    public class RunAfterProcess
    {
        public string Path { get; set; }
    }
}
