/*
 * Holds the viewer's saved settings and reads and writes them as XML with XmlSerializer, at a path
 * kept in a private field that does not go into the XML. Load returns null when the file is
 * missing or its WaterMark differs from CurrentWaterMark, and callers then fall back to Default,
 * which sets a fixed group of starting values. Load and Clone copy the path by hand, because
 * deserializing does not restore it. Save overwrites the file with every public read/write
 * property.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace DotCamViewer
{
  [Serializable]
  public class AppConfig
  {
    private string _configFile;
    /// <summary>
    /// Version stamp written into each new config. A saved file carrying any other value is
    /// rejected by Load, so changing this constant discards every older file.
    /// </summary>
    private const string CurrentWaterMark = "0001";

    public string WaterMark
    {
      get;
      set;
    }

    public string VideoDeviceName
    {
      get;
      set;
    }

    public string AudioDeviceName
    {
      get;
      set;
    }

    public int Resolution
    {
      get;
      set;
    }

    public int FlickerRemoval
    {
      get;
      set;
    }

    public int VideoFormat
    {
      get;
      set;
    }

    public int VideoQuality
    {
      get;
      set;
    }

    public int VideoRotateAngle
    {
      get;
      set;
    }

    public bool VideoFlipped
    {
      get;
      set;
    }

    public int FPS
    {
      get;
      set;
    }

    public string VideoFilePrefix
    {
      get;
      set;
    }

    public string ImageFilePrefix
    {
      get;
      set;
    }

    public string ImageFormat
    {
      get;
      set;
    }

    public string CustomArchiveRoot
    {
      get;
      set;
    }

    public int RecordResolution
    {
      get;
      set;
    }

    public string ImageFolder
    {
      get;
      set;
    }

    public string VideoFolder
    {
      get;
      set;
    }

    public bool PilotMode
    {
      get;
      set;
    }

    public long VisitStatusBits
    {
      get;
      set;
    }

    public int WritingPadToolbarLocation
    {
      get;
      set;
    }

    public string AuxVideoDeviceName
    {
      get;
      set;
    }

    public bool RawImageScan
    {
      get;
      set;
    }

    public bool EnableZoom
    {
      get;
      set;
    }

    public List<string> RecentDocuments
    {
      get;
      set;
    }

    public TouchFusion.WritingPad.DrawingConfig[] WritingPadConfigs
    {
      get;
      set;
    }

    /// <summary>
    /// Because this property is get-only, XmlSerializer skips it, so the path never appears in the
    /// saved XML.
    /// </summary>
    public string ConfigFile
    {
      get
      {
        return this._configFile;
      }
    }

    public void Save()
    {
      XmlSerializer xmlSerializer = new XmlSerializer(typeof (AppConfig));
      // StreamWriter replaces any existing file. I/O errors are passed on to the caller.
      using (StreamWriter streamWriter = new StreamWriter(this._configFile))
        xmlSerializer.Serialize(streamWriter, this);
    }

    /// <summary>
    /// The newest entry goes first and the list is capped at 20 by dropping the one pushed to index
    /// 20. Duplicates are kept. Every call writes the file. The list comes from Default or from the
    /// loaded file.
    /// </summary>
    public void AddRecentDocument(string filePath)
    {
      this.RecentDocuments.Insert(0, filePath);
      if (this.RecentDocuments.Count > 20)
        this.RecentDocuments.RemoveAt(20);
      this.Save();
    }

    public AppConfig Clone()
    {
      XmlSerializer xmlSerializer = new XmlSerializer(typeof (AppConfig));
      using (MemoryStream memoryStream = new MemoryStream())
      {
        xmlSerializer.Serialize(memoryStream, this);
        // Rewinds the stream so Deserialize reads the XML that was just written, starting from the
        // first byte.
        memoryStream.Position = 0L;
        AppConfig appConfig = (AppConfig) xmlSerializer.Deserialize(memoryStream);
        // The private path is not part of the XML, so it is copied here; this lets Save on the
        // clone write to the same file.
        appConfig._configFile = this._configFile;
        return appConfig;
      }
    }

    public static AppConfig Load(string configFile)
    {
      if (File.Exists(configFile))
      {
        using (StreamReader streamReader = new StreamReader(configFile))
        {
          // Malformed XML makes Deserialize throw, and the exception leaves this method;
          // ConfigManager.Load catches it.
          AppConfig appConfig = (AppConfig) new XmlSerializer(typeof (AppConfig)).Deserialize(streamReader);
          appConfig._configFile = configFile;
          // A file with an older or missing WaterMark is treated like a missing file: the method
          // returns null.
          if (appConfig.WaterMark == CurrentWaterMark)
            return appConfig;
        }
      }
      return null;
    }

    public static AppConfig Default(string configFile)
    {
      // Properties not listed here keep their CLR defaults. Device names, CustomArchiveRoot and
      // WritingPadConfigs are null, and PilotMode, RawImageScan and EnableZoom are false.
      return new AppConfig()
      {
        _configFile = configFile,
        WaterMark = CurrentWaterMark,
        Resolution = 720,
        VideoFormat = 0,
        FlickerRemoval = 0,
        VideoQuality = 3,
        VideoRotateAngle = 0,
        RecordResolution = 0,
        VideoFlipped = false,
        FPS = 15,
        VideoFilePrefix = "Vid",
        ImageFilePrefix = "Img",
        ImageFormat = "jpg",
        RecentDocuments = new List<string>(),
        ImageFolder = "Images",
        VideoFolder = "Videos",
        VisitStatusBits = 0L
      };
    }
  }
}
