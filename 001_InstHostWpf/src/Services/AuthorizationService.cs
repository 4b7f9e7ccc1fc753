/*
 * Holds the installer's sign-in and licensing state in one lazily created instance, and wires
 * UserOperations callbacks so that each step starts the next. Authorize or Registration signs the
 * user in; GetUserDone then sets metric attributes, stores auth info in the registry, starts
 * old-license removal and, for demo with license, adds a demo sale in the background. GetLicense
 * writes an embedded hardware-id tool to a temp folder, passes its path to CreateHardwareFile and
 * deletes the folder again. Non-empty hardware content leads to GetAvailableSales, then either
 * automatic GetLicenses for a single sale or a cost-sorted Accessibilities list from which the
 * caller picks through GetLicenses. Several callbacks overwrite ErrorCode, so it holds the result
 * of whichever step wrote it last.
 */
using InstInterface;
using SupportLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;
using System.Threading;
using System.Threading.Tasks;
using InstGlobal.UserAuth;
using InstResources;
using Microsoft.Win32;

namespace InstHostWpf.Services
{
    public class AuthorizationService
    {
        /// <summary>
        /// Client for the account and licensing calls; all of its Done delegates are assigned once,
        /// in the constructor.
        /// </summary>
        private UserOperations userOperations;
        /// <summary>
        /// Backing field of CurrentProduct; Registration and WriteSaleIdToRegistry also read it
        /// directly.
        /// </summary>
        private IProductInstallInstruction product;
        /// <summary>
        /// Sale picked for this hardware; cleared whenever a new hardware file arrives and later
        /// passed to the extra license key request.
        /// </summary>
        private SaleDescription selectedSale;
        /// <summary>
        /// Created on the first call to GetInstance.
        /// </summary>
        private static AuthorizationService instance;

        /// <summary>
        /// Setup errors are logged, not thrown; callbacks assigned before a failure stay in place
        /// and later ones stay unset.
        /// </summary>
        private AuthorizationService()
        {
            try
            {
                Logger.Write("Запуск программы установки");

                userOperations = new UserOperations();
                userOperations.Init();
                UserAreaFunctions.Instance.NeedTraceRequests = EntryPoint.NeedTraceRequests;

                userOperations.GetUserDone =
                    (User user, ErrCode errCode) =>
                    {
                        // A null user or any error code ends the chain here; ErrorCode is written
                        // only on this path, so a success keeps the value Authorize set.
                        if (user == null || errCode != ErrCode.None)
                        {
                            ErrorCode = errCode;
                            return;
                        }

                        // Установка Metric атрибутов
                        MetricService.SetAttributes(InstructionLoader.GetInstance().product, user);

                        // Saves the signed-in user under the current product's manufacturer,
                        // locale and name.
                        InstGlobal.UserAuthInfo.StoreAuthInfoToRegistry(CurrentProductDescription.Manufacturer, CurrentProductDescription.Locale, CurrentProductDescription.Name, user);

                        // Takes effect only when the product asks for it and other same-name
                        // products exist; the deletion runs on its own thread.
                        DeleteOldLicense();

                        if (DemoWithLicense)
                        {
                            // The demo sale is added on a pool thread; its reply comes through
                            // AddDemoSaleDone, which overwrites ErrorCode.
                            Task.Run(() => { userOperations.AddDemoSaleForUser(user, CurrentProductDescription.Locale, CurrentProductDescription.TypeID); });
                        }
                    };

                userOperations.CreateHardwareFileDone =
                    (string fileContent) =>
                    {
                        // Clearing the old sale makes each new hardware file start a fresh sale
                        // choice; empty content skips the sales query and leaves selectedSale
                        // null.
                        selectedSale = null;
                        if (!string.IsNullOrEmpty(fileContent))
                        {
                            userOperations.GetAvailableSales(LoggedUser, CurrentProductDescription, fileContent);
                        }
                    };

                userOperations.GetAvailableSalesDone =
                    (List<SaleHardwareAccessibility> accessibilities, ErrCode errCode) =>
                    {
                        ErrorCode = errCode;
                        if (errCode != ErrCode.None)
                        {
                            return;
                        }

                        // Zero offers means this hardware cannot be activated, one offer is taken
                        // automatically, and several are kept for the user to choose from.
                        if (accessibilities.Count == 0)
                        {//Если нет на продажу или въезд
                            ErrorCode = ErrCode.CannotActivateThisHardware;
                        }
                        else if (accessibilities.Count == 1)
                        {//Если на продажу
                            selectedSale = accessibilities[0].Sale;
                            WriteSaleIdToRegistry(selectedSale);//Записываем код сборки
                            // The single sale is marked for activation before its licenses are
                            // requested.
                            accessibilities[0].Sale.NeedActivate = true;
                            userOperations.GetLicenses(LoggedUser, CurrentProductDescription, accessibilities[0]);
                        }
                        else if (accessibilities.Count > 1)
                        {//Если на въезд
                            Accessibilities = accessibilities;
                            // Sorts in place by ascending Cost, so costs 30, 10, 20 become 10, 20,
                            // 30 and the cheapest option comes first.
                            Accessibilities.Sort((item1, item2) => { return item1.Cost - item2.Cost; });
                        }
                    };

                userOperations.AddDemoSaleDone =
                    (User user, bool result, ErrCode error) =>
                    {
                        // The demo-sale result replaces ErrorCode, None included.
                        ErrorCode = error;
                    };

                userOperations.GetLicensesDone =
                    (License license, ErrCode errCode) =>
                    {
                        // ErrorCode follows this reply even when a license arrived; a null license
                        // leaves ProductLicense unchanged.
                        ErrorCode = errCode;
                        if (license == null)
                        {
                            return;
                        }
                        ProductLicense = license;

                        // Only products whose custom flag is the string "true" request the extra
                        // key, for the sale chosen above.
                        if (CurrentProduct.GetCustomParam("NeedGetProxifierLicense") == "true")
                        {
                            userOperations.GetProxifierLicenseKey(LoggedUser, selectedSale);
                        }
                    };

                userOperations.GetProxifierLicenseKeyDone =
                    (string proxifierKey) =>
                    {
                        // An empty key adds nothing; a non-empty one is stored as a custom
                        // parameter on the current product.
                        if (!string.IsNullOrEmpty(proxifierKey))
                        {
                            CurrentProduct.AddCustomParam("ProxifierKey", proxifierKey);
                        }
                    };
            }
            catch (Exception e)
            {
                Logger.Write("Ошибка при инициализации UserOperations", e);
            }
        }

        /// <summary>
        /// Result of the latest sign-in or licensing step, written by Authorize, Registration and
        /// several callbacks.
        /// </summary>
        public ErrCode ErrorCode { get; set; }
        public User LoggedUser { get; set; }
        /// <summary>
        /// Filled only when more than one sale is offered, already sorted by cost; null until then.
        /// </summary>
        public List<SaleHardwareAccessibility> Accessibilities { get; set; }

        /// <summary>
        /// Получена лицензия для приобретенных на сайте продуктов
        /// </summary>
        public ILicense ProductLicense { get; private set; }
        /// <summary>
        /// Демо с лицензией
        /// </summary>
        public bool DemoWithLicense { get; set; }

        /// <summary>
        /// Each read extracts the embedded tool again and overwrites it in a fixed subfolder of the
        /// temp path, creating the folder if needed; GetLicense reads it once and deletes the
        /// folder afterwards.
        /// </summary>
        private string HidGenPath
        {
            get
            {
                byte[] stubExe = ResourcesProvider.GetResource("hidgen.exe");

                // Path.GetTempPath already ends with a separator, so the subfolder name is
                // appended directly.
                string tempFolderPath = string.Format(@"{0}unipluginHid\", Path.GetTempPath());
                string hidgenPath = string.Format(@"{0}\hidgen.exe", tempFolderPath);

                if (!Directory.Exists(tempFolderPath))
                {
                    Directory.CreateDirectory(tempFolderPath);
                }

                File.WriteAllBytes(hidgenPath, stubExe);
                return hidgenPath;
            }
        }

        /// <summary>
        /// Setting null is ignored; a non-null product also refreshes CurrentProductDescription,
        /// which the callbacks use for locale, name and version.
        /// </summary>
        public IProductInstallInstruction CurrentProduct { get { return product; } set { if (value != null) { product = value; CurrentProductDescription = product.ProductDescription; } } }
        public ProductDescription CurrentProductDescription { get; set; }

        public static AuthorizationService GetInstance()
        {
            return instance ?? (instance = new AuthorizationService());
        }

        /// <summary>
        /// Returns false without any work when nobody is signed in; true means only that the
        /// hardware-file step did not throw, and the license itself comes through the callback
        /// chain.
        /// </summary>
        public bool GetLicense()
        {
            try
            {
                if (LoggedUser == null)
                {
                    return false;
                }

                string hidgenPath = HidGenPath;

                try
                {
                    userOperations.CreateHardwareFile(hidgenPath);
                }
                finally
                {
                    // The temp folder is deleted recursively whether CreateHardwareFile threw or
                    // not; a cleanup failure is only logged and does not change the result.
                    try
                    {
                        string directoryName = Path.GetDirectoryName(hidgenPath);
                        if(directoryName != null && Directory.Exists(directoryName))
                        {
                            Directory.Delete(directoryName, true);
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Write($@"Не удалось удалить временную директорию с {e}", e);
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                Logger.Write("Ошибка при получении hardware info", e);
                return false;
            }
        }

        /// <summary>
        /// Used after the user picks one of several Accessibilities; it records the sale as the
        /// single-offer path does but does not set NeedActivate.
        /// </summary>
        public void GetLicenses(SaleHardwareAccessibility accessibility)
        {
            selectedSale = accessibility.Sale;
            WriteSaleIdToRegistry(selectedSale);
            userOperations.GetLicenses(LoggedUser, CurrentProductDescription, accessibility);
        }

        /// <summary>
        /// Производится авторизация покупателя
        /// </summary>
        public void Authorize(User user)
        {
            try
            {
                Logger.Write("Авторизация учетной записи пользователя");

                // An error already held by UserAreaFunctions is reported as-is and GetUser is not
                // called.
                if (UserAreaFunctions.Instance.Error != null)
                {
                    ErrorCode = UserAreaFunctions.Instance.Error.Value;
                    return;
                }
                // Reset so that only an error reported while GetUser runs keeps LoggedUser from
                // being set.
                ErrorCode = ErrCode.None;
                userOperations.GetUser(user);
                if (ErrorCode == ErrCode.None)
                {
                    LoggedUser = user;
                }
            }
            catch (Exception e)
            {
                Logger.Write("Ошибка в Authorize", e);
                ErrorCode = ErrCode.Unknown;
            }
        }

        /// <summary>
        /// Проверка корректности почтового адреса
        /// </summary>
        /// <param name="email"></param>
        /// <returns></returns>
        public bool IsCorrectEmail(string email)
        {
            try
            {
                // The constructor throws for null, empty or malformed input, and any exception is
                // treated as an invalid address.
                var mailAddress = new MailAddress(email);
                return true;
            }
            catch (Exception e)
            {
                Logger.Write(string.Empty, e);
                return false;
            }
        }

        /// <summary>
        /// Регистрация нового пользователя
        /// </summary>
        /// <param name="user"></param>
        public void Registration(User user)
        {
            try
            {
                Logger.Write("Регистрация новой учетной записи пользователя");
                ErrorCode = ErrCode.None;
                // Reads the locale from the product field directly; if no product was set the call
                // throws and ErrorCode becomes Unknown.
                userOperations.RegisterDemoUser(user, product.ProductDescription.Locale);
                if (ErrorCode == ErrCode.None)
                {
                    LoggedUser = user;
                }
            }
            catch (Exception e)
            {
                Logger.Write("Ошибка при регистрации нового пользователя", e);
                ErrorCode = ErrCode.Unknown;
            }
        }

        /// <summary>
        /// Returns at once unless the current product's flag is "true" and InstructionLoader found
        /// other products; the work runs on a new thread, so this method returns before the files
        /// are gone.
        /// </summary>
        public void DeleteOldLicense()
        {
            if(CurrentProduct == null)
            {
                return;
            }
            if (CurrentProduct.GetCustomParam("DeleteOldLicense") != "true" ||
                InstructionLoader.GetInstance().OtherProducts.Count == 0)
            {
                return;
            }

            Logger.Write("Удаление старых лицензий файлов");

            new Thread(() =>
                    {
                        try
                        {
                            foreach (var otherProduct in InstructionLoader.GetInstance().OtherProducts)
                            {
                                // Each other product's install folder is searched recursively for
                                // files named exactly license; a failure in one folder is logged
                                // and the loop moves to the next product.
                                string unistallerFolder = otherProduct.InstallDir.ToLower();
                                try
                                {
                                    foreach (string f in Directory.GetFiles(unistallerFolder, "license", SearchOption.AllDirectories))
                                    {
                                        try
                                        {
                                            // Files are deleted one at a time so that one locked
                                            // file does not stop the rest.
                                            File.Delete(f);
                                        }
                                        catch (Exception e)
                                        {
                                            Logger.Write($"Не удаётся удалить файл {e} {f}", e);
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    Logger.Write($"Не удаётся удалить лицензии файлы {e} {otherProduct} {unistallerFolder}", e);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.Write($"Ошибка при удалени старых лицензии файлов {e}", e);
                        }
                        Logger.Write("Удаление старых лицензий файлов остановлено");
                    }).Start();
        }

        private void WriteSaleIdToRegistry(SaleDescription saleDescription)
        {
            try
            {
                // The key sits under HKCU as Software\Locale\Name\Version; unlike the key
                // InstructionLoader reads, it has no manufacturer segment.
                string regPath = $@"Software\{CurrentProductDescription.Locale}\{CurrentProductDescription.Name}\{CurrentProductDescription.Version}";
                // Opens the key for writing, or creates it when it is missing.
                using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(regPath, true) ?? Registry.CurrentUser.CreateSubKey(regPath))
                {
                    regKey?.SetValue("SaleId", saleDescription.Id);
                }

                if (product != null)
                {
                    // The sale id is also copied onto the product object when one is set.
                    product.SaleId = saleDescription.Id;
                }
            }
            catch (Exception e)
            {
                Logger.Write("Ошибка при записи кода сборки " +e?.ToString(), e);
            }
        }
    }
}
