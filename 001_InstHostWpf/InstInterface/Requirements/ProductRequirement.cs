namespace InstInterface.Requirements
{
    /// <summary>
    /// Something a product needs on this machine. Define checks it; two requirements of the same
    /// type are the same requirement, so it is checked once for all products.
    /// </summary>
    public abstract class ProductRequirement
    {
        public bool IsAvailable { get; private set; }

        /// <summary>
        /// When set, a missing requirement is only reported, not offered for download.
        /// </summary>
        public bool NoAddSoftware { get; set; }

        /// <summary>
        /// Whether the inspection stops at this requirement.
        /// </summary>
        public bool BreakProccess { get; protected set; }

        public bool NeedReboot { get; protected set; }

        public string WarningText { get; protected set; }

        public string ExternalLink { get; protected set; }

        public void Define()
        {
            IsAvailable = Check();
            if (NoAddSoftware)
            {
                ExternalLink = null;
            }
        }

        protected abstract bool Check();

        public override bool Equals(object obj)
        {
            return obj != null && obj.GetType() == GetType();
        }

        public override int GetHashCode()
        {
            return GetType().GetHashCode();
        }
    }
}
