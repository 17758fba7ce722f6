/*
 * Plain settings holder with four integer and two boolean auto-properties and no logic of its own.
 */
namespace VisualPresenter {
    public class MultScanConfig {
        public int Interval { get; set; }
        public int MaxCount { get; set; }
        public int Countdown { get; set; }
        public int Reactive { get; set; }
        public bool SaveAsPDF { get; set; }
        public bool Landscape { get; set; }
    }
}
