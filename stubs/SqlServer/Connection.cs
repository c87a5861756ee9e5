// SQL Server stand-in: one client TCP connection: PRELOGIN (no TLS), then TDS packets either straight
// (one session) or inside SMP/MARS frames (header 0x53, several sessions), handed to Session objects.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    sealed class Prepared { public string Sql; }

    sealed class Connection
    {
        readonly TcpClient tcp;
        readonly Stream stream;
        readonly object writeLock = new object();
        readonly Dictionary<int, Session> sessions = new Dictionary<int, Session>();
        public int PacketSize = 4096;
        public int Spid;
        public string Database = "master", LoginDatabase = "master", User = "", HostName = "", AppName = "";
        public readonly Dictionary<int, Prepared> Prepared = new Dictionary<int, Prepared>();
        int nextHandle;
        volatile bool closed;

        public Connection(TcpClient c) { tcp = c; stream = c.GetStream(); }

        public int NewHandle() => Interlocked.Increment(ref nextHandle);

        public void Run()
        {
            try
            {
                var hdr = new byte[8];
                ReadExact(hdr, 8);
                var body = new byte[((hdr[2] << 8) | hdr[3]) - 8];
                ReadExact(body, body.Length);
                // A first packet other than PRELOGIN closes the connection without any reply.
                if (hdr[0] != Tds.PreLogin) return;
                PreLogin(body);
                while (!closed)
                {
                    int first = stream.ReadByte();
                    if (first < 0) break;
                    if (first == 0x53) Smp();
                    else
                    {
                        hdr[0] = (byte)first;
                        ReadExact(hdr, 7, 1);
                        var payload = new byte[((hdr[2] << 8) | hdr[3]) - 8];
                        ReadExact(payload, payload.Length);
                        GetSession(-1).AddPacket(hdr[0], hdr[1], payload);
                    }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            catch (Exception e) { Console.Error.WriteLine("connection: " + e); }
            finally { Close(); }
        }

        void ReadExact(byte[] b, int n, int off = 0)
        {
            while (n > 0)
            {
                int r = stream.Read(b, off, n);
                if (r <= 0) throw new IOException("closed");
                off += r; n -= r;
            }
        }

        Session GetSession(int sid)
        {
            lock (sessions)
            {
                if (!sessions.TryGetValue(sid, out var s)) { s = new Session(this, sid); sessions[sid] = s; }
                return s;
            }
        }

        void PreLogin(byte[] b)
        {
            byte mars = 0;
            for (int i = 0; i < b.Length && b[i] != 0xFF; i += 5)
                if (b[i] == 4) mars = b[(b[i + 1] << 8) | b[i + 2]];
            // VERSION 15.0.2000, ENCRYPTION = NOT_SUP, INSTOPT, THREADID, MARS
            byte[][] opts = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { mars } };
            // The client's options are ignored except MARS, whose byte is echoed back. The version
            // and instance bytes are fixed, and encryption is refused even when the client
            // requires it; SQL Server would agree to encrypt in that case.
            var m = new MemoryStream();
            int off = opts.Length * 5 + 1;
            for (int i = 0; i < opts.Length; i++)
            {
                m.WriteByte((byte)i); m.WriteByte((byte)(off >> 8)); m.WriteByte((byte)off);
                m.WriteByte((byte)(opts[i].Length >> 8)); m.WriteByte((byte)opts[i].Length);
                off += opts[i].Length;
            }
            m.WriteByte(0xFF);
            foreach (var o in opts) m.Write(o);
            var p = m.ToArray();
            var pkt = new byte[8 + p.Length];
            pkt[0] = Tds.Reply; pkt[1] = 1; pkt[2] = (byte)(pkt.Length >> 8); pkt[3] = (byte)pkt.Length; pkt[6] = 1;
            Array.Copy(p, 0, pkt, 8, p.Length);
            Write(pkt, 0, pkt.Length);
        }

        // ---- SMP (MARS) ----
        const byte SmpSyn = 1, SmpAck = 2, SmpFin = 4, SmpData = 8;

        void Smp()
        {
            var h = new byte[16];
            h[0] = 0x53;
            ReadExact(h, 15, 1);
            // Bytes 8 to 15 of the client's SMP header hold its sequence number and window, and
            // they are not used. ACK frames from the client therefore change nothing, and sending
            // is never held back by the client's window, which SMP flow control asks a peer to
            // respect.
            byte flags = h[1];
            int sid = BitConverter.ToUInt16(h, 2);
            int len = (int)BitConverter.ToUInt32(h, 4);
            var payload = new byte[len - 16];
            ReadExact(payload, payload.Length);
            if (flags == SmpSyn) { GetSession(sid).Mars = true; return; }
            Session s;
            lock (sessions) sessions.TryGetValue(sid, out s);
            if (s == null) return;
            if (flags == SmpFin)
            {
                lock (sessions) sessions.Remove(sid);
                s.Stop();
                SendSmp(s, SmpFin, null, 0);
            }
            else if (flags == SmpData)
            {
                s.AddSmpData(payload);
                if (s.RecvCount + Session.Window - s.Advertised >= Session.Window / 2) SendSmp(s, SmpAck, null, 0);
            }
        }

        void SendSmp(Session s, byte flags, byte[] data, int len)
        {
            var f = new byte[16 + len];
            lock (writeLock)
            {
                uint seq = flags == SmpData ? ++s.SendSeq : s.SendSeq;
                uint wnd = s.RecvCount + Session.Window;
                s.Advertised = wnd;
                f[0] = 0x53; f[1] = flags;
                BitConverter.TryWriteBytes(new Span<byte>(f, 2, 2), (ushort)s.Sid);
                BitConverter.TryWriteBytes(new Span<byte>(f, 4, 4), (uint)f.Length);
                BitConverter.TryWriteBytes(new Span<byte>(f, 8, 4), seq);
                BitConverter.TryWriteBytes(new Span<byte>(f, 12, 4), wnd);
                if (len > 0) Array.Copy(data, 0, f, 16, len);
                stream.Write(f, 0, f.Length);
            }
        }

        /// <summary>Sends one TDS packet of a session, framed for MARS when the session uses it.</summary>
        public void SendPacket(Session s, byte[] packet, int len)
        {
            if (closed) throw new IOException("connection closed");
            if (s.Mars) SendSmp(s, SmpData, packet, len);
            else Write(packet, 0, len);
        }

        void Write(byte[] b, int off, int len) { lock (writeLock) stream.Write(b, off, len); }

        public IEnumerable<Session> Sessions() { lock (sessions) return new List<Session>(sessions.Values); }

        public void Close()
        {
            if (closed) return;
            closed = true;
            try { tcp.Close(); } catch { }
            foreach (var s in Sessions()) s.Stop();
            lock (sessions) sessions.Clear();
        }
    }
}
