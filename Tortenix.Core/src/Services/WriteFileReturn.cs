/*
 * Pairs a file path with a Stream. The parameterless constructor leaves both null, and this class
 * neither opens nor disposes the stream.
 */
using System.IO;

namespace Tortenix.Core.Services
{
    public class WriteFileReturn
    {
        public string FilePath { get; set; }
        public Stream FileStream { get; set; }

        public WriteFileReturn(string filePath, Stream fileStream)
        {
            FilePath = filePath;
            FileStream = fileStream;
        }

        public WriteFileReturn()
        {
        }
    }
}
