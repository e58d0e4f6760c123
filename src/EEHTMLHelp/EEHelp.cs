/*
 * Wraps a help invoker so the app can open, show and close HTML help, with the invoker field as
 * the only shared state. InitHTMLHelp builds a per-user registry key path from the internal
 * version and reads a help extractor path from it. It then hands that path, the product name and
 * both versions to the invoker. CloseHTMLHelp sets the field to null, after which every method
 * here returns at once, so a new instance is needed to show help again.
 */
using System;
using Microsoft.Win32;
using AspenTech.HtmlHelp.StrongNameInvoke;

namespace EEHTMLHelp
{
    class HelpVersioning
    {
        public const string EE_APP_EXTERNAL_VERSION = "V12.0";

        /// <summary>
        /// The key path built in InitHTMLHelp uses this value in two separate segments, so changing
        /// it moves both.
        /// </summary>
        public const string EE_APP_INTERNAL_VERSION = "40.0";

        public const string EE_ACCE_APP_NAME = "Aspen Capital Cost Estimator";
        public const string EE_AICE_APP_NAME = "Aspen In-Plant Cost Estimator";
        public const string EE_APEA_APP_NAME = "Aspen Process Economic Analyzer";
    }
    /// <summary>
    /// Integration of aspenHelp with EE
    /// </summary>
    class EEHelp
    {
        #region Private data
        HtmlHelpStrongNameInvoker htmlHelpMan = new HtmlHelpStrongNameInvoker();
        #endregion Private data

        #region Public methods
        public void InitHTMLHelp(string strFileName)
        {
            if (htmlHelpMan == null)
            {
                return;
            }

            // Get the html help extractor filename
            string strHelpExtractor = string.Empty;
            string strRegistryKeyBaseEx = String.Format(@"Software\AspenTech\Aspen Icarus Products\" +
                HelpVersioning.EE_APP_INTERNAL_VERSION + @"\Kbase " +
                HelpVersioning.EE_APP_INTERNAL_VERSION + @"\InstallDir");
            // When the key is missing this is null, so the invoker is never initialised, though
            // DisplayHTMLHelp still forwards topics to it.
            RegistryKey pConfigurationKeyEx = Registry.CurrentUser.OpenSubKey(strRegistryKeyBaseEx, true);
            if (pConfigurationKeyEx != null)
            {
                // A missing value casts to a null extractor path; a non-string value throws, the
                // exception is swallowed and the path stays empty.
                try
                {
                    // Get the value of the key value name.
                    strHelpExtractor = (string)pConfigurationKeyEx.GetValue("HtmlHelpExtractor");
                }
                catch (Exception)
                {

                }
                pConfigurationKeyEx.Close();
                htmlHelpMan.HtmlHelpInitWrap(HelpVersioning.EE_ACCE_APP_NAME, HelpVersioning.EE_APP_EXTERNAL_VERSION,
                    HelpVersioning.EE_APP_INTERNAL_VERSION, strFileName,
                    "Aspen Capital Cost Estimator", strHelpExtractor, false);
            }
        }

        public void CloseHTMLHelp()
        {
            if (htmlHelpMan == null)
            {
                return;
            }

            htmlHelpMan.HtmlHelpCloseWrap();
            // Clearing the field makes a second close, and any later display, a no-op.
            htmlHelpMan = null;
        }

        public void DisplayHTMLHelp(string strHelpTopic)
        {
            if (htmlHelpMan == null)
            {
                return;
            }
            htmlHelpMan.HtmlHelpDisplayTopicWrap(strHelpTopic);
        }
        #endregion Public methods
    }
}
