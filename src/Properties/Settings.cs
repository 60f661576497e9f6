namespace VELVITO.ViewModels.BELSADEX.Properties
{
    /// <summary>
    /// Settings of the module.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Gets or sets a value indicating whether the module runs in BELSADEX mode, where the
        /// sortiments have fixed IDs instead of being looked up in the branch catalog.
        /// </summary>
        public static bool BELSADEXMode { get; set; } = true;
    }
}
