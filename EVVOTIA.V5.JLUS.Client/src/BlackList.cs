/*
 * Reads and writes a fixed 72-byte Blowfish-encrypted record that holds a year, a month and a
 * numeric back value, kept in a file that must be named blacklst.enc. ToArray writes the
 * properties as ASCII digits into the private Header layout. It encrypts the back-value field once
 * on its own and then encrypts the whole header. The byte-array constructor reverses this: it
 * decrypts the header and then decrypts the back-value field again. Read and Write wrap this
 * around streams and files, and the static helpers report the file's age and update its
 * last-access time, which UpdateDatabaseListCommand uses as a timestamp.
 */
using EVVOTIA.V5.Shared.Settings;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using System;
using System.IO;

namespace EVVOTIA.V5.JLUS.Client
{
    public class BlackList
    {
        /// <summary>
        /// The ASCII bytes of this string are the Blowfish key for both directions, so changing it
        /// makes existing files undecodable.
        /// </summary>
        private const string Blowfish_Key = "BLOWFISH_KEY_PLACEHOLDER";
        private const int BlowfishBlockSize = 8; // Each block is 8 bytes long (64 bits).
        /// <summary>
        /// CheckFileSpec rejects any path whose file name differs from this (case-insensitively),
        /// so every file operation is tied to it.
        /// </summary>
        public const string DefaultFileName = "blacklst.enc";

        // Placeholder: supply the real 50-byte value
        static readonly byte[] UserPassMagicBlob = new byte[Header.UsrPwdSize];

        /// <summary>
        /// Plain-text layout: YearMonth at 0–5, CR LF at 6–7, BackValue at 8–15, comma CR LF at
        /// 16–18, the 50-byte blob at 19–68, and comma CR LF at 69–71; 6+2+8+3+50+3 = 72, which
        /// must equal Size.
        /// </summary>
        private struct Header
        {
            public const int Size = 72;
            public const int YearMonthSize = 6;
            public const int BackValueSize = 8;
            public const int CRLFSize = 2;          // Carriage Return / Line Feed
            public const int CommaSize = 1;         // separates "42,17"
            public const int UsrPwdSize = 50;
            public const int SerialNoSize = 6;

            public byte[] YearMonth { get; set; }
            public byte[] BackValue { get; set; }

            public byte[] RawData
            {
                // Short fields are zero-filled through GetBytes, so the output is always exactly
                // Size bytes.
                get
                {
                    byte CR = 0x0D;
                    byte LF = 0x0A;
                    byte COMMA = 0x2C;

                    byte[] output = new byte[Size];
                    int index = 0;

                    GetBytes(YearMonth, YearMonthSize, 0).CopyTo(output, index);
                    index += YearMonthSize;

                    output[index++] = CR;
                    output[index++] = LF;

                    GetBytes(BackValue, BackValueSize, 0).CopyTo(output, index);
                    index += BackValueSize;

                    output[index++] = COMMA;
                    output[index++] = CR;
                    output[index++] = LF;

                    UserPassMagicBlob.CopyTo(output, index);
                    index += UserPassMagicBlob.Length;

                    output[index++] = COMMA;
                    output[index++] = CR;
                    output[index++] = LF;

                    return output;
                }
                // Only YearMonth (offset 0) and BackValue (offset 8, after the CR LF) are read
                // back; separators and the blob are ignored.
                set
                {
                    YearMonth = GetBytes(value, YearMonthSize, 0);
                    BackValue = GetBytes(value, BackValueSize, YearMonthSize + 2);
                }
            }

            /// <summary>
            /// Copies up to length bytes from offset into a new array and stops when data runs out,
            /// leaving the tail zero; for example, length 8 at offset 8 of a 10-byte array copies 2
            /// bytes followed by 6 zeros.
            /// </summary>
            private byte[] GetBytes(byte[] data, int length, int offset)
            {
                byte[] target = new byte[length];

                // Copy all of the source byte to the target array
                for (int src = 0, dst = offset; (src < length) && (dst < data.Length); src++, dst++)
                {
                    target[src] = data[dst];
                }

                return target;
            }
        }

        public uint Year { get; set; }
        public uint Month { get; set; }
        public uint BackValue { get; set; }

        /// <summary>
        /// The path last read or written; it is null for instances built from raw bytes or with the
        /// parameterless constructor, and Write() with no argument falls back to it.
        /// </summary>
        public string FileSpec { get; private set; }

        public BlackList() { }

        public BlackList(byte[] rawData)
            : this()
        {
            try
            {
                // This is thrown inside the try, so callers receive it as the inner exception of
                // BlackListHeaderDecodeException.
                if (rawData.Length < Header.Size)
                {
                    throw new BlackListInvalidHeaderException();
                }

                FileSpec = null;

                // Decrypt the supplied raw data and convert it to a Header structure
                BufferedBlockCipher decypter = new BufferedBlockCipher(new BlowfishEngine());
                decypter.Init(false, new KeyParameter(System.Text.Encoding.ASCII.GetBytes(Blowfish_Key)));
                byte[] rawHeader = new byte[decypter.GetOutputSize(Header.Size)];
                // Only the leading header-sized span of rawData is decrypted; any further input is
                // ignored.
                decypter.ProcessBytes(rawData, 0, rawHeader.Length, rawHeader, 0);

                // Check that we are not working with a blank blacklist file
                Header h = new Header { RawData = rawHeader };

                byte[] s = h.YearMonth;

                // A zero first byte marks a blank file and gives Year and Month 0; otherwise the
                // six ASCII digits split four and two, so "200001" gives 2000 and 1, and
                // non-digits make uint.Parse throw.
                if (s[0] == 0)
                {
                    Year = 0;
                    Month = 0;
                }
                else
                {
                    Year = uint.Parse(System.Text.Encoding.ASCII.GetString(s, 0, 4));
                    Month = uint.Parse(System.Text.Encoding.ASCII.GetString(s, 4, 2));
                }

                // Extract BackValue
                rawHeader = new byte[decypter.GetOutputSize(Header.BackValueSize)];
                // The back-value field was encrypted on its own before the header was, so it is
                // decrypted a second time here before being parsed.
                decypter.ProcessBytes(h.BackValue, 0, Header.BackValueSize, rawHeader, 0);
                BackValue = uint.Parse(System.Text.Encoding.ASCII.GetString(rawHeader, 0, Header.BackValueSize));
            }
            catch (Exception generalException)
            {
                // Every failure, including a short input, surfaces as this single type with the
                // original as its inner exception.
                throw new BlackListHeaderDecodeException(generalException);
            }
        }

        public static string GetDefaultFileSpec()
        {
            EVVOTIASettingsProvider settingsSvc = new EVVOTIASettingsProvider();
            return Path.Combine(settingsSvc.UserPath, DefaultFileName);
        }

        public static BlackList Read(Stream rawStream)
        {
            // Anything less than 72 bytes of data will have no use
            byte[] rawData = new byte[Header.Size];

            // Bytes the stream does not supply stay zero and are still treated as ciphertext.
            rawStream.Read(rawData, 0, rawData.Length);

            return new BlackList(rawData);
        }

        public static BlackList Read(string fileSpec = null)
        {
            BlackList result;

            // A blank path becomes the default and a wrong file name throws; a missing file yields
            // an all-zero instance instead of an error.
            if (CheckFileSpec(ref fileSpec))
            {
                using (FileStream fs = new FileStream(fileSpec, FileMode.Open, FileAccess.Read))
                {
                    result = Read(fs);
                }
            }
            else
            {
                result = new BlackList();
            }

            // Recording the resolved path even for a missing file lets a later Write() with no
            // argument create the file there.
            result.FileSpec = fileSpec;
            return result;
        }

        public byte[] ToArray()
        {
            try
            {
                // Create a header object
                Header h = new Header();

                // Encrypt the YearMonth data and Back image data
                BufferedBlockCipher cipher = new BufferedBlockCipher(new BlowfishEngine());
                cipher.Init(true, new KeyParameter(System.Text.Encoding.ASCII.GetBytes(Blowfish_Key)));

                // Encode and encrypt the YearMonth information
                byte[] dataIn = new byte[Header.YearMonthSize];
                byte[] dataOut;

                // Year 2000 and Month 1 become "200001"; a year above 9999 overflows the six-byte
                // buffer, so CopyTo throws, which surfaces as BlackListHeaderEncodeException.
                System.Text.Encoding.ASCII.GetBytes(Year.ToString("d4") + Month.ToString("d2")).CopyTo(dataIn, 0);
                h.YearMonth = dataIn;

                // Encode and encrypt the BackValue information
                dataIn = new byte[Header.BackValueSize];
                // Digits are left-aligned and zero-padded to eight bytes; more than eight digits
                // overflows the buffer and throws.
                System.Text.Encoding.ASCII.GetBytes(BackValue.ToString("d")).CopyTo(dataIn, 0);
                dataOut = new byte[cipher.GetOutputSize(dataIn.Length)];
                // This field is encrypted by itself before going into the header, matching the
                // double decryption in the constructor.
                cipher.ProcessBytes(dataIn, 0, Header.BackValueSize, dataOut, 0);
                h.BackValue = dataOut;

                // Encrypt the Header data
                dataIn = h.RawData;
                dataOut = new byte[cipher.GetOutputSize(dataIn.Length)];
                cipher.ProcessBytes(dataIn, 0, dataIn.Length, dataOut, 0);

                return dataOut;
            }
            catch (Exception generalException)
            {
                throw new BlackListHeaderEncodeException(generalException);
            }

        }

        public void Write(Stream rawStream)
        {
            byte[] rawHeader = ToArray();
            rawStream.Write(rawHeader, 0, rawHeader.Length);
        }

        /// <summary>
        /// Save the current state of the Blacklist header to the specified file. If the file
        /// already exists, it is overwritten.
        /// </summary>
        /// <param name="fileSpec">The optional file to be written. If this parameter is not
        /// supplied, the last loaded Blacklist read via Read() is used. When this parameter is
        /// not supplied and no file was previously loaded, the default file is used.</param>
        public void Write(string fileSpec = null)
        {
            if (fileSpec == null)
            {
                fileSpec = FileSpec;
            }

            // The result is ignored because FileMode.Create makes the file either way; only the
            // name check and the default substitution matter here.
            CheckFileSpec(ref fileSpec);

            using (FileStream fs = new FileStream(fileSpec, FileMode.Create, FileAccess.ReadWrite))
            {
                Write(fs);
                // This is set only after Write(fs) returns, so a failed write keeps the previous
                // path.
                FileSpec = fileSpec;
            }
        }

        /// <summary>
        /// Sets the last-access time, which GetAgeSinceLastAccess reads back, and returns the
        /// resolved path, or null when the file does not exist.
        /// </summary>
        public static string Touch(string fileSpec = null)
        {
            if (CheckFileSpec(ref fileSpec))
            {
                File.SetLastAccessTimeUtc(fileSpec, DateTime.UtcNow);
                return fileSpec;
            }

            return null;
        }

        /// <summary>
        /// Through the ref parameter, callers continue with the resolved path after a blank one is
        /// replaced by the default.
        /// </summary>
        private static bool CheckFileSpec(ref string fileSpec)
        {
            if (string.IsNullOrWhiteSpace(fileSpec))
            {
                fileSpec = GetDefaultFileSpec();
            }

            return CheckFileSpec(fileSpec);
        }

        private static bool CheckFileSpec(string fileSpec)
        {
            string fileName = Path.GetFileName(fileSpec);

            // The name is compared case-insensitively; only the file-name part is checked, not the
            // folder.
            if (!fileName.Equals(DefaultFileName, StringComparison.InvariantCultureIgnoreCase))
            {
                throw new BlackListInvalidFilenameException();
            }

            return File.Exists(fileSpec);
        }

        public static TimeSpan GetAge(string fileSpec = null)
        {
            // If we cannot find the file the age must be infinity.
            if (!CheckFileSpec(ref fileSpec))
            {
                // Returning MaxValue makes any "older than" test true for a missing file.
                return TimeSpan.MaxValue;
            }

            return DateTime.UtcNow - File.GetCreationTimeUtc(fileSpec);
        }

        public static TimeSpan GetAgeSinceLastAccess(string fileSpec = null)
        {
            // If we cannot find the file the age must be infinity.
            if (!CheckFileSpec(ref fileSpec))
            {
                Program.Log.DebugFormat("Cannot check filespec for file {0}", ((null == fileSpec) ? "Not Exist!" : fileSpec));

                return TimeSpan.MaxValue;
            }

            // Same as GetAge but measured from the last-access time, the value Touch sets.
            return DateTime.UtcNow - File.GetLastAccessTimeUtc(fileSpec);
        }
    }
}
