/*
 * Wraps ProtectedData for strings. Text is encoded as UTF-16 and protected under user or machine
 * scope with optional entropy, then returned as Base64; decryption reverses each step. The
 * one-argument Encrypt and Decrypt use machine scope, and the SecureString helpers convert to and
 * from plain strings around these calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace EVVOTIA.V5.Shared.Configuration
{
    public static class Encryption
    {
        /// <summary>
        /// Converted by value to the framework enum: User is 0 and Machine is 1, which match
        /// CurrentUser and LocalMachine there. LocalMachine is only another name for Machine.
        /// </summary>
        public enum DataProtectionScope
        {
            User,
            Machine,
            LocalMachine = Machine
        }

        /// <summary>
        /// Machine scope, as the services store their settings.
        /// </summary>
        public static string Encrypt(this string input)
        {
            return input.Encrypt(DataProtectionScope.Machine);
        }

        public static string Decrypt(this string encryptedData)
        {
            return encryptedData.Decrypt(DataProtectionScope.Machine);
        }

        public static string Encrypt(this SecureString input, DataProtectionScope dataScope, byte[] entropy = null)
        {
            return (ToInsecureString(input)).Encrypt(dataScope, entropy);
        }

        /// <summary>
        /// Decrypt must be given the same scope and entropy. A null input throws from GetBytes
        /// before anything is protected.
        /// </summary>
        public static string Encrypt(this string input, DataProtectionScope dataScope, byte[] entropy = null)
        {
            var encryptedData = ProtectedData.Protect(Encoding.Unicode.GetBytes(input), entropy, (global::System.Security.Cryptography.DataProtectionScope)dataScope);
            return Convert.ToBase64String(encryptedData);
        }

        public static string Decrypt(this string encryptedData, DataProtectionScope dataScope, byte[] entropy = null)
        {
            // Every failure gives an empty string, including bad Base64, the wrong scope or
            // entropy, or null input. Callers cannot tell an empty secret from a failed
            // decryption.
            try
            {
                var decryptedData = ProtectedData.Unprotect(Convert.FromBase64String(encryptedData), entropy, (global::System.Security.Cryptography.DataProtectionScope)dataScope);
                return Encoding.Unicode.GetString(decryptedData);
            }
            //We may get this if we try and do getValue on a secure string that hasn't been set
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public static SecureString DecryptToSecureString(this string encryptedData, DataProtectionScope dataScope, byte[] entropy = null)
        {
            return Decrypt(encryptedData, dataScope, entropy).ToSecureString();
        }

        #region Private

        public static SecureString ToSecureString(this string input)
        {
            var secureString = new SecureString();
            foreach (var c in input)
            {
                secureString.AppendChar(c);
            }
            // Read-only, so callers cannot append to or change the returned secret.
            secureString.MakeReadOnly();
            return secureString;
        }

        public static string ToInsecureString(this SecureString input)
        {
            var result = string.Empty;
            // The BSTR copy is zeroed and freed in the finally block even if the conversion
            // throws.
            var ptr = Marshal.SecureStringToBSTR(input);
            try
            {
                result = Marshal.PtrToStringBSTR(ptr);
            }
            finally
            {
                Marshal.ZeroFreeBSTR(ptr);
            }
            return result;
        }

        #endregion
    }
}
