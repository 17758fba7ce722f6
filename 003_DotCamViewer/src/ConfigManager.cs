/*
 * Static hub for the settings and the archive folder. Load must run first: it chooses the settings
 * folder, loads the AppConfig or falls back to defaults, decides ArchiveRoot, and then builds one
 * FileNameGenerator per FileCategory rooted there. GetNextFileName depends on those generators.
 * ReConfig and Reset replace the published config. GetFullPath and GetAllFiles resolve folders
 * under ArchiveRoot and create them when absent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DotCamViewer
{
  public class ConfigManager
  {
    private static Dictionary<FileCategory, FileNameGenerator> _filenameGenerators;

    public static AppConfig Config { get; private set; }

    public static string ArchiveRoot { get; private set; }

    public static void Load(string configName)
    {
      // The shared documents folder is used when it already holds a folder with this name.
      // Otherwise the per-user documents folder is used, and the folder is created there if
      // needed.
      string folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), configName);
      if (!Directory.Exists(folderPath))
      {
        folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), configName);
        if (!Directory.Exists(folderPath))
          Directory.CreateDirectory(folderPath);
      }
      string configFile = Path.Combine(folderPath, "Config.xml");
      // Any read or parse error is swallowed, so a corrupt file falls back to defaults just like a
      // missing file or one with an old watermark. The defaults are not saved here.
      try
      {
        ConfigManager.Config = AppConfig.Load(configFile);
      }
      catch
      {
      }
      if (ConfigManager.Config == null)
        ConfigManager.Config = AppConfig.Default(configFile);
      // The environment variable takes priority over CustomArchiveRoot. A value naming a folder
      // that does not exist falls back to the settings folder.
      string environmentVariable = Environment.GetEnvironmentVariable("QuadeRiaLibPath");
      if (string.IsNullOrEmpty(environmentVariable))
        environmentVariable = ConfigManager.Config.CustomArchiveRoot;
      ConfigManager.ArchiveRoot = !string.IsNullOrEmpty(environmentVariable) && Directory.Exists(environmentVariable) ? environmentVariable : folderPath;
      // Must come after ArchiveRoot is set, because the generators create their folders under it.
      ConfigManager.Initialize(ConfigManager.Config);
    }

    /// <summary>
    /// Rebuilds the generators from the new folders and prefixes before the config is published.
    /// A chosen archive folder that exists becomes ArchiveRoot unless the environment variable
    /// sets it; nothing is saved.
    /// </summary>
    public static void ReConfig(AppConfig config)
    {
      if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("QuadeRiaLibPath")) && Directory.Exists(config.CustomArchiveRoot))
        ConfigManager.ArchiveRoot = config.CustomArchiveRoot;
      ConfigManager.Initialize(config);
      ConfigManager.Config = config;
    }

    public static AppConfig Reset()
    {
      // Keeps the same config file path and needs Load to have run first. Nothing is saved, and
      // the generators keep the old folders and prefixes.
      AppConfig appConfig = AppConfig.Default(ConfigManager.Config.ConfigFile);
      ConfigManager.Config = appConfig;
      return appConfig;
    }

    public static string GetNextFileName(FileCategory category, string ext)
    {
      // Only Image, Video and Document are registered; any other category throws
      // KeyNotFoundException.
      return ConfigManager._filenameGenerators[category].Generate(ext);
    }

    public static string GetFullPath(string folderName, string fileName)
    {
      string path = Path.Combine(ConfigManager.ArchiveRoot, folderName);
      if (!Directory.Exists(path))
        Directory.CreateDirectory(path);
      return Path.Combine(path, fileName);
    }

    public static string[] GetAllFiles(string folderName, string searchPattern)
    {
      string path = Path.Combine(ConfigManager.ArchiveRoot, folderName);
      if (!Directory.Exists(path))
        Directory.CreateDirectory(path);
      // Returns bare names without folder or extension; for example, "Img0003.jpg" becomes
      // "Img0003".
      return Directory.GetFiles(path, searchPattern).Select(x => Path.GetFileNameWithoutExtension(x)).ToArray();
    }

    private static void Initialize(AppConfig config)
    {
      ConfigManager._filenameGenerators = new Dictionary<FileCategory, FileNameGenerator>();
      ConfigManager._filenameGenerators.Add(FileCategory.Image, new FileNameGenerator(config.ImageFolder, config.ImageFilePrefix));
      ConfigManager._filenameGenerators.Add(FileCategory.Video, new FileNameGenerator(config.VideoFolder, config.VideoFilePrefix));
      // The folder and prefix for documents are fixed rather than read from the config.
      ConfigManager._filenameGenerators.Add(FileCategory.Document, new FileNameGenerator("Documents", "Doc"));
      foreach (FileNameGenerator filenameGenerator in ConfigManager._filenameGenerators.Values)
        filenameGenerator.Initialize(ConfigManager.ArchiveRoot);
    }
  }
}
