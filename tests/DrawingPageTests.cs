/*
 * Checks that a new DrawingPage written with Serialize reads back through Deserialize as an empty
 * page, and that a stream holding some other serialized type makes Deserialize throw
 * SerializationException. One temp file is reused for both cases and deleted in the finally block.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Annotator;
using Xunit;

namespace Presenter.Tests
{
    public class DrawingPageTests
    {
        [Fact]
        public void A_saved_page_opens_again_and_a_file_holding_other_types_is_refused()
        {
            string file = Path.GetTempFileName();
            try
            {
                using (var stream = File.Create(file))
                    new DrawingPage().Serialize(stream);
                using (var stream = File.OpenRead(file))
                    Assert.True(DrawingPage.Deserialize(stream).IsEmpty);

                // Overwrites the same file with a BinaryFormatter payload of a List<int>, so
                // Deserialize gets a readable stream whose type is not a page.
                using (var stream = File.Create(file))
                    new BinaryFormatter().Serialize(stream, new List<int> { 1 });
                using (var stream = File.OpenRead(file))
                    Assert.Throws<SerializationException>(() => DrawingPage.Deserialize(stream));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
