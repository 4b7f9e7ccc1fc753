using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using InstHostWpf.Forms;
using InstHostWpf.Services;
using InstHostWpf.Utilities;
using InstInterface;
using SupportLib;

namespace InstHost
{
    /// <summary>
    /// How the installer was started.
    /// </summary>
    public class AppSettings
    {
        public static AppSettings Instance { get; } = new AppSettings();

        /// <summary>
        /// Uninstall the installed product (the /uninstall switch).
        /// </summary>
        public bool Uninstall { get; set; }
    }
}

namespace InstHostWpf
{
    /// <summary>
    /// The start: reads the command line, then runs the wizard, or in reload mode renews the
    /// licence of the installed product.
    /// </summary>
    public static class EntryPoint
    {
        private static bool reloadLicense;

        /// <summary>
        /// Log every request to the user area (/trace).
        /// </summary>
        public static bool NeedTraceRequests { get; set; }

        /// <summary>
        /// Take the instructions from the inst*.dll files beside the installer (/ext).
        /// </summary>
        public static bool ExtInstallInstruction { get; set; }

        [STAThread]
        public static int Main(string[] args)
        {
            Logger.Write("Installer started: " + string.Join(" ", args));
            ReadArguments(args);
            if (InstHost.AppSettings.Instance.Uninstall && RunFromTempCopy(args))
            {
                return 0;
            }
            // A silent installation that fails ends at once, before any page or dialog waits.
            SilentInstallerService.Exit = Environment.Exit;
            var app = new Application();
            if (reloadLicense)
            {
                app.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                return ReloadLicense();
            }
            return app.Run(new InstallationWindow());
        }

        /// <summary>
        /// Switches: /uninstall, /reload, /ext, /trace, and for a silent installation /silent,
        /// /hidden, /acceptlicense, /activatehardware, /update, /path:folder, /login:name,
        /// /password:secret, /sale:id.
        /// </summary>
        internal static void ReadArguments(string[] args)
        {
            foreach (string arg in args)
            {
                string name = arg.TrimStart('/', '-');
                int colon = name.IndexOf(':');
                string value = colon > 0 ? name.Substring(colon + 1) : null;
                switch ((colon > 0 ? name.Substring(0, colon) : name).ToLowerInvariant())
                {
                    case "uninstall": InstHost.AppSettings.Instance.Uninstall = true; break;
                    case "reload": reloadLicense = true; break;
                    case "ext": ExtInstallInstruction = true; break;
                    case "trace": NeedTraceRequests = true; break;
                    case "silent": SilentInstallerService.IsSilentMode = true; break;
                    case "hidden": SilentInstallerService.IsHiddenWindow = true; break;
                    case "acceptlicense": SilentInstallerService.AcceptLicense = true; break;
                    case "activatehardware": SilentInstallerService.ActivateHardware = true; break;
                    case "update": SilentInstallerService.SilentInstallationType = SilentInstallationType.UpdateByVersion; break;
                    case "path": SilentInstallerService.InputInstallPath = value; break;
                    case "login": SilentInstallerService.InputLogin = value; break;
                    case "password": SilentInstallerService.InputPassword = value; break;
                    case "sale": SilentInstallerService.SaleID = value; break;
                    default: Logger.Write("Unknown switch: " + arg); break;
                }
            }
        }

        /// <summary>
        /// An uninstaller cannot remove the folder it runs from, so it starts a copy of itself from
        /// the temp folder and ends.
        /// </summary>
        private static bool RunFromTempCopy(string[] args)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            if (dir.StartsWith(Path.GetTempPath(), StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            string copy = Path.Combine(Path.GetTempPath(), "uninstall-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(copy);
            foreach (string file in Directory.GetFiles(dir))
            {
                File.Copy(file, Path.Combine(copy, Path.GetFileName(file)));
            }
            Process.Start(Path.Combine(copy, Path.GetFileName(typeof(EntryPoint).Assembly.Location)), string.Join(" ", args.Select(a => "\"" + a + "\"")));
            return true;
        }

        /// <summary>
        /// Signs the user of the installed product in again, then asks for the licence and saves it
        /// with the product.
        /// </summary>
        private static int ReloadLicense()
        {
            var loader = InstructionLoader.GetInstance();
            loader.LoadSoftInstructions(null);
            var description = loader.product?.ProductDescription;
            if (description == null || !Utils.CheckProductRegistration(description.Manufacturer, description.Locale, description.Name, description.Version, out ProductDescription installed, out _))
            {
                Logger.Write("Reload licence: the product is not installed", Logger.MessageStatus.Error);
                return 1;
            }
            var splash = new SplashScreen("Resources/splash.png");
            splash.Show(false);
            if (new ReloadLicenseWindow(installed, splash).ShowDialog() != true)
            {
                return 1;
            }
            var authorization = AuthorizationService.GetInstance();
            authorization.CurrentProduct = loader.product;
            authorization.GetLicense();
            if (authorization.ProductLicense?.Data != null)
            {
                File.WriteAllBytes(Path.Combine(installed.InstallDir, "license"), authorization.ProductLicense.Data);
                return 0;
            }
            MessageBox.Show(authorization.ErrorCode == ErrCode.None ? Locale.GetInstance().LicenseError : EnumSupport.GetEnumDescription(authorization.ErrorCode),
                Locale.GetInstance().LicenseErrorTitle);
            return 1;
        }
    }
}
