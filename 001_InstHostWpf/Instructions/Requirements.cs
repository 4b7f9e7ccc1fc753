using System;
using System.IO;
using InstInterface.Requirements;

namespace Instructions
{
    /// <summary>
    /// Enough free space on the drive of the user's programs for the product.
    /// </summary>
    internal class DiskSpaceRequirement : ProductRequirement
    {
        private readonly long sizeMb;

        public DiskSpaceRequirement(long sizeMb)
        {
            this.sizeMb = sizeMb;
        }

        protected override bool Check()
        {
            var drive = new DriveInfo(Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)));
            WarningText = $"The product needs {sizeMb} MB of free space on drive {drive.Name}.";
            return drive.AvailableFreeSpace / 1048576 > sizeMb;
        }
    }

    /// <summary>
    /// Windows 7 or later; without it nothing else is checked.
    /// </summary>
    internal class WindowsRequirement : ProductRequirement
    {
        protected override bool Check()
        {
            var os = Environment.OSVersion;
            bool available = os.Platform == PlatformID.Win32NT && os.Version >= new Version(6, 1);
            WarningText = $"The product needs Windows 7 or later; this is {os}.";
            BreakProccess = !available;
            return available;
        }
    }
}
