/*
 * Loads the application settings from Config.xml in a per-user folder, picks the archive root, and
 * builds one file-name generator per file category rooted there. All state is static and shared,
 * so Load (or ReConfig) must run before GetNextFileName, since the generator table stays null
 * until Initialize fills it. GetFullPath and GetAllFiles resolve a named subfolder under
 * ArchiveRoot and create it first when it is missing. ReConfig swaps in new settings at run time
 * and rebuilds the generators against the current root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VisualPresenter
{
    public class ConfigManager
    {
        /// <summary>
        /// Filled by Initialize with exactly three entries: Image, Video and Document. Until Load
        /// or ReConfig runs it is null, so GetNextFileName fails with a NullReferenceException.
        /// </summary>
        private static Dictionary<FileCategory, FileNameGenerator> _filenameGenerators;

        public static AppConfig Config
        {
            get;
            private set;
        }

        public static string ArchiveRoot
        {
            get;
            private set;
        }

        /// <summary>
        /// Picks the first existing folder of Personal, LocalApplicationData and the QuadeRiaLibPath
        /// variable, and throws if none exists. The config folder is created under it when missing.
        /// </summary>
        public static void Load(string configName)
        {
            string specialLocation = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            if (!Directory.Exists(specialLocation))
            {
                specialLocation = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                if (!Directory.Exists(specialLocation))
                {
                    specialLocation = Environment.GetEnvironmentVariable("QuadeRiaLibPath");
                    if (string.IsNullOrEmpty(specialLocation) || !Directory.Exists(specialLocation))
                    {
                        throw new Exception("Can't find configuration location.");
                    }
                }
            }
            var configDir = Path.Combine(specialLocation, configName);
            if (!Directory.Exists(configDir))
            {
                Directory.CreateDirectory(configDir);
            }
            var configPath = Path.Combine(configDir, "Config.xml");
            // Any exception from AppConfig.Load is swallowed. Config then keeps its earlier value,
            // which is null on a first Load, and only a null value is replaced by the default
            // below.
            try
            {
                Config = AppConfig.Load(configPath);
            }
            catch
            {
                
            }

            if (Config == null)
            {
                Config = AppConfig.Default(configPath);
            }

            // The QuadeRiaLibPath variable overrides the configured archive root. A root that is
            // empty or does not exist falls back to the config folder.
            var rootDir = Environment.GetEnvironmentVariable("QuadeRiaLibPath");
            if (string.IsNullOrEmpty(rootDir))
            {
                rootDir = Config.CustomArchiveRoot;
            }

            ArchiveRoot = !string.IsNullOrEmpty(rootDir) && Directory.Exists(rootDir) ? rootDir : configDir;
            // Initialize hands ArchiveRoot to every generator, so the root has to be assigned
            // before this call.
            Initialize(Config);
        }

        public static void ReConfig(AppConfig config)
        {
            // A chosen archive folder that exists becomes the root, as in Load. Generators are
            // rebuilt before Config is swapped. If Initialize throws, the previous Config is kept.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("QuadeRiaLibPath")) && Directory.Exists(config.CustomArchiveRoot))
                ArchiveRoot = config.CustomArchiveRoot;
            Initialize(config);
            Config = config;
        }

        public static string GetNextFileName(FileCategory category, string ext)
        {
            // A category without an entry in the table throws KeyNotFoundException.
            return _filenameGenerators[category].Generate(ext);
        }

        public static string GetFullPath(string folderName, string fileName)
        {
            var fullDir = Path.Combine(ArchiveRoot, folderName);
            if (!Directory.Exists(fullDir))
            {
                Directory.CreateDirectory(fullDir);
            }

            // Only the folder is created; the file itself is neither created nor checked.
            return Path.Combine(fullDir, fileName);
        }

        public static string[] GetAllFiles(string folderName, string searchPattern)
        {
            var fullDir = Path.Combine(ArchiveRoot, folderName);
            if (!Directory.Exists(fullDir))
            {
                Directory.CreateDirectory(fullDir);
            }

            // Returns bare names without folder or extension, so "a.png" and "a.jpg" both come
            // back as "a" when the pattern matches both.
            return Directory.GetFiles(fullDir, searchPattern).Select(x => Path.GetFileNameWithoutExtension(x)).ToArray();
        }

        /// <summary>
        /// Replaces the whole table on every call instead of updating it. Image and Video take
        /// their folder and prefix from the config, while Document always uses the fixed
        /// "Documents" folder and "Doc" prefix.
        /// </summary>
        private static void Initialize(AppConfig config)
        {
            _filenameGenerators = new Dictionary<FileCategory, FileNameGenerator>();
            _filenameGenerators.Add(FileCategory.Image, new FileNameGenerator(config.ImageFolder, config.ImageFilePrefix));
            _filenameGenerators.Add(FileCategory.Video, new FileNameGenerator(config.VideoFolder, config.VideoFilePrefix));
            _filenameGenerators.Add(FileCategory.Document, new FileNameGenerator("Documents", "Doc"));

            foreach (var generator in _filenameGenerators.Values)
            {
                generator.Initialize(ArchiveRoot);
            }
        }
    }
}
