/*
 * Exposes one user-scoped setting, Animes, holding a SaveState, through a single shared default
 * instance of ApplicationSettingsBase. Reads and writes go through the base class's indexer under
 * the key "Animes", which must match the property name.
 */
namespace MyAnimelistRecommender.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {

        /// <summary>
        /// Synchronized wraps the instance so that access from several threads is serialized.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::MyAnimelistRecommender.DataObject.SaveState Animes
        {
            get
            {
                return ((global::MyAnimelistRecommender.DataObject.SaveState)(this["Animes"]));
            }
            set
            {
                this["Animes"] = value;
            }
        }
    }
}
