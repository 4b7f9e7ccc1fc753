// STAND-IN for the vendor's user-area service (sign-in, sales, licences), which cannot be had here.
// It signs in and registers users kept in the file of UserAreaFunctions, firing each callback
// before the call returns. Sales come from UserAreaFunctions.Sales (none: unpaid); the licence
// server always refuses.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using InstGlobal.UserAuth;
using InstInterface;

namespace SupportLib
{
    public class UserOperations
    {
        private readonly UserAreaFunctions area = UserAreaFunctions.Instance;

        public Action<User, ErrCode> GetUserDone { get; set; }

        public Action<string> CreateHardwareFileDone { get; set; }

        public Action<List<SaleHardwareAccessibility>, ErrCode> GetAvailableSalesDone { get; set; }

        public Action<User, bool, ErrCode> AddDemoSaleDone { get; set; }

        public Action<License, ErrCode> GetLicensesDone { get; set; }

        public Action<string> GetProxifierLicenseKeyDone { get; set; }

        /// <summary>
        /// Checks that the users file can be read; if not, the user area counts as unreachable.
        /// </summary>
        public void Init()
        {
            try
            {
                area.FindUser(string.Empty);
                area.Error = null;
            }
            catch (Exception e)
            {
                Logger.Write("The user area cannot be reached", e);
                area.Error = ErrCode.NoServerConnection;
            }
        }

        /// <summary>
        /// Signs the user in by password, or by the password hash stored at an earlier sign-in, and
        /// fills in the user's id and hash.
        /// </summary>
        public void GetUser(User user)
        {
            area.Trace($"sign-in {user.Login}");
            string[] found = area.FindUser(user.Login);
            if (found == null)
            {
                GetUserDone?.Invoke(null, ErrCode.UserNotFound);
                return;
            }
            string hash = string.IsNullOrEmpty(user.Password) ? user.PasswordHash : UserAreaFunctions.Hash(user.Password);
            if (hash != found[2])
            {
                GetUserDone?.Invoke(null, ErrCode.WrongPassword);
                return;
            }
            user.UserId = found[1];
            user.PasswordHash = found[2];
            GetUserDone?.Invoke(user, ErrCode.None);
        }

        /// <summary>
        /// Registers a new user. Without a password one is made and put in the user's mailbox file
        /// beside the users file, as the service would mail it.
        /// </summary>
        public void RegisterDemoUser(User user, string locale)
        {
            area.Trace($"register {user.Login} ({locale})");
            if (area.FindUser(user.Login) != null)
            {
                GetUserDone?.Invoke(null, ErrCode.UserAlreadyExists);
                return;
            }
            if (string.IsNullOrEmpty(user.Password))
            {
                user.Password = Guid.NewGuid().ToString("N").Substring(0, 10);
                Directory.CreateDirectory(Path.GetDirectoryName(UserAreaFunctions.UsersFile));
                File.AppendAllText(Path.Combine(Path.GetDirectoryName(UserAreaFunctions.UsersFile), "mail.txt"),
                    $"{user.Login}: your password is {user.Password}{Environment.NewLine}");
            }
            user.UserId = Guid.NewGuid().ToString("N");
            user.PasswordHash = UserAreaFunctions.Hash(user.Password);
            area.AddUser(user.Login, user.UserId, user.PasswordHash);
            GetUserDone?.Invoke(user, ErrCode.None);
        }

        /// <summary>
        /// Demo purchases are a billing matter: none is made.
        /// </summary>
        public void AddDemoSaleForUser(User user, string locale, string typeId)
        {
            area.Trace($"demo sale of {typeId} for {user.Login}");
            AddDemoSaleDone?.Invoke(user, false, ErrCode.None);
        }

        /// <summary>
        /// Runs the hardware-id tool, which writes this computer's description into a file beside
        /// it, and hands on what it wrote.
        /// </summary>
        public void CreateHardwareFile(string hidgenExePath)
        {
            string output = Path.Combine(Path.GetDirectoryName(hidgenExePath), "hardware.txt");
            string content = null;
            try
            {
                using (var process = Process.Start(new ProcessStartInfo(hidgenExePath, "\"" + output + "\"") { UseShellExecute = false, CreateNoWindow = true }))
                {
                    process.WaitForExit();
                }
                content = File.ReadAllText(output);
            }
            catch (Exception e)
            {
                Logger.Write("The hardware-id tool failed", e);
            }
            CreateHardwareFileDone?.Invoke(content);
        }

        public void GetAvailableSales(User user, ProductDescription product, string hardwareFileContent)
        {
            area.Trace($"sales of {product.Name} for {user.Login}");
            GetAvailableSalesDone?.Invoke(area.Sales.ToList(), ErrCode.None);
        }

        /// <summary>
        /// The licence server always refuses.
        /// </summary>
        public void GetLicenses(User user, ProductDescription product, SaleHardwareAccessibility accessibility)
        {
            area.Trace($"licence of {product.Name} for sale {accessibility.Sale.Id}");
            GetLicensesDone?.Invoke(null, ErrCode.CannotActivateThisHardware);
        }

        public void GetProxifierLicenseKey(User user, SaleDescription sale)
        {
            area.Trace($"proxifier key for sale {sale?.Id}");
            GetProxifierLicenseKeyDone?.Invoke(null);
        }
    }
}
