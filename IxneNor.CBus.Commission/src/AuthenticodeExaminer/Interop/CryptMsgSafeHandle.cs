/*
 * Owns a CryptoAPI message handle and closes it with CryptMsgClose; because zero and -1 count as
 * invalid, closing is skipped for those values. The static InvalidHandle is created, marked
 * invalid and disposed when the type loads, leaving a closed sentinel that never releases
 * anything.
 */
using Microsoft.Win32.SafeHandles;

namespace AuthenticodeExaminer.Interop
{
    internal class CryptMsgSafeHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public static CryptMsgSafeHandle InvalidHandle { get; }

        static CryptMsgSafeHandle()
        {
            try
            {
                InvalidHandle = new CryptMsgSafeHandle(true);
                InvalidHandle.SetHandleAsInvalid();
            }
            finally
            {
                InvalidHandle?.Dispose();
            }
        }

        public CryptMsgSafeHandle(bool ownsHandle) : base(ownsHandle) { }

        public CryptMsgSafeHandle() : base(true) { }

        protected override bool ReleaseHandle()
        {
            return Crypt32.CryptMsgClose(this.handle);
        }
    }
}
