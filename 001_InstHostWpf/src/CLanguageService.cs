/*
 * Holds the installer's own user-interface and log texts as one settable bundle. Callers read each
 * text through CLanguageService.CurrentLanguage at the moment they need it. Replacing that
 * instance changes every text that is read afterwards. Some texts are composite format strings
 * whose placeholders are described beside them.
 */
namespace InstHostWpf
{
    /// <summary>
    /// The installer's own texts and log messages.
    /// </summary>
    public static class CLanguageService
    {
        /// <summary>
        /// A static, settable property shared by the whole process. It starts with the defaults
        /// below, so it is never null unless someone assigns null.
        /// </summary>
        public static LanguageTexts CurrentLanguage { get; set; } = new LanguageTexts();
    }

    /// <summary>
    /// Every property has an English default and a public setter, so a text can be overridden one
    /// at a time.
    /// </summary>
    public class LanguageTexts
    {
        /// <summary>
        /// A prefix for log lines. Callers append the exception message, then ". ", then
        /// CurrentLocationLogMessage and the stack trace, giving for example "An error occurred:
        /// Access denied. Location: at ...".
        /// </summary>
        public string AnErrorOccuredLogMessage { get; set; } = "An error occurred: ";
        public string CancelByUserMessage { get; set; } = "Installation cancelled by the user";
        public string CreateInstructionLoaderMessage { get; set; } = "Creating the instruction loader";
        public string CreatePageControlMessage { get; set; } = "Creating the wizard pages";
        public string CurrentLocationLogMessage { get; set; } = "Location: ";
        /// <summary>
        /// The leading and trailing spaces are part of the text, so it can be placed between two
        /// other strings without adding separators.
        /// </summary>
        public string DetailsText { get; set; } = " Details: ";
        public string EAPageButtonContinueText { get; set; } = "Continue";
        public string EAPageLabelChooseSourceFolderText { get; set; } = "Choose a previous installation whose external assemblies are copied:";
        public string EAPageLabelText { get; set; } = "External assemblies";
        public string ErrorInFolderDialogLogMessage { get; set; } = "The folder dialog failed";
        /// <summary>{0}: the kind of error, {1}: the product.</summary>
        public string ErrorMessageTitle { get; set; } = "{0}: {1}";
        public string ErrorText { get; set; } = "Installation error";
        public string FatalErrorOccuredText { get; set; } = "A fatal error occurred: ";
        public string IGridInstallingText { get; set; } = "Install";
        public string IPPageButtonChooseText { get; set; } = "Browse...";
        public string IPPageButtonContinueText { get; set; } = "Continue";
        public string IPPageChooseDestinationFolderText { get; set; } = "Choose the folder to install into:";
        public string IPPageFolderDialogDescriptionText { get; set; } = "Installation folder";
        /// <summary>
        /// The installation-folder page shows this text or the next one when it rejects the chosen
        /// folder.
        /// </summary>
        public string IPPageLabelErrorTextIncorrect { get; set; } = "The path is not valid";
        public string IPPageLabelErrorTextNotEnoughMemory { get; set; } = "Not enough free space on this drive";
        public string IPPageLabelText { get; set; } = "Installation folder";
        public string InstallationCancelledText { get; set; } = "The installation was cancelled";
        public string InstallationPageInstallingWaitText { get; set; } = "Please wait while the product is installed...";
        public string InstructionLoaderErrorMessage { get; set; } = "The instruction loader failed";
        public string OpenFolderDialogLogMessage { get; set; } = "Opening the folder dialog";
        public string Page12ButtonNoText { get; set; } = "No";
        public string Page12ButtonYesText { get; set; } = "Yes";
        public string Page12LabelQuestionText { get; set; } = "Cancel the installation";
        public string Page12LabelUninstallQuestionText { get; set; } = "Cancel the uninstallation?";
        public string Page12WindowTitleText { get; set; } = "Cancel";
        public string PageControlErrorMessage { get; set; } = "The wizard pages failed";
        public string ProcessWillBeRecoveredText { get; set; } = "Uninstallation error, the product is restored";
        /// <summary>{0}: name, {1}: locale, {2}: version.</summary>
        public string ProductInfoText { get; set; } = "{0} ({1}) {2}";
        public string RecoveryProcessFailedText { get; set; } = "The rollback failed";
        public string RegisterMessage { get; set; } = "Product registered";
        public string RemovingText { get; set; } = "Removing";
        /// <summary>{0}: what is done, {1}: name, {2}: locale, {3}: version.</summary>
        public string RollingbackProductInfoText { get; set; } = "{0} {1} ({2}) {3}";
        public string RollingbackText { get; set; } = "Rolling back";
        public string SendingFeedbackMessageText { get; set; } = "Sending feedback";
        public string SkipRegistrationMessage { get; set; } = "Uninstalling: the product is not registered again";
        /// <summary>{0}: name, {1}: locale, {2}: version.</summary>
        public string UninstallProductInfoText { get; set; } = "Uninstalling {0} ({1}) {2}";
    }
}
