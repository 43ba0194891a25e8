/*
 * Runs UDS diagnostic exchanges with the device, which its error dialogs call the CGW, on CAN
 * channel 1 through the TSMaster library, with the ISO-TP framing done by hand. btnInit_Click and
 * btnRelease_Click open and close the library connection. sendMsg does a single-frame request and
 * reply, readingDataFromCGW reads one data identifier with service 0x22 including multi-frame
 * replies, and SendLess4kBToCan sends a segmented service request after flowAffirmative has seen
 * the receiver's flow control frame. The exchanges poll the receive FIFO every 5 ms up to a fixed
 * count and block their thread meanwhile. Negative responses (0x7F) go to NRC, which shows them in
 * a modal dialog.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading; 
using System.Windows.Forms;
using static TSMaster.TsMasterApi;
using TSMaster;

namespace Test
{
    public partial class Form1 : Form
    {
        private Thread      m_burnThread;
        private Thread      m_TesterPresentThread;
        private Thread m_BlackBoxReadThread;
        private Thread m_testThread;

        private firmware Firmware;
        private String sTimeToFileName;
        /// <summary>
        /// Tx/Rx hex traces and connection status lines below are queued here with Add.
        /// BlockingCollection accepts adds from any thread, so the polling methods may log from a
        /// worker thread.
        /// </summary>
        private BlockingCollection<String> printMsgs = new BlockingCollection<String>();
        private bool SuccessOperation;
        private bool onlyOneParam = true;
        /// <summary>
        /// Both flags are volatile, so a write made on one thread is seen by reads on another
        /// without a lock.
        /// </summary>
        private volatile bool sendmsg;
        private volatile bool stopReadBB;
        private List<byte> clearFirmwareBOT = new List<byte>();
        private List<byte> clearFirmwareTOP = new List<byte>();
        private List<List<byte>> JournalRecord = new List<List<byte>>();
        private List<_list> topSpisok = new List<_list>();
        private List<_list> botSpisok = new List<_list>();

        private Label label11;
        private Label label9;
        private Label label2;
        private ComboBox cbbTrig39;
        private TextBox txtBxMeasureTrig39;
        private TextBox txtBxShiftTrig39;
        private TextBox txtBxLengthTrig39;
        private Label label46;
        private TextBox txtBxIDTrig39;
        private TextBox txtBxTrigChannel39;
        private ComboBox cbbTrig38;
        private System.Windows.Forms.TextBox txtBxMeasureTrig38;
        private System.Windows.Forms.TextBox txtBxShiftTrig38;
        private System.Windows.Forms.TextBox txtBxLengthTrig38;
        private System.Windows.Forms.Label label45;
        private System.Windows.Forms.TextBox txtBxIDTrig38;
        private System.Windows.Forms.TextBox txtBxTrigChannel38;
        private System.Windows.Forms.ComboBox cbbTrig37;
        private System.Windows.Forms.TextBox txtBxMeasureTrig37;
        private System.Windows.Forms.TextBox txtBxShiftTrig37;
        private System.Windows.Forms.TextBox txtBxLengthTrig37;
        private System.Windows.Forms.Label label44;
        private System.Windows.Forms.TextBox txtBxIDTrig37;
        private System.Windows.Forms.TextBox txtBxTrigChannel37;
        private System.Windows.Forms.ComboBox cbbTrig36;
        private System.Windows.Forms.TextBox txtBxMeasureTrig36;
        private System.Windows.Forms.TextBox txtBxShiftTrig36;
        private System.Windows.Forms.TextBox txtBxLengthTrig36;
        private System.Windows.Forms.Label label43;
        private System.Windows.Forms.TextBox txtBxIDTrig36;
        private System.Windows.Forms.TextBox txtBxTrigChannel36;
        private System.Windows.Forms.ComboBox cbbTrig35;
        private System.Windows.Forms.TextBox txtBxMeasureTrig35;
        private System.Windows.Forms.TextBox txtBxShiftTrig35;
        private System.Windows.Forms.TextBox txtBxLengthTrig35;
        private System.Windows.Forms.Label label42;
        private System.Windows.Forms.TextBox txtBxIDTrig35;
        private System.Windows.Forms.TextBox txtBxTrigChannel35;
        private System.Windows.Forms.ComboBox cbbTrig34;
        private System.Windows.Forms.TextBox txtBxMeasureTrig34;
        private System.Windows.Forms.TextBox txtBxShiftTrig34;
        private System.Windows.Forms.TextBox txtBxLengthTrig34;
        private System.Windows.Forms.TextBox txtBxIDTrig34;
        private System.Windows.Forms.TextBox txtBxTrigChannel34;
        private System.Windows.Forms.ComboBox cbbTrig33;
        private System.Windows.Forms.TextBox txtBxMeasureTrig33;
        private System.Windows.Forms.TextBox txtBxShiftTrig33;
        private System.Windows.Forms.TextBox txtBxLengthTrig33;
        private System.Windows.Forms.TextBox txtBxIDTrig33;
        private System.Windows.Forms.TextBox txtBxTrigChannel33;
        private System.Windows.Forms.ComboBox cbbTrig32;
        private System.Windows.Forms.TextBox txtBxMeasureTrig32;
        private System.Windows.Forms.TextBox txtBxShiftTrig32;
        private System.Windows.Forms.TextBox txtBxLengthTrig32;
        private System.Windows.Forms.TextBox txtBxIDTrig32;
        private System.Windows.Forms.TextBox txtBxTrigChannel32;
        private System.Windows.Forms.ComboBox cbbTrig31;
        private System.Windows.Forms.TextBox txtBxMeasureTrig31;
        private System.Windows.Forms.TextBox txtBxShiftTrig31;
        private System.Windows.Forms.TextBox txtBxLengthTrig31;
        private System.Windows.Forms.TextBox txtBxIDTrig31;
        private System.Windows.Forms.TextBox txtBxTrigChannel31;
        private System.Windows.Forms.ComboBox cbbTrig30;
        private System.Windows.Forms.TextBox txtBxMeasureTrig30;
        private System.Windows.Forms.TextBox txtBxShiftTrig30;
        private System.Windows.Forms.TextBox txtBxLengthTrig30;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage tabMain;
        private System.Windows.Forms.Button bTest;
        private System.Windows.Forms.GroupBox gbParams;
        private System.Windows.Forms.CheckBox chkbxSelfDiagnostic;
        private System.Windows.Forms.CheckBox chkbxLINmaster;
        private System.Windows.Forms.Button btnParamsRead;
        private System.Windows.Forms.Button btnLoadSpeeds;
        private System.Windows.Forms.TextBox txtBxSleepTimeout;
        private System.Windows.Forms.Label lblSleepTimeout;
        private System.Windows.Forms.Label lblWakeUpSrc;
        private System.Windows.Forms.TextBox txtBxWakeUpSource;
        private System.Windows.Forms.Button btnReadParams;
        private System.Windows.Forms.Label lblLed;
        private System.Windows.Forms.TextBox txtBxLEDKoef;
        private System.Windows.Forms.Button btnEraseParams;
        private System.Windows.Forms.Button btnTableLoad;
        private System.Windows.Forms.Label label54;
        private System.Windows.Forms.Label label53;
        private System.Windows.Forms.ComboBox cbbSpeedCAN4;
        private System.Windows.Forms.ComboBox cbbSpeedCAN3;
        private System.Windows.Forms.Label label52;
        private System.Windows.Forms.ComboBox cbbSpeedCAN5;
        private System.Windows.Forms.ComboBox cbbSpeedCAN2;
        private System.Windows.Forms.Label label51;
        private System.Windows.Forms.ComboBox cbbSpeedCAN6;
        private System.Windows.Forms.ComboBox cbbSpeedCAN1;
        private System.Windows.Forms.Label label50;
        private System.Windows.Forms.Label label48;
        private System.Windows.Forms.Label label49;
        private System.Windows.Forms.GroupBox gbConnection;
        /// <summary>
        /// btnInit_Click parses this control's text as the bit rate in kbit/s.
        /// </summary>
        private System.Windows.Forms.ComboBox cbbBaudrates;
        private System.Windows.Forms.Label laBaudrate;
        private System.Windows.Forms.TextBox txtBitrate;
        private System.Windows.Forms.Label laBitrate;
        private System.Windows.Forms.Button btnHwRefresh;
        private System.Windows.Forms.ComboBox cbbChannel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnInit;
        private System.Windows.Forms.Button btnRelease;
        private System.Windows.Forms.GroupBox gbProgram;
        private System.Windows.Forms.CheckBox chbxManual;
        private System.Windows.Forms.ProgressBar firmwareUpdateProgress;
        private System.Windows.Forms.Label laFrmwrLength;
        private System.Windows.Forms.Button btnEraseUc;
        private System.Windows.Forms.Button md5Sending;
        private System.Windows.Forms.Button OpenFile;
        private System.Windows.Forms.Button btnBurn;
        private System.Windows.Forms.GroupBox gbInformation;
        private System.Windows.Forms.Button btnReset;
        private System.Windows.Forms.Button btnStatus;
        private System.Windows.Forms.Button btnHardware;
        private System.Windows.Forms.ListBox lbxInfo;
        private System.Windows.Forms.Button btnInfoClear;
        private System.Windows.Forms.TabPage tabECU;
        private System.Windows.Forms.GroupBox gbVMParams;
        private System.Windows.Forms.Button btnECUwrite_1;
        private System.Windows.Forms.Label lblECU_f188;
        private System.Windows.Forms.Label lblECU_f189;
        private System.Windows.Forms.Label lblECU_f190;
        private System.Windows.Forms.Label lblECU_f196;
        private System.Windows.Forms.Label lblECU_f197;
        private System.Windows.Forms.Label lblECU_f198;
        private System.Windows.Forms.Label lblECU_f199;
        private System.Windows.Forms.Button btnECURead_9;
        private System.Windows.Forms.Label lblECU_f19d;
        private System.Windows.Forms.Button btnECURead_8;
        private System.Windows.Forms.Label lblECU_f1a0;
        private System.Windows.Forms.Button btnECURead_7;
        private System.Windows.Forms.Label lblECU_f1a1;
        private System.Windows.Forms.Button btnECURead_6;
        private System.Windows.Forms.TextBox txtbxVMECUSNDID;
        private System.Windows.Forms.Button btnECURead_5;
        private System.Windows.Forms.TextBox txtbxVMECUSVNDID;
        private System.Windows.Forms.Button btnECURead_4;
        private System.Windows.Forms.TextBox txtbxVINDID;
        private System.Windows.Forms.Button btnECURead_3;
        private System.Windows.Forms.TextBox txtbxEROTANDID;
        private System.Windows.Forms.Button btnECURead_2;
        private System.Windows.Forms.TextBox txtbxSNOETDID;
        private System.Windows.Forms.Button btnECURead_1;
        private System.Windows.Forms.TextBox txtbxRSCOTSNDID;
        private System.Windows.Forms.Button btnECURead_0;
        private System.Windows.Forms.TextBox txtbxPDDID;
        private System.Windows.Forms.TextBox txtbxEIDDID;
        private System.Windows.Forms.TextBox txtbxVMECUSCNDID;
        private System.Windows.Forms.TextBox txtbxVMECUSCVNDID;
        private System.Windows.Forms.Button btnECUwrite_0;
        private System.Windows.Forms.Button btnECUwrite_2;
        private System.Windows.Forms.Button btnECUwrite_3;
        private System.Windows.Forms.Button btnECUwrite_4;
        private System.Windows.Forms.Button btnECUwrite_5;
        private System.Windows.Forms.Button btnECUwrite_6;
        private System.Windows.Forms.Button btnECUwrite_7;
        private System.Windows.Forms.Button btnECUwrite_9;
        private System.Windows.Forms.Button btnECUwrite_8;
        private System.Windows.Forms.GroupBox gbSSParams;
        private System.Windows.Forms.Button btnECURead_17;
        private System.Windows.Forms.Button btnECUwrite_12;
        private System.Windows.Forms.Button btnECURead_16;
        private System.Windows.Forms.Label lblECU_f18a;
        private System.Windows.Forms.Button btnECURead_15;
        private System.Windows.Forms.Label lblECU_f18b;
        private System.Windows.Forms.Button btnECURead_14;
        private System.Windows.Forms.Label lblECU_f18с;
        private System.Windows.Forms.Button btnECURead_13;
        private System.Windows.Forms.Label lblECU_f191;
        private System.Windows.Forms.Button btnECURead_12;
        private System.Windows.Forms.Label lblECU_f192;
        private System.Windows.Forms.Button btnECURead_11;
        private System.Windows.Forms.Label lblECU_f193;
        private System.Windows.Forms.Button btnECURead_10;
        private System.Windows.Forms.Label lblECU_f194;
        private System.Windows.Forms.Button btnWriteAllECUParams;
        private System.Windows.Forms.TextBox txtbxSSIDDID;
        private System.Windows.Forms.Button btnEraseECUParams;
        private System.Windows.Forms.TextBox txtbxECUMDDID;
        private System.Windows.Forms.Button btnECUwrite_17;
        private System.Windows.Forms.TextBox txtbxECUSNDID;
        private System.Windows.Forms.Button btnECUwrite_16;
        private System.Windows.Forms.TextBox txtbxVMECUHNDID;
        private System.Windows.Forms.Button btnECUwrite_15;
        private System.Windows.Forms.TextBox txtbxSSECUHWNDID;
        private System.Windows.Forms.Button btnECUwrite_14;
        private System.Windows.Forms.TextBox txtbxSSECUHWVNDID;
        private System.Windows.Forms.Button btnECUwrite_13;
        private System.Windows.Forms.TextBox txtbxSSECUSWNDID;
        private System.Windows.Forms.TextBox txtbxSSECUSWVNDID;
        private System.Windows.Forms.Button btnECUwrite_11;
        private System.Windows.Forms.Label lblECU_f195;
        private System.Windows.Forms.Button btnECUwrite_10;
        private System.Windows.Forms.TabPage tabBBTrig;
        private System.Windows.Forms.CheckBox chkBxBBEnablleCh6;
        private System.Windows.Forms.CheckBox chkBxBBEnablleCh5;
        private System.Windows.Forms.CheckBox chkBxBBEnablleCh4;
        private System.Windows.Forms.CheckBox chkBxBBEnablleCh3;
        private System.Windows.Forms.CheckBox chkBxBBEnablleCh2;
        private System.Windows.Forms.CheckBox chkBxBBEnablleCh1;
        private System.Windows.Forms.GroupBox groupBoxCustomTriggers;
        private System.Windows.Forms.TextBox txtBxIDTrig30;
        private System.Windows.Forms.Label label37;
        private System.Windows.Forms.TextBox txtBxTrigChannel30;
        private System.Windows.Forms.Button btnBBTriggersErase;
        private System.Windows.Forms.Button btnBBTriggersLoad;
        private System.Windows.Forms.Label lblBBEnable;
        private System.Windows.Forms.GroupBox groupBoxBBDMTrigs;
        private System.Windows.Forms.TextBox txtBxTrigSPN11;
        private System.Windows.Forms.TextBox txtBxTrigSPN0;
        private System.Windows.Forms.TextBox txtBxTrigChannel0;
        private System.Windows.Forms.TextBox txtBxTrigSA29;
        private System.Windows.Forms.TextBox txtBxTrigSA0;
        private System.Windows.Forms.TextBox txtBxTrigChannel29;
        private System.Windows.Forms.TextBox txtBxTrigSPN1;
        private System.Windows.Forms.TextBox txtBxTrigSPN29;
        private System.Windows.Forms.TextBox txtBxTrigChannel1;
        private System.Windows.Forms.TextBox txtBxTrigSA28;
        private System.Windows.Forms.TextBox txtBxTrigSA1;
        private System.Windows.Forms.TextBox txtBxTrigChannel28;
        private System.Windows.Forms.TextBox txtBxTrigSPN2;
        private System.Windows.Forms.TextBox txtBxTrigSPN28;
        private System.Windows.Forms.TextBox txtBxTrigChannel2;
        private System.Windows.Forms.TextBox txtBxTrigSA27;
        private System.Windows.Forms.TextBox txtBxTrigSA2;
        private System.Windows.Forms.TextBox txtBxTrigChannel27;
        private System.Windows.Forms.TextBox txtBxTrigSPN3;
        private System.Windows.Forms.TextBox txtBxTrigSPN27;
        private System.Windows.Forms.TextBox txtBxTrigChannel3;
        private System.Windows.Forms.TextBox txtBxTrigSA26;
        private System.Windows.Forms.TextBox txtBxTrigSA3;
        private System.Windows.Forms.TextBox txtBxTrigChannel26;
        private System.Windows.Forms.TextBox txtBxTrigSPN4;
        private System.Windows.Forms.TextBox txtBxTrigSPN26;
        private System.Windows.Forms.TextBox txtBxTrigChannel4;
        private System.Windows.Forms.TextBox txtBxTrigSA25;
        private System.Windows.Forms.TextBox txtBxTrigSA4;
        private System.Windows.Forms.TextBox txtBxTrigChannel25;
        private System.Windows.Forms.TextBox txtBxTrigSPN5;
        private System.Windows.Forms.TextBox txtBxTrigSPN25;
        private System.Windows.Forms.TextBox txtBxTrigChannel5;
        private System.Windows.Forms.TextBox txtBxTrigSA24;
        private System.Windows.Forms.TextBox txtBxTrigSA5;
        private System.Windows.Forms.TextBox txtBxTrigChannel24;
        private System.Windows.Forms.TextBox txtBxTrigSPN6;
        private System.Windows.Forms.TextBox txtBxTrigSPN24;
        private System.Windows.Forms.TextBox txtBxTrigChannel6;
        private System.Windows.Forms.TextBox txtBxTrigSA23;
        private System.Windows.Forms.TextBox txtBxTrigSA6;
        private System.Windows.Forms.TextBox txtBxTrigChannel23;
        private System.Windows.Forms.TextBox txtBxTrigSPN7;
        private System.Windows.Forms.TextBox txtBxTrigSPN23;
        private System.Windows.Forms.TextBox txtBxTrigChannel7;
        private System.Windows.Forms.TextBox txtBxTrigSA22;
        private System.Windows.Forms.TextBox txtBxTrigSA7;
        private System.Windows.Forms.TextBox txtBxTrigChannel22;
        private System.Windows.Forms.TextBox txtBxTrigSPN8;
        private System.Windows.Forms.TextBox txtBxTrigSPN22;
        private System.Windows.Forms.TextBox txtBxTrigChannel8;
        private System.Windows.Forms.TextBox txtBxTrigSA21;
        private System.Windows.Forms.TextBox txtBxTrigSA8;
        private System.Windows.Forms.TextBox txtBxTrigChannel21;
        private System.Windows.Forms.TextBox txtBxTrigSPN9;
        private System.Windows.Forms.TextBox txtBxTrigSPN21;
        private System.Windows.Forms.TextBox txtBxTrigChannel9;
        private System.Windows.Forms.TextBox txtBxTrigSA20;
        private System.Windows.Forms.TextBox txtBxTrigSA9;
        private System.Windows.Forms.TextBox txtBxTrigChannel20;
        private System.Windows.Forms.TextBox txtBxTrigSPN10;
        private System.Windows.Forms.TextBox txtBxTrigSPN20;
        private System.Windows.Forms.TextBox txtBxTrigChannel10;
        private System.Windows.Forms.TextBox txtBxTrigSA19;
        private System.Windows.Forms.TextBox txtBxTrigSA10;
        private System.Windows.Forms.TextBox txtBxTrigChannel19;
        private System.Windows.Forms.TextBox txtBxTrigChannel11;
        private System.Windows.Forms.TextBox txtBxTrigSPN19;
        private System.Windows.Forms.TextBox txtBxTrigSA11;
        private System.Windows.Forms.TextBox txtBxTrigSA18;
        private System.Windows.Forms.TextBox txtBxTrigSPN12;
        private System.Windows.Forms.TextBox txtBxTrigChannel18;
        private System.Windows.Forms.TextBox txtBxTrigChannel12;
        private System.Windows.Forms.TextBox txtBxTrigSPN18;
        private System.Windows.Forms.TextBox txtBxTrigSA12;
        private System.Windows.Forms.TextBox txtBxTrigSA17;
        private System.Windows.Forms.TextBox txtBxTrigSPN13;
        private System.Windows.Forms.TextBox txtBxTrigChannel17;
        private System.Windows.Forms.TextBox txtBxTrigChannel13;
        private System.Windows.Forms.TextBox txtBxTrigSPN17;
        private System.Windows.Forms.TextBox txtBxTrigSA13;
        private System.Windows.Forms.TextBox txtBxTrigSA16;
        private System.Windows.Forms.TextBox txtBxTrigSPN14;
        private System.Windows.Forms.TextBox txtBxTrigChannel16;
        private System.Windows.Forms.TextBox txtBxTrigChannel14;
        private System.Windows.Forms.TextBox txtBxTrigSPN16;
        private System.Windows.Forms.TextBox txtBxTrigSA14;
        private System.Windows.Forms.TextBox txtBxTrigSA15;
        private System.Windows.Forms.TextBox txtBxTrigSPN15;
        private System.Windows.Forms.TextBox txtBxTrigChannel15;
        private System.Windows.Forms.TabPage tabBlackBox;
        private System.Windows.Forms.Button btnReadBBParams;
        private System.Windows.Forms.ListBox listTriggers;
        private System.Windows.Forms.CheckBox chBxDebug;
        private System.Windows.Forms.Button btnDeleteEvent;
        private System.Windows.Forms.Button btnEraseFlash;
        private System.Windows.Forms.Button btnStopReadJournal;
        private System.Windows.Forms.Label lblPacksReceived;
        private System.Windows.Forms.Button btnTest;
        private System.Windows.Forms.Button btnClearBBMsgs;
        private System.Windows.Forms.ListBox listBlackBox;
        private System.Windows.Forms.Button btnReadJournal;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.CheckBox chbxTesterPresent;
        private System.Windows.Forms.Button btnProgramSession;
        private System.Windows.Forms.Label lblCGWStatus;
        private System.Windows.Forms.Button btnCGWReset;
        private System.Windows.Forms.Button btnStatusReqest;
        private System.Windows.Forms.Button btnExtendedSession;
        private System.Windows.Forms.Timer tmrDisplay;
        private System.Windows.Forms.GroupBox gbSwitchTable;
        private System.Windows.Forms.Button btnCheckSwitchTableMD5;
        private System.Windows.Forms.Button btnFactoryTable;
        private System.Windows.Forms.Button btnLoadWakeUpSrc;
        private System.Windows.Forms.Button btnLoadLEDbrght;
        private System.Windows.Forms.Button btnLoadSelfDiag;
        private System.Windows.Forms.Button btnLoadAllParams;
        private System.Windows.Forms.Button btnLoadLINMaster;
        private System.Windows.Forms.Button btnLoadSleepTime;

        /// <summary>
        /// Sends SID, the two-byte DID and buffer as one segmented ISO-TP message and returns true
        /// when a positive response (SID + 0x40) arrives. The 12-bit first-frame length limits the
        /// total, buffer.Count + 3, to 4095 bytes. buffer needs at least three bytes because the
        /// first frame copies buffer[0..2] unconditionally. It returns false on a transmit error, a
        /// missing flow control, a negative response or a timeout.
        /// </summary>
        public bool SendLess4kBToCan(List<Byte> buffer, Byte SID, UInt16 DID)
        {
            // Counts the 5 ms polls of the final wait; 100 polls give the device about half a
            // second.
            UInt16 iTimeout = 0;
            // Holds up to 100 frames per FIFO read and is reused by every poll.
            TLIBCAN[] CanBuffer = new TLIBCAN[100];
            int hasRx;
            byte[] bytesPad = new byte[8];
            // One frame object, built from the zeroed eight-byte bytesPad, is reused for the first
            // frame and for every consecutive frame.
            TLIBCAN TxMessage = new TLIBCAN(APP_CHANNEL.CHN1, Sender_ID, true, true, false, 8, bytesPad);
            int bytes2Send;
            int count;
            // Consecutive frames are numbered from 1 after the first frame.
            byte consequtiveFrame = 1;
            bool ReceiveComplete = false;

            // Reads and discards up to 100 frames already waiting in the receive FIFO, so a stale
            // reply is not taken as the answer to this request.
            hasRx = tsfifo_receive_can_message_list(ref CanBuffer, 100, APP_CHANNEL.CHN1, READ_TX_RX_DEF.ONLY_RX_MESSAGES);
            // Total ISO-TP payload is the SID, two DID bytes and the data; for example, 10 data
            // bytes give 13.
            bytes2Send = buffer.Count + 3;

            // First-frame PCI has high nibble 1 plus the top four bits of the 12-bit length, and
            // byte 1 holds the low eight bits. With a length of 13 the frame starts 10 0D.
            TxMessage.FData[0] = (byte)(0x10 | (bytes2Send >> 8));
            TxMessage.FData[1] = (byte)(bytes2Send);
            TxMessage.FData[2] = SID;
            TxMessage.FData[3] = (byte)(DID >> 8);
            TxMessage.FData[4] = (byte)(DID);
            TxMessage.FData[5] = buffer[0];
            TxMessage.FData[6] = buffer[1];
            TxMessage.FData[7] = buffer[2];

            // count indexes the next unsent byte of buffer, since the first frame already carried
            // buffer[0..2].
            count = 3;
            // Six payload bytes went in the first frame, so 13 leaves 7, which is exactly one
            // consecutive frame.
            bytes2Send -= 6;

            printMsgs.Add(String.Format("Tx {0:X2} {1:X2} {2:X2} {3:X2} {4:X2} {5:X2} {6:X2} {7:X2}",
                          TxMessage.FData[0], TxMessage.FData[1], TxMessage.FData[2], TxMessage.FData[3],
                          TxMessage.FData[4], TxMessage.FData[5], TxMessage.FData[6], TxMessage.FData[7]));

            // A nonzero return from the asynchronous transmit is treated as failure before any
            // waiting starts.
            if (0 != tsapp_transmit_can_async(ref TxMessage))
            {
                return false;
            }

            // Consecutive frames may only follow the receiver's flow control frame.
            // flowAffirmative waits for it and reports its own errors, so this method just returns
            // false.
            if (!flowAffirmative())
            {
                return false;
            }

            // Sends all consecutive frames in one run, spaced by the fixed 1 ms sleep. The block
            // size and separation time in the received flow control frame are not read.
            while (bytes2Send > 0)
            {
                // Each turn reads the FIFO without waiting, so a negative response that arrives
                // during the transfer stops it before the next frame goes out.
                hasRx = tsfifo_receive_can_message_list(ref CanBuffer, 100, APP_CHANNEL.CHN1, READ_TX_RX_DEF.ONLY_RX_MESSAGES);

                if (hasRx > 0)
                {
                    for (int i = 0; i < hasRx; i++)
                    {
                        // Further flow control frames (first byte 0x30) are only logged here and
                        // change nothing.
                        if ((Receive_ID == CanBuffer[i].FIdentifier) && (CanBuffer[i].FData[0] == 0x30))
                        {
                            printMsgs.Add(String.Format("   Rx {0:X2} {1:X2} {2:X2} {3:X2} {4:X2} {5:X2} {6:X2} {7:X2}",
                          CanBuffer[i].FData[0], CanBuffer[i].FData[1], CanBuffer[i].FData[2], CanBuffer[i].FData[3],
                          CanBuffer[i].FData[4], CanBuffer[i].FData[5], CanBuffer[i].FData[6], CanBuffer[i].FData[7]));
                        }

                        // In a single-frame negative response, byte 1 is 0x7F and byte 3 holds the
                        // code passed to NRC.
                        if ((CanBuffer[i].FIdentifier == Receive_ID) && (CanBuffer[i].FData[1] == 0x7F))
                        {
                            NRC(CanBuffer[i].FData[3]);
                            return (false);
                        }
                    }
                }

                // PCI high nibble 2 plus the sequence number masked to four bits, giving 21, 22 …
                // 2F, 20, 21. The byte counter wraps at 256, which is a multiple of 16, so the
                // masked sequence stays continuous.
                TxMessage.FData[0] = (byte)(0x20 | (consequtiveFrame++ & 0xF));
                // Each frame carries seven payload bytes, zero-padded once buffer is used up.
                // bytes2Send drops by seven per frame even for padding, so it can go negative. For
                // example, 11 data bytes give 14, then 8 after the first frame, then 1 and -6 over
                // two frames. The last of those frames holds one data byte and six zeros.
                for (int i = 1; i < 8; i++)
                {
                    if (count < buffer.Count)
                    {
                        TxMessage.FData[i] = buffer[count++];
                    }
                    else
                    {
                        TxMessage.FData[i] = 0;
                    }
                    bytes2Send--;
                }

                printMsgs.Add(String.Format("Tx {0:X2} {1:X2} {2:X2} {3:X2} {4:X2} {5:X2} {6:X2} {7:X2}",
                          TxMessage.FData[0], TxMessage.FData[1], TxMessage.FData[2], TxMessage.FData[3],
                          TxMessage.FData[4], TxMessage.FData[5], TxMessage.FData[6], TxMessage.FData[7]));

                // Gives a 1 ms pause between consecutive frames.
                Thread.Sleep(1);

                if (0 != tsapp_transmit_can_async(ref TxMessage))
                {
                    return false;
                }
            } // while (bytes2Send > 0)

            // Waits for the final response. ReceiveComplete is never set, so this loop is left
            // only through one of its returns.
            while (!ReceiveComplete)
            {
                hasRx = tsfifo_receive_can_message_list(ref CanBuffer, 100, APP_CHANNEL.CHN1, READ_TX_RX_DEF.ONLY_RX_MESSAGES);
                if (hasRx > 0)
                {
                    for (int i = 0; i < hasRx; i++)
                    {
                        // Every received frame is logged here, whatever its identifier.
                        printMsgs.Add(String.Format("   Rx {0:X2} {1:X2} {2:X2} {3:X2} {4:X2} {5:X2} {6:X2} {7:X2}",
                          CanBuffer[i].FData[0], CanBuffer[i].FData[1], CanBuffer[i].FData[2], CanBuffer[i].FData[3],
                          CanBuffer[i].FData[4], CanBuffer[i].FData[5], CanBuffer[i].FData[6], CanBuffer[i].FData[7]));

                        // A positive response echoes the SID plus 0x40 in byte 1, so SID 0x2E
                        // expects 0x6E. Because byte 1 is checked after a one-byte PCI, only a
                        // single-frame reply can match.
                        if ((Receive_ID == CanBuffer[i].FIdentifier) && (CanBuffer[i].FData[1] == SID + 0x40))
                        {
                            return true;
                        }

                        if ((CanBuffer[i].FIdentifier == Receive_ID) && (CanBuffer[i].FData[1] == 0x7F))
                        {
                            NRC(CanBuffer[i].FData[3]);
                            return (false);
                        }
                    }
                }
                // With 100 polls of 5 ms, the device gets roughly half a second after the last
                // consecutive frame.
                Thread.Sleep(5);
                iTimeout++;
                if (iTimeout == 100)
                {
                    // The modal dialog blocks the calling thread until it is closed, and then the
                    // method returns false.
                    MessageBox.Show("CGW not answered", "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            } // while(!ReceiveComplete)
            iTimeout = 0;
            return true;
        }

        /// <summary>
        /// Reads one data identifier with ReadDataByIdentifier (0x22). It returns only the data
        /// bytes that follow the echoed 0x62 and DID, or null on a transmit error, a negative
        /// response or a timeout. It handles a single-frame reply, and also a first frame followed
        /// by consecutive frames, sending its own flow control frame in between. Nothing is logged
        /// to printMsgs.
        /// </summary>
        private byte[] readingDataFromCGW(UInt16 DID)
        {
            // Allows up to 500 polls of 5 ms, about 2.5 s, for the whole reply, counted per poll
            // rather than per frame.
            UInt16 iTimeout = 0;
            TLIBCAN[] CanBuffer = new TLIBCAN[100];
            int hasRx;
            // rxLen holds the count of data bytes still expected. It stays 0 until a single frame
            // or first frame sets it.
            int rxLen = 0;
            byte[] bytesPad = new byte[8];
            List<Byte> outputBytes = new List<byte>();
            TLIBCAN TxMessage = new TLIBCAN(APP_CHANNEL.CHN1, Sender_ID, true, true, false, 8, bytesPad);
            // Drains up to 100 waiting frames so an older reply cannot be parsed as this one.
            hasRx = tsfifo_receive_can_message_list(ref CanBuffer, 100, APP_CHANNEL.CHN1, READ_TX_RX_DEF.ONLY_RX_MESSAGES);

            // The request is a single frame of length 3: SID 0x22, then the DID high and low
            // bytes. Bytes 4-7 stay zero padding.
            TxMessage.FData[0] = 0x03;
            TxMessage.FData[1] = 0x22;
            TxMessage.FData[2] = (byte)(DID >> 8);
            TxMessage.FData[3] = (byte)(DID);

            if (0 != tsapp_transmit_can_async(ref TxMessage))
            {
                return null;
            }

            while (iTimeout < 500)
            {
                hasRx = tsfifo_receive_can_message_list(ref CanBuffer, 100, APP_CHANNEL.CHN1, READ_TX_RX_DEF.ONLY_RX_MESSAGES);

                if (hasRx != 0)
                {
                    for (int i = 0; i < hasRx; i++)
                    {
                        // Only frames from Receive_ID whose first byte is nonzero are parsed. The
                        // high nibble of that byte selects the ISO-TP frame type.
                        if ((CanBuffer[i].FIdentifier == Receive_ID) && (CanBuffer[i].FData[0] > 0))
                        {
                            byte pci = (byte)(CanBuffer[i].FData[0] >> 4);
                            switch (pci)
                            {
                                case 0: // SingleFrame
                                    // Accepts a positive reply 0x62 whose DID high byte matches
                                    // the request. The low DID byte is not compared.
                                    if ((CanBuffer[i].FData[1] == 0x62) && (CanBuffer[i].FData[2] == (byte)(DID >> 8))) // Data
                                    {
                                        // The single-frame length counts 0x62 and the two DID
                                        // bytes, so the data is that length minus 3, starting at
                                        // byte 4. For example, 06 62 F1 90 41 42 43 gives rxLen 3
                                        // and returns 41 42 43.
                                        rxLen = CanBuffer[i].FData[0] - 3;
                                        for (int j = 4; j < 4 + rxLen; j++)
                                            outputBytes.Add(CanBuffer[i].FData[j]);
                                        return outputBytes.ToArray();
                                    }
                                    // Byte 1 of 0x7F marks a negative response, and byte 3 is the
                                    // code that NRC shows.
                                    if (CanBuffer[i].FData[1] == 0x7F)  // ERROR
                                    {
                                        NRC(CanBuffer[i].FData[3]);
                                        return (null);
                                    }
                                    break;
                                case 1: // First Frame
                                    // The 12-bit total length comes from the low nibble of byte 0
                                    // and all of byte 1, so 10 14 means 20 bytes.
                                    rxLen = (CanBuffer[i].FData[0] & 0xF) << 8 | CanBuffer[i].FData[1];
                                    // Bytes 2-4 hold 62 and the DID and are skipped without
                                    // checking. Bytes 5-7 are the first three data bytes.
                                    outputBytes.Add(CanBuffer[i].FData[5]);
                                    outputBytes.Add(CanBuffer[i].FData[6]);
                                    outputBytes.Add(CanBuffer[i].FData[7]);
                                    // Subtracting the six first-frame bytes leaves the data still
                                    // to come. A total of 20 leaves 14, which is two consecutive
                                    // frames.
                                    rxLen -= 6;

                                    // Flow control 30 00 02 means continue to send, block size 0
                                    // (so no further flow control is expected) and a 2 ms
                                    // separation time. It reuses TxMessage and overwrites the
                                    // request's first four bytes.
                                    TxMessage.FData[0] = 0x30; // Flow control
                                    TxMessage.FData[1] = 0x00;
                                    TxMessage.FData[2] = 0x02;
                                    TxMessage.FData[3] = 0x00;
                                    if (0 != tsapp_transmit_can_async(ref TxMessage))
                                    {
                                        return null;
                                    }
                                    break;
                                case 2: // ConsequtiveFrame
                                    // Takes up to seven bytes while rxLen is positive, so the
                                    // padding in the last frame is dropped. The sequence number in
                                    // the low nibble is not checked, and a frame delivered twice
                                    // would be appended twice.
                                    for (byte j = 1; j < 8; j++)
                                    {
                                        if (rxLen > 0)
                                        {
                                            outputBytes.Add(CanBuffer[i].FData[j]);
                                            rxLen--;
                                        }
                                    }
                                    // Because rxLen starts at 0, a consecutive frame seen before
                                    // any first frame adds nothing and returns an empty array
                                    // here.
                                    if (rxLen == 0)
                                        return outputBytes.ToArray();
                                    break;
                                default:
                                    break;
                            }
                        }

                    }
                }
                Thread.Sleep(5);
                iTimeout++;
                // On the 500th poll without a complete reply, the method shows an information
                // dialog and returns null.
                if (iTimeout == 500)
                {
                    MessageBox.Show("Передача данных завершена", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return null;
                }

            }
            return null;
        }

        /// <summary>
        /// Parses the bit rate from cbbBaudrates; Convert.ToInt32 throws on non-numeric text. It
        /// then initializes the TSMaster library, configures channel 1 and connects. Each step runs
        /// only if the previous ones returned 0, and the first nonzero code is the one logged.
        /// </summary>
        private void btnInit_Click(object sender, EventArgs e)
        {
            m_BaudRate = Convert.ToInt32(cbbBaudrates.Text);
            int res = initialize_lib_tsmaster("CAN_Fuse");
            if (res == 0)
                res = tsapp_configure_baudrate_can(APP_CHANNEL.CHN1, m_BaudRate, false, true);
            if (res == 0)
                res = tsapp_connect();

            if (res == 0)
                printMsgs.Add(String.Format("Connected, {0} kbit/s", m_BaudRate));
            else
                printMsgs.Add(String.Format("Connection error {0}", res));
        }

        /// <summary>
        /// Disconnects, then finalizes the library. Both return codes are ignored, and
        /// "Disconnected" is logged either way.
        /// </summary>
        private void btnRelease_Click(object sender, EventArgs e)
        {
            tsapp_disconnect();
            finalize_lib_tsmaster();
            printMsgs.Add("Disconnected");
        }

        /// <summary>
        /// Sends request as one single frame and returns the payload of the first single-frame
        /// reply from Receive_ID. It returns null on a transmit failure, a negative response, or
        /// after 100 polls of 5 ms. request may hold at most seven bytes, because byte i goes to
        /// data position i + 1 of an eight-byte frame.
        /// </summary>
        public byte[] sendMsg(byte[] request)
        {
            UInt16 iTimeout = 0;
            TLIBCAN[] CanBuffer = new TLIBCAN[100];
            int hasRx;
            byte[] bytesPad = new byte[8];
            TLIBCAN TxMessage = new TLIBCAN(APP_CHANNEL.CHN1, Sender_ID, true, true, false, 8, bytesPad);

            // Drains up to 100 waiting frames so that the reply read below belongs to this
            // request.
            hasRx = tsfifo_receive_can_message_list(ref CanBuffer, 100, APP_CHANNEL.CHN1, READ_TX_RX_DEF.ONLY_RX_MESSAGES);

            // A single frame's PCI is just the length. For example, a two-byte request 10 03 goes
            // out as 02 10 03 00 00 00 00 00.
            TxMessage.FData[0] = (byte)request.Length; // SingleFrame
            for (int i = 0; i < request.Length; i++)
                TxMessage.FData[i + 1] = request[i];

            printMsgs.Add(String.Format("Tx {0:X2} {1:X2} {2:X2} {3:X2} {4:X2} {5:X2} {6:X2} {7:X2}",
                          TxMessage.FData[0], TxMessage.FData[1], TxMessage.FData[2], TxMessage.FData[3],
                          TxMessage.FData[4], TxMessage.FData[5], TxMessage.FData[6], TxMessage.FData[7]));

            if (0 != tsapp_transmit_can_async(ref TxMessage))
            {
                return null;
            }

            while (iTimeout < 100)
            {
                hasRx = tsfifo_receive_can_message_list(ref CanBuffer, 100, APP_CHANNEL.CHN1, READ_TX_RX_DEF.ONLY_RX_MESSAGES);
                if (hasRx > 0)
                {
                    for (int i = 0; i < hasRx; i++)
                    {
                        // A first byte below 8 selects single-frame replies. First frames (1x) and
                        // flow control frames (30) from Receive_ID are skipped.
                        if ((CanBuffer[i].FIdentifier == Receive_ID) && (CanBuffer[i].FData[0] < 0x08))
                        {
                            printMsgs.Add(String.Format("   Rx {0:X2} {1:X2} {2:X2} {3:X2} {4:X2} {5:X2} {6:X2} {7:X2}",
                          CanBuffer[i].FData[0], CanBuffer[i].FData[1], CanBuffer[i].FData[2], CanBuffer[i].FData[3],
                          CanBuffer[i].FData[4], CanBuffer[i].FData[5], CanBuffer[i].FData[6], CanBuffer[i].FData[7]));

                            // Any 0x7F reply, whatever its code, ends the call with null once NRC
                            // has shown it.
                            if (CanBuffer[i].FData[1] == 0x7F)  // ERROR
                            {
                                NRC(CanBuffer[i].FData[3]);
                                return null;
                            }
                            // The answer excludes the PCI byte, so 02 50 03 yields {50, 03}. A
                            // reply whose length byte is 0 yields an empty array.
                            byte[] answer = new byte[CanBuffer[i].FData[0]];
                            Array.Copy(CanBuffer[i].FData, 1, answer, 0, answer.Length);
                            return answer;
                        }
                    }
                }
                Thread.Sleep(5);
                iTimeout++;
            }
            // Reached after 100 empty polls, about half a second, and it blocks until the dialog
            // is closed.
            MessageBox.Show("CGW not answered", "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return null;
        }

        /// <summary>
        /// Polls for a frame from Receive_ID whose first byte is exactly 0x30 (flow control,
        /// continue to send) and returns true on the first one. Other flow status values do not
        /// match, so polling goes on. A negative response returns false after NRC. After 100 polls
        /// of 5 ms without a match, it shows an error dialog and returns false. It does not drain
        /// the FIFO first, so it must run right after the frame that asks for flow control.
        /// </summary>
        public bool flowAffirmative()
        {
            UInt16 iTimeout = 0;
            TLIBCAN[] CanBuffer = new TLIBCAN[100];
            int hasRx;

            while (iTimeout < 100)
            {
                hasRx = tsfifo_receive_can_message_list(ref CanBuffer, 100, APP_CHANNEL.CHN1, READ_TX_RX_DEF.ONLY_RX_MESSAGES);
                if (hasRx > 0)
                {
                    for (int i = 0; i < hasRx; i++)
                    {
                        // Only the matching flow control frame is logged; other frames read here
                        // are dropped from the FIFO unlogged.
                        if ((Receive_ID == CanBuffer[i].FIdentifier) && (CanBuffer[i].FData[0] == 0x30))
                        {
                            printMsgs.Add(String.Format("   Rx {0:X2} {1:X2} {2:X2} {3:X2} {4:X2} {5:X2} {6:X2} {7:X2}",
                          CanBuffer[i].FData[0], CanBuffer[i].FData[1], CanBuffer[i].FData[2], CanBuffer[i].FData[3],
                          CanBuffer[i].FData[4], CanBuffer[i].FData[5], CanBuffer[i].FData[6], CanBuffer[i].FData[7]));
                            return true;
                        }

                        if ((CanBuffer[i].FIdentifier == Receive_ID) && (CanBuffer[i].FData[1] == 0x7F))
                        {
                            NRC(CanBuffer[i].FData[3]);
                            return false;
                        }
                    }
                }
                Thread.Sleep(5);
                iTimeout++;
            }
            MessageBox.Show("CGW not answered", "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return false;
        }

        /// <summary>
        /// Shows a modal error dialog with the code in hex and, for the listed UDS negative
        /// response codes, its name. Unlisted codes show only the hex value, so 0x35 gives "NRC
        /// 0x35". Its callers pass byte 3 of a 7F reply and then end their exchange with a failure
        /// result.
        /// </summary>
        public void NRC(byte code)
        {
            // X2 formats the code as two uppercase hex digits, so 0x7 becomes "NRC 0x07".
            String msg = String.Format("NRC 0x{0:X2}", code);
            switch (code)
            {
                case 0x10:
                    msg += " generalReject";
                    break;
                case 0x11:
                    msg += " serviceNotSupported";
                    break;
                case 0x12:
                    msg += " subFunctionNotSupported";
                    break;
                case 0x13:
                    msg += " incorrectMessageLengthOrInvalidFormat";
                    break;
                case 0x14:
                    msg += " responseTooLong";
                    break;
                case 0x22:
                    msg += " conditionsNotCorrect";
                    break;
                case 0x24:
                    msg += " requestSequenceError";
                    break;
                case 0x31:
                    msg += " requestOutOfRange";
                    break;
                case 0x33:
                    msg += " securityAccessDenied";
                    break;
                case 0x70:
                    msg += " uploadDownloadNotAccepted";
                    break;
                case 0x71:
                    msg += " transferDataSuspended";
                    break;
                case 0x72:
                    msg += " generalProgrammingFailure";
                    break;
                case 0x73:
                    msg += " wrongBlockSequenceCounter";
                    break;
                case 0x78:
                    msg += " requestCorrectlyReceived-ResponsePending";
                    break;
                default:
                    break;
            }
            // MessageBox.Show blocks the calling thread until the dialog is closed, which pauses
            // any exchange that called this method.
            MessageBox.Show(msg, "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
