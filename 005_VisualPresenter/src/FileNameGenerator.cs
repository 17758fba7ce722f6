/*
 * Produces numbered file paths inside a named subfolder of a root folder. Initialize sets the root
 * and creates the subfolder, and it must run before Generate. Each Generate call reads a counter
 * from Index.Dat, increments it, writes it back and builds prefix, four-digit number and
 * extension.
 */
using System.IO;

namespace VisualPresenter
{
    class FileNameGenerator
    {
        private string _rootFolder;
        private string _folderName;
        private string _prefix;

        public FileNameGenerator(string folderName, string prefix)
        {
            _folderName = folderName;
            _prefix = prefix;
        }

        public void Initialize(string rootFolder)
        {
            _rootFolder = rootFolder;

            string folder = Path.Combine(rootFolder, _folderName);

            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);
        }

        public string Generate(string ext)
        {
            // For example, prefix "Img", index 7 and "jpg" give Img0007.jpg; indexes above 9999
            // simply get more digits.
            var formatString = GetNextIndex().ToString("D4");
            var filename = $"{_prefix}{formatString}.{ext}";

            return Path.Combine(Path.Combine(_rootFolder, _folderName), filename);
        }

        private int GetNextIndex()
        {
            int current = 0;
            var markFile = Path.Combine(Path.Combine(_rootFolder, _folderName), "Index.Dat");
            if (File.Exists(markFile))
            {
                // A missing or unparsable counter leaves current at 0, so numbering starts at 1.
                int.TryParse(File.ReadAllText(markFile), out current);
            }
            // The counter advances on every call, even when no file is written for that name.
            // Existing files in the folder are not checked.
            File.WriteAllText(markFile, (++current).ToString());
            return current;
        }
    }
}
