/*
 * Builds one report address from an install instruction and a user, then opens it. SetAttributes
 * parses the product name into an app name and type, picks a result code from the instruction
 * status, the local registry and the user's sales, and stores the finished string in a shared
 * static field that OpenPage later starts. SetAttributes must run first. Any exception leaves the
 * field empty, so OpenPage then does nothing.
 */
using InstInterface;
using Microsoft.Win32;
using SupportLib;
using System;
using System.Diagnostics;
using System.Linq;

namespace InstHostWpf.Services
{
    internal static class MetricService
    {
        /// <summary>
        /// Output of the last SetAttributes call. It is null before any call and empty after a
        /// failure, and OpenPage skips both.
        /// </summary>
        private static string _preparedLink;
        private static readonly string _sourceLink = "http://info.downloads.example/download-installer-complete?fn=";

        public static void SetAttributes(IProductInstallInstruction product, InstGlobal.UserAuth.User user)
        {
            string appType;
            try
            {
                InstGlobal.UserAuth.User userToAuth = user;
                string[] appData;
                string productname = product.ProductDescription.Name.ToLower();
                // The lowercased name is split on spaces. The first word is the app name, and the
                // second word, if IsValidAppType accepts it, is the app type; for example "Foo BC"
                // gives "foo" and "bc".
                appData = productname.Split(new[] {' '});
                string appName = appData[0];
                appType = appData.Length > 1 
                    ? appData[1] 
                    : null;
                if (!IsValidAppType(appType))
                    appType = string.Empty;
                bool isTrial = false;
                // A single word such as "trialdt" is cut after its first five characters. Because
                // "dt" is valid, appName becomes "trial", appType becomes "dt" and the product
                // counts as a trial.
                if (appData.Length == 1 && appName.StartsWith("trial") && appName != "trial")
                {
                    string appTypeTmp = appName.Substring(5);
                    if (IsValidAppType(appTypeTmp))
                    {
                        appName = "trial";
                        appType = appTypeTmp;
                        isTrial = true;
                    }
                }

                string appversion = product.ProductDescription.Version;
                string locale = product.ProductDescription.Locale.ToLower();
                string username = userToAuth.UserId;
                string result;

                // Update maps to upgr and Reinstall to inst. Any other status throws, and the
                // catch turns that into an empty link.
                switch (product.Status)
                {
                    case ProductInstructionStatusEnum.Update:
                        result = "upgr";
                        break;
                    case ProductInstructionStatusEnum.Reinstall:
                        result = "inst";
                        break;
                    case ProductInstructionStatusEnum.Install:
                        result = "inst";
                        // is that an empty SW?
                        if (!ExistsLocal(appName, appType))
                        {
                            // Sales lookup id: trials join name and type directly ("trialdt"),
                            // others use an underscore ("foo_bc"), and an empty type leaves the
                            // bare name. All(...) is also true when the user has no sales, so that
                            // case counts as empty too.
                            string productId = appName +
                                               (String.IsNullOrEmpty(appType) ? string.Empty : (isTrial ? appType : "_" + appType));
                            // Check empty SW by zero Harware picked Keys
                            if (UserAreaFunctions.Instance
                                .GetSalesForUser(userToAuth.Login, userToAuth.PasswordHash, productId).All(s => s.HardwareList.Count == 0))
                            {
                                // Is that BC with empty PM SW
                                if (appType == "bc")
                                {
                                    // For the bc type, the result is empty only when none of the
                                    // user's purchased product names contains the app name;
                                    // otherwise it stays inst.
                                    if (UserAreaFunctions.Instance.GetPurchasedProducts(userToAuth.Login, userToAuth.Password)
                                            .Count(pName => pName.ToLower().Contains(appName)) == 0)
                                        result = "empty";
                                }
                                else
                                {
                                    result = "empty";
                                }
                            }
                        }
                        break;
                    default:
                        throw new InvalidOperationException("MetricService.SetAttributes - incorrect enum");
                }

                // Segment order: locale (us is written as en_us), app name, _type if any,
                // _win_exe, _version, the raw locale again, a fixed segment, _result and
                // _username. For example, de, foo, bc and 1.2 produce "de_foo_bc_win_exe_1.2_de"
                // ahead of the fixed part.
                _preparedLink = 
                    _sourceLink +
                    (locale == "us" ? "en_us" : locale) +
                    "_" +
                    appName +
                    (String.IsNullOrEmpty(appType)
                        ? string.Empty
                        : "_" + appType) +

                    "_win_exe" +
                    "_" + appversion +
                    "_" + locale +
                    "_2019" +
                    "_" + result +
                    "_" + username;
            }
            catch (Exception ex)
            {
                Logger.WriteE("Metric service exception: " + ex.Message + Environment.NewLine + ex.StackTrace);
                _preparedLink = string.Empty;
            }
        }

        public static void OpenPage()
        {
            // The stored string is passed to Process.Start only when it is non-empty.
            if (!string.IsNullOrEmpty(_preparedLink))
                Process.Start(_preparedLink);
        }

        // Bring product app and type (if exists)
        // look in keys and return true if we find anything good
        private static bool ExistsLocal(string app, string appType)
        {
            // Walks three registry levels under the current user's software key: installer,
            // product and version. GetSubKeys returns an empty list for a null key, so a missing
            // root just yields false.
            foreach (RegistryKey productInstallerKey in RegistryActions.GetSubKeys(Registry.CurrentUser.OpenSubKey("SOFTWARE\\EvdeRo")))
            {
                foreach (RegistryKey productKey in RegistryActions.GetSubKeys(productInstallerKey))
                {
                    // Both tests run Contains on the full key path, so an empty appType matches
                    // every product key whose path contains the app name.
                    if (productKey.Name.ToLower().Contains(app) && productKey.Name.ToLower().Contains(appType))
                    {
                        foreach (RegistryKey productVersionKey in RegistryActions.GetSubKeys(productKey))
                        {
                            // A version key counts as installed only when its LastPathUsed value
                            // is non-empty.
                            if (!String.IsNullOrEmpty(productVersionKey.GetValue("LastPathUsed")?.ToString()))
                                return true;
                        }
                    }
                }
            }
            return false;
        }
        private static bool IsValidAppType(string appType)
        {
            if (appType == "dt" ||
                appType == "ps" ||
                appType == "ds" ||
                appType == "bc" ||
                appType == "keeperfilling")
                return true;

            return false;
        }
    }
}
