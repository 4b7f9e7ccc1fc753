namespace InstHostWpf
{
    /// <summary>
    /// Texts of the welcome page and of its error.
    /// </summary>
    public static class UserAreaLocalization
    {
        public const string Welcome_Button_Next = "Next";
        public const string Welcome_Button_Uninstall = "Uninstall";
        /// <summary>Holds Welcome_TermLicenseLink, which the page shows as a link.</summary>
        public const string Welcome_TermLicense = "I accept the terms of the licence agreement";
        public const string Welcome_TermLicenseLink = "licence agreement";
        /// <summary>{0}: locale, {1}: version.</summary>
        public const string Welcome_Version = "Language: {0}, version {1}";
        /// <summary>{0}: the product.</summary>
        public const string Common_UI_Error_Title = "{0} cannot be installed as it is";
        public const string Common_UI_Error_Message = "Another version of the product is installed. Check this computer, then choose to install or to update.";
        public const string Common_UI_Error_Additional_Button_Name = "Check";
    }

    /// <summary>
    /// The user area's addresses.
    /// </summary>
    public static class Localization
    {
        public static Urls CurrentUrls { get; } = new Urls();

        public class Urls
        {
            public string Restore { get; } = "https://dev.vendor.example/home/remind";
        }
    }
}
