using System;

namespace InstInterface
{
    /// <summary>
    /// A product as an instruction describes it, or as an installation registered it.
    /// </summary>
    public class ProductDescription
    {
        public string Name { get; set; }

        public string Version { get; set; }

        public string Locale { get; set; }

        public string Manufacturer { get; set; }

        public string InstallDir { get; set; }

        public DateTime BuildDate { get; set; }

        public string BuildId { get; set; }

        /// <summary>
        /// Megabytes the installed product takes.
        /// </summary>
        public long ProductSize { get; set; }

        public string TypeID { get; set; }

        public override string ToString()
        {
            return $"{Name} {Version} ({Locale})";
        }
    }
}
