/*
 * Native length-plus-pointer blob; AsSpan views its bytes in place, and the checked cast throws
 * OverflowException if cbData exceeds int.MaxValue.
 */
using System;

namespace AuthenticodeExaminer.Interop
{
    internal struct CRYPTOAPI_BLOB
    {
        public unsafe ReadOnlySpan<byte> AsSpan()
        {
            return new ReadOnlySpan<byte>(this.pbData.ToPointer(), checked((int)this.cbData));
        }

        public uint cbData;

        public IntPtr pbData;
    }
}
