/*
 * Each text is a const, so its value is copied at compile time into every assembly that reads it,
 * and an edit reaches another assembly only when that assembly is rebuilt. Several of these texts
 * match the texts in Locale word for word, and each copy must be changed separately.
 */
namespace InstHostWpf
{
    /// <summary>
    /// Texts of the inspection, uninstall, success and reload-licence screens.
    /// </summary>
    public static class LangStrings
    {
        /// <summary>
        /// The text speaks of saved settings, and ChooseIfYouWantKeepSettings explains what leaving
        /// this option unticked means.
        /// </summary>
        public const string AppDataSave = "Remove saved settings";
        /// <summary>
        /// This is the same wording as Locale.LoginButton, but the two are independent copies.
        /// </summary>
        public const string AuthbuttonText = "Sign in";
        /// <summary>
        /// This matches Locale.BlockedIp, and an edit here does not reach that copy.
        /// </summary>
        public const string AuthentificationBlockedError = "Access from this address is blocked. Try again later.";
        /// <summary>
        /// This matches Locale.AuthorizationErrorUnknown, and an edit here does not reach that
        /// copy.
        /// </summary>
        public const string AuthentificationError = "Wrong login or password";
        public const string CheckProductLicense = "Sign in to renew the product licence";
        /// <summary>The custom parameter that asks for a repair, and its value.</summary>
        public const string Checkboxrepair = "Repair";
        public const string Checkboxrepair_Labek = "Repair the installed product";
        public const string ChooseIfYouWantKeepSettings = "Leave it unticked to keep your settings for a later installation.";
        public const string Close = "Close";
        public const string Continue = "Continue";
        public const string DeleteProgramAndSettings = "Remove the program folder";
        /// <summary>
        /// EmailHint and PasswordHint match Locale's EMailText and PasswordText, and HintRestore
        /// matches ForgotLoginPassword.
        /// </summary>
        public const string EmailHint = "E-mail:";
        public const string HintRestore = "Forgot your login or password?";
        public const string InstallationComplete = "Installation complete";
        public const string LaunchProgram = "Launch";
        public const string NoCheckSoftMessage = "Continue without the check";
        public const string PasswordHint = "Password:";
        public const string RemovingProgramAndSavedSettings = "Removes the program folder with everything in it.";
        public const string SoftInspectionMessage = "This computer lacks what the product needs";
        public const string SoftInspectionTitle = "Checking this computer...";
        public const string UninstallationComplete = "Uninstallation complete";
        public const string UninstallationComplete2 = "The product was removed from this computer.";
        public const string Wait3SecondsSuccess = "The product is ready to use.";
        public const string WhatYouWantRemove = "What do you want to remove?";
    }
}
