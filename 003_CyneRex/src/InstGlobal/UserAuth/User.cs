namespace InstGlobal.UserAuth;

/// <summary>
/// A user of the vendor's user area, as the installer signs in with it and stores it.
/// </summary>
public class User
{
    public string Login { get; set; }

    public string Password { get; set; }

    public string PasswordHash { get; set; }

    public string UserId { get; set; }
}
