using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using InstGlobal;
using InstGlobal.Queues;
using InstGlobal.UserAuth;
using InstHostWpf.Services;
using InstInterface;
using SupportLib;
using Xunit;

namespace Part001
{
    public class ServiceTests
    {
        public ServiceTests()
        {
            Host.Restart();
            InstructionLoader.GetInstance().LoadSoftInstructions(new Processor());
        }

        private static AuthorizationService Authorization()
        {
            var service = AuthorizationService.GetInstance();
            service.CurrentProduct = InstructionLoader.GetInstance().product;
            return service;
        }

        [Fact]
        public void RegisteredUserSignsInWithTheStoredHash()
        {
            // A new Guid keeps this login apart from every user already in the users file, which
            // would otherwise answer UserAlreadyExists.
            string login = Guid.NewGuid().ToString("N") + "@example.com";
            var service = Authorization();
            Assert.True(service.IsCorrectEmail(login));
            service.Registration(new User { Login = login, Password = string.Empty });
            Assert.Equal(ErrCode.None, service.ErrorCode);

            // What the login page reads back, and what part 003 reads.
            var stored = UserAuthInfo.GetAuthInfoFromRegistry("CyneRex", "en", "CyneRex Sample");
            Assert.Equal(login, stored.Login);
            // The user id is also stored on its own, under the name UserId.
            Assert.True(UserAuthInfo.GetAuthInfoFromRegistry("UserId", out string userId, out _));
            Assert.Equal(stored.UserId, userId);
            Assert.Equal(login, UserAreaFunctions.Instance.ResolveUserLogin(login, out ErrCode resolved));
            Assert.Equal(ErrCode.None, resolved);

            service.Authorize(stored);
            Assert.Equal(ErrCode.None, service.ErrorCode);
            // The service keeps the very object passed to Authorize, not a copy.
            Assert.Same(stored, service.LoggedUser);
        }

        [Fact]
        public void SignInAndRegistrationErrors()
        {
            string login = Guid.NewGuid().ToString("N") + "@example.com";
            var service = Authorization();
            service.Registration(new User { Login = login, Password = "secret" });

            // The user exists, but the hash of "wrong" differs from the stored hash of "secret".
            service.Authorize(new User { Login = login, Password = "wrong" });
            Assert.Equal(ErrCode.WrongPassword, service.ErrorCode);
            // Putting "nobody" in front gives a login that is not in the users file.
            service.Authorize(new User { Login = "nobody" + login, Password = "secret" });
            Assert.Equal(ErrCode.UserNotFound, service.ErrorCode);
            service.Registration(new User { Login = login, Password = string.Empty });
            Assert.Equal(ErrCode.UserAlreadyExists, service.ErrorCode);
            Assert.False(service.IsCorrectEmail("not an address"));

            var user = new User { Login = login, Password = "secret" };
            service.Authorize(user);
            Assert.Equal(ErrCode.None, service.ErrorCode);
            // A successful sign-in fills the user id into the object that was passed in.
            Assert.NotNull(user.UserId);
        }

        [Fact]
        public void LicenceIsRefusedUnpaidAndPaid()
        {
            // The hardware-id tool is written to %TEMP%\unipluginHid\, whose folder is deleted after:
            // under Mono that path is only safe with MONO_IOMAP=all, as build.sh sets.
            Assert.Equal('\\', Path.AltDirectorySeparatorChar);
            string login = Guid.NewGuid().ToString("N") + "@example.com";
            var service = Authorization();
            service.Registration(new User { Login = login, Password = "secret" });

            Assert.True(service.GetLicense());
            Assert.Equal(ErrCode.CannotActivateThisHardware, service.ErrorCode);
            Assert.Null(service.ProductLicense);

            var sales = UserAreaFunctions.Instance.Sales;
            // The sale lives on the shared UserAreaFunctions singleton, so the finally block
            // clears it to keep it out of other tests.
            sales.Add(new SaleHardwareAccessibility { Sale = new SaleDescription { Id = "sale-1" }, Cost = 5 });
            try
            {
                Assert.True(service.GetLicense());
                Assert.Equal(ErrCode.CannotActivateThisHardware, service.ErrorCode);
                Assert.Null(service.ProductLicense);
                // The service must mark the sale as needing activation before it asks for a
                // licence, even though the licence is then refused.
                Assert.True(sales[0].Sale.NeedActivate);
            }
            finally
            {
                sales.Clear();
            }
        }

        [Fact]
        public void RegistrationOnANewProfileReachesTheLicenceRefusal()
        {
            string area = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "UserAreaStandIn");
            if (Directory.Exists(area))
            {
                Directory.Delete(area, true);
            }
            string login = Guid.NewGuid().ToString("N") + "@example.com";
            var service = Authorization();
            service.Registration(new User { Login = login, Password = string.Empty });
            Assert.NotNull(service.LoggedUser);
            // Without a password, the made-up password is delivered in mail.txt, on a line that
            // starts with the login.
            Assert.Contains(login, File.ReadAllText(Path.Combine(area, "mail.txt")));

            service.GetLicense();
            Assert.Equal(ErrCode.CannotActivateThisHardware, service.ErrorCode);
        }

        [Fact]
        public void RequirementsAreChecked()
        {
            var service = RequirementService.GetInstance();
            service.Soft = new List<IProductInstallInstruction> { InstructionLoader.GetInstance().product };
            bool defined = false;
            // The callback shows that Define has finished.
            service.Defined = () => defined = true;
            service.Define();

            Assert.True(defined);
            // The first requirement is available and the second is the product's own.
            Assert.Equal(2, service.Requirements.Count);
            Assert.True(service.Requirements[0].IsAvailable);
            // Not Windows: the product's requirement is missing, with its warning.
            Assert.False(service.Requirements[1].IsAvailable);
            Assert.True(service.ContainsMissing);
            Assert.Contains("Windows", service.Requirements[1].WarningText);
        }

        [Fact]
        public void InstallPathIsValidated()
        {
            var service = PathValidationService.GetInstance();
            // A well-formed absolute path that does not exist gives FolderNotFound; the '|'
            // character and a relative path both give Incorrect.
            service.Path = @"C:\Programs\CyneRex";
            Assert.Equal(PathState.FolderNotFound, service.CurrentPathState);
            service.Path = @"C:\Pro|grams";
            Assert.Equal(PathState.Incorrect, service.CurrentPathState);
            service.Path = @"Programs\CyneRex";
            Assert.Equal(PathState.Incorrect, service.CurrentPathState);
        }

        [Fact]
        public void TrialProductGetsItsMetricLink()
        {
            var product = InstructionLoader.GetInstance().product;
            product.ProductDescription.Name = "trialdt";
            product.Status = ProductInstructionStatusEnum.Install;
            MetricService.SetAttributes(product, new User { Login = "a@example.com", UserId = "u1" });

            // SetAttributes returns nothing, so the prepared link is read from its private static
            // field.
            string link = (string)typeof(MetricService).GetField("_preparedLink", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // The whole underscore-joined suffix is compared, with the user id u1 last.
            Assert.EndsWith("=en_trial_dt_win_exe_1.0.0.0_en_2019_empty_u1", link);
        }

        [Fact]
        public void SilentUpdatePicksTheNewestOlderVersion()
        {
            var installed = new List<ProductDescription> { new ProductDescription { Version = "0.8" }, new ProductDescription { Version = "0.9.1" }, new ProductDescription { Version = "2.0" } };
            var updated = SilentInstallerService.GetUpdatedProduct(installed, new Version("1.0.0.0"), out var status, out var nextPage);
            Assert.Equal("0.9.1", updated.Version);
            Assert.Equal(ProductInstructionStatusEnum.Update, status);
            Assert.Equal(PageName.LoginPage, nextPage);
            Assert.False(SilentInstallerService.HasError);

            // No version is older than 0.1, so nothing is picked and the error flag is set.
            Assert.Null(SilentInstallerService.GetUpdatedProduct(installed, new Version("0.1"), out _, out _));
            Assert.True(SilentInstallerService.HasError);
        }

        [Fact]
        public void QueueRunsActionsInOrderOneAtATime()
        {
            var queue = new DefaultEventQueue("test", 30);
            var order = new List<int>();
            int running = 0, overlaps = 0;
            var done = new ManualResetEventSlim();
            // The throwing action comes first: the five after it still have to run, so one failing
            // action must not stop the queue.
            queue.Enqueue(() => throw new InvalidOperationException("a failing page"));
            for (int i = 0; i < 5; i++)
            {
                int n = i;
                queue.Enqueue(() =>
                {
                    // After the increment, running minus one is 0 when this action runs alone, so
                    // any overlap makes the total nonzero.
                    overlaps += Interlocked.Increment(ref running) - 1;
                    Thread.Sleep(10);
                    order.Add(n);
                    Interlocked.Decrement(ref running);
                });
            }
            // Set is queued last, so it runs only after every earlier action; Wait gives up after
            // five seconds.
            queue.Enqueue(done.Set);
            Assert.True(done.Wait(5000));
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, order);
            Assert.Equal(0, overlaps);
        }

        [Fact]
        public void StartReadsTheSilentSwitches()
        {
            // Without silent switches the product skips the login page.
            Assert.Equal("true", InstructionLoader.GetInstance().product.GetCustomParam("NoLogin"));
            // The "/update" switch selects UpdateByVersion and "/trace" turns on
            // NeedTraceRequests.
            InstHostWpf.EntryPoint.ReadArguments(new[] { "/silent", "/acceptlicense", @"/path:C:\Programs", "/login:a@example.com", "/password:p", "/update", "/trace" });
            try
            {
                Assert.True(SilentInstallerService.IsSilentMode && SilentInstallerService.AcceptLicense && InstHostWpf.EntryPoint.NeedTraceRequests);
                Assert.Equal(@"C:\Programs", SilentInstallerService.InputInstallPath);
                Assert.Equal("a@example.com", SilentInstallerService.InputLogin);
                Assert.Equal(SilentInstallationType.UpdateByVersion, SilentInstallerService.SilentInstallationType);

                // The instruction is made after the switches are read: a silent run signs in on the login page.
                Host.Restart();
                InstructionLoader.GetInstance().LoadSoftInstructions(new Processor());
                Assert.NotEqual("true", InstructionLoader.GetInstance().product.GetCustomParam("NoLogin"));
            }
            finally
            {
                // Only the silent flag is reset here; the other switch values read above keep
                // their values.
                SilentInstallerService.IsSilentMode = false;
            }
        }
    }
}
