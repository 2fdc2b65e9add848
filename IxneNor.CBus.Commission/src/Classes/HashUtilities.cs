/*
 * Turns byte arrays into Base64 or lowercase hex text, computes SHA-256 or SHA-512 digests of
 * files on disk, and checks the signer certificate embedded in a signed file. The two hash methods
 * turn every failure, including a missing file, into an empty array instead of an exception, so
 * formatting their result as hex then yields an empty string.
 */
using System;
using System.Linq;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace IxneNor.CBus.Commission.Classes
{
    public static class HashUtilities
    {
        public static string ByteArrayToBase64(byte[] bytes)
        {
            return Convert.ToBase64String(bytes);
        }

        public static string ByteArrayToHexString(byte[] bytes)
        {
            var result = new StringBuilder();

            foreach (var b in bytes)
            {
                // X2 writes two uppercase hex digits per byte, and the whole text is lowercased at
                // the end; for example {0x0A, 0xFF} becomes "0aff".
                result.Append($"{b:X2}");
            }

            return result.ToString().ToLowerInvariant();
        }

        public static byte[] GetSha256HashCodeForFile(string filename)
        {
            try
            {
                if (!File.Exists(filename))
                {
                    // An empty array can be told apart from a real digest, because even a
                    // zero-length file hashes to 32 bytes.
                    return Array.Empty<byte>();
                }

                using (var sha256 = SHA256.Create())
                {
                    using (var fs = File.OpenRead(filename))
                    {
                        return sha256.ComputeHash(fs);
                    }
                }
            }
            catch (Exception)
            {
                return Array.Empty<byte>();
            }
        }

        public static byte[] GetSha512HashCodeForFile(string filename)
        {
            try
            {
                if (!File.Exists(filename))
                {
                    return Array.Empty<byte>();
                }

                using (var sha512 = SHA512.Create())
                {
                    using (var fs = File.OpenRead(filename))
                    {
                        return sha512.ComputeHash(fs);
                    }
                }
            }
            catch (Exception)
            {
                return Array.Empty<byte>();
            }
        }

        public static bool VerifyFileSignature(string filename)
        {
            // This method has no catch, unlike the hash methods, so a file without an embedded
            // signature makes this call throw.
            using (var caCert = X509Certificate.CreateFromSignedFile(filename))
            {
                using (var autCert = new X509Certificate2(caCert.Handle))
                {
                    // The result is that of chain validation of the signer certificate under the
                    // default policy.
                    return autCert.Verify();
                }
            }
        }
    }
}
