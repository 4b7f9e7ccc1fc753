/*
 * Serves the texts of the login and licence pages through one shared Locale object, which
 * GetInstance creates the first time it is called. Every text is a read-only property, set once
 * when that object is built.
 */
namespace InstHostWpf.Utilities
{
    /// <summary>
    /// Texts of the login and licence pages.
    /// </summary>
    public class Locale
    {
        /// <summary>
        /// The shared instance is null until the first GetInstance call.
        /// </summary>
        private static Locale instance;

        public static Locale GetInstance()
        {
            // The first call builds the instance, and each later call returns that same object.
            return instance ?? (instance = new Locale());
        }

        public string AuthorizationErrorUnknown { get; } = "Wrong login or password";
        public string AuthorizationTitle { get; } = "Sign in";
        public string BlockedIp { get; } = "Access from this address is blocked. Try again later.";
        public string Continue { get; } = "Continue";
        public string EMailText { get; } = "E-mail:";
        public string ForgotLoginPassword { get; } = "Forgot your login or password?";
        public string LicenseError { get; } = "No licence could be obtained for this product.";
        public string LicenseErrorTitle { get; } = "Licence";
        public string LoginButton { get; } = "Sign in";
        public string NoServerResponse { get; } = "The server does not answer";
        public string PasswordText { get; } = "Password:";
        /// <summary>
        /// This value is copied from Localization.CurrentUrls.Restore when the instance is built,
        /// and it stays fixed after that.
        /// </summary>
        public string PasswordTipUrl { get; } = Localization.CurrentUrls.Restore;
        public string SaleChoise { get; } = "Choose a purchase";
        public string SaleMessage { get; } = "Choose the purchase to activate on this computer:";
    }
}
