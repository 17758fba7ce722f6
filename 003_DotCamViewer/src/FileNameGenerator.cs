/*
 * Produces numbered file paths for one folder and keeps the last used number in an Index.Dat file
 * inside it. Initialize must run before Generate so the root folder is known.
 */
using System.IO;

namespace DotCamViewer
{
  internal class FileNameGenerator
  {
    private string _rootFolder;
    private string _folderName;
    private string _prefix;

    public FileNameGenerator(string folderName, string prefix)
    {
      this._folderName = folderName;
      this._prefix = prefix;
    }

    public void Initialize(string rootFolder)
    {
      this._rootFolder = rootFolder;
      string path = Path.Combine(rootFolder, this._folderName);
      if (Directory.Exists(path))
        return;
      Directory.CreateDirectory(path);
    }

    public string Generate(string ext)
    {
      // For example, prefix "Img", ext "jpg" and index 7 give "Img0007.jpg". D4 pads to at least
      // four digits, so 12345 stays five digits.
      return Path.Combine(Path.Combine(this._rootFolder, this._folderName), string.Format("{0}{1}.{2}", this._prefix, this.GetNextIndex().ToString("D4"), ext));
    }

    private int GetNextIndex()
    {
      int result = 0;
      string path = Path.Combine(Path.Combine(this._rootFolder, this._folderName), "Index.Dat");
      if (File.Exists(path))
        int.TryParse(File.ReadAllText(path), out result);
      ++result;
      File.WriteAllText(path, result.ToString());
      return result;
    }
  }
}
