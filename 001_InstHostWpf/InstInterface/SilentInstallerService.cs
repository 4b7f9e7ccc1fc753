using System;
using System.Collections.Generic;

namespace InstInterface
{
    /// <summary>
    /// The inputs of a silent installation, given on the command line, and how it ends on error.
    /// </summary>
    public static class SilentInstallerService
    {
        public static bool IsSilentMode { get; set; }

        public static bool IsHiddenWindow { get; set; }

        public static bool AcceptLicense { get; set; }

        public static bool ActivateHardware { get; set; }

        public static string InputInstallPath { get; set; }

        public static string InputLogin { get; set; }

        public static string InputPassword { get; set; }

        public static string SaleID { get; set; }

        public static SilentInstallationType SilentInstallationType { get; set; }

        public static bool HasError { get; private set; }

        /// <summary>
        /// How the host ends with an exit code; the installer sets it when it starts. Without a
        /// host nothing ends, and callers go on by HasError.
        /// </summary>
        public static Action<int> Exit { get; set; }

        /// <summary>
        /// Logs the error, sets HasError and ends the installation with exit code 1: through the
        /// host's Exit, or at once whatever the host when immediately is set.
        /// </summary>
        public static void ExitWithError(string message, bool immediately)
        {
            HasError = true;
            Logger.Write("Silent installation failed: " + message, Logger.MessageStatus.Error);
            if (immediately)
            {
                Environment.Exit(1);
            }
            Exit?.Invoke(1);
        }

        /// <summary>
        /// The newest installed product older than the new version is updated; the login page comes
        /// next. With none, the installation ends with an error.
        /// </summary>
        public static ProductDescription GetUpdatedProduct(List<ProductDescription> installed, Version newVersion, out ProductInstructionStatusEnum status, out PageName nextPage)
        {
            status = ProductInstructionStatusEnum.Update;
            nextPage = PageName.LoginPage;
            ProductDescription updated = null;
            Version updatedVersion = null;
            foreach (var product in installed ?? new List<ProductDescription>())
            {
                if (Version.TryParse(product.Version?.Split('_')[0], out Version version) && version < newVersion &&
                    (updatedVersion == null || version > updatedVersion))
                {
                    updated = product;
                    updatedVersion = version;
                }
            }
            if (updated == null)
            {
                ExitWithError($"No installed version older than {newVersion} to update", false);
            }
            return updated;
        }
    }
}
