/*
 * Encrypts and decrypts files with AES using one key held in a static field, the IV being that
 * key's leading characters. EncryptFile writes a file's ciphertext to another file; DecryptXML
 * turns such ciphertext into an XDocument in memory, and DecryptFile writes the recovered text to
 * a file. All three set key and IV identically, which is what lets either decrypt method read
 * EncryptFile's output.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace EVVOTIA.V5.V5Monitor.Service
{
    class XmlDecryptor
    {
        /// <summary>
        /// Its ASCII bytes are the AES key, so it must have 16, 24 or 32 characters; changing it
        /// makes files encrypted earlier unreadable.
        /// </summary>
        private static string sKey = "ENCRYPTION_KEY_PLACEHOLDER_32CHR";

        internal static void EncryptFile(string sInputFilename,
   string sOutputFilename)
        {
            FileStream fsInput = new FileStream(sInputFilename,
               FileMode.Open,
               FileAccess.Read);
            
            FileStream fsEncrypted = new FileStream(sOutputFilename,
               FileMode.Create,
               FileAccess.Write);
            using (var AES = new AesCryptoServiceProvider())
            {
                AES.Key = Encoding.ASCII.GetBytes(sKey);
                // AES BlockSize is 128 bits, so 128 / 8 = 16: the IV is the key's first 16 ASCII
                // characters.
                AES.IV = Encoding.ASCII.GetBytes(sKey.ToCharArray(), 0, AES.BlockSize / 8);

                ICryptoTransform encryptor = AES.CreateEncryptor();
                CryptoStream cryptostream = new CryptoStream(fsEncrypted,
                   encryptor,
                   CryptoStreamMode.Write);

                // The buffer holds the whole input file, so the file is encrypted in a single
                // write.
                byte[] bytearrayinput = new byte[fsInput.Length];
                fsInput.Read(bytearrayinput, 0, bytearrayinput.Length);
                cryptostream.Write(bytearrayinput, 0, bytearrayinput.Length);
                // Closing writes the final padded block; without it the output would be truncated.
                cryptostream.Close();
            }
            fsInput.Close();
            fsEncrypted.Close();
        }

        internal static XDocument DecryptXML(string sInputFilename)
        {
            using (var AES = new AesCryptoServiceProvider())
            {
                AES.Key = Encoding.ASCII.GetBytes(sKey);
                AES.IV = Encoding.ASCII.GetBytes(sKey.ToCharArray(), 0, AES.BlockSize / 8);

                FileStream fsread = new FileStream(sInputFilename,
                   FileMode.Open,
                   FileAccess.Read);

                ICryptoTransform decryptor = AES.CreateDecryptor();
                CryptoStream cryptostreamDecr = new CryptoStream(fsread,
                   decryptor,
                   CryptoStreamMode.Read);
                string content;
                // Disposing the reader also closes the crypto stream and the file under it; text
                // is read as UTF-8 unless a byte order mark says otherwise.
                using (var reader = new StreamReader(cryptostreamDecr))
                {
                    content = reader.ReadToEnd();
                }
                // Decrypted text that is not well-formed XML makes Parse throw.
                return XDocument.Parse(content);
            }
        }

        internal static void DecryptFile(string sInputFilename,
   string sOutputFilename)
        {

            using (var AES = new AesCryptoServiceProvider())
            {
                AES.Key = Encoding.ASCII.GetBytes(sKey);
                AES.IV = Encoding.ASCII.GetBytes(sKey.ToCharArray(), 0, AES.BlockSize / 8);
              
                FileStream fsread = new FileStream(sInputFilename,
                   FileMode.Open,
                   FileAccess.Read);
                
                ICryptoTransform decryptor = AES.CreateDecryptor();
                CryptoStream cryptostreamDecr = new CryptoStream(fsread,
                   decryptor,
                   CryptoStreamMode.Read);
                // Creates or overwrites the output file, writing the text as UTF-8.
                StreamWriter fsDecrypted = new StreamWriter(sOutputFilename);
                using (var reader = new StreamReader(cryptostreamDecr))
                {
                    fsDecrypted.Write(reader.ReadToEnd());
                }
                fsDecrypted.Flush();
                fsDecrypted.Close();
            }
        }

    }

}
