// Stand-in for the M-Bus-to-Modbus gateway module (I-7590, GW-7828, GW-7838), a device that is
// not rebuilt here. It answers the requests that MBus_Utility sends over Ethernet, as listed in
// ../shared/gateway-protocol.md, from a new module's state kept in memory, and finds the meters
// on its bus in a list of meter frames. Unlike that page, it frames each request by the length in
// its header, answers every write with 6 bytes and a read of k registers with 2k data bytes.
namespace GatewayModule
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;

    public class Gateway
    {
        public int ModuleId;
        public byte FwMajor;
        public byte FwMinor;
        // User-defined FDR, DLM, DLL, LCR for rotary positions A-F, M-Bus side and COM side.
        public byte[] MBusUart = Enumerable.Repeat((byte) 0xff, 24).ToArray();
        public byte[] ComUart = Enumerable.Repeat((byte) 0xff, 24).ToArray();
        public byte NodeId = 1;
        // IP, mask and gateway.
        public byte[] Network = new byte[] { 192, 168, 255, 1, 255, 255, 0, 0, 192, 168, 0, 1 };
        // Quantity, protocol bits, polling time high and low; FF: no meters.
        public byte[] MeterHeader = new byte[] { 0xff, 0xff, 0xff, 0xff };
        public byte[][] Meters = Enumerable.Range(0, 100).Select(i => new byte[128]).ToArray();
        public int Port;
        private List<KeyValuePair<string, byte[]>> Bus = new List<KeyValuePair<string, byte[]>>();
        private byte[] FoundFrame = new byte[0];
        private TcpListener Listener;
        private TcpClient Client;

        // firmware: "1.20" gives the bytes 0x01 and 0x20, shown by the program as "1.20".
        // meterLines: "EN" or "CJT", then one frame in hex; '#' starts a comment line.
        public Gateway(int moduleId, string firmware, IEnumerable<string> meterLines)
        {
            this.ModuleId = moduleId;
            string[] version = firmware.Split('.');
            this.FwMajor = Convert.ToByte(version[0], 16);
            this.FwMinor = Convert.ToByte(version[1], 16);
            foreach (string line in meterLines.Select(l => l.Trim()).Where(l => (l != "") && !l.StartsWith("#")))
            {
                string[] words = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                byte[] frame = words.Skip(1).Select(w => Convert.ToByte(w, 16)).ToArray();
                if (!FrameIsValid(words[0], frame))
                {
                    throw new FormatException("Not a valid " + words[0] + " frame: " + line);
                }
                this.Bus.Add(new KeyValuePair<string, byte[]>(words[0], frame));
            }
        }

        // EN-13757 long frame: 68 L L 68, L bytes, checksum of those, 16.
        // CJ/T-188: 68 T A0..A6 C L, L data bytes, checksum from 68 on, 16.
        private static bool FrameIsValid(string protocol, byte[] frame)
        {
            int start = (protocol == "EN") ? 4 : 0;
            int end = (protocol == "EN") ? (frame[1] + 4) : (frame[10] + 11);
            return ((protocol == "EN") || (protocol == "CJT")) && (frame.Length == (end + 2)) && (frame[0] == 0x68)
                && ((protocol != "EN") || ((frame[1] == frame[2]) && (frame[3] == 0x68)))
                && (frame[end] == (byte) frame.Skip(start).Take(end - start).Sum(b => b)) && (frame[end + 1] == 0x16);
        }

        public void Start(int port)
        {
            this.Listener = new TcpListener(IPAddress.Loopback, port);
            this.Listener.Start();
            this.Port = ((IPEndPoint) this.Listener.LocalEndpoint).Port;
            new Thread(this.Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            this.Listener.Stop();
            if (this.Client != null)
            {
                this.Client.Close();
            }
        }

        // One client at a time; each request comes behind a 6-byte header whose last two bytes
        // give the request's length.
        private void Serve()
        {
            try
            {
                while (true)
                {
                    using (this.Client = this.Listener.AcceptTcpClient())
                    {
                        NetworkStream stream = this.Client.GetStream();
                        byte[] header;
                        byte[] request;
                        while (((header = Read(stream, 6)) != null) && ((request = Read(stream, (header[4] << 8) + header[5])) != null))
                        {
                            byte[] reply = this.Answer(request);
                            byte[] replyHeader = new byte[] { header[0], header[1], 0, 0, (byte) (reply.Length >> 8), (byte) reply.Length };
                            stream.Write(replyHeader.Concat(reply).ToArray(), 0, 6 + reply.Length);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The listener was stopped, or the client went away while the module was stopped.
            }
        }

        // The next `count` bytes; null when the client has gone.
        private static byte[] Read(NetworkStream stream, int count)
        {
            byte[] buffer = new byte[count];
            for (int done = 0, len; done < count; done += len)
            {
                if ((len = stream.Read(buffer, done, count - done)) == 0)
                {
                    return null;
                }
            }
            return buffer;
        }

        public byte[] Answer(byte[] request)
        {
            byte function = request[1];
            int address = (request[2] << 8) + request[3];
            int count = (request[4] << 8) + request[5];
            byte[] data = request.Skip(7).ToArray();
            byte[] reply = null;
            switch (function)
            {
                case 0x18:
                    if ((address == 0) && (count == 3))
                    {
                        reply = new byte[] { (byte) (this.ModuleId >> 8), (byte) this.ModuleId, 0, 0, this.FwMajor, this.FwMinor };
                    }
                    else if (this.UartTable(address) != null)
                    {
                        reply = this.UartTable(address).Skip(UartIndex(address)).Take(4).ToArray();
                    }
                    break;

                case 0x24:
                    if ((this.UartTable(address) != null) && (data.Length >= 4))
                    {
                        Array.Copy(data, 0, this.UartTable(address), UartIndex(address), 4);
                        return request.Take(6).ToArray();
                    }
                    break;

                case 0x25:
                    reply = this.MeterHeader.ToArray();
                    if (this.ModuleId != 0x7590)
                    {
                        reply = reply.Concat(new byte[] { this.NodeId, 0, 0, 0 }).ToArray();
                    }
                    if (this.ModuleId == 0x7838)
                    {
                        reply = reply.Concat(this.Network).ToArray();
                    }
                    break;

                case 0x26:
                    if ((address < 100) && (count <= 0x20))
                    {
                        reply = (count == 0x20) ? this.Meters[address].Take(64).ToArray() : this.Meters[address].Skip(64).Take(2 * count).ToArray();
                    }
                    break;

                case 0x27:
                    return this.Write(request, address, data);

                case 0x2a:
                    this.FoundFrame = this.Bus.Where(m => m.Key == ((address == 0) ? "EN" : "CJT")).Select(m => m.Value).FirstOrDefault() ?? new byte[0];
                    return new byte[] { 1, function, (byte) this.FoundFrame.Length };

                case 0x2b:
                    reply = this.FoundFrame;
                    break;

                case 0x2c:
                    // The 4 ID bytes as they stand in the frame, after CI.
                    this.FoundFrame = this.Find("EN", request.Skip(5).Take(4), 7);
                    return new byte[] { 1, function, (byte) this.FoundFrame.Length };

                case 0x2d:
                    // The meter type and the 7 address bytes as they stand in the frame, after 68.
                    this.FoundFrame = this.Find("CJT", request.Skip(5).Take(8), 1);
                    return new byte[] { 1, function, (byte) this.FoundFrame.Length };

                default:
                    return new byte[] { 1, (byte) (function | 0x80), 1 };
            }
            if (reply == null)
            {
                return new byte[] { 1, (byte) (function | 0x80), 2 };
            }
            return new byte[] { 1, function, (byte) reply.Length }.Concat(reply).ToArray();
        }

        private byte[] Write(byte[] request, int address, byte[] data)
        {
            if ((address == 0) && (data.Length >= 4))
            {
                this.MeterHeader = data.Take(4).ToArray();
            }
            else if ((address >= 1) && (address <= 100))
            {
                this.Meters[address - 1] = data.Concat(new byte[128]).Take(128).ToArray();
            }
            else if ((address == 0xc8) && (data.Length >= 1))
            {
                this.NodeId = data[0];
            }
            else if ((address == 0xca) && (data.Length >= 12))
            {
                this.Network = data.Take(12).ToArray();
            }
            else
            {
                return new byte[] { 1, 0xa7, 2 };
            }
            return request.Take(6).ToArray();
        }

        private byte[] Find(string protocol, IEnumerable<byte> key, int offset)
        {
            byte[] keyBytes = key.ToArray();
            return this.Bus.Where(m => (m.Key == protocol) && m.Value.Skip(offset).Take(keyBytes.Length).SequenceEqual(keyBytes)).Select(m => m.Value).FirstOrDefault() ?? new byte[0];
        }

        // 0x10..0x1A: M-Bus side, 0x20..0x2A: COM side (a GW-7838 has none).
        private byte[] UartTable(int address)
        {
            if ((address >= 0x10) && (address <= 0x1a) && ((address & 1) == 0))
            {
                return this.MBusUart;
            }
            if ((address >= 0x20) && (address <= 0x2a) && ((address & 1) == 0) && (this.ModuleId != 0x7838))
            {
                return this.ComUart;
            }
            return null;
        }

        private static int UartIndex(int address)
        {
            return ((address & 0x0f) / 2) * 4;
        }
    }
}
