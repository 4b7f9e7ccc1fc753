/*
 * Writes and reads each version's product registration under HKEY_CURRENT_USER.
 * WriteProductRegistration stores every description field as a string value under the key that
 * ProductKey builds. CheckProductRegistration walks the version subkeys of one product, rebuilds a
 * description from those values, and splits the results into the requested version and all the
 * others. Dates and sizes are written in the invariant forms that the reader parses back, so the
 * two methods must change together.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using InstInterface;
using Microsoft.Win32;

namespace SupportLib
{
    /// <summary>
    /// The products' registration in the current user's registry:
    /// Software\{Manufacturer}\{Locale}\{Name}\{Version}, one key a version.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// The writer and the reader share this format; a date stored in any other form reads back
        /// as DateTime.MinValue.
        /// </summary>
        private const string DateFormat = "yyyy-MM-dd";

        public static string ProductKey(ProductDescription product, string version = null)
        {
            // The version argument lets a caller address another version's key of the same
            // product, as when an update removes the version it replaced.
            return $@"Software\{product.Manufacturer}\{product.Locale}\{product.Name}\{version ?? product.Version}";
        }

        /// <summary>
        /// Registers an installed product, with the uninstaller that removes it.
        /// </summary>
        public static void WriteProductRegistration(ProductDescription product, string uninstallFilePath)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(ProductKey(product)))
            {
                key.SetValue(nameof(ProductDescription.Name), product.Name);
                key.SetValue(nameof(ProductDescription.Version), product.Version);
                key.SetValue(nameof(ProductDescription.Locale), product.Locale);
                key.SetValue(nameof(ProductDescription.Manufacturer), product.Manufacturer);
                key.SetValue(nameof(ProductDescription.InstallDir), product.InstallDir);
                key.SetValue(nameof(ProductDescription.BuildDate), product.BuildDate.ToString(DateFormat, CultureInfo.InvariantCulture));
                // SetValue rejects a null value, so optional strings are stored as empty text.
                key.SetValue(nameof(ProductDescription.BuildId), product.BuildId ?? string.Empty);
                key.SetValue(nameof(ProductDescription.ProductSize), product.ProductSize.ToString(CultureInfo.InvariantCulture));
                key.SetValue(nameof(ProductDescription.TypeID), product.TypeID ?? string.Empty);
                key.SetValue("UninstallFilePath", uninstallFilePath);
                key.SetValue("Installed", true);
            }
        }

        /// <summary>
        /// Finds the registered versions of a product: the one of the given version, and the others.
        /// A version key without an installation folder is no installation.
        /// </summary>
        public static bool CheckProductRegistration(string manufacturer, string locale, string name, string version, out ProductDescription installed, out List<ProductDescription> others)
        {
            installed = null;
            others = new List<ProductDescription>();
            // This path must match ProductKey without its last part. With no such key the loop
            // runs over nothing, both outputs stay empty and the method returns false.
            using (RegistryKey productKey = Registry.CurrentUser.OpenSubKey($@"Software\{manufacturer}\{locale}\{name}"))
            {
                foreach (string versionName in productKey?.GetSubKeyNames() ?? new string[0])
                {
                    using (RegistryKey key = productKey.OpenSubKey(versionName))
                    {
                        // Keys without an InstallDir value are skipped and appear in neither
                        // output.
                        if (string.IsNullOrEmpty(key?.GetValue(nameof(ProductDescription.InstallDir)) as string))
                        {
                            continue;
                        }
                        // On a missing or malformed value the parse fails and leaves the default,
                        // so BuildDate becomes DateTime.MinValue and ProductSize 0, with no
                        // exception.
                        DateTime.TryParseExact(key.GetValue(nameof(ProductDescription.BuildDate)) as string, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime buildDate);
                        long.TryParse(key.GetValue(nameof(ProductDescription.ProductSize)) as string, NumberStyles.Integer, CultureInfo.InvariantCulture, out long size);
                        var product = new ProductDescription
                        {
                            Name = name,
                            Version = versionName,
                            Locale = locale,
                            Manufacturer = manufacturer,
                            InstallDir = key.GetValue(nameof(ProductDescription.InstallDir)) as string,
                            BuildDate = buildDate,
                            BuildId = key.GetValue(nameof(ProductDescription.BuildId)) as string,
                            ProductSize = size,
                            TypeID = key.GetValue(nameof(ProductDescription.TypeID)) as string
                        };
                        if (versionName == version)
                        {
                            installed = product;
                        }
                        else
                        {
                            others.Add(product);
                        }
                    }
                }
            }
            return installed != null;
        }
    }
}
