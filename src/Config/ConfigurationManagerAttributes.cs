namespace WingsOfTheForgottenGods.Config
{
    /// <summary>
    /// BepInEx's configuration manager reads this class by reflection from the tags of a config
    /// entry; plugins carry their own copy because the manager ships no shared assembly for it.
    /// Only the field this plugin sets is declared.
    /// </summary>
    internal sealed class ConfigurationManagerAttributes
    {
        /// <summary>
        /// When true, only server admins may change the entry in the configuration manager.
        /// </summary>
        public bool? IsAdminOnly;
    }
}
