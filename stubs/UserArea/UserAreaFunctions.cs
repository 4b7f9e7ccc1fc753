// STAND-IN for the vendor's user-area service (sign-in, sales, licences), which cannot be had here.
// Users are kept in a file in the user's application data folder; the billing side answers unpaid:
// no sales and no purchased products, unless a test adds a sale to Sales.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using InstInterface;

namespace SupportLib
{
    public class UserAreaFunctions
    {
        public static UserAreaFunctions Instance { get; } = new UserAreaFunctions();

        /// <summary>
        /// The locale the user area answers in.
        /// </summary>
        public static class UserAreaLocalization
        {
            public static string Localization { get; set; }
        }

        /// <summary>
        /// One user a line: login, user id, password hash, separated by tabs.
        /// </summary>
        internal static string UsersFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "UserAreaStandIn", "users.txt");

        public bool NeedTraceRequests { get; set; }

        /// <summary>
        /// Set when the user area cannot be reached.
        /// </summary>
        public ErrCode? Error { get; internal set; }

        /// <summary>
        /// The purchases the billing side knows: none, unless a test adds one.
        /// </summary>
        internal List<SaleHardwareAccessibility> Sales { get; } = new List<SaleHardwareAccessibility>();

        public IEnumerable<SaleDescription> GetSalesForUser(string login, string passwordHash, string productId)
        {
            Trace($"sales of {login} for {productId}");
            return Sales.Select(s => s.Sale).ToList();
        }

        public IEnumerable<string> GetPurchasedProducts(string login, string password)
        {
            Trace($"purchased products of {login}");
            return Sales.Select(s => s.Sale.Id).ToList();
        }

        /// <summary>
        /// The login the user is registered under.
        /// </summary>
        public string ResolveUserLogin(string login, out ErrCode error)
        {
            Trace($"login {login}");
            string[] user = FindUser(login);
            error = user == null ? ErrCode.UserNotFound : ErrCode.None;
            return user?[0] ?? login;
        }

        internal static string Hash(string password)
        {
            using (var sha = SHA256.Create())
            {
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(password)).Select(b => b.ToString("x2")));
            }
        }

        internal string[] FindUser(string login)
        {
            if (!File.Exists(UsersFile))
            {
                return null;
            }
            return File.ReadAllLines(UsersFile).Select(line => line.Split('\t'))
                .FirstOrDefault(user => user.Length == 3 && string.Equals(user[0], login, StringComparison.OrdinalIgnoreCase));
        }

        internal void AddUser(string login, string userId, string passwordHash)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(UsersFile));
            File.AppendAllText(UsersFile, $"{login}\t{userId}\t{passwordHash}{Environment.NewLine}");
        }

        internal void Trace(string request)
        {
            if (NeedTraceRequests)
            {
                Logger.Write("User area request: " + request);
            }
        }
    }
}
