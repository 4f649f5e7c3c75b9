// Stands in for MpqLib (CArchive, CFileStream), which no registry serves:
// only the members s2ma manager calls, handing the work on to Debian's StormLib (libstorm.so.9).
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace MpqLib.Mpq
{
    static class StormLib
    {
        const string lib = "libstorm.so.9";

        [DllImport(lib)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SFileOpenArchive(string name, uint priority, uint flags, out IntPtr archive);

        [DllImport(lib)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SFileCloseArchive(IntPtr archive);

        [DllImport(lib)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SFileOpenFileEx(IntPtr archive, string name, uint scope, out IntPtr file);

        [DllImport(lib)]
        public static extern uint SFileGetFileSize(IntPtr file, IntPtr sizeHigh);

        [DllImport(lib)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SFileReadFile(IntPtr file, byte[] buffer, uint toRead, out uint read, IntPtr overlapped);

        [DllImport(lib)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SFileCloseFile(IntPtr file);
    }

    public class CArchive : IDisposable
    {
        const uint readOnlyFlag = 0x100; // STREAM_FLAG_READ_ONLY
        internal IntPtr handle;

        public CArchive(string fileName, bool readOnly)
        {
            if (!StormLib.SFileOpenArchive(fileName, 0, readOnly ? readOnlyFlag : 0, out handle))
            {
                throw new IOException("Could not open the archive " + fileName);
            }
        }

        public void Dispose()
        {
            if (handle != IntPtr.Zero)
            {
                StormLib.SFileCloseArchive(handle);
                handle = IntPtr.Zero;
            }
        }
    }

    public class CFileStream : IDisposable
    {
        IntPtr handle;

        public CFileStream(CArchive archive, string fileName)
        {
            if (!StormLib.SFileOpenFileEx(archive.handle, fileName, 0, out handle))
            {
                throw new FileNotFoundException(fileName + " is not in the archive", fileName);
            }
        }

        public long Length
        {
            get { return StormLib.SFileGetFileSize(handle, IntPtr.Zero); }
        }

        // StormLib answers false at the end of the file; the bytes read up to there still count.
        public byte[] Read(int count)
        {
            byte[] buffer = new byte[count];
            uint read;
            StormLib.SFileReadFile(handle, buffer, (uint)count, out read, IntPtr.Zero);
            Array.Resize(ref buffer, (int)read);
            return buffer;
        }

        public void Dispose()
        {
            if (handle != IntPtr.Zero)
            {
                StormLib.SFileCloseFile(handle);
                handle = IntPtr.Zero;
            }
        }
    }
}
