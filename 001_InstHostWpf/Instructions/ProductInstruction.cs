/*
 * Installs, updates or uninstalls one built-in product and reports to the host's processor.
 * DoActions resets the journals and picks a fresh backup folder, then runs Install or Uninstall.
 * Every write goes through WriteFile and every removal through BackupFile, which move replaced
 * files aside instead of deleting them. On success the backups are deleted; on any exception,
 * cancellation included, InstallProcessError is sent and the journals stay for RollbackActions,
 * which undoes them in reverse. InstructionProcessor must be set before either method runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using InstInterface;
using InstInterface.Requirements;
using Microsoft.Win32;
using SupportLib;

namespace Instructions
{
    /// <summary>
    /// The built-in product: installs the payload folder beside this assembly, with the installer's
    /// own files as its uninstaller, into {chosen folder}\{locale}\{name}, and registers it. Every
    /// change is journalled, so that RollbackActions can undo it.
    /// </summary>
    public class ProductInstruction : IProductInstallInstruction
    {
        private const string MainFile = "readme.txt";
        private const string LicenseFile = "license";

        /// <summary>
        /// AddCustomParam adds or overwrites entries, so values given by the host replace the
        /// defaults set in the constructor.
        /// </summary>
        private readonly Dictionary<string, string> customParams;
        private readonly List<string> createdFiles = new List<string>();
        private readonly List<string> createdDirs = new List<string>();
        private readonly List<KeyValuePair<string, string>> movedFiles = new List<KeyValuePair<string, string>>();
        private string backupDir;
        /// <summary>
        /// True only when this run wrote a registration where none existed, so rolling back a
        /// reinstall keeps the registry keys that were already there.
        /// </summary>
        private bool registrationCreated;
        private bool deleteFromProgramFiles;
        private bool deleteFromAppData;
        private string oldExternalAssembliesPath;
        private string saleId;

        public ProductInstruction()
        {
            // ProductSize is the payload's total byte count rounded up to whole megabytes: 1 byte
            // gives 1, exactly 1048576 gives 1, and 1048577 gives 2. Without a payload folder it
            // is 0.
            ProductDescription = new ProductDescription
            {
                Manufacturer = "CyneRex",
                Locale = "en",
                Name = "CyneRex Sample",
                Version = "1.0.0.0",
                BuildDate = new DateTime(2025, 1, 1),
                BuildId = "1",
                TypeID = "1",
                ProductSize = Directory.Exists(PayloadPath)
                    ? (PayloadFiles().Sum(f => new FileInfo(Path.Combine(PayloadPath, f)).Length) + 1048575) / 1048576
                    : 0
            };
            // In the wizard a new user registers first (a registered one signs in from there); a silent
            // run signs in with /login and /password. Licence files of other installed versions are
            // removed at sign-in.
            customParams = new Dictionary<string, string> { ["NoLogin"] = SilentInstallerService.IsSilentMode ? "false" : "true", ["DeleteOldLicense"] = "true" };
        }

        /// <summary>
        /// Install enumerates this folder without checking that it exists, so a missing folder ends
        /// the installation with an error.
        /// </summary>
        public static string PayloadPath => Path.Combine(Path.GetDirectoryName(typeof(ProductInstruction).Assembly.Location), "payload");

        public ProductDescription ProductDescription { get; }

        public ProductInstructionStatusEnum Status { get; set; }

        public IProductInstallInstructionProcessor InstructionProcessor { get; set; }

        public ProductDescription UpdatedProduct { get; set; }

        public bool OnlyUpdateOldVersion => GetCustomParam("OnlyUpdateOldVersion") == "true";

        public bool UninstallIsDeleteFromProgramFiles { set => deleteFromProgramFiles = value; }

        public bool UninstallIsDeleteFromAppData { set => deleteFromAppData = value; }

        public string OldExternalAssembliesPath { set => oldExternalAssembliesPath = value; }

        public string SaleId { set => saleId = value; }

        public List<ILicense> Licenses { get; } = new List<ILicense>();

        /// <summary>
        /// Empty until Install or Uninstall has set InstallDir; Uninstall sets it first so that the
        /// desktop shortcut is included.
        /// </summary>
        public List<ShortcutItem> ProductShortcuts => ProductDescription.InstallDir == null
            ? new List<ShortcutItem>()
            : new List<ShortcutItem> { new ShortcutItem { Name = ProductDescription.Name, TargetPath = Path.Combine(ProductDescription.InstallDir, MainFile) } };

        private string AppDataPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ProductDescription.Manufacturer, ProductDescription.Name);

        /// <summary>
        /// The current user's Add or Remove Programs entry, keyed by manufacturer and product name
        /// only, so all versions share one entry.
        /// </summary>
        private string UninstallKey => $@"Software\Microsoft\Windows\CurrentVersion\Uninstall\{ProductDescription.Manufacturer} {ProductDescription.Name}";

        public string GetCustomParam(string name)
        {
            return name != null && customParams.TryGetValue(name, out string value) ? value : null;
        }

        public void AddCustomParam(string name, string value)
        {
            customParams[name] = value;
        }

        public IEnumerable<ProductRequirement> GetRequirements()
        {
            return new ProductRequirement[] { new DiskSpaceRequirement(ProductDescription.ProductSize), new WindowsRequirement() };
        }

        public RunAfterProcess GetRunAfterProcess()
        {
            return ProductDescription.InstallDir == null ? null : new RunAfterProcess { Path = Path.Combine(ProductDescription.InstallDir, MainFile) };
        }

        public void DoActions()
        {
            var processor = InstructionProcessor;
            // Clearing the journals and choosing a new backup folder makes a later rollback undo
            // only this run.
            createdFiles.Clear();
            createdDirs.Clear();
            movedFiles.Clear();
            registrationCreated = false;
            backupDir = Path.Combine(Path.GetTempPath(), "inst-" + Guid.NewGuid().ToString("N"));
            try
            {
                if (Status == ProductInstructionStatusEnum.Uninstall)
                {
                    Uninstall(processor);
                }
                else
                {
                    Install(processor);
                }
                // Backups are dropped only after everything has succeeded; after this, replaced or
                // removed files can no longer be brought back.
                DeleteBackups();
                processor.ReportProgress(ProductDescription.Name, 100);
                processor.InstallProcessDone(true);
            }
            catch (Exception e)
            {
                Logger.Write($"{ProductDescription.Name}: {Status} failed", e);
                // There is no rethrow: the failure reaches the host only through
                // InstallProcessError.
                processor.InstallProcessError($"{Status} of {ProductDescription.Name} failed", e.Message);
            }
        }

        public void RollbackActions()
        {
            try
            {
                // Created files go first, so that moving a backup back to its old path does not
                // meet a new file there. Progress counts down: for 4 files it reads 75, 50, 25, 0.
                for (int i = createdFiles.Count - 1; i >= 0; i--)
                {
                    File.Delete(createdFiles[i]);
                    InstructionProcessor.ReportProgress("Rollback: " + createdFiles[i], 100 * i / createdFiles.Count);
                }
                for (int i = movedFiles.Count - 1; i >= 0; i--)
                {
                    // Uninstall may have deleted the folder a file came from, so the folder is
                    // made again before the move.
                    Directory.CreateDirectory(Path.GetDirectoryName(movedFiles[i].Key));
                    File.Move(movedFiles[i].Value, movedFiles[i].Key);
                }
                for (int i = createdDirs.Count - 1; i >= 0; i--)
                {
                    // Folders are removed innermost first, because WriteFile listed them outermost
                    // first, and only when empty, so folders that hold restored or foreign files
                    // stay.
                    if (Directory.Exists(createdDirs[i]) && !Directory.EnumerateFileSystemEntries(createdDirs[i]).Any())
                    {
                        Directory.Delete(createdDirs[i]);
                    }
                }
                if (registrationCreated)
                {
                    Registry.CurrentUser.DeleteSubKeyTree(Utils.ProductKey(ProductDescription), false);
                    Registry.CurrentUser.DeleteSubKeyTree(UninstallKey, false);
                }
                DeleteBackups();
            }
            catch (Exception e)
            {
                // A failing step stops the remaining steps but is only logged; the host still gets
                // InstallProcessDone(false) below.
                Logger.Write($"{ProductDescription.Name}: rollback failed", e);
            }
            InstructionProcessor.InstallProcessDone(false);
        }

        /// <summary>
        /// Relative paths of the payload's files.
        /// </summary>
        private static IEnumerable<string> PayloadFiles()
        {
            // Strips the folder and its separator: C:\app\payload\docs\a.txt becomes docs\a.txt.
            return Directory.GetFiles(PayloadPath, "*", SearchOption.AllDirectories).Select(f => f.Substring(PayloadPath.Length + 1));
        }

        private void Install(IProductInstallInstructionProcessor processor)
        {
            // An update writes into the replaced product's folder, so UpdatedProduct must be set.
            // Otherwise the folder is {InstallPath, or ChosenPath when that is
            // null}\{locale}\{name}.
            string installDir = Status == ProductInstructionStatusEnum.Update
                ? UpdatedProduct.InstallDir
                : Path.Combine(processor.InstallPath ?? processor.ChosenPath, ProductDescription.Locale, ProductDescription.Name);
            ProductDescription.InstallDir = installDir;

            // The payload, then the installer's own files, which uninstall the product later.
            string hostDir = AppDomain.CurrentDomain.BaseDirectory;
            // Each pair holds a source path and a path relative to the install folder. Only the
            // running installer's top-level .exe, .dll and .config files are added.
            var files = PayloadFiles().Select(f => new KeyValuePair<string, string>(Path.Combine(PayloadPath, f), f))
                .Concat(Directory.GetFiles(hostDir).Where(f => new[] { ".exe", ".dll", ".config" }.Contains(Path.GetExtension(f).ToLowerInvariant()))
                    .Select(f => new KeyValuePair<string, string>(f, Path.GetFileName(f))))
                .ToList();
            if (oldExternalAssembliesPath != null && Directory.Exists(oldExternalAssembliesPath))
            {
                // Trimming a trailing separator makes the cut the same with or without one: for
                // D:\old\ and D:\old\x\a.dll, the relative path is ExternalAssemblies\x\a.dll.
                files.AddRange(Directory.GetFiles(oldExternalAssembliesPath, "*", SearchOption.AllDirectories)
                    .Select(f => new KeyValuePair<string, string>(f, Path.Combine("ExternalAssemblies", f.Substring(oldExternalAssembliesPath.TrimEnd('\\', '/').Length + 1)))));
            }
            var installed = new List<string>();
            for (int i = 0; i < files.Count; i++)
            {
                CopyFile(files[i].Key, Path.Combine(installDir, files[i].Value));
                installed.Add(files[i].Value);
                // Copying takes progress up to 90, for example 30, 60 and 90 for three files;
                // DoActions reports 100 at the end.
                processor.ReportProgress(files[i].Value, 90 * (i + 1) / files.Count);
                // Cancellation is checked after each copy, when the copied file is already
                // journalled; the exception ends in DoActions' catch like any other failure.
                if (processor.IsAbortedByUser)
                {
                    throw new OperationCanceledException("Cancelled by the user.");
                }
            }
            foreach (var license in Licenses.Where(l => l?.Data != null))
            {
                // Every licence goes to the same file. An earlier one is moved to the backup
                // folder first, so the last licence in the list is the one that stays.
                WriteFile(Path.Combine(installDir, LicenseFile), license.Data);
                installed.Add(LicenseFile);
            }

            string productKey = Utils.ProductKey(ProductDescription);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(productKey))
            {
                // This is read before writing, because WriteProductRegistration below sets
                // InstallDir and would hide whether the key is new.
                registrationCreated = key?.GetValue(nameof(ProductDescription.InstallDir)) == null;
            }
            // The installer's executable, copied above, serves as the uninstaller; a fixed file
            // name is used when no entry assembly is known.
            string uninstaller = Path.Combine(installDir, Path.GetFileName(System.Reflection.Assembly.GetEntryAssembly()?.Location ?? "InstHostWpf.exe"));
            Utils.WriteProductRegistration(ProductDescription, uninstaller);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(productKey))
            {
                key.SetValue("InstallPath", installDir);
                // The distinct relative paths are stored as a multi-string value, which Uninstall
                // reads back to know what to remove.
                key.SetValue("Files", installed.Distinct().ToArray());
                if (saleId != null)
                {
                    key.SetValue("SaleId", saleId);
                }
            }
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(UninstallKey))
            {
                key.SetValue("DisplayName", ProductDescription.Name);
                key.SetValue("DisplayVersion", ProductDescription.Version);
                key.SetValue("Publisher", ProductDescription.Manufacturer);
                key.SetValue("InstallLocation", installDir);
                key.SetValue("UninstallString", $"\"{uninstaller}\" /uninstall");
            }
            // The replaced version's key is removed only after the new version is registered. With
            // equal versions, both names address the same key, which must stay.
            if (Status == ProductInstructionStatusEnum.Update && UpdatedProduct.Version != ProductDescription.Version)
            {
                Registry.CurrentUser.DeleteSubKeyTree(Utils.ProductKey(ProductDescription, UpdatedProduct.Version), false);
            }
        }

        private void Uninstall(IProductInstallInstructionProcessor processor)
        {
            string productKey = Utils.ProductKey(ProductDescription);
            string[] files;
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(productKey))
            {
                // Without a registered InstallDir the uninstall fails at once, before anything is
                // touched.
                ProductDescription.InstallDir = key?.GetValue(nameof(ProductDescription.InstallDir)) as string
                    ?? throw new InvalidOperationException($"{ProductDescription.Name} {ProductDescription.Version} is not installed.");
                files = key.GetValue("Files") as string[] ?? new string[0];
            }
            string installDir = ProductDescription.InstallDir;
            var removed = files.Select(f => Path.Combine(installDir, f)).Concat(ProductShortcuts.Select(s => s.FilePath)).ToList();
            if (deleteFromProgramFiles && Directory.Exists(installDir))
            {
                removed.AddRange(Directory.GetFiles(installDir, "*", SearchOption.AllDirectories));
            }
            if (deleteFromAppData && Directory.Exists(AppDataPath))
            {
                removed.AddRange(Directory.GetFiles(AppDataPath, "*", SearchOption.AllDirectories));
            }
            // Distinct drops paths found twice, such as a listed file that the folder scan also
            // finds. Files that no longer exist are left out, because BackupFile moves them.
            removed = removed.Distinct().Where(File.Exists).ToList();
            for (int i = 0; i < removed.Count; i++)
            {
                // Files are moved into the backup folder, not deleted, so a rollback can put them
                // back until DeleteBackups runs.
                BackupFile(removed[i]);
                processor.ReportProgress(removed[i], 90 * (i + 1) / removed.Count);
            }
            foreach (string dir in new[] { installDir, AppDataPath }.Where(Directory.Exists))
            {
                // A subfolder's path is longer than its parent's, so sorting by length in
                // descending order empties children before their parents. The top folder comes
                // last, and any folder that still holds files stays.
                foreach (string sub in Directory.GetDirectories(dir, "*", SearchOption.AllDirectories).OrderByDescending(d => d.Length).Concat(new[] { dir }))
                {
                    if (!Directory.EnumerateFileSystemEntries(sub).Any())
                    {
                        Directory.Delete(sub);
                    }
                }
            }
            Registry.CurrentUser.DeleteSubKeyTree(productKey, false);
            Registry.CurrentUser.DeleteSubKeyTree(UninstallKey, false);
        }

        private void CopyFile(string source, string target)
        {
            // Copying a file onto itself, as when the installer runs from the folder it installs
            // into, is skipped; the comparison ignores case, as Windows paths do.
            if (string.Equals(Path.GetFullPath(source), Path.GetFullPath(target), StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            // WriteFile moves an existing target away first, so File.Copy, which does not
            // overwrite here, finds the path free.
            WriteFile(target, null);
            File.Copy(source, target);
        }

        /// <summary>
        /// Makes room for a new file, keeping any old one for rollback, and writes the data if given.
        /// </summary>
        private void WriteFile(string target, byte[] data)
        {
            string dir = Path.GetDirectoryName(target);
            var missing = new List<string>();
            // Walks up from the folder to the first one that exists, inserting at the front so the
            // list runs outermost first: for C:\A\B\f with only C:\ present, it gives C:\A, then
            // C:\A\B.
            for (string d = dir; !string.IsNullOrEmpty(d) && !Directory.Exists(d); d = Path.GetDirectoryName(d))
            {
                missing.Insert(0, d);
            }
            Directory.CreateDirectory(dir);
            createdDirs.AddRange(missing);
            if (File.Exists(target))
            {
                BackupFile(target);
            }
            // The target is journalled before any data is written, so a rollback also deletes a
            // file whose write failed.
            createdFiles.Add(target);
            if (data != null)
            {
                File.WriteAllBytes(target, data);
            }
        }

        private void BackupFile(string path)
        {
            Directory.CreateDirectory(backupDir);
            // Backups are named by their journal index (0, 1, 2), so names never collide within
            // one run's folder.
            string backup = Path.Combine(backupDir, movedFiles.Count.ToString());
            File.Move(path, backup);
            movedFiles.Add(new KeyValuePair<string, string>(path, backup));
        }

        private void DeleteBackups()
        {
            if (Directory.Exists(backupDir))
            {
                Directory.Delete(backupDir, true);
            }
        }
    }
}
