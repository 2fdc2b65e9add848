/*
 * Owns native memory from LocalAlloc and returns it with LocalFree when disposed or finalized.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace AuthenticodeExaminer.Interop
{
    internal sealed class LocalBufferSafeHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        [DllImport("kernel32.dll", ExactSpelling = true)]
        [return: MarshalAs(UnmanagedType.SysInt)]
        private static extern IntPtr LocalFree(
            [In, MarshalAs(UnmanagedType.SysInt)] IntPtr hMem);

        [DllImport("kernel32.dll", ExactSpelling = true)]
        [return: MarshalAs(UnmanagedType.SysInt)]
        private static extern IntPtr LocalAlloc(
            [In, MarshalAs(UnmanagedType.U2)] ushort uFlags,
            [In, MarshalAs(UnmanagedType.SysInt)] IntPtr uBytes);

        public LocalBufferSafeHandle(bool ownsHandle) : base(ownsHandle) { }

        public LocalBufferSafeHandle() : this(true) { }

        /// <summary>
        /// Each read makes a new handle holding a null pointer, which size-query calls use as the
        /// "no buffer" argument; since zero counts as invalid, disposing it frees nothing.
        /// </summary>
        public static LocalBufferSafeHandle Zero
        {
            get
            {
                var handle = new LocalBufferSafeHandle(true);
                handle.SetHandle(IntPtr.Zero);
                return handle;
            }
        }

        public static LocalBufferSafeHandle Alloc(IntPtr size)
        {
            var handle = new LocalBufferSafeHandle(true);
            // Flags 0 requests fixed memory, so the returned value is the buffer address itself
            // and can be read through DangerousGetHandle.
            IntPtr allocHandle = LocalAlloc(0, size);
            handle.SetHandle(allocHandle);
            return handle;
        }

        public static LocalBufferSafeHandle Alloc(long size) => Alloc(new IntPtr(size));

        public static LocalBufferSafeHandle Alloc(int size) => Alloc(new IntPtr(size));

        protected override bool ReleaseHandle()
        {
            // LocalFree returns null on success, and that is mapped to the true result
            // ReleaseHandle expects.
            return IntPtr.Zero == LocalFree(this.handle);
        }
    }
}
