// Part of the Venice5 module stand-in (see Module.cs): the pseudo-terminals it plays the serial
// line on, and the watch on their opens and closes, through the C library.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Venice5Module
{
    /// <summary>
    /// The module's side of a pseudo-terminal, set raw and in packet mode, so that it learns when
    /// the other side, Path, which the driver opens, flushes its output.
    /// </summary>
    internal sealed class Pty : IDisposable
    {
        private const int O_RDWR = 0x02;
        private const int O_NOCTTY = 0x100;
        private const ulong TIOCPKT = 0x5420;
        private const byte TIOCPKT_FLUSHWRITE = 0x02;

        [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] private static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int unlockpt(int fd);
        [DllImport("libc")] private static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc")] private static extern void cfmakeraw(byte[] termios);
        [DllImport("libc", SetLastError = true)] private static extern int tcsetattr(int fd, int actions, byte[] termios);
        [DllImport("libc", SetLastError = true)] private static extern int ioctl(int fd, ulong request, ref int argument);
        [DllImport("libc", SetLastError = true)] internal static extern nint read(int fd, byte[] buffer, nint count);
        [DllImport("libc", SetLastError = true)] private static extern nint write(int fd, byte[] buffer, nint count);
        [DllImport("libc")] internal static extern int close(int fd);

        private readonly byte[] _Buffer = new byte[4096];

        public Pty()
        {
            Master = posix_openpt(O_RDWR | O_NOCTTY);
            if (Master < 0 || grantpt(Master) != 0 || unlockpt(Master) != 0)
                throw new IOException("No pseudo-terminal: error " + Marshal.GetLastPInvokeError());
            Path = Marshal.PtrToStringAnsi(ptsname(Master));
            // Room for any C library's struct termios.
            byte[] termios = new byte[256];
            tcgetattr(Master, termios);
            cfmakeraw(termios);
            tcsetattr(Master, 0, termios);
            int on = 1;
            ioctl(Master, TIOCPKT, ref on);
        }

        /// <summary>
        /// The terminal's name, such as /dev/pts/3.
        /// </summary>
        public string Path { get; }

        public int Master { get; }

        /// <summary>
        /// Reads what the driver sent; flushed tells whether it flushed its output instead.
        /// </summary>
        public byte[] Read(out bool flushed)
        {
            nint count = read(Master, _Buffer, _Buffer.Length);
            // In packet mode a leading 0 marks data; any other byte is the other side's status.
            flushed = count > 0 && (_Buffer[0] & TIOCPKT_FLUSHWRITE) != 0;
            return count > 1 && _Buffer[0] == 0 ? _Buffer[1..(int)count] : Array.Empty<byte>();
        }

        public void Write(byte[] data)
        {
            write(Master, data, data.Length);
        }

        public void Dispose()
        {
            close(Master);
        }
    }

    /// <summary>
    /// inotify on the terminals: it tells each open and close of one, however quick.
    /// </summary>
    internal sealed class PortWatch : IDisposable
    {
        private const short POLLIN = 0x01;
        private const int O_NONBLOCK = 0x800;
        private const uint IN_CLOSE_WRITE = 0x08;
        private const uint IN_OPEN = 0x20;

        private struct PollFd
        {
            public int fd;
            public short events;
            public short revents;
        }

        [DllImport("libc", SetLastError = true)] private static extern int inotify_init1(int flags);
        [DllImport("libc", SetLastError = true)] private static extern int inotify_add_watch(int fd, string path, uint mask);
        [DllImport("libc", SetLastError = true)] private static extern int poll([In, Out] PollFd[] fds, nuint count, int timeout);

        private readonly int _Watch = inotify_init1(O_NONBLOCK);
        private readonly byte[] _Buffer = new byte[4096];

        /// <summary>
        /// Watches a terminal; the number names it in Events.
        /// </summary>
        public int Add(string path)
        {
            return inotify_add_watch(_Watch, path, IN_OPEN | IN_CLOSE_WRITE);
        }

        /// <summary>
        /// Waits up to timeout ms for an open or close, or for input on line where there is one;
        /// tells whether line has input.
        /// </summary>
        public bool Wait(Pty line, int timeout)
        {
            PollFd[] fds = { new PollFd { fd = _Watch, events = POLLIN, revents = 0 }, new PollFd { fd = line == null ? -1 : line.Master, events = POLLIN, revents = 0 } };
            poll(fds, 2, timeout);
            return (fds[1].revents & POLLIN) != 0;
        }

        /// <summary>
        /// The opens (true) and closes (false) since the last call, in order, each with the number
        /// of its terminal.
        /// </summary>
        public List<(int Watch, bool Opened)> Events()
        {
            List<(int, bool)> events = new List<(int, bool)>();
            nint count = Pty.read(_Watch, _Buffer, _Buffer.Length);
            // Each event is a 16-byte header (watch, mask, cookie, name length) and the name.
            for (int at = 0; at + 16 <= count; at += 16 + BitConverter.ToInt32(_Buffer, at + 12))
            {
                uint mask = BitConverter.ToUInt32(_Buffer, at + 4);
                if ((mask & (IN_OPEN | IN_CLOSE_WRITE)) != 0)
                    events.Add((BitConverter.ToInt32(_Buffer, at), (mask & IN_OPEN) != 0));
            }
            return events;
        }

        public void Dispose()
        {
            Pty.close(_Watch);
        }
    }
}
