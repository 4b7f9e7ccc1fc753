using System;
using System.Collections.Generic;
using System.IO;

namespace InstInterface
{
    /// <summary>
    /// A shortcut that an instruction names: its title and the file it opens.
    /// </summary>
    public class ShortcutItem
    {
        public string Name { get; set; }

        public string TargetPath { get; set; }

        /// <summary>
        /// The shortcut file on the user's desktop.
        /// </summary>
        public string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), Name + ".url");
    }

    public static class ProductShortcut
    {
        /// <summary>
        /// Puts an internet shortcut to each target on the user's desktop.
        /// </summary>
        public static void CreateShortcuts(IProductInstallInstruction instruction, IProductInstallInstructionProcessor processor, IEnumerable<ShortcutItem> shortcuts)
        {
            foreach (var shortcut in shortcuts ?? new ShortcutItem[0])
            {
                Directory.CreateDirectory(Path.GetDirectoryName(shortcut.FilePath));
                File.WriteAllText(shortcut.FilePath, "[InternetShortcut]\r\nURL=" + new Uri(shortcut.TargetPath).AbsoluteUri + "\r\n");
                processor?.ReportProgress($"{instruction.ProductDescription.Name}: {shortcut.FilePath}", 100);
            }
        }
    }
}
