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
        private static readonly byte[] Payload = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("packed resource payload ", 200)));

        /// <summary>Three bytes, then the flag byte, stored inverted.</summary>
        private static MemoryStream Packed(byte flags, params byte[][] parts)
        {
            var stream = new MemoryStream();
            stream.Write(new byte[] { 1, 2, 3, (byte)~flags }, 0, 4);
            foreach (byte[] part in parts)
                stream.Write(part, 0, part.Length);
            stream.Position = 0;
            return stream;
        }

        [Fact]
        public void UnzipUndoesDeflateAndDesAndPassesPlainBytes()
        {
            var deflated = new MemoryStream();
            using (var deflate = new DeflateStream(deflated, CompressionMode.Compress, true))
                deflate.Write(Payload, 0, Payload.Length);
            Assert.Equal(Payload, PackedResource.Unzip(Packed(0x08, deflated.ToArray())));

            byte[] iv = { 8, 7, 6, 5, 4, 3, 2, 1 }, key = { 1, 2, 3, 4, 5, 6, 7, 8 };
            byte[] encrypted = new DESCryptoServiceProvider { IV = iv, Key = key }.CreateEncryptor().TransformFinalBlock(Payload, 0, Payload.Length);
            Assert.Equal(Payload, PackedResource.Unzip(Packed(0x02, iv, key, encrypted)));

            Assert.Equal(Payload, PackedResource.Unzip(Packed(0x00, Payload)));
        }
    }
}
