/*
 * Holds the application's settings as public read/write properties with defaults, written to and
 * read from one XML file by XmlSerializer. The file path lives in a private field that the
 * serializer skips, so Load, Clone and Default each set it by hand. Load returns null unless the
 * file exists and its WaterMark equals the current constant. Save writes every public property
 * back to that path, and AddRecentDocument calls Save after each insert.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Xml.Serialization;
using Annotator;
using TouchFusion.WritingPad;
using VideoCapture;

namespace VisualPresenter
{
    [Serializable]
    public class AppConfig
    {
        /// <summary>
        /// Load compares the WaterMark read from disk with this value, so a file saved with any
        /// other mark loads as null.
        /// </summary>
        private const string CurrentWaterMark = "0008";

        /// <summary>
        /// XmlSerializer ignores private fields, so this is never written or read; every instance
        /// must get it assigned before Save is called.
        /// </summary>
        private string _configFile;

        /// <summary>
        /// Starts at the current mark so that a new or default instance saves a file Load will
        /// accept.
        /// </summary>
        public string WaterMark { get; set; } = CurrentWaterMark;
        public string VideoDeviceName { get; set; }
        public string AudioDeviceName { get; set; }
        public int FlickerRemoval { get; set; }
        public int Resolution { get; set; } = 720;
        public int VideoQuality { get; set; } = 3;
        public int FPS { get; set; } = 15;
        public int VideoFormat { get; set; }
        public int VideoRotateAngle { get; set; }
        public bool VideoFlipped { get; set; }
        public string VideoFilePrefix { get; set; } = "Vid";
        public string ImageFilePrefix { get; set; } = "Img";
        public string ImageFormat { get; set; } = "jpg";
        public string ImageFolder { get; set; } = "Images";
        public string VideoFolder { get; set; } = "Videos";
        public string CustomArchiveRoot { get; set; }
        public int RecordResolution { get; set; }
        public string VisorColor { get; set; } = "#FF008000";
        public bool WideCompatibilityMode { get; set; } = true;
        public bool PilotMode { get; set; }
        public int[] MultiScreen { get; set; } = new[] { 2, 2 };
        public long VisitStatusBits { get; set; }
        public int WritingPadToolbarLocation { get; set; }
        public string AuxVideoDeviceName { get; set; }
        public bool DisableNavigator { get; set; }
        public bool DisableZoom { get; set; }
        public Int32Rect PipWindowPosition { get; set; }

        public HidConfig CameraConfig { get; set; } = HidConfig.Default();
        public MultScanConfig MultiScanSettings { get; set; } = MultiScan.DefaultConfig;
        public Annotator.DrawingConfig[] DrawingConfigs { get; set; } = AnnotationWheel.DefaultDrawingConfigs;
        public TouchFusion.WritingPad.DrawingConfig[] WritingPadConfigs { get; set; }


        public List<string> RecentDocuments { get; set; } = new List<string>();

        /// <summary>
        /// Replaces the whole file at the bound path; a null path makes the StreamWriter
        /// constructor throw.
        /// </summary>
        public void Save()
        {
            var serializer = new XmlSerializer(typeof(AppConfig));
            using (var writer = new StreamWriter(_configFile))
                serializer.Serialize(writer, this);
        }

        public void AddRecentDocument(string filePath)
        {
            // Newest entries go first; an existing equal entry is not removed, so reopening a file
            // lists it twice.
            RecentDocuments.Insert(0, filePath);

            // Keeps at most 20 entries: inserting into a list of 20 gives 21, and index 20, the
            // oldest, is dropped.
            if (RecentDocuments.Count > 20)
            {
                RecentDocuments.RemoveAt(20);
            }

            Save();
        }

        /// <summary>
        /// Builds a fresh default instance bound to the same file; this instance is left unchanged
        /// and nothing is saved.
        /// </summary>
        public AppConfig Reset()
        {
            return Default(_configFile);
        }

        /// <summary>
        /// Deep copy by serializing to memory and reading it back, so arrays and nested configs are
        /// not shared with the source.
        /// </summary>
        public AppConfig Clone()
        {
            var serializer = new XmlSerializer(typeof(AppConfig));
            using (var stream = new MemoryStream())
            {
                serializer.Serialize(stream, this);
                // Rewinds the stream so that Deserialize reads from the start of what was just
                // written.
                stream.Position = 0;
                var config = (AppConfig)serializer.Deserialize(stream);
                // The path has to be copied by hand because serialization drops it.
                config._configFile = _configFile;
                return config;
            }
        }

        /// <summary>
        /// Deserialization errors on a malformed file are not caught here and reach the caller.
        /// </summary>
        public static AppConfig Load(string configFile)
        {
            if (File.Exists(configFile))
            {
                var serializer = new XmlSerializer(typeof(AppConfig));
                using (var reader = new StreamReader(configFile))
                {
                    var config = (AppConfig)serializer.Deserialize(reader);
                    config._configFile = configFile;

                    if (config.WaterMark == CurrentWaterMark)
                        return config;
                }
            }

            return null;
        }

        public static AppConfig Default(string configFile)
        {
            return new AppConfig { _configFile = configFile };
        }
    }
}
