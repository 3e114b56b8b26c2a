/*
 * Checks PackedResource.Unzip on streams built here: four header bytes, the last one holding the
 * flags inverted, then the body. A 0x08 stream carries a deflated body, a 0x02 stream carries the
 * IV and key ahead of the DES ciphertext, and a 0x00 stream carries plain bytes. Each must unpack
 * to the original data.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using A;
using Xunit;

namespace SmartConnection.Tests
{
    public class PackedResourceTests
    {
        /// <summary>
        /// The 24-byte phrase repeated 200 times gives 4800 bytes.
        /// </summary>
        private static readonly byte[] Payload = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("packed resource payload ", 200)));
        private static readonly byte[] Iv = { 8, 7, 6, 5, 4, 3, 2, 1 }, Key = { 1, 2, 3, 4, 5, 6, 7, 8 };

        /// <summary>Three bytes, then the flag byte, stored inverted.</summary>
        private static MemoryStream Packed(byte flags, params byte[][] parts)
        {
            var stream = new MemoryStream();
            // The bitwise not flips every bit: 0x08 is written as 0xF7, 0x02 as 0xFD and 0x00 as
            // 0xFF.
            stream.Write(new byte[] { 1, 2, 3, (byte)~flags }, 0, 4);
            foreach (byte[] part in parts)
                stream.Write(part, 0, part.Length);
            stream.Position = 0;
            return stream;
        }

        private static byte[] Deflated(byte[] data)
        {
            var deflated = new MemoryStream();
            // leaveOpen true keeps the MemoryStream usable after the DeflateStream is disposed,
            // and disposing it writes the final block before ToArray runs.
            using (var deflate = new DeflateStream(deflated, CompressionMode.Compress, true))
                deflate.Write(data, 0, data.Length);
            return deflated.ToArray();
        }

        /// <summary>
        /// .NET's defaults give CBC mode with PKCS7 padding, so the output is padded to whole
        /// 8-byte blocks: 4800 bytes become 4808, and 100 bytes become 104.
        /// </summary>
        private static byte[] Encrypted(byte[] data) => new DESCryptoServiceProvider { IV = Iv, Key = Key }.CreateEncryptor().TransformFinalBlock(data, 0, data.Length);

        [Fact]
        public void UnzipUndoesDeflateAndDesAndPassesPlainBytes()
        {
            Assert.Equal(Payload, PackedResource.Unzip(Packed(0x08, Deflated(Payload))));
            Assert.Equal(Payload, PackedResource.Unzip(Packed(0x02, Iv, Key, Encrypted(Payload))));
            Assert.Equal(Payload, PackedResource.Unzip(Packed(0x00, Payload)));

            // The output buffers are shared: a shorter unpack after a longer one gives back only its own bytes.
            byte[] shorter = Payload.Take(100).ToArray();
            Assert.Equal(shorter, PackedResource.Unzip(Packed(0x08, Deflated(shorter))));
            Assert.Equal(shorter, PackedResource.Unzip(Packed(0x02, Iv, Key, Encrypted(shorter))));
        }
    }
}
