// Part of the Venice5 module stand-in (see Module.cs): the pseudo-terminal it plays the serial
// line on, through the C library.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Venice5Module
{
    /// <summary>
    /// The module's side of a pseudo-terminal, set raw; the driver opens the other side, Path.
    /// </summary>
    internal sealed class Pty : IDisposable
    {
        public const short POLLIN = 0x01;
        public const short POLLHUP = 0x10;
        private const int O_RDWR = 0x02;
        private const int O_NOCTTY = 0x100;

        private struct PollFd
        {
            public int fd;
            public short events;
            public short revents;
        }

        [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] private static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int unlockpt(int fd);
        [DllImport("libc")] private static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc")] private static extern void cfmakeraw(byte[] termios);
        [DllImport("libc", SetLastError = true)] private static extern int tcsetattr(int fd, int actions, byte[] termios);
        [DllImport("libc", SetLastError = true)] private static extern int poll(ref PollFd fds, nuint count, int timeout);
        [DllImport("libc", SetLastError = true)] private static extern nint read(int fd, byte[] buffer, nint count);
        [DllImport("libc", SetLastError = true)] private static extern nint write(int fd, byte[] buffer, nint count);
        [DllImport("libc")] private static extern int close(int fd);

        private readonly int _Master;
        private readonly byte[] _Buffer = new byte[4096];

        public Pty()
        {
            _Master = posix_openpt(O_RDWR | O_NOCTTY);
            if (_Master < 0 || grantpt(_Master) != 0 || unlockpt(_Master) != 0)
                throw new IOException("No pseudo-terminal: error " + Marshal.GetLastPInvokeError());
            Path = Marshal.PtrToStringAnsi(ptsname(_Master));
            // Room for any C library's struct termios.
            byte[] termios = new byte[256];
            tcgetattr(_Master, termios);
            cfmakeraw(termios);
            tcsetattr(_Master, 0, termios);
        }

        /// <summary>
        /// The terminal's name, such as /dev/pts/3.
        /// </summary>
        public string Path { get; }

        /// <summary>
        /// Waits up to timeout ms for input; POLLHUP in the result means nothing holds the terminal
        /// open.
        /// </summary>
        public short Poll(int timeout)
        {
            PollFd fd = new PollFd { fd = _Master, events = POLLIN };
            poll(ref fd, 1, timeout);
            return fd.revents;
        }

        public byte[] Read()
        {
            nint count = read(_Master, _Buffer, _Buffer.Length);
            return count > 0 ? _Buffer[..(int)count] : Array.Empty<byte>();
        }

        public void Write(byte[] data)
        {
            write(_Master, data, data.Length);
        }

        public void Dispose()
        {
            close(_Master);
        }
    }
}
