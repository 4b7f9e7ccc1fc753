/*
 * Finds the installation instruction for the product and decides what the installer will do with
 * it. LoadSoftInstructions scans either inst*.dll files in the program folder or the built-in
 * Instructions assembly, and LoadInstruction instantiates each type there that implements
 * IProductInstallInstruction outside the interface's namespace. Only the first such instance
 * becomes product: it gets the processor, and the registry state picks install, reinstall, update,
 * uninstall or Unknown, while OtherProducts and ChoosenPath are filled for later pages.
 * CompareVersions orders version strings that may carry an underscore suffix. The single lazily
 * created instance shares this state with WelcomePage and AuthorizationService.
 */
using InstInterface;
using Instructions;
using SupportLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace InstHostWpf.Services
{
    internal class InstructionLoader
    {
        #region Инициализация

        /// <summary>
        /// Created on the first call to GetInstance.
        /// </summary>
        private static InstructionLoader instance;

        private InstructionLoader()
        {
            // Starts empty so that callers can read Count before any instruction has been loaded.
            OtherProducts = new List<ProductDescription>();
        }

        /// <summary>
        /// Set only once, by the first matching instruction; later matches are ignored.
        /// </summary>
        public IProductInstallInstruction product { get; private set; }
        /// <summary>
        /// Продукты с одинаковым именем
        /// </summary>
        public List<ProductDescription> OtherProducts { get; private set; }
        /// <summary>
        /// Install path: the old product folder on reinstall; WelcomePage overwrites it with a
        /// silent-mode path when one was given.
        /// </summary>
        public String ChoosenPath { get; set; }

        public static InstructionLoader GetInstance()
        {
            return instance ?? (instance = new InstructionLoader());
        }

        #endregion

        #region Загрузка пакета с инструкцией для продукта

        /// <summary>
        /// Если инструкции внешние - инструкция ищется во всех dll вида inst*.dll в директории программы,
        /// в противном случае - во встроенной сборке с инструкциями
        /// </summary>
        public void LoadSoftInstructions(IProductInstallInstructionProcessor processor)
        {
            // Types are matched by the full interface name
            // InstInterface.IProductInstallInstruction.
            string interfaceNamespace = "InstInterface";
            string interfaceName = "IProductInstallInstruction";
            
            if (EntryPoint.ExtInstallInstruction)
            {
                string path = AppDomain.CurrentDomain.BaseDirectory;
                Logger.Write("Формирование списка продуктов: " + path);
                // The pattern needs at least one character after "inst"; every matching file is
                // tried, and a file that fails to load or scan is logged and skipped, so product
                // may stay null here without an error.
                foreach (var file in Directory.GetFiles(path, "inst?*.dll"))
                {
                    try
                    {
                        Assembly instructionsAssembly;
                        try
                        {
                            // LoadFile loads the file by its exact path.
                            instructionsAssembly = Assembly.LoadFile(file);
                        }
                        catch (Exception e)
                        {
                            Logger.Write(string.Empty, e);
                            continue;
                        }
                        LoadInstruction(instructionsAssembly, interfaceNamespace, interfaceName, processor);
                    }
                    catch (Exception e)
                    {
                        Logger.Write(string.Empty, e);
                    }
                }
            }
            else
            {
                //Открываем содержимое внутренней dll-ки в текущую сборку, 
                //чтобы использовать её функции, которые работают с текущей сборкой. Инструкция тут - Instructions.Loader.Init()
                Assembly instructionsAssembly = Assembly.GetAssembly(Loader.Init());

                // Unlike the external path, finding no instruction here is turned into a logged
                // error; product still stays null.
                try
                {
                    LoadInstruction(instructionsAssembly, interfaceNamespace, interfaceName, processor);
                    if (product == null)
                    {
                        throw new Exception("Не была найдена подходящая инструкция для продукта.");
                    }
                }
                catch (Exception e)
                {
                    Logger.Write(string.Empty, e);
                }
            }
        }

        /// <summary>
        /// Ищет класс, реализующий интерфейс интерфейс: interfaceNamespace.interfaceName
        /// и пытается создать несколько таких объектов. Если такой объект удалось создать, 
        /// то ищеся продукт с установленным именем и версией (запрос к реестру).
        /// Если продукт найден, то в продукте сохраняется его информация.
        /// </summary>
        private void LoadInstruction(Assembly assembly, string interfaceNamespace, string interfaceName, IProductInstallInstructionProcessor processor)
        {
            // GetTypes throws if some types cannot be loaded; the caller logs that and moves on.
            foreach (Type type in assembly.GetTypes())
            {
                // The namespace check skips implementations that live in the interface's own
                // namespace.
                if (type.GetInterface(interfaceNamespace + "." + interfaceName) != null &&
                    type.Namespace != interfaceNamespace) // тип лежит не в пространстве имён самого интерфейса
                {
                    // Every matching type is instantiated, even after product is set, but only the
                    // first reaches the checks below; each type needs a public parameterless
                    // constructor.
                    IProductInstallInstruction instruction = (IProductInstallInstruction)Activator.CreateInstance(type);

                    if (product == null)
                    {
                        // The first instruction's locale becomes the UI localization only when no
                        // localization was chosen before.
                        if (string.IsNullOrEmpty(UserAreaFunctions.UserAreaLocalization.Localization))
                        {
                            UserAreaFunctions.UserAreaLocalization.Localization = instruction.ProductDescription.Locale;
                        }
                        instruction.InstructionProcessor = processor;

                        Logger.Write($@"Запуск инструкции для продукта: {instruction.ProductDescription.Name} {instruction.ProductDescription.Version} (от {instruction.ProductDescription.BuildDate.ToShortDateString()} {instruction.ProductDescription.BuildId})");

                        //Ищем установленный продукт
                        ProductDescription installedProduct;
                        // Looks up this exact product version and the other registered products
                        // with the same name.
                        bool productInstalled = Utils.CheckProductRegistration(instruction.ProductDescription.Manufacturer, instruction.ProductDescription.Locale, instruction.ProductDescription.Name, instruction.ProductDescription.Version, out installedProduct, out List<ProductDescription> otherProducts);
                        OtherProducts = otherProducts;
                        // The arguments are swapped to sort newest first: 1.2, 1.10 and 1.10_b
                        // become 1.10, 1.10_b, 1.2, so OtherProducts[0] is the newest.
                        OtherProducts.Sort((ProductDescription a, ProductDescription b) => { return CompareVersions(b.Version, a.Version); });

                        //Проверяем установленна ли эта версия через инсталятор
                        string oldProductPath = null;

                        if (productInstalled)
                        {
                            string regPath = $"Software\\{instruction.ProductDescription.Manufacturer}\\{instruction.ProductDescription.Locale}\\{instruction.ProductDescription.Name}\\{instruction.ProductDescription.Version}";
                            // UninstallFilePath and Installed are read from the key
                            // Software\Manufacturer\Locale\Name\Version.
                            oldProductPath = RegistryActions.GetSubKeyValue(regPath, "UninstallFilePath") as string;
                            string instInstalled = RegistryActions.GetSubKeyValue(regPath, "Installed") as string;

                            if (oldProductPath != null)
                            {
                                //Отрезаем от пути к деинсталлятору три последних элемента
                                char separator = Path.DirectorySeparatorChar;
                                var elements = oldProductPath.Split(separator);
                                oldProductPath = string.Empty;

                                for (int i = 0; i < elements.Length - 3; i++)
                                    {
                                        oldProductPath += elements[i];

                                        if (i < elements.Length - 4)
                                        {
                                            oldProductPath += separator;
                                        }
                                    }
                            }

                            // Only an Installed value that parses to false clears the flag, and a
                            // missing value counts as installed; bool.Parse throws on text other
                            // than true or false in any case.
                            bool foundInstalledTag = !(instInstalled != null && !bool.Parse(instInstalled));
                            // Reinstall needs the tag, the registration and an uninstaller path.
                            productInstalled = foundInstalledTag && productInstalled && (oldProductPath != null);
                        }

                        // The application's uninstall setting selects the uninstall branch below.
                        if (!InstHost.AppSettings.Instance.Uninstall)
                        {
                            if (productInstalled)
                            {
                                Logger.Write($@"Инструкция для переустановки найденого продукта: {installedProduct.Name} {installedProduct.Version} (от {installedProduct.BuildDate.ToShortDateString()} {installedProduct.BuildId})");
                                instruction.Status = ProductInstructionStatusEnum.Reinstall;
                                // Reinstall reuses the folder taken from the uninstaller path.
                                ChoosenPath = oldProductPath;
                                Logger.Write($"Продукт {instruction.ProductDescription.Name} будет переустановлен");
                            }
                            else
                            {
                                if (OtherProducts.Count > 0)
                                {
                                    // Another same-name product blocks a plain install; it can be
                                    // updated only if the instruction allows updating old versions
                                    // or sets either Program Files flag.
                                    if (instruction.OnlyUpdateOldVersion ||
                                        instruction.GetCustomParam("IsUninstallDeleteFromProgramFiles") == "true" ||
                                        instruction.GetCustomParam("IsUninstall_ProgramFilesEmptyAfterClient") == "true")
                                    {
                                        if (SilentInstallerService.IsSilentMode)
                                        {
                                            if (SilentInstallerService.SilentInstallationType == SilentInstallationType.InstallStandAlone)
                                            {
                                                // A silent stand-alone install stops here because a
                                                // product is already present.
                                                SilentInstallerService.ExitWithError("Программа уже установлена", false);
                                            }
                                            else
                                            {
                                                ProductInstructionStatusEnum updateType;
                                                PageName skipPage;
                                                // Only the part before the first underscore is
                                                // parsed, so 2.3.1_beta gives Version 2.3.1; the
                                                // service picks the product to update and the update
                                                // status.
                                                ProductDescription updatedProduct = SilentInstallerService.GetUpdatedProduct(OtherProducts, new Version(instruction.ProductDescription.Version.Split('_')[0]), out updateType, out skipPage);
                                                // The status and target are applied only when the
                                                // silent service reported no error.
                                                if (!SilentInstallerService.HasError)
                                                {
                                                    instruction.Status = updateType;
                                                    instruction.UpdatedProduct = updatedProduct;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // An interactive update targets the newest product,
                                            // the head of the sorted list.
                                            instruction.Status = ProductInstructionStatusEnum.Update;
                                            instruction.UpdatedProduct = OtherProducts[0];
                                        }
                                        Logger.Write($"Продукт {instruction.ProductDescription.Name} будет обновлен");
                                    }
                                    else
                                    {
                                        // Unknown makes WelcomePage show its error page.
                                        instruction.Status = ProductInstructionStatusEnum.Unknown;
                                        Logger.Write($"Установка продукта {instruction.ProductDescription.Name} не возможна, так как уже был установлен другой продукт");
                                    }
                                }
                                else
                                {
                                    // A silent update-by-version with nothing installed exits; the
                                    // status is still set to Install below.
                                    if (SilentInstallerService.IsSilentMode && SilentInstallerService.SilentInstallationType == SilentInstallationType.UpdateByVersion)
                                    {
                                        SilentInstallerService.ExitWithError("Программа не установлена", false);
                                    }
                                    instruction.Status = ProductInstructionStatusEnum.Install;
                                    Logger.Write($"Продукт {instruction.ProductDescription.Name} будет установлен");
                                }
                            }
                        }
                        else
                        {
                            if (productInstalled)
                            {
                                Logger.Write($@"Инструкция для деинсталяции найденого продукта: {installedProduct.Name} {installedProduct.Version} (от {installedProduct.BuildDate.ToShortDateString()} {installedProduct.BuildId})");

                                // Uninstall happens only when the versions compare equal and the
                                // build dates match; otherwise the instruction falls back to
                                // Reinstall.
                                if (CompareVersions(instruction.ProductDescription.Version, installedProduct.Version) == 0 && instruction.ProductDescription.BuildDate == installedProduct.BuildDate)
                                {
                                    // The install folder is cut at the first "\" plus locale:
                                    // C:\Apps\en\Prod with locale en gives C:\Apps. The match is a
                                    // plain, case-sensitive substring.
                                    var pathParts = installedProduct.InstallDir.Split(new string[] { @"\" + installedProduct.Locale }, StringSplitOptions.RemoveEmptyEntries);

                                    instruction.InstructionProcessor.ChosenPath = pathParts[0];
                                    instruction.Status = ProductInstructionStatusEnum.Uninstall;
                                    Logger.Write($"Старая версия продукта {instruction.ProductDescription.Name} будет удалена");
                                }
                                else
                                {
                                    instruction.Status = ProductInstructionStatusEnum.Reinstall;
                                    Logger.Write($"Старая версия продукта {instruction.ProductDescription.Name} будет переустановлена");
                                }

                            }
                            else
                            {
                                instruction.Status = ProductInstructionStatusEnum.Reinstall;
                                Logger.Write($"Старая версия продукта {instruction.ProductDescription.Name} будет переустановлена");
                            }
                        }
                        // Assigned last, so the checks above run for the first instruction only.
                        product = instruction;
                    }
                }
            }
        }

        /// <summary>
        /// Returns negative, zero or positive as CompareTo does: the part before the first
        /// underscore is compared as System.Version, and on a tie a version without a suffix ranks
        /// above one with a suffix, while two suffixes compare as culture-sensitive strings.
        /// </summary>
        private static int CompareVersions(string v1, string v2)
        {
            if (v1 == v2)
            {
                return 0;
            }

            string v1Number = v1;
            string v1Suffix = string.Empty;

            string v2Number = v2;
            string v2Suffix = string.Empty;

            if (v1.Contains("_"))
            {
                v1Number = v1.Substring(0, v1.IndexOf("_"));
                // The suffix keeps its underscore: 1.4_rc2 gives 1.4 and _rc2.
                v1Suffix = v1.Substring(v1.IndexOf("_"), v1.Length - v1.IndexOf("_"));
            }

            if (v2.Contains("_"))
            {
                v2Number = v2.Substring(0, v2.IndexOf("_"));
                v2Suffix = v2.Substring(v2.IndexOf("_"), v2.Length - v2.IndexOf("_"));
            }

            // new Version throws unless the numeric part has two to four dot-separated numbers.
            Version v1Version = new Version(v1Number);
            Version v2Version = new Version(v2Number);

            // Components compare as numbers, so 1.9 ranks below 1.10; 1.0 and 1.0.0 are not equal,
            // and 1.0 ranks lower.
            if (!v1Version.Equals(v2Version))
            {
                return v1Version.CompareTo(v2Version);
            }

            //всегда сравниваем более новую с более старой
            if (v1Suffix == string.Empty && v2Suffix != string.Empty)
            {
                // 1.4 against 1.4_rc gives 1, so the plain release counts as newer.
                return 1;
            }
            else if (v1Suffix != string.Empty && v2Suffix == string.Empty)
            {
                return -1;
            }

            // Both versions have suffixes: 1.4_a against 1.4_b gives a negative result.
            return v1Suffix.CompareTo(v2Suffix);
        }
        #endregion
    }
}
