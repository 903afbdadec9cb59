namespace ValsaTra.Library.Utility
{
    /// <summary>
    /// The group labels' setting names.
    /// </summary>
    public enum Groups
    {
        group_1, group_2, group_3, group_4
    }

    public static class Constants
    {
        /// <summary>
        /// Name of the setting that holds the reload interval in minutes.
        /// </summary>
        public const string RELOAD_INTERVAL = "ReloadInterval";
    }
}
