using System.Windows;

namespace InstHostWpf.Forms
{
    /// <summary>
    /// Value type carrying one settable flag, IsUninstallMode, defaulting to false.
    /// </summary>
    public struct UninstallMessageInfo
    {
        public bool IsUninstallMode { get; set; }
    }
}
