// Pseudo-terminal for the stand-ins: the slave is linked under /dev as a serial port name Mono lists
// (/dev/ttyS*, /dev/ttyUSB*, /dev/ttyACM*); bytes written by the port arrive at Input, Output writes back.
// Shared with DriveSim (its SLCAN adapter), which links this file.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace ServoSim
{
    sealed class Pty
    {
        [DllImport("libc", SetLastError = true)] static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] static extern int unlockpt(int fd);
        [DllImport("libc")] static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)] static extern int open(string path, int flags);
        [DllImport("libc", SetLastError = true)] static extern IntPtr read(int fd, byte[] buf, IntPtr n);
        [DllImport("libc", SetLastError = true)] static extern IntPtr write(int fd, byte[] buf, IntPtr n);
        [DllImport("libc", SetLastError = true)] static extern int poll(int[] fds, uint n, int timeoutMs);
        [DllImport("libc", SetLastError = true)] static extern int fcntl(int fd, int cmd, int arg);
        [DllImport("libc", SetLastError = true)] static extern int tcgetattr(int fd, byte[] t);
        [DllImport("libc", SetLastError = true)] static extern int tcsetattr(int fd, int act, byte[] t);
        [DllImport("libc")] static extern void cfmakeraw(byte[] t);
        [DllImport("libc", SetLastError = true)] static extern int symlink(string target, string link);
        [DllImport("libc", SetLastError = true)] static extern int unlink(string path);
        [DllImport("libc", SetLastError = true)] static extern IntPtr readlink(string path, byte[] buf, IntPtr size);

        const int O_RDWR = 2, O_NOCTTY = 0x100, O_NONBLOCK = 0x800, F_GETFL = 3, F_SETFL = 4;
        readonly int master, slave;
        public readonly string SlavePath, LinkPath;

        /// <param name="nonBlocking">Output is dropped, not waited on, when nobody reads the port.</param>
        public Pty(string linkPath, Action<byte[], int> input, bool nonBlocking = false)
        {
            master = posix_openpt(O_RDWR | O_NOCTTY);
            if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0) throw new IOException("posix_openpt failed: " + Marshal.GetLastWin32Error());
            SlavePath = Marshal.PtrToStringAnsi(ptsname(master));
            slave = open(SlavePath, O_RDWR | O_NOCTTY);   // kept open so the port closing never hangs up the master
            var tio = new byte[256];
            if (tcgetattr(slave, tio) == 0) { cfmakeraw(tio); tcsetattr(slave, 0, tio); }
            if (nonBlocking) fcntl(master, F_SETFL, fcntl(master, F_GETFL, 0) | O_NONBLOCK);
            LinkPath = linkPath;
            if (!string.IsNullOrEmpty(linkPath))
            {
                if (LinkTarget(linkPath) != null) unlink(linkPath);   // replaces an old link, never a device
                if (symlink(SlavePath, linkPath) != 0)
                    Console.Error.WriteLine("warning: cannot link {0} -> {1} (errno {2}); link it as root", linkPath, SlavePath, Marshal.GetLastWin32Error());
            }
            new Thread(() =>
            {
                var buf = new byte[4096];
                var pfd = new int[2];
                while (true)
                {
                    pfd[0] = master; pfd[1] = 1;   // struct pollfd {fd; events = POLLIN; revents}
                    if (poll(pfd, 1, 500) <= 0) continue;
                    long n = (long)read(master, buf, (IntPtr)buf.Length);
                    if (n <= 0) { Thread.Sleep(20); continue; }
                    input(buf, (int)n);
                }
            }) { IsBackground = true, Name = "pty " + linkPath }.Start();
        }

        public void Output(byte[] data)
        {
            lock (this) write(master, data, (IntPtr)data.Length);
        }

        static string LinkTarget(string path)
        {
            var b = new byte[4096];
            long n = (long)readlink(path, b, (IntPtr)b.Length);
            return n < 0 ? null : Encoding.ASCII.GetString(b, 0, (int)n);
        }

        public void RemoveLink()
        {
            if (!string.IsNullOrEmpty(LinkPath) && LinkTarget(LinkPath) == SlavePath) unlink(LinkPath);
        }
    }
}
