/*
 * Reads the embedded PKCS#7 signature of a file through CryptoAPI and turns each signer of that
 * message into a CmsSignature. Extract opens the file as a message handle and passes it to
 * GetSignatures. GetSignatures queries the signer count, copies the message content once, and then
 * reads each signer's info. Every parameter is fetched with two calls: the first uses a null
 * buffer to learn the size, the second passes a buffer of that size.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using AuthenticodeExaminer.Interop;

namespace AuthenticodeExaminer
{
    /// <summary>
    /// Extracts all signatures from a file.
    /// </summary>
    public static class SignatureTreeInspector
    {
        private const uint CRYPT_E_NO_MATCH = 0x80092009;

        /// <summary>
        /// Extracts all signatures from a file.
        /// </summary>
        /// <param name="filePath">The path to a file to inspect.</param>
        /// <returns>A list of signatures.</returns>
        public static IReadOnlyList<ICmsSignature> Extract(string filePath)
        {
            // Only embedded signed content in binary form is accepted, so any other file fails
            // this query rather than being parsed.
            if (!Crypt32.CryptQueryObject(
                CryptQueryObjectType.CERT_QUERY_OBJECT_FILE,
                filePath,
                CryptQueryContentFlagType.CERT_QUERY_CONTENT_FLAG_PKCS7_SIGNED_EMBED,
                CryptQueryFormatFlagType.CERT_QUERY_FORMAT_FLAG_BINARY,
                CryptQueryObjectFlags.NONE,
                out EncodingType _,
                out CryptQueryContentType __,
                out CryptQueryFormatType ___,
                IntPtr.Zero,
                out CryptMsgSafeHandle messageHandle,
                IntPtr.Zero))
            {
                int hResult = Marshal.GetLastWin32Error();
                switch ((uint)hResult)
                {
                    // No matching signed content is treated as an unsigned file and yields an
                    // empty list; every other error becomes a Win32Exception that carries the
                    // error code.
                    case CRYPT_E_NO_MATCH:
                        return Array.Empty<ICmsSignature>();
                    default:
                        throw new Win32Exception(hResult, "Failed to extract signature.");
                }
            }

            // The message handle is closed when this block exits, so anything the returned
            // signatures read from it has to be read while GetSignatures runs.
            using (messageHandle)
            {
                if (messageHandle.IsInvalid || messageHandle.IsClosed)
                {
                    return Array.Empty<ICmsSignature>();
                }

                return GetSignatures(messageHandle);
            }
        }

        private static IReadOnlyList<ICmsSignature> GetSignatures(CryptMsgSafeHandle messageHandle)
        {
            uint countSize = 0;
            // With the null buffer from LocalBufferSafeHandle.Zero, this call only writes the
            // required size into countSize.
            if (!Crypt32.CryptMsgGetParam(messageHandle, CryptMsgParamType.CMSG_SIGNER_COUNT_PARAM, 0, LocalBufferSafeHandle.Zero, ref countSize))
            {
                return Array.Empty<ICmsSignature>();
            }

            uint signerCount;
            using (LocalBufferSafeHandle countHandle = LocalBufferSafeHandle.Alloc(countSize))
            {
                if (!Crypt32.CryptMsgGetParam(messageHandle, CryptMsgParamType.CMSG_SIGNER_COUNT_PARAM, 0, countHandle, ref countSize))
                {
                    return Array.Empty<ICmsSignature>();
                }

                // The signer count is read as a 32-bit value from the start of the returned
                // buffer.
                signerCount = (uint)Marshal.ReadInt32(countHandle.DangerousGetHandle());
            }

            var results = new List<ICmsSignature>();
            uint certSize = 0;
            // Stays null when either content query fails; otherwise every signature receives the
            // same array.
            byte[] digest = null;

            // Obtain the message content.
            if (Crypt32.CryptMsgGetParam(messageHandle, CryptMsgParamType.CMSG_CONTENT_PARAM, 0, LocalBufferSafeHandle.Zero, ref certSize))
            {
                using (LocalBufferSafeHandle certHandle = LocalBufferSafeHandle.Alloc(certSize))
                {
                    if (Crypt32.CryptMsgGetParam(messageHandle, CryptMsgParamType.CMSG_CONTENT_PARAM, 0, certHandle, ref certSize))
                    {
                        digest = new byte[certSize];
                        Marshal.Copy(certHandle.DangerousGetHandle(), digest, 0, (int)certSize);
                    }
                }
            }

            // Extract each of the signer infos and add them to the results.
            for (uint index = 0; index < signerCount; index++)
            {
                uint signerSize = 0;
                if (!Crypt32.CryptMsgGetParam(messageHandle, CryptMsgParamType.CMSG_SIGNER_INFO_PARAM, index, LocalBufferSafeHandle.Zero, ref signerSize))
                {
                    // A signer whose info cannot be read is skipped, so the result can hold fewer
                    // entries than signerCount.
                    continue;
                }

                using (LocalBufferSafeHandle signerHandle = LocalBufferSafeHandle.Alloc(signerSize))
                {
                    if (!Crypt32.CryptMsgGetParam(messageHandle, CryptMsgParamType.CMSG_SIGNER_INFO_PARAM, index, signerHandle, ref signerSize))
                    {
                        continue;
                    }

                    // signerHandle is freed right after this constructor returns, so the signer
                    // data has to be used during construction.
                    results.Add(new CmsSignature(SignatureKind.Signature, messageHandle, signerHandle, digest));
                }
            }

            return results.AsReadOnly();
        }
    }
}
