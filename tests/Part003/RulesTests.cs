/*
 * Unit tests for rules that need no server: how ExceptionMapper sorts exceptions into error kinds,
 * how auth error codes map to HTTP statuses, when composite cache keys are equal, how DailyQuota
 * keeps a per-day count in a file, and how a user stored in the registry is read back. Tests that
 * touch a temp file or the registry clean up in finally blocks.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using FluentValidation;
using FluentValidation.Results;
using InstGlobal;
using InstGlobal.UserAuth;
using Microsoft.Win32;
using CyneRex.OpenMetrics.Metrics;
using Microsoft.Extensions.DependencyInjection;
using OpenMetrics.Metrics;
using Xunit;

public class RulesTests
{
    [Fact]
    public void ExceptionMapperSortsExceptionsIntoTheirKinds()
    {
        // An ApiException maps to the Http kind, and its auth code is kept in the first detail.
        var (apiType, apiDetails) = ExceptionMapper.MapException(new ApiException(AuthErrorCode.Forbidden, "no"));
        Assert.Equal(ErrorType.Http, apiType);
        Assert.Equal(AuthErrorCode.Forbidden, apiDetails[0].Code);

        var failures = new[] { new ValidationFailure("Name", "empty") { ErrorCode = "NotEmpty" } };
        var (validationType, validationDetails) = ExceptionMapper.MapException(new ValidationException("bad", failures));
        Assert.Equal(ErrorType.Validation, validationType);
        // One validation failure gives two details. The second carries the failure's property,
        // message and severity.
        Assert.Equal(2, validationDetails.Length);
        var info = Assert.IsType<FailureInfo<string, string, Severity>>(validationDetails[1].Details);
        Assert.Equal("Name", info.Property);

        // Cancellation maps to Cancel and argument errors map to Arg. Anything else is Unknown,
        // with its message kept in the first detail.
        Assert.Equal(ErrorType.Cancel, ExceptionMapper.MapException(new TaskCanceledException()).Item1);
        Assert.Equal(ErrorType.Arg, ExceptionMapper.MapException(new ArgumentNullException("x")).Item1);
        var (unknownType, unknownDetails) = ExceptionMapper.MapException(new InvalidOperationException("boom"));
        Assert.Equal(ErrorType.Unknown, unknownType);
        Assert.Equal("boom", unknownDetails[0].Message);
    }

    [Fact]
    public void StatusCodesComeFromTheTableElseTheDefault()
    {
        // A code found in the table wins over the default: Unauthorized gives 401 and Unknown
        // gives 500, even with OK as the default. Info gives back whatever default is passed.
        Assert.Equal(HttpStatusCode.Unauthorized, AuthErrorCode.Unauthorized.ToHttpStatus(HttpStatusCode.OK));
        Assert.Equal(HttpStatusCode.InternalServerError, AuthErrorCode.Unknown.ToHttpStatus(HttpStatusCode.OK));
        Assert.Equal(HttpStatusCode.Conflict, AuthErrorCode.Info.ToHttpStatus(HttpStatusCode.Conflict));
    }

    [Fact]
    public void CompositeKeysAreEqualOnlyWhenClientAndUserPartsAre()
    {
        // Client id, scope and hash are the same in every key, so each NotEqual below differs in
        // exactly one part: the secret or the login.
        CompositeKey Key(string secret, string login)
        {
            var key = new CompositeKey();
            key.SetClientId("c");
            key.SetClientSecret(secret);
            key.SetScope("s");
            key.SetLogin(login);
            // A null password hash on both sides still compares equal.
            key.SetPasswordHash(null);
            return key;
        }
        Assert.Equal(Key("x", "u"), Key("x", "u"));
        Assert.Equal(Key("x", "u").GetHashCode(), Key("x", "u").GetHashCode());
        Assert.NotEqual(Key("x", "u"), Key("y", "u"));
        Assert.NotEqual(Key("x", "u"), Key("x", "v"));
    }

    /// <summary>
    /// A clock the test sets by hand, so the quota's day boundary can be crossed without waiting.
    /// </summary>
    private sealed class FixedClock : IClock
    {
        public DateTimeOffset Now;

        public DateTimeOffset GetUtcNow() => Now;
    }

    [Fact]
    public void DailyQuotaKeepsTodaysCountAndStartsAgainNextDay()
    {
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
        // Starts at 23:00 UTC, so adding two hours below crosses midnight into the next day.
        var clock = new FixedClock { Now = new DateTimeOffset(2026, 1, 1, 23, 0, 0, TimeSpan.Zero) };
        try
        {
            new DailyQuota(path, clock).SetCount(7);
            // A new instance over the same file reads the count back, so the count survives across
            // instances.
            Assert.Equal(7, new DailyQuota(path, clock).GetCount());
            clock.Now = clock.Now.AddHours(2);
            var quota = new DailyQuota(path, clock);
            // After midnight the stored count belongs to the previous day, so a new instance reads
            // 0.
            Assert.Equal(0, quota.GetCount());
            quota.StartDay();
            // StartDay rewrites the file as the new day's date followed by a count of 0.
            Assert.StartsWith("2026-01-02 0", File.ReadAllText(path));
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void StoredUserIsReadBackByProductAndByTheMetricsStaticInfo()
    {
        // Builds a fresh provider on every call, so each call reads the registry again.
        string UserId() => new ServiceCollection().AddMetricsStaticInfo().BuildServiceProvider().GetRequiredService<IMetricsStaticInfo>().UserId;
        // Deletes the common key first, so the null check starts with no stored user.
        Registry.CurrentUser.DeleteSubKeyTree(UserAuthInfo.CommonKey, false);
        Assert.Null(UserId());
        try
        {
            UserAuthInfo.StoreAuthInfoToRegistry("TestMaker", "ru", "Product", new User { Login = "a@b.c", Password = "secret", PasswordHash = "h", UserId = "42" });
            User user = UserAuthInfo.GetAuthInfoFromRegistry("TestMaker", "ru", "Product");
            Assert.Equal("a@b.c", user.Login);
            Assert.Equal("h", user.PasswordHash);
            // Only the hash is kept; the plain password is not read back.
            Assert.Null(user.Password);
            // Reading with another locale finds nothing, so the stored user is keyed by locale as
            // well as by maker and product.
            Assert.Null(UserAuthInfo.GetAuthInfoFromRegistry("TestMaker", "en", "Product"));
            // The metrics static info reads the user id that StoreAuthInfoToRegistry wrote.
            Assert.Equal("42", UserId());
        }
        finally
        {
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\TestMaker", false);
            Registry.CurrentUser.DeleteSubKeyTree(UserAuthInfo.CommonKey, false);
        }
    }
}
