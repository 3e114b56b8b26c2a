/*
 * Reads one installed program's entry from the local-machine registry, and unpacks byte payloads
 * that may be DES-encrypted, deflate-compressed, both or neither. InstalledProgram finds its
 * matching subkey once, in the constructor, and every property then reads values from that one
 * key. PackedResource skips three header bytes and reads a fourth whose inverted bits act as
 * flags. The encrypted branch decrypts into a shared static buffer, and that buffer then feeds the
 * deflate branch. Both buffers are static and reused, so the locked Unzip(Stream) wrapper is the
 * entry point that serialises access to them.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using System.IO.Compression;

namespace A
{
    class InstalledProgram
    {
        string ProgramName { get; set; }
        /// <summary>
        /// The matching subkey found by the constructor. It is null when no entry matched or the
        /// search failed before a match, and every property tests it.
        /// </summary>
        RegistryKey _applicationNode;

        public InstalledProgram(string ProgramName)
        {
            this.ProgramName = ProgramName;

            try
            {
                String InstallerNode = FN.U(2116);
                // GetRegistryNode opens this path under HKEY_LOCAL_MACHINE in the registry view
                // that matches the OS bitness.
                RegistryKey UninstallNode = GetRegistryNode(InstallerNode);

                var subKeysName = UninstallNode.GetSubKeyNames();

                // Every subkey is checked and the loop never exits early, so when several entries
                // carry the same name the last one enumerated wins.
                for (var i = 0; i < subKeysName.Length; i++)
                {
                    var subKeyName = subKeysName[i];
                    RegistryKey currentSubNode = UninstallNode.OpenSubKey(subKeyName + FN.U(2274));

                    if (currentSubNode == null)
                        continue;

                    // The comparison ignores case under the current culture. A missing value
                    // converts to an empty string, so it never matches a non-empty name.
                    if (string.Equals(Convert.ToString(currentSubNode.GetValue(FN.U(1968))), ProgramName, StringComparison.CurrentCultureIgnoreCase))
                        _applicationNode = currentSubNode;
                }
            }
            catch
            {
                // Any registry error stops the search where it stands. The object is still built,
                // and it reports not installed unless a match was already stored.
                ;
            }
        }

        public bool IsInstalled { get { return ApplicationIsInstalled(); } }
        public string InstallLocation { get { return GetApplicationValue(FN.U(1939)); } }
        public string DisplayName { get { return GetApplicationValue(FN.U(1968)); } }
        public string DisplayVersion { get { return GetApplicationValue(FN.U(1991)); } }
        public string ApplicationVersion
        {
            get
            {
                // The value named by FN.U(2022) is rewritten: two substrings are replaced by the
                // same text, a third is removed, the result is trimmed, and a fixed suffix is
                // appended.
                return GetApplicationValue(FN.U(2022)).Replace(FN.U(2053), FN.U(2058)).Replace(FN.U(2065), FN.U(2058)).Replace(FN.U(2070), "").Trim() + FN.U(2093);
            }
        }

        RegistryKey GetRegistryNode(string subkey)
        {
            RegistryView view;
            // On a 64-bit OS the 64-bit view lets even a 32-bit process see the native key tree
            // instead of the redirected one.
            if (Environment.Is64BitOperatingSystem)
                view = RegistryView.Registry64;
            else
                view = RegistryView.Registry32;

            RegistryKey rootKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view);
            // An empty or null path returns the hive root itself.
            if (string.IsNullOrEmpty(subkey))
                return rootKey;

            return rootKey.OpenSubKey(subkey);
        }

        String GetApplicationValue(String KeyName)
        {
            // Returns null when no entry was found. Otherwise it returns the value as a string,
            // which is empty when that value is absent from the key.
            if (_applicationNode == null)
                return null;
            return Convert.ToString(_applicationNode.GetValue(KeyName));
        }

        bool ApplicationIsInstalled()
        {
            if (_applicationNode == null)
                return false;
            return true;
        }
    }

    class PackedResource
    {
        /// <summary>
        /// Guards the two shared streams below, which every unpack clears and rewrites.
        /// </summary>
        static readonly object asyncGzipLock;

        static readonly int memStreamMax = int.MaxValue;
        static readonly int memStreamMin = int.MinValue;

        /// <summary>
        /// Reused buffer for decrypted bytes. Callers get a copy through ToArray, so reusing the
        /// buffer later does not change arrays already returned.
        /// </summary>
        static readonly MemoryStream inflatedStream;
        static readonly MemoryStream gzipOut;

        static PackedResource()
        {
            inflatedStream = new MemoryStream(0);
            gzipOut = new MemoryStream(0);

            asyncGzipLock = new object();
        }

        private static string getAssemblyName(Assembly asm)
        {
            // Returns the text of FullName before the first comma, which is the simple assembly
            // name, or the whole string when there is no comma.
            string name = asm.FullName;
            int i = name.IndexOf(',');

            if (i >= 0)
                name = name.Substring(0, i);

            return name;
        }

        private static byte[] getAssemblyPublicKey(Assembly asm)
        {
            try
            {
                string fname = asm.FullName;
                int i = fname.IndexOf("PublicKeyToken=");
                if (i < 0)
                    i = fname.IndexOf("publickeytoken=");
                if (i < 0)
                    return null;

                // 15 is the length of "PublicKeyToken=", so i now points at the first character of
                // the token. An unsigned assembly shows "null" there.
                i += 15;

                // assembly was not signed
                if (fname[i] == 'N' || fname[i] == 'n')
                    return null;

                // assembly was signed
                string p = fname.Substring(i, 16);
                // Exactly 16 hex digits are taken; a shorter remainder throws and the catch
                // returns null. On a little-endian machine GetBytes gives 77 66 … 00 for
                // 0x0011223344556677, and the reverse restores the text order.
                long l = long.Parse(p, NumberStyles.HexNumber);
                byte[] b = BitConverter.GetBytes(l);
                Array.Reverse(b);

                return b;
            }
            catch { }
            return null;
        }

        internal static byte[] Unzip(Stream stream)
        {
            byte[] result;
            lock (asyncGzipLock)
            { result = Unzip(97, stream); }
            return result;
        }

        internal static byte[] Decompress(long cikvalue, Stream stream)
        {
            // On any failure the unpack is tried once more from the same start, under the lock.
            long start = stream.Position;
            // The retry sits outside the try, so a second failure reaches the caller. The stream
            // must be seekable for the rewind.
            try { return Unzip(stream); }
            catch { stream.Position = start; return Unzip(stream); }
        }

        internal static byte[] Unzip(long cikvalue, object stream)
        {
            // Callers must hold asyncGzipLock, because this method writes both shared streams.
            Stream inputStream = (Stream)stream;
            MemoryStream ms = null;

            int i;
            // Skips three header bytes; the byte after them holds the flags.
            for (i = 1; i < 4; i++)
                inputStream.ReadByte();

            ushort cssflags = (ushort)inputStream.ReadByte();
            // Flags are stored inverted: 0xF5 becomes 0x0A, which sets both the encrypted bit and
            // the deflate bit. At end of stream ReadByte gives -1, which after the cast and
            // inversion leaves no flag set.
            cssflags = (ushort)~cssflags;

            // encrypted
            if ((cssflags & 0x02) != 0)
            {
                DESCryptoServiceProvider ddes = new DESCryptoServiceProvider();

                byte[] iv = new byte[8];
                // An 8-byte IV and an 8-byte key follow the flag byte, so the ciphertext begins 16
                // bytes after it.
                inputStream.Read(iv, 0, 8);
                ddes.IV = iv;

                byte[] compPublicKey = new byte[8];
                inputStream.Read(compPublicKey, 0, 8);

                bool keyIsNull = true;
                foreach (byte b in compPublicKey)
                {
                    if (b != 0)
                    {
                        keyIsNull = false;
                        break;
                    }
                }

                // A stored key of all zero bytes means the key comes from the executing assembly's
                // public key token instead.
                if (keyIsNull)
                    compPublicKey = getAssemblyPublicKey(Assembly.GetExecutingAssembly());

                ddes.Key = compPublicKey;

                if (inflatedStream == null)
                {
                    if (memStreamMax == int.MaxValue)
                        inflatedStream.Capacity = (int)inputStream.Length;
                    else
                        inflatedStream.Capacity = memStreamMax;
                }
                // The shared buffer is emptied and written again from the start.
                inflatedStream.SetLength(0);

                ICryptoTransform des = ddes.CreateDecryptor();


                int blockSize = des.InputBlockSize;

                byte[] outBlock = new byte[des.OutputBlockSize];
                byte[] inBlock = new byte[des.InputBlockSize];

                i = (int)inputStream.Position;
                // Full blocks are decrypted while more than one block remains. From position 20
                // with length 44 and 8-byte blocks, the loop reads at 20 and 28 and then stops at
                // 36, leaving the last 8 bytes for the final block.
                while (i + blockSize < inputStream.Length)
                {
                    inputStream.Read(inBlock, 0, blockSize);
                    int outCount = des.TransformBlock(inBlock, 0, blockSize, outBlock, 0);
                    inflatedStream.Write(outBlock, 0, outCount);
                    i += blockSize;
                }

                inputStream.Read(inBlock, 0, (int)(inputStream.Length - i));
                // The last 1 to blockSize bytes go through TransformFinalBlock, which also removes
                // the padding.
                byte[] finalBlock = des.TransformFinalBlock(inBlock, 0, (int)(inputStream.Length - i));

                inflatedStream.Write(finalBlock, 0, finalBlock.Length);

                inputStream = inflatedStream;
                // The decrypted buffer, rewound, becomes the input for the deflate step below.
                inputStream.Position = 0;
                ms = inflatedStream;
            }

            // is gzip
            if ((cssflags & 0x08) != 0)
            {
                if (gzipOut == null)
                {
                    if (memStreamMin == int.MinValue)
                        gzipOut.Capacity = (int)inputStream.Length * 2;
                    else
                        gzipOut.Capacity = memStreamMin;
                }
                gzipOut.SetLength(0);

                // Raw deflate data is read either from the decrypted buffer or straight from the
                // source stream just after the flag byte.
                DeflateStream backStream = new DeflateStream(inputStream, CompressionMode.Decompress);
                int bufferSize = 1000;
                byte[] gzBuffer = new byte[bufferSize];

                int nRead;
                // Output is copied in 1000-byte chunks until Read returns 0.
                do
                {
                    nRead = backStream.Read(gzBuffer, 0, bufferSize);

                    if (nRead > 0)
                        gzipOut.Write(gzBuffer, 0, nRead);

                } while (nRead > 0);

                ms = gzipOut;
            }

            // When any flag was set, the result is a copy of whichever shared buffer was written
            // last.
            if (ms != null)
                return ms.ToArray();

            // With no flags set, the bytes that remain after the flag byte are returned as stored.
            byte[] bytes = new byte[(int)(inputStream.Length - inputStream.Position)];
            inputStream.Read(bytes, 0, bytes.Length);

            return bytes;
        }
    }
}
