// Stand-in for the help viewer that src/EEHTMLHelp/EEHelp.cs drives. The host's own help
// viewer is not available here: the help file and its topics are opened with the shell's
// default program instead.
using System.Diagnostics;

namespace AspenTech.HtmlHelp.StrongNameInvoke
{
    public class HtmlHelpStrongNameInvoker
    {
        /// <summary>
        /// Opens the help file. The application names, versions, title and extractor only
        /// describe the host's viewer and are not needed to open the file.
        /// </summary>
        public void HtmlHelpInitWrap(string strAppName, string strExternalVersion, string strInternalVersion,
            string strHelpFile, string strTitle, string strHelpExtractor, bool blnShow)
        {
            Process.Start(strHelpFile);
        }

        /// <summary>
        /// Opens the given topic, a file URL with its anchor.
        /// </summary>
        public void HtmlHelpDisplayTopicWrap(string strHelpTopic)
        {
            Process.Start(strHelpTopic);
        }

        /// <summary>
        /// The shell's program owns the windows it opened, so nothing is left to close.
        /// </summary>
        public void HtmlHelpCloseWrap()
        {
        }
    }
}
