/*
 * Tests ContentMovieInfo. A video's duration is read through Video from an AVI header written
 * here, a web link gets a fixed 30 seconds, and equality goes by hash file name and movie type,
 * not by source path.
 */
using System;
using System.IO;
using System.Text;
using Structures;
using Xunit;

namespace Tests
{
    public class ContentMovieInfoTests
    {
        /// <summary>
        /// Writes the start of an AVI file: RIFF, the header list and its main header.
        /// </summary>
        private static void WriteAvi(string fileName, int microSecPerFrame, int totalFrames)
        {
            using (BinaryWriter writer = new BinaryWriter(File.Create(fileName), Encoding.ASCII))
            {
                // The sizes only fill the words Video skips. It checks the four-character codes
                // and, in avih, reads the first word and the word after 12 more bytes.
                writer.Write("RIFF".ToCharArray()); writer.Write(4 + 12 + 8 + 56);
                writer.Write("AVI ".ToCharArray());
                writer.Write("LIST".ToCharArray()); writer.Write(4 + 8 + 56);
                writer.Write("hdrl".ToCharArray());
                writer.Write("avih".ToCharArray()); writer.Write(56);
                writer.Write(microSecPerFrame);
                writer.Write(new byte[12]);
                writer.Write(totalFrames);
                // Pads the main header to its declared 56 bytes: 4 + 12 + 4 + 36.
                writer.Write(new byte[36]);
            }
        }

        [Fact]
        public void AVideoTakesItsLengthRoundedUpToWholeSeconds()
        {
            string file = Path.GetTempFileName();
            try
            {
                // 40000 microseconds times 305 frames is 12.2 seconds, which the test expects
                // rounded up to 13.
                WriteAvi(file, 40000, 305);

                ContentMovieInfo movie = new ContentMovieInfo(file, MovieTypes.Video);

                Assert.Equal(TimeSpan.FromSeconds(13), movie.Duration);
                Assert.Equal(TimeSpan.FromSeconds(30), new ContentMovieInfo("http://localhost/", MovieTypes.WebLink).Duration);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void FilesCompareByTheirHashNames()
        {
            ContentMovieInfo first = new ContentMovieInfo { FileName = @"c:\a.avi", HashFileName = "h1.avi" };

            Assert.Equal(first, new ContentMovieInfo { FileName = @"d:\b.avi", HashFileName = "h1.avi" });
            Assert.NotEqual(first, new ContentMovieInfo { FileName = @"c:\a.avi", HashFileName = "h2.avi" });
            Assert.NotEqual(first, new ContentMovieInfo { FileName = @"c:\a.avi", MovieType = MovieTypes.WebLink });
        }
    }
}
