/*
 * Tests the FileNameGenerator classes from DotCamViewer and VisualPresenter in the same way. After
 * Initialize on a root, Generate returns folder, prefix, a four-digit number and the given
 * extension. A second instance on the same root numbers on from the first, so the count is kept on
 * disk. When the test overwrites Index.Dat in that folder with text that is not a number, or with
 * nothing, numbering starts again at 0001.
 */
using System;
using System.IO;
using Xunit;

namespace Presenter.Tests
{
    public class FileNameGeneratorTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so each fact gets its own directory and
        /// neither test sees the other's index.
        /// </summary>
        readonly string _root = Path.Combine(Path.GetTempPath(), "fng-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_root))
                Directory.Delete(_root, true);
        }

        [Fact]
        public void DotCamViewer_numbers_on_across_instances_and_restarts_when_index_is_unreadable()
        {
            var first = new DotCamViewer.FileNameGenerator("Images", "Img");
            first.Initialize(_root);
            Assert.Equal(Path.Combine(_root, "Images", "Img0001.jpg"), first.Generate("jpg"));

            var second = new DotCamViewer.FileNameGenerator("Images", "Img");
            second.Initialize(_root);
            // Only the number carries over from the first instance; the extension comes from this
            // call's argument.
            Assert.Equal(Path.Combine(_root, "Images", "Img0002.png"), second.Generate("png"));

            File.WriteAllText(Path.Combine(_root, "Images", "Index.Dat"), "not a number");
            Assert.Equal(Path.Combine(_root, "Images", "Img0001.jpg"), second.Generate("jpg"));
        }

        [Fact]
        public void VisualPresenter_numbers_on_across_instances_and_restarts_when_index_is_unreadable()
        {
            var first = new VisualPresenter.FileNameGenerator("Videos", "Vid");
            first.Initialize(_root);
            Assert.Equal(Path.Combine(_root, "Videos", "Vid0001.mp4"), first.Generate("mp4"));

            var second = new VisualPresenter.FileNameGenerator("Videos", "Vid");
            second.Initialize(_root);
            Assert.Equal(Path.Combine(_root, "Videos", "Vid0002.mp4"), second.Generate("mp4"));

            // An empty index is treated like unreadable text: the next name restarts at 0001.
            File.WriteAllText(Path.Combine(_root, "Videos", "Index.Dat"), "");
            Assert.Equal(Path.Combine(_root, "Videos", "Vid0001.wmv"), second.Generate("wmv"));
        }
    }
}
