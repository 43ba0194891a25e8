// Stand-in for TOSUN's TSMaster .NET API (namespace TSMaster), which no registry serves, and for the USB CAN
// adapter behind it: only the members that CAN_Fuse calls. Transmitted frames go to the gateway stand-in
// (Gateway.cs), whose answers wait in the receive FIFO. A consecutive frame sent while the gateway's flow control
// still waits there, not yet read, is lost: the gateway is not ready for it. Thread-safe: the form, the burn and
// the journal threads call it at once.
using System;
using System.Collections.Generic;
using System.Linq;

namespace TSMaster
{
    public enum APP_CHANNEL { CHN1 = 0, APP_CAN1 = 0 }

    public enum READ_TX_RX_DEF { ONLY_RX_MESSAGES = 0 }

    public struct TLIBCAN
    {
        public int FIdentifier;
        public byte[] FData;

        /// <summary>
        /// Only the id and data are kept in this stub. The TSMaster structure also holds the
        /// channel, properties and DLC.
        /// </summary>
        public TLIBCAN(APP_CHANNEL channel, int id, bool isTx, bool isExtended, bool isRemote, byte dlc, byte[] data)
        {
            FIdentifier = id;
            FData = new byte[8];
            Array.Copy(data, FData, Math.Min(data.Length, 8));
        }
    }

    public static class TsMasterApi
    {
        private const int ErrorNotInitialized = 1;
        private const int ErrorNotConnected = 2;

        private static readonly object sync = new object();
        private static readonly Queue<TLIBCAN> rxFifo = new Queue<TLIBCAN>();
        private static bool initialized;
        private static bool connected;
        public static DateTime OtherNodeSendsUntil; // for tests: till then another node on the bus sends a frame before each read

        public static int initialize_lib_tsmaster(string appName)
        {
            lock (sync)
            {
                initialized = true;
                Gateway.LoadState(Environment.GetEnvironmentVariable("CGW_STATE"));
                return 0;
            }
        }

        public static int tsapp_configure_baudrate_can(APP_CHANNEL channel, float kbps, bool listenOnly, bool terminationResistor)
        {
            // The rate and other settings are ignored in this stub, unlike TSMaster, which applies
            // them to the channel.
            lock (sync)
                return initialized ? 0 : ErrorNotInitialized;
        }

        public static int tsapp_connect()
        {
            lock (sync)
            {
                if (!initialized)
                    return ErrorNotInitialized;
                connected = true;
                return 0;
            }
        }

        public static int tsapp_disconnect()
        {
            lock (sync)
            {
                connected = false;
                rxFifo.Clear();
                return 0;
            }
        }

        public static int finalize_lib_tsmaster()
        {
            lock (sync)
            {
                initialized = false;
                return tsapp_disconnect();
            }
        }

        public static int tsapp_transmit_can_async(ref TLIBCAN msg)
        {
            lock (sync)
            {
                if (!connected)
                    return ErrorNotConnected;
                if (msg.FData[0] >> 4 == 2 && rxFifo.Any(f => f.FData[0] == 0x30))
                    return 0;
                foreach (byte[] frame in Gateway.Receive(msg.FIdentifier, msg.FData))
                    rxFifo.Enqueue(new TLIBCAN(APP_CHANNEL.CHN1, Gateway.ResponseId, false, true, false, 8, frame));
                return 0;
            }
        }

        public static int tsfifo_receive_can_message_list(ref TLIBCAN[] buffer, int size, APP_CHANNEL channel, READ_TX_RX_DEF mode)
        {
            lock (sync)
            {
                int count = 0;
                if (DateTime.Now < OtherNodeSendsUntil)
                    rxFifo.Enqueue(new TLIBCAN(APP_CHANNEL.CHN1, 0x18FEF100, false, true, false, 8, new byte[8]));
                while (count < size && rxFifo.Count > 0)
                    buffer[count++] = rxFifo.Dequeue();
                return count;
            }
        }
    }
}
