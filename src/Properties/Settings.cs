namespace EvdeLix.Properties
{
    internal sealed partial class Settings
    {
        /// <summary>
        /// Saves every setting. Each value is assigned to itself first, because Mono's settings
        /// provider writes a setting that still holds its default value as empty text, which then
        /// loads as an empty or unreadable value on the next start.
        /// </summary>
        public override void Save()
        {
            foreach (System.Configuration.SettingsProperty property in Properties)
            {
                this[property.Name] = this[property.Name];
            }
            base.Save();
        }
    }
}
