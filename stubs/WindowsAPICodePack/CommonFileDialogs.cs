// Stands in for the Windows API Code Pack's common file dialogs (Microsoft.WindowsAPICodePack.Dialogs):
// hands on to the framework's own dialogs, the WinForms folder browser and the Microsoft.Win32 save dialog.
using System.Collections.ObjectModel;
using System.Linq;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        Ok = 1,
        Cancel = 2,
    }

    public class CommonFileDialogFilter
    {
        // The extension list is separated by commas or semicolons, e.g. "jpg,png".
        public CommonFileDialogFilter(string rawDisplayName, string extensionList)
        {
            DisplayName = rawDisplayName;
            foreach (string extension in extensionList.Split(',', ';'))
                Extensions.Add(extension.Trim().TrimStart('*', '.'));
        }

        public string DisplayName { get; }
        public Collection<string> Extensions { get; } = new Collection<string>();
    }

    // Picks folders only.
    public class CommonOpenFileDialog
    {
        public string InitialDirectory { get; set; }
        public bool IsFolderPicker { get; set; }
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = InitialDirectory })
            {
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return CommonFileDialogResult.Cancel;
                FileName = dialog.SelectedPath;
                return CommonFileDialogResult.Ok;
            }
        }
    }

    public class CommonSaveFileDialog
    {
        public string InitialDirectory { get; set; }
        public Collection<CommonFileDialogFilter> Filters { get; } = new Collection<CommonFileDialogFilter>();
        // 1-based, as the filter index of the framework's dialog.
        public int SelectedFileTypeIndex { get; private set; }
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            var save = new Microsoft.Win32.SaveFileDialog
            {
                InitialDirectory = InitialDirectory,
                // e.g. "H.264 (*.mp4)|*.mp4"
                Filter = string.Join("|", Filters.Select(f =>
                {
                    string patterns = string.Join(";", f.Extensions.Select(e => "*." + e));
                    return f.DisplayName + " (" + patterns + ")|" + patterns;
                })),
            };
            if (save.ShowDialog() != true)
                return CommonFileDialogResult.Cancel;
            FileName = save.FileName;
            SelectedFileTypeIndex = save.FilterIndex;
            return CommonFileDialogResult.Ok;
        }
    }
}
