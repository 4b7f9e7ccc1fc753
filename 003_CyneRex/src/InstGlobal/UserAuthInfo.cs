using InstGlobal.UserAuth;
using Microsoft.Win32;

namespace InstGlobal;

/// <summary>
/// The signed-in user, kept in the current user's registry: under the product's key, and under
/// one common key that names the product last stored, for readers that know no product.
/// The password is never stored, only its hash.
/// </summary>
public static class UserAuthInfo
{
    internal const string CommonKey = @"Software\CyneRex\UserAuth";

    private const string ProductKeyName = "ProductKey";

    public static void StoreAuthInfoToRegistry(string manufacturer, string locale, string productName, User user)
    {
        string productKey = ProductKey(manufacturer, locale, productName);
        Write(productKey, user);
        Write(CommonKey, user);
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(CommonKey))
        {
            key.SetValue(ProductKeyName, productKey);
        }
    }

    /// <summary>The user stored for the product, or null when none is.</summary>
    public static User GetAuthInfoFromRegistry(string manufacturer, string locale, string productName)
    {
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey(ProductKey(manufacturer, locale, productName)))
        {
            if (key?.GetValue(nameof(User.Login)) == null)
            {
                return null;
            }
            return new User
            {
                Login = key.GetValue(nameof(User.Login)) as string,
                PasswordHash = key.GetValue(nameof(User.PasswordHash)) as string,
                UserId = key.GetValue(nameof(User.UserId)) as string
            };
        }
    }

    /// <summary>
    /// One value (Login, PasswordHash or UserId) of the user stored last, with the registry key of
    /// the product it was stored for. False when nothing is stored.
    /// </summary>
    public static bool GetAuthInfoFromRegistry(string valueName, out string value, out string productKey)
    {
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey(CommonKey))
        {
            value = key?.GetValue(valueName) as string;
            productKey = key?.GetValue(ProductKeyName) as string;
            return !string.IsNullOrEmpty(value);
        }
    }

    private static string ProductKey(string manufacturer, string locale, string productName)
    {
        return @"Software\" + manufacturer + @"\" + locale + @"\" + productName;
    }

    private static void Write(string path, User user)
    {
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(path))
        {
            key.SetValue(nameof(User.Login), user.Login ?? string.Empty);
            key.SetValue(nameof(User.PasswordHash), user.PasswordHash ?? string.Empty);
            key.SetValue(nameof(User.UserId), user.UserId ?? string.Empty);
        }
    }
}
