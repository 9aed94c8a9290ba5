// Stand-ins for the host application's parts that the FSO update uses: the stream converter and cipher
// and the zip compressor.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Core.Lib.Interface;

namespace Core.Lib.Streams
{
    /// <summary>Copies a stream from its start.</summary>
    public class StreamConverter : IStreamConverter
    {
        public MemoryStream ToMemoryStream(Stream stream)
        {
            var memoryStream = new MemoryStream();
            if (stream.CanSeek)
            {
                stream.Position = 0;
            }

            stream.CopyTo(memoryStream);
            memoryStream.Position = 0;
            return memoryStream;
        }

        public byte[] ToArray(Stream stream) => this.ToMemoryStream(stream).ToArray();
    }

    /// <summary>AES keyed by the SHA-256 of the key text; the cipher text starts with its IV.</summary>
    public class StreamProtection : IStreamProtection
    {
        public Stream Decrypt(Stream stream, string key)
        {
            var data = ReadToEnd(stream);
            using (var aes = CreateAes(key))
            {
                aes.IV = data.Take(aes.BlockSize / 8).ToArray();
                return new MemoryStream(aes.CreateDecryptor().TransformFinalBlock(data, aes.IV.Length, data.Length - aes.IV.Length));
            }
        }

        public Stream Encrypt(Stream stream, string key)
        {
            var data = ReadToEnd(stream);
            using (var aes = CreateAes(key))
            {
                aes.GenerateIV();
                return new MemoryStream(aes.IV.Concat(aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length)).ToArray());
            }
        }

        private static Aes CreateAes(string key)
        {
            var aes = Aes.Create();
            using (var sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
            }

            return aes;
        }

        private static byte[] ReadToEnd(Stream stream)
        {
            var memoryStream = new MemoryStream();
            stream.CopyTo(memoryStream);
            return memoryStream.ToArray();
        }
    }
}

namespace Core.Lib.Files.Zip
{
    /// <summary>Reads zip archives; data that is no zip archive holds no entries.</summary>
    public class Compressor : ICompressor
    {
        public List<ZipStream> Decompress(string path, bool keepStructure)
        {
            using (var file = File.OpenRead(path))
            {
                return this.Decompress(file, keepStructure);
            }
        }

        public List<ZipStream> Decompress(Stream stream, bool keepStructure)
        {
            try
            {
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Read, true))
                {
                    return archive.Entries.Where(x => x.Name.Length > 0).Select(x => new ZipStream(keepStructure ? x.FullName : x.Name, Copy(x))).ToList();
                }
            }
            catch (InvalidDataException)
            {
                return new List<ZipStream>();
            }
        }

        private static Stream Copy(ZipArchiveEntry entry)
        {
            var memoryStream = new MemoryStream();
            using (var entryStream = entry.Open())
            {
                entryStream.CopyTo(memoryStream);
            }

            memoryStream.Position = 0;
            return memoryStream;
        }
    }
}
