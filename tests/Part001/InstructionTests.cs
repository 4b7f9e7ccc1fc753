/*
 * Runs the product instruction end to end: an install into a new folder under the user profile
 * followed by an uninstall, a cancel at a progress report, an install blocked by a stray file, and
 * the status the loader picks from what the registry records. The constructor calls Host.Restart
 * before every test, which deletes the product's registry tree and clears the cached service
 * singletons, so no test sees another's registration. Instruction links an instruction and a
 * Processor to each other in both directions. Reload drops the loader's cached instance so that
 * the next load reads the registry afresh.
 */
using System;
using System.IO;
using System.Linq;
using Instructions;
using InstHostWpf.Services;
using InstInterface;
using Microsoft.Win32;
using SupportLib;
using Xunit;

namespace Part001
{
    public class InstructionTests
    {
        public InstructionTests()
        {
            Host.Restart();
        }

        /// <summary>
        /// Both links are needed: the instruction reports progress and its outcome to the
        /// processor, and Processor.InstallProcessError calls back into the instruction to start
        /// the rollback.
        /// </summary>
        private static (ProductInstruction, Processor) Instruction(ProductInstructionStatusEnum status, string root)
        {
            var instruction = new ProductInstruction { Status = status };
            var processor = new Processor { Instruction = instruction, InstallPath = root };
            instruction.InstructionProcessor = processor;
            return (instruction, processor);
        }

        [Fact]
        public void InstallsRegistersAndUninstalls()
        {
            string root = Host.NewFolder();
            var (instruction, processor) = Instruction(ProductInstructionStatusEnum.Install, root);
            instruction.DoActions();

            // The payload is expected under the chosen root, then the language folder, then the
            // product name, the same pair that Host.ProductKey ends with.
            string dir = Path.Combine(root, "en", "CyneRex Sample");
            Assert.True(processor.Done);
            Assert.True(File.Exists(Path.Combine(dir, "readme.txt")));
            Assert.True(File.Exists(Path.Combine(dir, "docs", "guide.txt")));
            // A last report of 100 marks a finished run, not merely a run with no error.
            Assert.Equal(100, processor.Progress.Last());
            Assert.True(Utils.CheckProductRegistration("CyneRex", "en", "CyneRex Sample", "1.0.0.0", out var installed, out var others));
            Assert.Equal(dir, installed.InstallDir);
            Assert.Equal(new DateTime(2025, 1, 1), installed.BuildDate);
            Assert.Empty(others);
            Assert.Equal(Path.Combine(dir, "readme.txt"), instruction.GetRunAfterProcess().Path);

            // No install path is given: the uninstall is expected to find the folder through the
            // registration written by the install above.
            var (uninstall, uninstallProcessor) = Instruction(ProductInstructionStatusEnum.Uninstall, null);
            // The Directory.Exists check below depends on this flag, which asks for the files
            // themselves to be deleted as well.
            uninstall.UninstallIsDeleteFromProgramFiles = true;
            uninstall.DoActions();
            Assert.True(uninstallProcessor.Done);
            Assert.False(Directory.Exists(dir));
            Assert.False(Utils.CheckProductRegistration("CyneRex", "en", "CyneRex Sample", "1.0.0.0", out _, out _));
        }

        [Fact]
        public void CancelMidwayRollsBackWhatWasDone()
        {
            string root = Host.NewFolder();
            string dir = Path.Combine(root, "en", "CyneRex Sample");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "readme.txt"), "kept");
            var (instruction, processor) = Instruction(ProductInstructionStatusEnum.Install, root);
            // Processor counts its reports, so the abort flag is raised when the second report
            // arrives (Progress.Count 1, then 2), and the |= keeps it raised for every later
            // report.
            processor.CancelAtReport = 2;

            instruction.DoActions();

            Assert.False(processor.Done);
            Assert.Equal("Cancelled by the user.", processor.Error);
            // The readme that existed before the install must survive with its old text, so the
            // rollback may remove only what this run added and not the whole folder.
            Assert.Equal(new[] { "readme.txt" }, Directory.GetFileSystemEntries(dir).Select(Path.GetFileName));
            Assert.Equal("kept", File.ReadAllText(Path.Combine(dir, "readme.txt")));
            // No version key may remain: the registration is either rolled back or never written.
            Assert.Null(Registry.CurrentUser.OpenSubKey(Host.ProductKey + @"\1.0.0.0"));
        }

        [Fact]
        public void AnErrorRollsBackAndReportsIt()
        {
            string root = Host.NewFolder();
            // A file where the payload needs a folder: the copy fails after the first file.
            Directory.CreateDirectory(Path.Combine(root, "en", "CyneRex Sample"));
            // The file is named docs, so the payload's docs folder cannot be created in its place.
            File.WriteAllText(Path.Combine(root, "en", "CyneRex Sample", "docs"), "in the way");
            var (instruction, processor) = Instruction(ProductInstructionStatusEnum.Install, root);

            instruction.DoActions();

            Assert.False(processor.Done);
            Assert.NotNull(processor.Error);
            // Only the blocking file may remain; the readme copied before the failure has to be
            // taken away by the rollback.
            Assert.Equal(new[] { "docs" }, Directory.GetFileSystemEntries(Path.Combine(root, "en", "CyneRex Sample")).Select(Path.GetFileName));
        }

        [Fact]
        public void LoaderTellsInstallReinstallUnknownAndUninstall()
        {
            // Because the constructor wiped the registry, nothing is installed and the loader must
            // choose Install.
            var loader = InstructionLoader.GetInstance();
            loader.LoadSoftInstructions(new Processor());
            Assert.Equal(ProductInstructionStatusEnum.Install, loader.product.Status);

            string root = Host.NewFolder();
            var (instruction, _) = Instruction(ProductInstructionStatusEnum.Install, root);
            instruction.DoActions();
            // An installation the installer did not finish is no installation.
            Registry.CurrentUser.CreateSubKey(Host.ProductKey + @"\1.0.0.0").SetValue("Installed", false);
            loader = Reload();
            Assert.Equal(ProductInstructionStatusEnum.Install, loader.product.Status);

            Registry.CurrentUser.CreateSubKey(Host.ProductKey + @"\1.0.0.0").SetValue("Installed", true);
            loader = Reload();
            Assert.Equal(ProductInstructionStatusEnum.Reinstall, loader.product.Status);
            // The loader takes the folder from the registered install, which is the root used
            // above; ChoosenPath is spelled as the loader declares it.
            Assert.Equal(root, loader.ChoosenPath);

            // With the uninstall setting on, the loader must choose Uninstall and pass the
            // registered path on to the processor's ChosenPath.
            InstHost.AppSettings.Instance.Uninstall = true;
            var processor = new Processor();
            loader = Reload(processor);
            Assert.Equal(ProductInstructionStatusEnum.Uninstall, loader.product.Status);
            Assert.NotNull(processor.ChosenPath);
        }

        [Fact]
        public void AnotherVersionIsUnknownThenUpdated()
        {
            string root = Host.NewFolder();
            var (old, _) = Instruction(ProductInstructionStatusEnum.Install, root);
            old.ProductDescription.Version = "0.9.0.0";
            old.DoActions();

            var loader = Reload();
            // Any other installed version makes the status Unknown rather than Install, and the
            // loader lists that older version in OtherProducts.
            Assert.Equal(ProductInstructionStatusEnum.Unknown, loader.product.Status);
            Assert.Equal("0.9.0.0", Assert.Single(loader.OtherProducts).Version);

            // The products page: update the installed version.
            var product = (ProductInstruction)loader.product;
            var processor = new Processor { Instruction = product };
            product.InstructionProcessor = processor;
            product.Status = ProductInstructionStatusEnum.Update;
            product.UpdatedProduct = loader.OtherProducts[0];
            product.DoActions();

            Assert.True(processor.Done);
            Assert.True(Utils.CheckProductRegistration("CyneRex", "en", "CyneRex Sample", "1.0.0.0", out var installed, out var others));
            Assert.Equal(Path.Combine(root, "en", "CyneRex Sample"), installed.InstallDir);
            Assert.Empty(others);
        }

        private static InstructionLoader Reload(Processor processor = null)
        {
            // The loader is a singleton held in a private static field; without clearing that
            // field, GetInstance would hand back the loader with its earlier status.
            typeof(InstructionLoader).GetField("instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            var loader = InstructionLoader.GetInstance();
            loader.LoadSoftInstructions(processor ?? new Processor());
            return loader;
        }
    }
}
