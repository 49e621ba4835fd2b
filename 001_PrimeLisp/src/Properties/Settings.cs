/*
 * Holds the application's settings object: one instance is created in a static field, wrapped by
 * ApplicationSettingsBase.Synchronized so calls on it are synchronized, and handed out through
 * Default. No setting properties are declared, and the constructor and both handlers are empty.
 */
using System.Configuration;
using System.Windows.Forms;
namespace PrimeLisp.Properties
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "9.0.0.0")]
    internal sealed class Settings :
    global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Built once when the class is first used; every read of Default returns this same
        /// wrapper.
        /// </summary>
        private static Settings defaultInstance = ((Settings)
         (global ::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        public Settings()
        {
        }

        private void SettingChangingEventHandler(object sender,
            SettingChangingEventArgs e)
        {
        }

        private void SettingsSavingEventHandler(object sender,
             System.ComponentModel.CancelEventArgs e)
        {
        }
    }

}
