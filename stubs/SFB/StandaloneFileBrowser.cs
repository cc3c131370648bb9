// Replacement for the file-browser plug-in: it shows a Windows Forms OpenFileDialog.
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    public class StandaloneFileBrowser
    {
        /// <summary>Returns the chosen paths, or an empty array when the dialog is cancelled.</summary>
        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Title = title;
                dialog.InitialDirectory = directory;
                dialog.Filter = string.Join("|", extensions.Select(filter => filter.Name + "|" + string.Join(";", filter.Extensions.Select(extension => "*." + extension))));
                dialog.Multiselect = multiselect;
                WindowWrapper owner = new WindowWrapper(Process.GetCurrentProcess().MainWindowHandle);
                return dialog.ShowDialog(owner) == DialogResult.OK ? dialog.FileNames : new string[0];
            }
        }
    }
}
