// Stand-in for Microsoft.DirectX.AudioVideoPlayback, which can't be had here: Video reads a
// file's length from its own RIFF AVI header and plays nothing.
using System;
using System.IO;
using System.Text;

namespace Microsoft.DirectX.AudioVideoPlayback
{
    public class Video : IDisposable
    {
        /// <summary>
        /// Length in seconds: the main AVI header's total frames times its microseconds per frame.
        /// </summary>
        public double Duration { get; private set; }

        public Video(string fileName, bool autoRun)
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(fileName), Encoding.ASCII))
            {
                Expect(reader, "RIFF");
                Expect(reader, "AVI ");
                Expect(reader, "LIST");
                Expect(reader, "hdrl");
                Expect(reader, "avih");
                uint microSecPerFrame = reader.ReadUInt32();
                reader.ReadBytes(12);
                uint totalFrames = reader.ReadUInt32();
                Duration = (double)totalFrames * microSecPerFrame / 1000000;
            }
        }

        /// <summary>
        /// The file is closed once its header is read, so nothing is left to free.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Reads a chunk's four-character code, skipping the size that follows RIFF, LIST and avih.
        /// </summary>
        private static void Expect(BinaryReader reader, string code)
        {
            if (new string(reader.ReadChars(4)) != code)
                throw new InvalidDataException("Not an AVI file: " + code + " expected");
            if (code == "RIFF" || code == "LIST" || code == "avih")
                reader.ReadUInt32();
        }
    }
}
