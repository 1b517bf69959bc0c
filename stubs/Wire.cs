// Stand-in wire format shared by the connection library stand-in and the stand-in server (both ends are ours).
// A frame is a 4-byte big-endian length, then: int64 message id, int32 pair count, and per pair a
// length-prefixed UTF-8 name and a length-prefixed value (length -1 = null value).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CyleNia.ServerConnection
{
    public static class Wire
    {
        public static byte[] Encode(long id, Dictionary<string, byte[]> pairs)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(id);
            w.Write(pairs.Count);
            foreach (var pair in pairs)
            {
                var name = Encoding.UTF8.GetBytes(pair.Key);
                w.Write(name.Length);
                w.Write(name);
                w.Write(pair.Value == null ? -1 : pair.Value.Length);
                if (pair.Value != null)
                {
                    w.Write(pair.Value);
                }
            }
            w.Flush();
            return ms.ToArray();
        }

        public static Dictionary<string, byte[]> Decode(byte[] payload, out long id)
        {
            var r = new BinaryReader(new MemoryStream(payload));
            id = r.ReadInt64();
            var count = r.ReadInt32();
            var pairs = new Dictionary<string, byte[]>();
            for (var i = 0; i < count; i++)
            {
                var name = Encoding.UTF8.GetString(r.ReadBytes(r.ReadInt32()));
                var length = r.ReadInt32();
                pairs[name] = length < 0 ? null : r.ReadBytes(length);
            }
            return pairs;
        }

        public static void WriteFrame(Stream stream, long id, Dictionary<string, byte[]> pairs)
        {
            var payload = Encode(id, pairs);
            var frame = new byte[payload.Length + 4];
            frame[0] = (byte)(payload.Length >> 24);
            frame[1] = (byte)(payload.Length >> 16);
            frame[2] = (byte)(payload.Length >> 8);
            frame[3] = (byte)payload.Length;
            Buffer.BlockCopy(payload, 0, frame, 4, payload.Length);
            lock (stream)
            {
                stream.Write(frame, 0, frame.Length);
                stream.Flush();
            }
        }

        // Returns null at the end of the stream.
        public static Dictionary<string, byte[]> ReadFrame(Stream stream, out long id)
        {
            id = 0;
            var header = ReadExactly(stream, 4);
            if (header == null)
            {
                return null;
            }
            var length = (header[0] << 24) | (header[1] << 16) | (header[2] << 8) | header[3];
            var payload = ReadExactly(stream, length);
            return payload == null ? null : Decode(payload, out id);
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            var read = 0;
            while (read < count)
            {
                var n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    return null;
                }
                read += n;
            }
            return buffer;
        }

        public static string Text(Dictionary<string, byte[]> pairs, string name)
        {
            byte[] value;
            return pairs != null && pairs.TryGetValue(name, out value) && value != null ? Encoding.UTF8.GetString(value) : null;
        }
    }
}
