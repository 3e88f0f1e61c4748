// Stand-in for the protection relay (the device), which is not rebuilt here: a plain Modbus RTU
// slave on the far end of a socat pseudo-terminal pair. Its answers come from a memory image loaded
// from an XML file (see device.xml), or from what was written since; it holds no per-tool logic.
// It serves functions 2, 3, 4, 5, 6, 16, 0x41 and 0x42, logs every write on standard output, and
// registers the program's end of the pair as the system's serial port in Mono's registry.
//
// Usage: DeviceStandIn <device-port> <image.xml> [<program-port-to-register>]
//
// The memory map, as the image declares it:
//   <regs addr="A">w0 w1 ...</regs>       plain holding registers A, A+1, ...
//   <text addr="A">...</text>              plain registers holding code page 1251 text, high byte first
//   <bank name="N" size="L">hex bytes, <text size="S">...</text></bank>
//                                          a data bank (text padded with spaces, the bank with zeros to L)
//   <window addr="A" size="K" bank="N" base="B" select="R*S ..."/>
//       registers A..A+K-1 read and write bank N from byte B + sum(register R * S)
//   <pointed addr="A" bytes="L"/>          a fn-4 read at A answers L bytes, whatever count was asked
//   <fragments addr="A" count="K" size="S" bank="N" base="B" select="R*S ..."/>
//       0x41/0x42 address A+i is the S-byte record i of bank N, from byte B + sum(register R * S)
//   <coils addr="A" count="K"/>            a coil table for fn 5
//   <clear on="A" reg="B"/>                a write to register A sets register B to 0
// Discrete input k read at address A (fn 2) is bit k%16 of register A + k/16.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using Microsoft.Win32;

namespace DeviceStandIn
{
    class Area
    {
        public int Addr, Count, Size, Base;
        public byte[] Bank;
        public List<int[]> Select = new List<int[]>();
    }

    class Image
    {
        public byte Slave = 1;
        readonly Dictionary<int, ushort> m_Regs = new Dictionary<int, ushort>();
        readonly Dictionary<string, byte[]> m_Banks = new Dictionary<string, byte[]>();
        readonly List<Area> m_Windows = new List<Area>();
        readonly List<Area> m_Fragments = new List<Area>();
        readonly Dictionary<int, int> m_Pointed = new Dictionary<int, int>();
        readonly Dictionary<int, int> m_Clears = new Dictionary<int, int>();
        public readonly Dictionary<int, bool> Coils = new Dictionary<int, bool>();
        static readonly Encoding s_Cp1251 = Encoding.GetEncoding(1251);

        public static int Num(string s)
        {
            s = s.Trim();
            return s.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? int.Parse(s.Substring(2), NumberStyles.HexNumber) : int.Parse(s);
        }

        static int Attr(XmlElement e, string name, int def)
        {
            return e.HasAttribute(name) ? Num(e.GetAttribute(name)) : def;
        }

        static string[] Words(string s)
        {
            return s.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public Image(string file)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            Slave = (byte)Attr(doc.DocumentElement, "slave", 1);
            foreach (XmlNode n in doc.DocumentElement.ChildNodes)
            {
                XmlElement e = n as XmlElement;
                if (e == null) continue;
                int addr = Attr(e, "addr", 0);
                switch (e.Name)
                {
                    case "regs":
                        foreach (string w in Words(e.InnerText)) m_Regs[addr++] = (ushort)Num(w);
                        break;
                    case "text":
                        byte[] t = s_Cp1251.GetBytes(e.InnerText);
                        for (int i = 0; i < t.Length; i += 2)
                            m_Regs[addr + i / 2] = (ushort)((t[i] << 8) | (i + 1 < t.Length ? t[i + 1] : 0));
                        break;
                    case "bank":
                        List<byte> bank = new List<byte>();
                        foreach (XmlNode c in e.ChildNodes)
                        {
                            if (c is XmlText) foreach (string b in Words(c.Value)) bank.Add((byte)Convert.ToInt32(b, 16));
                            if (c is XmlElement) bank.AddRange(s_Cp1251.GetBytes(c.InnerText.PadRight(Attr((XmlElement)c, "size", 0))));
                        }
                        while (bank.Count < Attr(e, "size", 0)) bank.Add(0);
                        m_Banks[e.GetAttribute("name")] = bank.ToArray();
                        break;
                    case "window":
                    case "fragments":
                        // A window's records are its registers (2 bytes); a fragment's are "size" bytes.
                        bool window = e.Name == "window";
                        Area a = new Area { Addr = addr, Count = Attr(e, window ? "size" : "count", 0), Size = window ? 2 : Attr(e, "size", 0), Base = Attr(e, "base", 0), Bank = m_Banks[e.GetAttribute("bank")] };
                        foreach (string sel in Words(e.GetAttribute("select")))
                            a.Select.Add(new[] { Num(sel.Split('*')[0]), Num(sel.Split('*')[1]) });
                        (window ? m_Windows : m_Fragments).Add(a);
                        break;
                    case "pointed":
                        m_Pointed[addr] = Attr(e, "bytes", 0);
                        break;
                    case "coils":
                        for (int i = 0; i < Attr(e, "count", 0); i++) Coils[addr + i] = false;
                        break;
                    case "clear":
                        m_Clears[Attr(e, "on", 0)] = Attr(e, "reg", 0);
                        break;
                }
            }
        }

        // The byte offset in the area's bank of record (addr - area.Addr), or -1 when addr is not in it.
        int Offset(List<Area> areas, int addr, out Area area)
        {
            foreach (Area a in areas)
                if (addr >= a.Addr && addr < a.Addr + a.Count)
                {
                    area = a;
                    int off = a.Base + (addr - a.Addr) * a.Size;
                    foreach (int[] sel in a.Select)
                    {
                        ushort v;
                        if (!TryRead(sel[0], out v)) return -1;
                        off += v * sel[1];
                    }
                    return off + a.Size <= a.Bank.Length ? off : -1;
                }
            area = null;
            return -1;
        }

        public bool TryRead(int addr, out ushort value)
        {
            Area w;
            int off = Offset(m_Windows, addr, out w);
            if (w == null) return m_Regs.TryGetValue(addr, out value);
            value = off < 0 ? (ushort)0 : (ushort)((w.Bank[off] << 8) | w.Bank[off + 1]);
            return off >= 0;
        }

        public bool TryWrite(int addr, ushort value)
        {
            Area w;
            int off = Offset(m_Windows, addr, out w);
            if (w != null && off < 0) return false;
            if (w != null) { w.Bank[off] = (byte)(value >> 8); w.Bank[off + 1] = (byte)value; }
            else if (m_Regs.ContainsKey(addr)) m_Regs[addr] = value;
            else return false;
            int cleared;
            if (m_Clears.TryGetValue(addr, out cleared)) m_Regs[cleared] = 0;
            return true;
        }

        // Bytes of consecutive registers from addr, or null when one of them is not in the image.
        public byte[] ReadBytes(int addr, int count)
        {
            byte[] res = new byte[count];
            for (int i = 0; i < count; i += 2)
            {
                ushort v;
                if (!TryRead(addr + i / 2, out v)) return null;
                res[i] = (byte)(v >> 8);
                if (i + 1 < count) res[i + 1] = (byte)v;
            }
            return res;
        }

        public int PointedLength(int addr, int requested)
        {
            int len;
            return m_Pointed.TryGetValue(addr, out len) ? len : requested;
        }

        // The record behind a fragment address, as bank and offset; null when there is none.
        public byte[] Fragment(int addr, out int offset, out int size)
        {
            Area a;
            offset = Offset(m_Fragments, addr, out a);
            size = a == null ? 0 : a.Size;
            return offset < 0 ? null : a.Bank;
        }
    }

    static class Program
    {
        // Separate streams: Mono's FileStream shares one buffer for reading and writing, and would
        // write read-ahead bytes back out.
        static Stream s_In, s_Out;
        static Image s_Image;

        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: DeviceStandIn <device-port> <image.xml> [<program-port-to-register>]");
                return 2;
            }
            s_Image = new Image(args[1]);
            if (args.Length > 2)
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey("HARDWARE\\DEVICEMAP\\SERIALCOMM"))
                    key.SetValue("\\Device\\Serial0", args[2]);
            s_In = new FileStream(args[0], FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            s_Out = new FileStream(args[0], FileMode.Open, FileAccess.Write, FileShare.ReadWrite);
            Console.WriteLine("device stand-in: slave " + s_Image.Slave + " on " + args[0] + ", image " + args[1]);
            while (true)
                Serve();
        }

        static byte[] ReadExact(byte[] frame, int from, int count)
        {
            if (frame.Length < from + count) Array.Resize(ref frame, from + count);
            for (int n; count > 0; from += n, count -= n)
                if ((n = s_In.Read(frame, from, count)) <= 0) throw new EndOfStreamException();
            return frame;
        }

        static int Word(byte[] f, int i)
        {
            return (f[i] << 8) | f[i + 1];
        }

        public static ushort Crc(byte[] data, int length)
        {
            int crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
            }
            return (ushort)crc;
        }

        // Reads one request, delimited by its function code, and answers it.
        static void Serve()
        {
            byte[] f = ReadExact(new byte[2], 0, 2);
            byte fn = f[1];
            if (fn == 0x10) { f = ReadExact(f, 2, 5); f = ReadExact(f, 7, f[6] + 2); }
            else if (fn == 0x42) { f = ReadExact(f, 2, 4); f = ReadExact(f, 6, f[5] + 2); }
            else f = ReadExact(f, 2, 6);
            ushort crc = Crc(f, f.Length - 2);
            if (f[f.Length - 2] != (byte)crc || f[f.Length - 1] != (byte)(crc >> 8))
            {
                Console.WriteLine("bad CRC, request ignored: " + BitConverter.ToString(f));
                return;
            }
            if (f[0] != s_Image.Slave) return;
            byte[] reply = Answer(f);
            if (reply == null) reply = new byte[] { f[0], (byte)(fn | 0x80), 0x02 };
            Array.Resize(ref reply, reply.Length + 2);
            crc = Crc(reply, reply.Length - 2);
            reply[reply.Length - 2] = (byte)crc;
            reply[reply.Length - 1] = (byte)(crc >> 8);
            s_Out.Write(reply, 0, reply.Length);
            s_Out.Flush();
        }

        static byte[] Reply(byte[] f, int count, byte[] data)
        {
            byte[] r = new byte[3 + data.Length];
            r[0] = f[0]; r[1] = f[1]; r[2] = (byte)count;
            data.CopyTo(r, 3);
            return r;
        }

        // Address, function and the next four bytes of the request: the reply of functions 5, 6 and 16.
        static byte[] Head(byte[] f)
        {
            byte[] r = new byte[6];
            Array.Copy(f, r, 6);
            return r;
        }

        static void Log(string what)
        {
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " write " + what);
        }

        // The reply without its CRC, or null for an exception reply (illegal data address).
        static byte[] Answer(byte[] f)
        {
            int addr = Word(f, 2);
            byte[] data;
            switch (f[1])
            {
                case 0x02:
                    {
                        int n = Word(f, 4);
                        data = new byte[(n + 7) / 8];
                        for (int k = 0; k < n; k++)
                        {
                            ushort v;
                            if (!s_Image.TryRead(addr + k / 16, out v)) return null;
                            if ((v >> (k % 16) & 1) != 0) data[k / 8] |= (byte)(1 << (k % 8));
                        }
                        return Reply(f, data.Length, data);
                    }
                case 0x03:
                case 0x04:
                    {
                        int len = Word(f, 4) * 2;
                        if (f[1] == 0x04) len = s_Image.PointedLength(addr, len);
                        data = s_Image.ReadBytes(addr, len);
                        return data == null ? null : Reply(f, len, data);
                    }
                case 0x05:
                    if (!s_Image.Coils.ContainsKey(addr)) return null;
                    s_Image.Coils[addr] = f[4] == 0xFF;
                    Log(string.Format("fn 5, coil 0x{0:X4} = {1}", addr, f[4] == 0xFF ? "ON" : "OFF"));
                    return Head(f);
                case 0x06:
                    Log(string.Format("fn 6, reg 0x{0:X4} = 0x{1:X4} ({1})", addr, Word(f, 4)));
                    return s_Image.TryWrite(addr, (ushort)Word(f, 4)) ? Head(f) : null;
                case 0x10:
                    for (int i = 0; i < Word(f, 4); i++)
                    {
                        Log(string.Format("fn 16, reg 0x{0:X4} = 0x{1:X4} ({1})", addr + i, Word(f, 7 + 2 * i)));
                        if (!s_Image.TryWrite(addr + i, (ushort)Word(f, 7 + 2 * i))) return null;
                    }
                    return Head(f);
                case 0x41:
                case 0x42:
                    {
                        int offset, size;
                        byte[] bank = s_Image.Fragment(addr, out offset, out size);
                        int len = f[5] == 0 ? size : f[5];
                        if (bank == null || len > size) return null;
                        if (f[1] == 0x41)
                        {
                            data = new byte[len];
                            Array.Copy(bank, offset, data, 0, len);
                            return Reply(f, len, data);
                        }
                        Array.Copy(f, 6, bank, offset, len);
                        Log(string.Format("fn 0x42, fragment 0x{0:X4} = {1}", addr, BitConverter.ToString(f, 6, len)));
                        return new byte[] { f[0], f[1], (byte)len };
                    }
            }
            return null;
        }
    }
}
