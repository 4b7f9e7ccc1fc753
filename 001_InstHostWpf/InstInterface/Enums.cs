namespace InstInterface
{
    /// <summary>
    /// The pages of the installation wizard.
    /// </summary>
    public enum PageName
    {
        Empty,
        WelcomePage,
        SoftwareInspectionPage,
        InstallPathPage,
        ExternalAssemblies,
        LoginPage,
        RegistrationPage,
        ProductsPage,
        LicensePage,
        UninstallOptions,
        InstallationPage,
        SuccessPage,
        ErrorPage
    }

    /// <summary>
    /// What the instruction does with its product. Reinstall is the default value: the inspection
    /// page sends it on to the login page.
    /// </summary>
    public enum ProductInstructionStatusEnum
    {
        Reinstall,
        Unknown,
        Install,
        Update,
        Uninstall
    }

    public enum SilentInstallationType
    {
        InstallStandAlone,
        UpdateByVersion
    }
}
