// Stand-in for AuthenticodeExaminer: FileInspector. There is no Windows trust check here, so no file is ever reported as signed.
namespace AuthenticodeExaminer
{
    /// <summary>How revocation of the signing certificates is checked.</summary>
    public enum RevocationChecking
    {
        /// <summary>Only cached revocation data, no network request.</summary>
        Offline,
    }

    /// <summary>The outcome of checking a file's Authenticode signature.</summary>
    public enum SignatureCheckResult
    {
        Valid,
        CertificateExpired,
        UntrustedRoot,
        NoSignature,
    }

    /// <summary>Checks the Authenticode signature of one file.</summary>
    public class FileInspector
    {
        public FileInspector(string filePath) => FilePath = filePath;

        public string FilePath { get; }

        /// <summary>
        /// Always <see cref="SignatureCheckResult.NoSignature"/>: this stand-in cannot establish that a
        /// signature is present and trusted, and it never reports a file as signed that is not.
        /// </summary>
        public SignatureCheckResult Validate(RevocationChecking revocationChecking) => SignatureCheckResult.NoSignature;
    }
}
