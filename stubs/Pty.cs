// Stand-in support, not part of the product: a pseudo-terminal that a stand-in plays a serial
// device on. The slave is linked where Mono's SerialPort.GetPortNames lists it (/dev/ttyUSB*).
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace StandIns
{
    public class Pty : IDisposable
    {
        [DllImport("libc", SetLastError = true)] static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] static extern int unlockpt(int fd);
        [DllImport("libc")] static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)] static extern int open(string path, int flags);
        [DllImport("libc", SetLastError = true)] static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc", SetLastError = true)] static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")] static extern int close(int fd);
        [DllImport("libc")] static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc")] static extern int tcsetattr(int fd, int when, byte[] termios);
        [DllImport("libc")] static extern void cfmakeraw(byte[] termios);
        [DllImport("libc", SetLastError = true)] static extern int symlink(string target, string link);
        [DllImport("libc")] static extern IntPtr readlink(string path, byte[] buffer, IntPtr size);
        [DllImport("libc")] static extern int unlink(string path);

        const int O_RDWR = 2, O_NOCTTY = 0x100;
        readonly int master, slave;
        readonly string link;

        /// <summary>
        /// Opens a pty in raw mode and links its slave at Link, replacing an older link there.
        /// </summary>
        public Pty(string Link)
        {
            master = posix_openpt(O_RDWR | O_NOCTTY);
            if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
                throw new IOException("No pseudo-terminal: errno " + Marshal.GetLastWin32Error());
            string slavePath = Marshal.PtrToStringAnsi(ptsname(master));
            // Keeping the slave open means the pty stays up while the program closes and reopens it.
            slave = open(slavePath, O_RDWR | O_NOCTTY);
            byte[] termios = new byte[128];
            tcgetattr(slave, termios);
            cfmakeraw(termios);
            tcsetattr(slave, 0, termios);
            link = Link;
            if ((long)readlink(link, new byte[256], (IntPtr)256) >= 0) unlink(link);
            if (symlink(slavePath, link) != 0)
                throw new IOException("Cannot link " + link + " to " + slavePath + ": errno " + Marshal.GetLastWin32Error());
        }

        /// <summary>
        /// Blocks until the program writes; returns the bytes it wrote.
        /// </summary>
        public byte[] Read()
        {
            byte[] buffer = new byte[4096];
            long count = (long)read(master, buffer, (IntPtr)buffer.Length);
            if (count <= 0) throw new IOException("pty read failed: errno " + Marshal.GetLastWin32Error());
            Array.Resize(ref buffer, (int)count);
            return buffer;
        }

        public void Write(byte[] data)
        {
            write(master, data, (IntPtr)data.Length);
        }

        public void Dispose()
        {
            unlink(link);
            close(slave);
            close(master);
        }
    }
}
