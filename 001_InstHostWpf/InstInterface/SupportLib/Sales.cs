using System.Collections.Generic;
using InstInterface;

namespace SupportLib
{
    /// <summary>
    /// A purchase of a product in the user area.
    /// </summary>
    public class SaleDescription
    {
        public string Id { get; set; }

        /// <summary>
        /// Whether the licence is bound to this computer.
        /// </summary>
        public bool NeedActivate { get; set; }

        /// <summary>
        /// The computers the purchase is activated on.
        /// </summary>
        public List<HardwareDescription> HardwareList { get; set; } = new List<HardwareDescription>();
    }

    /// <summary>
    /// A purchase that can be activated on this computer, and what it costs.
    /// </summary>
    public class SaleHardwareAccessibility
    {
        public SaleDescription Sale { get; set; }

        public int Cost { get; set; }

        public override string ToString()
        {
            return $"{Sale?.Id} ({Cost})";
        }
    }

    /// <summary>
    /// A computer a purchase is activated on.
    /// </summary>
    public class HardwareDescription
    {
        public string Description { get; set; }
    }

    /// <summary>
    /// A licence file handed out by the user area.
    /// </summary>
    public class License : ILicense
    {
        public byte[] Data { get; set; }
    }
}
