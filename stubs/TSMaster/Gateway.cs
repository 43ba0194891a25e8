// Stand-in for the CGW gateway on the bus, as CAN_Fuse talks to it: UDS over ISO-TP in 8-byte frames, requests
// on 0x18DA21F1, answers on 0x18DAF121. It keeps its DIDs and the firmware images downloaded to it (readable by
// address, for tests); the file that the environment variable CGW_STATE names, lines "DID hex-bytes", is loaded
// over its memory when the library is initialised.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace TSMaster
{
    public static class Gateway
    {
        public const int RequestId = 0x18DA21F1;
        public const int ResponseId = 0x18DAF121;
        public static bool Silent; // for tests: the gateway is off the bus and answers nothing

        private static readonly Dictionary<int, byte[]> dids = new Dictionary<int, byte[]>();
        private static readonly Dictionary<uint, List<byte>> images = new Dictionary<uint, List<byte>>();
        private static readonly Queue<byte[]> answers = new Queue<byte[]>();
        private static byte[] answerSending; // a long answer whose first frame waits for the tester's flow control
        private static List<byte> request;
        private static int requestLength;
        private static List<byte> download;
        private static uint downloadSize;
        private static byte blockCounter;

        static Gateway()
        {
            EraseJournal();
        }

        public static byte[] ReadImage(uint address)
        {
            lock (dids)
                return images.ContainsKey(address) ? images[address].ToArray() : null;
        }

        internal static void LoadState(string path)
        {
            if (string.IsNullOrEmpty(path))
                return;
            lock (dids)
                foreach (string line in File.ReadAllLines(path))
                {
                    string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length == 2)
                        dids[Convert.ToInt32(parts[0], 16)] = Enumerable.Range(0, parts[1].Length / 2)
                            .Select(i => Convert.ToByte(parts[1].Substring(i * 2, 2), 16)).ToArray();
                }
        }

        internal static List<byte[]> Receive(int id, byte[] data)
        {
            List<byte[]> frames = new List<byte[]>();
            if (id != RequestId || Silent)
                return frames;
            lock (dids)
                switch (data[0] >> 4)
                {
                    case 0: // single frame
                        Answer(data.Skip(1).Take(data[0]).ToArray(), frames);
                        break;
                    case 1: // first frame
                        requestLength = (data[0] & 0x0F) << 8 | data[1];
                        request = data.Skip(2).ToList();
                        frames.Add(Frame(new byte[] { 0x30, 0x00, 0x00, 0x00 }));
                        break;
                    case 2: // consecutive frame
                        if (request == null)
                            break;
                        // Sequence numbers are not checked in this stub. An ISO-TP receiver
                        // following ISO 15765-2 aborts the message when one is out of order.
                        request.AddRange(data.Skip(1));
                        if (request.Count >= requestLength)
                        {
                            byte[] complete = request.Take(requestLength).ToArray();
                            request = null;
                            Answer(complete, frames);
                        }
                        break;
                    case 3: // flow control: the rest of the long answer, then the next one's first frame
                        if (answerSending == null)
                            break;
                        // Every flow control releases the whole rest at once, whatever its flow
                        // status, block size or separation time. ISO 15765-2 makes the sender wait
                        // on a Wait status and pause after each block.
                        for (int i = 6, n = 1; i < answerSending.Length; i += 7, n++)
                            frames.Add(Frame(new[] { (byte)(0x20 | (n & 0x0F)) }.Concat(answerSending.Skip(i).Take(7))));
                        answerSending = null;
                        SendNext(frames);
                        break;
                }
            return frames;
        }

        private static void Answer(byte[] req, List<byte[]> frames)
        {
            answers.Clear();
            answerSending = null;
            foreach (byte[] answer in Respond(req))
            {
                if (answer.Length < 8)
                    frames.Add(Frame(new[] { (byte)answer.Length }.Concat(answer)));
                else
                    answers.Enqueue(answer);
            }
            SendNext(frames);
        }

        private static void SendNext(List<byte[]> frames)
        {
            if (answers.Count == 0)
                return;
            answerSending = answers.Dequeue();
            frames.Add(Frame(new[] { (byte)(0x10 | answerSending.Length >> 8), (byte)answerSending.Length }.Concat(answerSending)));
        }

        private static List<byte[]> Respond(byte[] req)
        {
            int did = req.Length > 2 ? req[1] << 8 | req[2] : 0;
            byte[] value;
            switch (req[0])
            {
                case 0x2E: // write DID
                    dids[did] = req.Skip(3).ToArray();
                    return One(0x6E, req[1], req[2]);
                case 0x22: // read DID
                    if (did == 0x1106)
                    {
                        EraseJournal();
                        return One(0x62, 0x11, 0x06);
                    }
                    if (!dids.TryGetValue(did, out value) || value.Length == 0)
                        return One(0x7F, 0x22, 0x31);
                    if (did == 0x1100)
                        return Parts(value, 2048, 0x62, 0x11, 0x00);
                    if (did == 0x1101)
                        return Parts(value, value.Length == 2000 ? 1000 : value.Length == 20480 ? 2048 : 2040, 0x62, 0x11, 0x01);
                    return Parts(value, value.Length, 0x62, req[1], req[2]);
                case 0x31: // routine control
                    if (did == 0x0400)
                    {
                        foreach (int key in dids.Keys.Where(k => k >= 0xF180 && k <= 0xF1FF).ToList())
                            dids.Remove(key);
                        return One(0x71, 0x04, 0x00);
                    }
                    if (did == 0xFF01)
                        using (MD5 md5 = MD5.Create())
                            return download != null && md5.ComputeHash(download.ToArray()).SequenceEqual(req.Skip(3))
                                ? One(0x71, 0xFF, 0x01) : One(0x7F, 0x31, 0x72);
                    return One(0x7F, 0x31, 0x12);
                case 0x34: // request download: ..., address (4 bytes), size (4 bytes)
                    downloadSize = BigEndian(req, req.Length - 4);
                    download = images[BigEndian(req, req.Length - 8)] = new List<byte>();
                    blockCounter = 1;
                    return One(0x74, 0x20, 0x08, 0x02);
                case 0x36: // transfer data
                    if (download == null || req[1] != blockCounter)
                        return One(0x7F, 0x36, 0x73);
                    download.AddRange(req.Skip(2).Take((int)downloadSize - download.Count));
                    blockCounter++;
                    return One(0x76, req[1]);
                case 0x37: // request transfer exit
                    return One(0x77);
                default:
                    return One(0x7F, req[0], 0x11);
            }
        }

        private static void EraseJournal()
        {
            dids[0x1100] = Enumerable.Repeat((byte)0xFF, 8192).ToArray();
            dids[0x1101] = Enumerable.Repeat((byte)0xFF, 8160).ToArray();
        }

        private static List<byte[]> One(params byte[] answer)
        {
            return new List<byte[]> { answer };
        }

        private static List<byte[]> Parts(byte[] value, int size, params byte[] header)
        {
            List<byte[]> parts = new List<byte[]>();
            for (int i = 0; i < value.Length; i += size)
                parts.Add(header.Concat(value.Skip(i).Take(size)).ToArray());
            return parts;
        }

        private static byte[] Frame(IEnumerable<byte> bytes)
        {
            byte[] frame = new byte[8];
            bytes.Take(8).ToArray().CopyTo(frame, 0);
            return frame;
        }

        private static uint BigEndian(byte[] bytes, int index)
        {
            return (uint)(bytes[index] << 24 | bytes[index + 1] << 16 | bytes[index + 2] << 8 | bytes[index + 3]);
        }
    }
}
