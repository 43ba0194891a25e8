/*
 * Drives a device from a WinForms window using UDS-style requests: 0x2E writes a value to an
 * identifier, 0x22 reads one, and 0x31 is sent once as a routine request. Button handlers build
 * each request from a service byte and a 16-bit identifier, then pass it to sendMsg,
 * SendLess4kBToCan or readingDataFromCGW, and treat a null reply as failure. Configuration bytes
 * and ASCII identifier strings are written and read back this way; results go into text boxes or
 * are queued in printMsgs. An Intel HEX file is flattened into two gap-filled images with MD5
 * digests, and CGW_burn then runs on its own thread. tmrDisplay_Tick moves the queued messages
 * into lbxInfo and burn progress into the progress bar, and re-enables the burn controls once that
 * thread ends.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Threading;

namespace Test
{
    public partial class Form1 : Form
    {
        public Form1()
        {
            InitializeComponent();
        }

        //-------------------------------------------------- Параметры ---------------------------------------------
        private void btnLoadSelfDiag_Click(object sender, EventArgs e)
        {
            // The checkbox state becomes the single value byte: checked sends 2E 01 07 01,
            // unchecked sends 2E 01 07 00.
            byte p = 0;
            if (chkbxSelfDiagnostic.Checked)
                p = 1;
            byte[] arr = new byte[] { 0x2E, 0x01, 0x07, p };
            byte[] res = sendMsg(arr);
            if (res != null)
            {
                if (res[0] == 0x6E)
                {
                }
            }
        }

        /// <summary>
        /// Same four-byte layout as the self-diagnostic load, but with identifier 0x0106; checked
        /// sends 2E 01 06 01.
        /// </summary>
        private void btnLoadLINMaster_Click(object sender, EventArgs e)
        {
            byte p = 0;
            if (chkbxLINmaster.Checked)
                p = 1;
            byte[] arr = new byte[] { 0x2E, 0x01, 0x06, p };
            byte[] res = sendMsg(arr);
            if (res != null)
            {
                if (res[0] == 0x6E)
                {
                }
            }
        }

        private void btnLoadSpeeds_Click(object sender, EventArgs e)
        {
            // Adds one byte per combo box, cbbSpeedCAN1 to cbbSpeedCAN6 in that order, taken from
            // SelectedIndex, so the device receives list positions. With no selection, the index
            // -1 casts to 0xFF in the default unchecked context.
            List<byte> list = new List<byte>();
            list.Add((byte)cbbSpeedCAN1.SelectedIndex);
            list.Add((byte)cbbSpeedCAN2.SelectedIndex);
            list.Add((byte)cbbSpeedCAN3.SelectedIndex);
            list.Add((byte)cbbSpeedCAN4.SelectedIndex);
            list.Add((byte)cbbSpeedCAN5.SelectedIndex);
            list.Add((byte)cbbSpeedCAN6.SelectedIndex);
            // Written with service 0x2E to identifier 0x0100, which btnParamsRead_Click reads back
            // as six bytes; the returned success flag is not used here.
            SendLess4kBToCan(list, 0x2E, 0x0100);
        }

        private void btnLoadWakeUpSrc_Click(object sender, EventArgs e)
        {
            try
            {
                // The hex text is converted to bytes and written to identifier 0x0103. Any
                // conversion or send exception ends up in the error box instead of propagating to
                // btnLoadAllParams_Click.
                List<byte> list = new List<byte>(HexStringConverter.ToByteArray(txtBxWakeUpSource.Text, 0));
                SendLess4kBToCan(list, 0x2E, 0x0103);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnLoadSleepTime_Click(object sender, EventArgs e)
        {
            try
            {
                // Convert.ToByte with base 10 accepts only 0..255, so "300" raises
                // OverflowException and "abc" raises FormatException; the catch shows both. A
                // valid value is sent as 2E 01 04 value, and the reply is not examined.
                byte[] arr = new byte[] { 0x2E, 0x01, 0x04, Convert.ToByte(txtBxSleepTimeout.Text, 10) };
                sendMsg(arr);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnLoadLEDbrght_Click(object sender, EventArgs e)
        {
            try
            {
                // Same as the sleep timeout but for identifier 0x0105; for example "50" sends 2E
                // 01 05 32.
                byte[] arr = new byte[] { 0x2E, 0x01, 0x05, Convert.ToByte(txtBxLEDKoef.Text, 10) };
                sendMsg(arr);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnLoadAllParams_Click(object sender, EventArgs e)
        {
            // Runs the six loaders in this order on the UI thread. The wake-up, LED and sleep
            // loaders catch their own exceptions, so a bad entry in one of those boxes shows an
            // error and the remaining loads still run.
            btnLoadSpeeds_Click(sender, e);
            btnLoadWakeUpSrc_Click(sender, e);
            btnLoadLEDbrght_Click(sender, e);
            btnLoadSleepTime_Click(sender, e);
            btnLoadSelfDiag_Click(sender, e);
            btnLoadLINMaster_Click(sender, e);
        }
        //-------------------------------------------------- Параметры ---------------------------------------------
        private void btnInfoClear_Click(object sender, EventArgs e)
        {
            lbxInfo.Items.Clear();
        }

        private void tmrDisplay_Tick(object sender, EventArgs e)
        {
            String msg;
            // Handlers queue text into printMsgs, and lbxInfo receives it only here, in batches on
            // the timer.
            if (printMsgs.Count > 0)
            {
                // BeginUpdate/EndUpdate suspend repainting, so a burst such as the 501 lines from
                // btnReadParams_Click is drawn once.
                lbxInfo.BeginUpdate();
                while (printMsgs.TryTake(out msg))
                    lbxInfo.Items.Add(msg);
                lbxInfo.EndUpdate();
                // Selecting the last item scrolls the list to the newest message.
                lbxInfo.SelectedIndex = lbxInfo.Items.Count - 1;
            }

            // Firmware.progress is clamped to Maximum because ProgressBar throws
            // ArgumentOutOfRangeException when Value is set above it.
            firmwareUpdateProgress.Value = (int)Math.Min(Firmware.progress, (uint)firmwareUpdateProgress.Maximum);
            // Restores the controls that btnBurn_Click disabled once an image is loaded and no
            // burn thread is alive. This is how the window recovers after CGW_burn returns.
            if (!btnBurn.Enabled && (Firmware.length > 0) && ((m_burnThread == null) || !m_burnThread.IsAlive))
            {
                btnBurn.Enabled = true;
                btnTableLoad.Enabled = true;
                firmwareUpdateProgress.Visible = false;
            }
        }

        private void btnReadParams_Click(object sender, EventArgs e)
        {
            String msg;

            // Identifier 0x0101 is read as one block: 500 rows of 6 bytes (offsets 0..2999)
            // followed by a 16-byte digest. The reply therefore needs at least 3016 bytes, or the
            // indexing below throws.
            byte[] arr = readingDataFromCGW(0x0101);

            if (arr == null)
                return;

            // Row i prints its index followed by bytes i*6..i*6+5; for example row 2 shows offsets
            // 12..17.
            for (int i = 0; i < 500; i++)
            {
                msg = i.ToString();
                for (int j = 0; j < 6; j++)
                    msg += string.Format(" {0:X2}", arr[j + i * 6]);
                printMsgs.Add(msg);
            }

            msg = "md5 = ";

            // 2994 + 6 is 3000, the first byte after row 499 (which starts at 2994), so the digest
            // printed here is bytes 3000..3015, without spaces.
            for (int i = 0; i < 16; i++)
                msg += string.Format("{0:X2}", arr[i + 2994 + 6]);

            printMsgs.Add(msg);
        }

        private void btnParamsRead_Click(object sender, EventArgs e)
        {
            // Identifier 0x0100 holds the six speed bytes written by btnLoadSpeeds_Click; a null
            // reply ends the whole read early.
            byte[] arr = readingDataFromCGW(0x0100);

            if (arr == null)
                return;

            printMsgs.Add(string.Format("Speeds {0:X2} {1:X2} {2:X2} {3:X2} {4:X2} {5:X2}", arr[0], arr[1], arr[2], arr[3], arr[4], arr[5]));

            // Wake-up source identifier 0x0103; only its first six bytes are printed, so a reply
            // shorter than six bytes throws here.
            arr = readingDataFromCGW(0x0103);
            if (arr == null)
                return;
            printMsgs.Add(string.Format("Wake Up src {0:X2} {1:X2} {2:X2} {3:X2} {4:X2} {5:X2}", arr[0], arr[1], arr[2], arr[3], arr[4], arr[5]));


            // Reads the four single-byte parameters with service 0x22, one request each, for
            // identifiers 0x0104..0x0107, the ones the load handlers write. All four requests go
            // out before any reply is checked.
            byte[] arr1 = new byte[] { 0x22, 0x01, 0x04 };//sleep_time
            byte[] res1 = sendMsg(arr1);
            byte[] arr2 = new byte[] { 0x22, 0x01, 0x05 };//fled time
            byte[] res2 = sendMsg(arr2);
            byte[] arr3 = new byte[] { 0x22, 0x01, 0x06 };//lin master
            byte[] res3 = sendMsg(arr3);
            byte[] arr4 = new byte[] { 0x22, 0x01, 0x07 };//self-diag
            byte[] res4 = sendMsg(arr4);

            if (res1 == null || res2 == null || res3 == null || res4 == null)
                return;

            // Index 3 of each reply is taken as the value. This follows a three-byte header and
            // matches the value's position in the four-byte write requests.
            printMsgs.Add(string.Format("Time idle {0:X2} Fled {1:X2} LIN_master {2:X2} Self-Diag {3:X2}", res1[3], res2[3], res3[3], res4[3]));
        }

        private void btnBurn_Click(object sender, EventArgs e)
        {
            // Both buttons stay disabled until tmrDisplay_Tick sees the burn thread finish, which
            // prevents a second burn or a table load while one is running.
            btnBurn.Enabled = false;
            btnTableLoad.Enabled = false;

            firmwareUpdateProgress.Minimum = 0;
            firmwareUpdateProgress.Value = 0;
            firmwareUpdateProgress.Visible = true;
            // Length divided by 4096, plus one, times 4096: 10000 gives (2+1)*4096 = 12288, and an
            // exact 8192 also gives 12288.
            firmwareUpdateProgress.Maximum = (int)(Firmware.length / 4096 + 1) * 4096;
            // Reset before the thread starts, so the timer does not show progress left over from
            // an earlier burn.
            Firmware.progress = 0;

            // CGW_burn runs on a separate thread so the window and tmrDisplay_Tick keep running.
            // m_burnThread is kept so the timer can test IsAlive.
            ThreadStart ts = new ThreadStart(CGW_burn);
            m_burnThread = new Thread(ts);
            m_burnThread.Start();
        }

        private void OpenFile_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "Intel HEX (*.hex)|*.hex|All files (*.*)|*.*";
            if (dlg.ShowDialog() != DialogResult.OK)
                return;

            // Sparse map from full 32-bit address to byte; a later record for the same address
            // overwrites an earlier one.
            Dictionary<UInt32, byte> image = new Dictionary<UInt32, byte>();
            UInt32 upperAddress = 0;
            foreach (String line in File.ReadAllLines(dlg.FileName))
            {
                // Lines that do not begin with ':' (blank lines or other text) are ignored.
                if (!line.StartsWith(":"))
                    continue;
                byte[] rec = HexStringConverter.ToByteArray(line, 1); // length, address, type, data, checksum
                // Type 04 (extended linear address) sets the upper 16 address bits from its two
                // data bytes. Data 08 00 gives upperAddress 0x08000000 for the data records that
                // follow.
                if (rec[3] == 0x04)
                    upperAddress = (UInt32)(rec[4] << 24 | rec[5] << 16);
                // Type 00 places rec[0] data bytes at upperAddress plus the record's 16-bit
                // offset. After the 04 record above, length 0x10 at offset 0x0100 fills
                // 0x08000100..0x0800010F.
                if (rec[3] == 0x00)
                    for (int i = 0; i < rec[0]; i++)
                        image[upperAddress + (UInt32)(rec[1] << 8 | rec[2]) + (UInt32)i] = rec[4 + i];
                // Type 01 is the end-of-file record; lines after it are not read.
                if (rec[3] == 0x01)
                    break;
            }

            // The lowest address below 0x10000000 becomes the start. Min throws
            // InvalidOperationException when the file has no data in that range.
            Firmware.firmwareStartAddress = image.Keys.Where(a => a < 0x10000000).Min();
            // BOT runs from the start up to just below 0x10000000. TOP begins at the same offset
            // with bit 28 set: start 0x08000000 puts TOP at 0x18000000, and bytes from 0x10000000
            // up to that address fall in neither image.
            clearFirmwareBOT = FirmwareImage(image, Firmware.firmwareStartAddress, 0x10000000);
            clearFirmwareTOP = FirmwareImage(image, Firmware.firmwareStartAddress | 0x10000000, UInt32.MaxValue);
            // Each region gets its own MD5 over its gap-filled bytes. Firmware.length is the sum
            // of both region sizes, and btnBurn_Click and tmrDisplay_Tick depend on it.
            Firmware.BOTmd5 = MD5.Create().ComputeHash(clearFirmwareBOT.ToArray());
            Firmware.TOPmd5 = MD5.Create().ComputeHash(clearFirmwareTOP.ToArray());
            Firmware.length = (UInt32)(clearFirmwareBOT.Count + clearFirmwareTOP.Count);
            laFrmwrLength.Text = Firmware.length.ToString();
            btnBurn.Enabled = true;
        }

        // байты прошивки от start до последнего адреса ниже end, пропуски - 0xFF
        private List<byte> FirmwareImage(Dictionary<UInt32, byte> image, UInt32 start, UInt32 end)
        {
            List<byte> firmware = new List<byte>();
            // Only addresses in [start, end) count. If there are none, the list comes back empty,
            // as for a file with no TOP data.
            UInt32[] addresses = image.Keys.Where(a => a >= start && a < end).ToArray();
            if (addresses.Length > 0)
            {
                UInt32 last = addresses.Max();
                // Fills every address from start to the highest one present: data at start and
                // start+3 yields four bytes, b0 FF FF b3.
                for (UInt32 a = start; a <= last; a++)
                    firmware.Add(image.ContainsKey(a) ? image[a] : (byte)0xFF);
            }
            return firmware;
        }

        private void bTest_Click(object sender, EventArgs e)
        {
            // Only sets the shared sendmsg flag; nothing is sent in this handler.
            sendmsg = true;
        }

        private void btnEraseFlash_Click(object sender, EventArgs e)
        {
            // Sends request 22 11 06; any non-null reply is logged as completed, and its content
            // is not checked.
            byte[] arr1 = new byte[] { 0x22, 0x11, 0x06 };
            if (sendMsg(arr1) == null)
                return;

            printMsgs.Add("Erase completed!");
        }

        private void btnReadJournal_Click(object sender, EventArgs e)
        {
            // JournalReading runs on its own thread so the window stays responsive. Each click
            // starts a new thread and replaces the reference held in m_BlackBoxReadThread.
            ThreadStart ts = new ThreadStart(JournalReading);
            m_BlackBoxReadThread = new Thread(ts);
            m_BlackBoxReadThread.Start();
        }

        private void btnStopReadJournal_Click(object sender, EventArgs e)
        {
            // Only raises stopReadBB; the thread is neither joined nor aborted here, so stopping
            // relies on JournalReading reading that flag.
            stopReadBB = true;
        }

        private void btnECUwrite_0_Click(object sender, EventArgs e)
        {
            // Header for the short path below: service 0x2E and identifier 0xF188.
            byte[] vec = new byte[3] { 0x2e, 0xf1, 0x88 };
            List<byte> buff = new List<byte>();
            // Each character becomes one byte through Convert.ToByte(char), which throws
            // OverflowException for characters above U+00FF.
            char[] charValues = txtbxVMECUSNDID.Text.ToCharArray();
            foreach (char item in charValues)
            {
                buff.Add(Convert.ToByte(item));
            }
            // Values of 0..4 bytes go as one request of at most 7 bytes, e.g. "AB" sends 2E F1 88
            // 41 42, and an empty box sends the bare header. Five or more bytes go through
            // SendLess4kBToCan instead.
            if (buff.Count < 5)
            {
                List<byte> buf = new List<byte>();
                buf.AddRange(vec);
                buf.AddRange(buff);
                // SuccessOperation is shared: btnWriteAllECUParams_Click reads it after each call
                // to decide whether to continue.
                SuccessOperation = sendMsg(buf.ToArray()) != null;
            }
            else
                SuccessOperation = SendLess4kBToCan(buff, 0x2E, 0xF188);

            if (SuccessOperation)
            {
                // onlyOneParam is false during a bulk write, which suppresses this box for each
                // value.
                if (onlyOneParam == true)
                    MessageBox.Show("Operation done!");
            }
        }

        private void btnECURead_0_MouseDown(object sender, MouseEventArgs e)
        {
            // Clearing on press means a failed read on release leaves the box empty rather than
            // showing the old value.
            txtbxVMECUSNDID.Text = "";
        }

        private void btnECURead_0_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                // Reply bytes are decoded as ASCII. A null reply makes GetString throw
                // ArgumentNullException, which the empty catch swallows.
                txtbxVMECUSNDID.Text = Encoding.ASCII.GetString(readingDataFromCGW(0xF188));
            }
            catch { }
        }

        private void btnECUwrite_1_Click(object sender, EventArgs e)
        {
            // Same write pattern as btnECUwrite_0_Click, using identifier 0xF189 and
            // txtbxVMECUSVNDID; included in the bulk write.
            byte[] vec = new byte[3] { 0x2e, 0xf1, 0x89 };
            List<byte> buff = new List<byte>();
            char[] charValues = txtbxVMECUSVNDID.Text.ToCharArray();
            foreach (char item in charValues)
            {
                buff.Add(Convert.ToByte(item));
            }
            if (buff.Count < 5)
            {
                List<byte> buf = new List<byte>();
                buf.AddRange(vec);
                buf.AddRange(buff);
                SuccessOperation = sendMsg(buf.ToArray()) != null;
            }
            else
                SuccessOperation = SendLess4kBToCan(buff, 0x2E, 0xF189);

            if (SuccessOperation)
            {
                if (onlyOneParam == true)
                    MessageBox.Show("Operation done!");
            }
        }

        private void btnECURead_1_MouseDown(object sender, MouseEventArgs e)
        {
            txtbxVMECUSVNDID.Text = "";
        }

        private void btnECURead_1_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                // Reads 0xF189 back the same way as btnECURead_0_MouseUp, with the box cleared on
                // mouse down.
                txtbxVMECUSVNDID.Text = Encoding.ASCII.GetString(readingDataFromCGW(0xF189));
            }
            catch { }
        }

        private void btnECUwrite_2_Click(object sender, EventArgs e)
        { 
            // Identifier 0xF190 from txtbxVINDID; a 17-character entry takes the SendLess4kBToCan
            // path. Part of the bulk write.
            byte[] vec = new byte[3] { 0x2e, 0xf1, 0x90 };
            List<byte> buff = new List<byte>();
            char[] charValues = txtbxVINDID.Text.ToCharArray();
            foreach (char item in charValues)
            {
                buff.Add(Convert.ToByte(item));
            }
            if (buff.Count < 5)
            {
                List<byte> buf = new List<byte>();
                buf.AddRange(vec);
                buf.AddRange(buff);
                SuccessOperation = sendMsg(buf.ToArray()) != null;
            }
            else
                SuccessOperation = SendLess4kBToCan(buff, 0x2E, 0xF190);

            if (SuccessOperation)
            {
                if (onlyOneParam == true)
                    MessageBox.Show("Operation done!");
            }
        }

        private void btnECURead_2_MouseDown(object sender, MouseEventArgs e)
        {
            txtbxVINDID.Text = "";
        }

        private void btnECURead_2_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                txtbxVINDID.Text = Encoding.ASCII.GetString(readingDataFromCGW(0xF190));
            }
            catch { }
        }

        private void btnECUwrite_3_Click(object sender, EventArgs e)
        {
            // Identifier 0xF196 from txtbxEROTANDID; same short/long split, part of the bulk
            // write.
            byte[] vec = new byte[3] { 0x2e, 0xf1, 0x96 };
            List<byte> buff = new List<byte>();
            char[] charValues = txtbxEROTANDID.Text.ToCharArray();
            foreach (char item in charValues)
            {
                buff.Add(Convert.ToByte(item));
            }
            if (buff.Count < 5)
            {
                List<byte> buf = new List<byte>();
                buf.AddRange(vec);
                buf.AddRange(buff);
                SuccessOperation = sendMsg(buf.ToArray()) != null;
            }
            else
                SuccessOperation = SendLess4kBToCan(buff, 0x2E, 0xF196);

            if (SuccessOperation)
            {
                if (onlyOneParam == true)
                    MessageBox.Show("Operation done!");
            }
        }

        private void btnECURead_3_MouseDown(object sender, MouseEventArgs e)
        {
            txtbxEROTANDID.Text = "";
        }

        private void btnECURead_3_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                txtbxEROTANDID.Text = Encoding.ASCII.GetString(readingDataFromCGW(0xF196));
            }
            catch { }
        }

        private void btnECUwrite_4_Click(object sender, EventArgs e)
        {
            // Identifier 0xF197 from txtbxSNOETDID; part of the bulk write.
            byte[] vec = new byte[3] { 0x2e, 0xf1, 0x97 };
            List<byte> buff = new List<byte>();
            char[] charValues = txtbxSNOETDID.Text.ToCharArray();
            foreach (char item in charValues)
            {
                buff.Add(Convert.ToByte(item));
            }
            if (buff.Count < 5)
            {
                List<byte> buf = new List<byte>();
                buf.AddRange(vec);
                buf.AddRange(buff);
                SuccessOperation = sendMsg(buf.ToArray()) != null;
            }
            else
                SuccessOperation = SendLess4kBToCan(buff, 0x2E, 0xF197);

            if (SuccessOperation)
            {
                if (onlyOneParam == true)
                    MessageBox.Show("Operation done!");
            }
        }

        private void btnECURead_4_MouseDown(object sender, MouseEventArgs e)
        {
            txtbxSNOETDID.Text = "";
        }

        private void btnECURead_4_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                txtbxSNOETDID.Text = Encoding.ASCII.GetString(readingDataFromCGW(0xF197));
            }
            catch { }
        }

        private void btnECUwrite_5_Click(object sender, EventArgs e)
        {
            // Identifier 0xF198 from txtbxRSCOTSNDID; part of the bulk write.
            byte[] vec = new byte[3] { 0x2e, 0xf1, 0x98 };
            List<byte> buff = new List<byte>();
            char[] charValues = txtbxRSCOTSNDID.Text.ToCharArray();
            foreach (char item in charValues)
            {
                buff.Add(Convert.ToByte(item));
            }
            if (buff.Count < 5)
            {
                List<byte> buf = new List<byte>();
                buf.AddRange(vec);
                buf.AddRange(buff);
                SuccessOperation = sendMsg(buf.ToArray()) != null;
            }
            else
                SuccessOperation = SendLess4kBToCan(buff, 0x2E, 0xF198);

            if (SuccessOperation)
            {
                if (onlyOneParam == true)
                    MessageBox.Show("Operation done!");
            }
        }

        private void btnECURead_5_MouseDown(object sender, MouseEventArgs e)
        {
            txtbxRSCOTSNDID.Text = "";
        }

        private void btnECURead_5_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                txtbxRSCOTSNDID.Text = Encoding.ASCII.GetString(readingDataFromCGW(0xF198));
            }
            catch { }
        }

        private void btnECUwrite_6_Click(object sender, EventArgs e)
        {
            // Identifier 0xF199 from txtbxPDDID; part of the bulk write.
            byte[] vec = new byte[3] { 0x2e, 0xf1, 0x99 };
            List<byte> buff = new List<byte>();
            char[] charValues = txtbxPDDID.Text.ToCharArray();
            foreach (char item in charValues)
            {
                buff.Add(Convert.ToByte(item));
            }
            if (buff.Count < 5)
            {
                List<byte> buf = new List<byte>();
                buf.AddRange(vec);
                buf.AddRange(buff);
                SuccessOperation = sendMsg(buf.ToArray()) != null;
            }
            else
                SuccessOperation = SendLess4kBToCan(buff, 0x2E, 0xF199);

            if (SuccessOperation)
            {
                if (onlyOneParam == true)
                    MessageBox.Show("Operation done!");
            }
        }

        private void btnECURead_6_MouseDown(object sender, MouseEventArgs e)
        {
            txtbxPDDID.Text = "";
        }

        private void btnECURead_6_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                txtbxPDDID.Text = Encoding.ASCII.GetString(readingDataFromCGW(0xF199));
            }
            catch { }
        }

        private void btnECUwrite_7_Click(object sender, EventArgs e)
        {
            // Identifier 0xF19D from txtbxEIDDID; part of the bulk write.
            byte[] vec = new byte[3] { 0x2e, 0xf1, 0x9d };
            List<byte> buff = new List<byte>();
            char[] charValues = txtbxEIDDID.Text.ToCharArray();
            foreach (char item in charValues)
            {
                buff.Add(Convert.ToByte(item));
            }
            if (buff.Count < 5)
            {
                List<byte> buf = new List<byte>();
                buf.AddRange(vec);
                buf.AddRange(buff);
                SuccessOperation = sendMsg(buf.ToArray()) != null;
            }
            else
                SuccessOperation = SendLess4kBToCan(buff, 0x2E, 0xF19D);

            if (SuccessOperation)
            {
                if (onlyOneParam == true)
                    MessageBox.Show("Operation done!");
            }
        }

        private void btnECURead_7_MouseDown(object sender, MouseEventArgs e)
        {
            txtbxEIDDID.Text = "";
        }

        private void btnECURead_7_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                txtbxEIDDID.Text = Encoding.ASCII.GetString(readingDataFromCGW(0xF19D));
            }
            catch { }
        }

        private void btnECUwrite_8_Click(object sender, EventArgs e)
        {
            // Identifier 0xF1A0 from txtbxVMECUSCNDID; part of the bulk write.
            byte[] vec = new byte[3] { 0x2e, 0xf1, 0xa0 };
            List<byte> buff = new List<byte>();
            char[] charValues = txtbxVMECUSCNDID.Text.ToCharArray();
            foreach (char item in charValues)
            {
                buff.Add(Convert.ToByte(item));
            }
            if (buff.Count < 5)
            {
                List<byte> buf = new List<byte>();
                buf.AddRange(vec);
                buf.AddRange(buff);
                SuccessOperation = sendMsg(buf.ToArray()) != null;
            }
            else
                SuccessOperation = SendLess4kBToCan(buff, 0x2E, 0xF1A0);

            if (SuccessOperation)
            {
                if (onlyOneParam == true)
                    MessageBox.Show("Operation done!");
            }
        }

        private void btnECURead_8_MouseDown(object sender, MouseEventArgs e)
        {
            txtbxVMECUSCNDID.Text ="";
        }

        private void btnECURead_8_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                txtbxVMECUSCNDID.Text = Encoding.ASCII.GetString(readingDataFromCGW(0xF1A0));
            }
            catch { }
        }

        private void btnECUwrite_9_Click(object sender, EventArgs e)
        {

            // Identifier 0xF1A1 from txtbxVMECUSCVNDID; the last write before the bulk sequence
            // skips ahead to write 11.
            byte[] vec = new byte[3] { 0x2e, 0xf1, 0xa1 };
            List<byte> buff = new List<byte>();
            char[] charValues = txtbxVMECUSCVNDID.Text.ToCharArray();
            foreach (char item in charValues)
            {
                buff.Add(Convert.ToByte(item));
            }
            if (buff.Count < 5)
            {
                List<byte> buf = new List<byte>();
                buf.AddRange(vec);
                buf.AddRange(buff);
                SuccessOperation = sendMsg(buf.ToArray()) != null;
            }
            else
                SuccessOperation = SendLess4kBToCan(buff, 0x2E, 0xF1A1);

            if (SuccessOperation)
            {
                if (onlyOneParam == true)
                    MessageBox.Show("Operation done!");
            }
        }
        private void btnECURead_9_MouseDown(object sender, MouseEventArgs e)
        {
            txtbxVMECUSCVNDID.Text = "";
        }

        private void btnECURead_9_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                txtbxVMECUSCVNDID.Text = Encoding.ASCII.GetString(readingDataFromCGW(0xF1A1));
            }
            catch { }
        }

        private void btnECUwrite_10_Click(object sender, EventArgs e)
        {
            // Identifier 0xF18A from txtbxSSIDDID. It is not called by btnWriteAllECUParams_Click,
            // so only its own button writes it.
            byte[] vec = new byte[3] { 0x2e, 0xf1, 0x8a };
            List<byte> buff = new List<byte>();
            char[] charValues = txtbxSSIDDID.Text.ToCharArray();
            foreach (char item in charValues)
            {
                buff.Add(Convert.ToByte(item));
            }
            if (buff.Count < 5)
            {
                List<byte> buf = new List<byte>();
                buf.AddRange(vec);
                buf.AddRange(buff);
                SuccessOperation = sendMsg(buf.ToArray()) != null;
            }
            else
                SuccessOperation = SendLess4kBToCan(buff, 0x2E, 0xF18A);

            if (SuccessOperation)
            {
                if (onlyOneParam == true)
                    MessageBox.Show("Operation done!");
            }
        }

        private void btnECURead_10_MouseDown(object sender, MouseEventArgs e)
        {
            txtbxSSIDDID.Text = "";
        }

        private void btnECURead_10_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                txtbxSSIDDID.Text = Encoding.ASCII.GetString(readingDataFromCGW(0xF18A));
            }
            catch { }
        }

        private void btnECUwrite_11_Click(object sender, EventArgs e)
        {
            // Identifier 0xF18B from txtbxECUMDDID; part of the bulk write.
            byte[] vec = new byte[3] { 0x2e, 0xf1, 0x8b };
            List<byte> buff = new List<byte>();
            char[] charValues = txtbxECUMDDID.Text.ToCharArray();
            foreach (char item in charValues)
            {
                buff.Add(Convert.ToByte(item));
            }
            if (buff.Count < 5)
            {
                List<byte> buf = new List<byte>();
                buf.AddRange(vec);
                buf.AddRange(buff);
                SuccessOperation = sendMsg(buf.ToArray()) != null;
            }
            else
                SuccessOperation = SendLess4kBToCan(buff, 0x2E, 0xF18B);

            if (SuccessOperation)
            {
                if (onlyOneParam == true)
                    MessageBox.Show("Operation done!");
            }
        }

        private void btnECURead_11_MouseDown(object sender, MouseEventArgs e)
        {
            txtbxECUMDDID.Text = "";
        }

        private void btnECURead_11_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                txtbxECUMDDID.Text = Encoding.ASCII.GetString(readingDataFromCGW(0xF18B));
            }
            catch { }
        }

        private void btnECUwrite_12_Click(object sender, EventArgs e)
        {
            // Identifier 0xF18C from txtbxECUSNDID; the final write in the bulk sequence.
            byte[] vec = new byte[3] { 0x2e, 0xf1, 0x8c };
            List<byte> buff = new List<byte>();
            char[] charValues = txtbxECUSNDID.Text.ToCharArray();
            foreach (char item in charValues)
            {
                buff.Add(Convert.ToByte(item));
            }
            if (buff.Count < 5)
            {
                List<byte> buf = new List<byte>();
                buf.AddRange(vec);
                buf.AddRange(buff);
                SuccessOperation = sendMsg(buf.ToArray()) != null;
            }
            else
                SuccessOperation = SendLess4kBToCan(buff, 0x2E, 0xF18C);

            if (SuccessOperation)
            {
                if (onlyOneParam == true)
                    MessageBox.Show("Operation done!");
            }
        }

        private void btnECURead_12_MouseDown(object sender, MouseEventArgs e)
        {
            txtbxECUSNDID.Text = "";
        }

        private void btnECURead_12_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                txtbxECUSNDID.Text = Encoding.ASCII.GetString(readingDataFromCGW(0xF18C));
            }
            catch { }
        }

        private void btnECUwrite_13_Click(object sender, EventArgs e)
        {
            // Identifier 0xF191 from txtbxVMECUHNDID. Like writes 14 to 17, it runs only from its
            // own button.
            byte[] vec = new byte[3] { 0x2e, 0xf1, 0x91 };
            List<byte> buff = new List<byte>();
            char[] charValues = txtbxVMECUHNDID.Text.ToCharArray();
            foreach (char item in charValues)
            {
                buff.Add(Convert.ToByte(item));
            }
            if (buff.Count < 5)
            {
                List<byte> buf = new List<byte>();
                buf.AddRange(vec);
                buf.AddRange(buff);
                SuccessOperation = sendMsg(buf.ToArray()) != null;
            }
            else
                SuccessOperation = SendLess4kBToCan(buff, 0x2E, 0xF191);

            if (SuccessOperation)
            {
                if (onlyOneParam == true)
                    MessageBox.Show("Operation done!");
            }
        }

        private void btnECURead_13_MouseDown(object sender, MouseEventArgs e)
        {
            txtbxVMECUHNDID.Text = "";
        }

        private void btnECURead_13_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                txtbxVMECUHNDID.Text = Encoding.ASCII.GetString(readingDataFromCGW(0xF191));
            }
            catch { }
        }

        private void btnECUwrite_14_Click(object sender, EventArgs e)
        {
            // Identifier 0xF192 from txtbxSSECUHWNDID; written only from its own button.
            byte[] vec = new byte[3] { 0x2e, 0xf1, 0x92 };
            List<byte> buff = new List<byte>();
            char[] charValues = txtbxSSECUHWNDID.Text.ToCharArray();
            foreach (char item in charValues)
            {
                buff.Add(Convert.ToByte(item));
            }
            if (buff.Count < 5)
            {
                List<byte> buf = new List<byte>();
                buf.AddRange(vec);
                buf.AddRange(buff);
                SuccessOperation = sendMsg(buf.ToArray()) != null;
            }
            else
                SuccessOperation = SendLess4kBToCan(buff, 0x2E, 0xF192);

            if (SuccessOperation)
            {
                if (onlyOneParam == true)
                    MessageBox.Show("Operation done!");
            }
            
        }

        private void btnECURead_14_MouseDown(object sender, MouseEventArgs e)
        {
            txtbxSSECUHWNDID.Text = "";
        }

        private void btnECURead_14_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                txtbxSSECUHWNDID.Text = Encoding.ASCII.GetString(readingDataFromCGW(0xF192));
            }
            catch { }
            }

        private void btnECUwrite_15_Click(object sender, EventArgs e)
        {
            // Identifier 0xF193 from txtbxSSECUHWVNDID; written only from its own button.
            byte[] vec = new byte[3] { 0x2e, 0xf1, 0x93 };
            List<byte> buff = new List<byte>();
            char[] charValues = txtbxSSECUHWVNDID.Text.ToCharArray();
            foreach (char item in charValues)
            {
                buff.Add(Convert.ToByte(item));
            }
            if (buff.Count < 5)
            {
                List<byte> buf = new List<byte>();
                buf.AddRange(vec);
                buf.AddRange(buff);
                SuccessOperation = sendMsg(buf.ToArray()) != null;
            }
            else
                SuccessOperation = SendLess4kBToCan(buff, 0x2E, 0xF193);

            if (SuccessOperation)
            {
                if (onlyOneParam == true)
                    MessageBox.Show("Operation done!");
            }
        }

        private void btnECURead_15_MouseDown(object sender, MouseEventArgs e)
        {
            txtbxSSECUHWVNDID.Text = "";
        }

        private void btnECURead_15_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                txtbxSSECUHWVNDID.Text = Encoding.ASCII.GetString(readingDataFromCGW(0xF193));
            }
            catch { }
        }

        private void btnECUwrite_16_Click(object sender, EventArgs e)
        {
            // Identifier 0xF194 from txtbxSSECUSWNDID; written only from its own button.
            byte[] vec = new byte[3] { 0x2e, 0xf1, 0x94 };
            List<byte> buff = new List<byte>();
            char[] charValues = txtbxSSECUSWNDID.Text.ToCharArray();
            foreach (char item in charValues)
            {
                buff.Add(Convert.ToByte(item));
            }
            if (buff.Count < 5)
            {
                List<byte> buf = new List<byte>();
                buf.AddRange(vec);
                buf.AddRange(buff);
                SuccessOperation = sendMsg(buf.ToArray()) != null;
            }
            else
                SuccessOperation = SendLess4kBToCan(buff, 0x2E, 0xF194);

            if (SuccessOperation)
            {
                if (onlyOneParam == true)
                    MessageBox.Show("Operation done!");
            }
        }

        private void btnECURead_16_MouseDown(object sender, MouseEventArgs e)
        {
            txtbxSSECUSWNDID.Text = "";
        }

        private void btnECURead_16_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                txtbxSSECUSWNDID.Text = Encoding.ASCII.GetString(readingDataFromCGW(0xF194));
            }
            catch { }
        }

        private void btnECUwrite_17_Click(object sender, EventArgs e)
        {
            // Identifier 0xF195 from txtbxSSECUSWVNDID; written only from its own button.
            byte[] vec = new byte[3] { 0x2e, 0xf1, 0x95 };
            List<byte> buff = new List<byte>();
            char[] charValues = txtbxSSECUSWVNDID.Text.ToCharArray();
            foreach (char item in charValues)
            {
                buff.Add(Convert.ToByte(item));
            }
            if (buff.Count < 5)
            {
                List<byte> buf = new List<byte>();
                buf.AddRange(vec);
                buf.AddRange(buff);
                SuccessOperation = sendMsg(buf.ToArray()) != null;
            }
            else
                SuccessOperation = SendLess4kBToCan(buff, 0x2E, 0xF195);

            if (SuccessOperation)
            {
                if (onlyOneParam == true)
                    MessageBox.Show("Operation done!");
            }
        }

        private void btnECURead_17_MouseDown(object sender, MouseEventArgs e)
        {
            txtbxSSECUSWVNDID.Text = "";
        }

        private void btnECURead_17_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                txtbxSSECUSWVNDID.Text = Encoding.ASCII.GetString(readingDataFromCGW(0xF195));
            }
            catch { }
        }

        private void btnEraseECUParams_Click(object sender, EventArgs e)
        {
            // Sends request 31 04 00; as with the flash erase, any non-null reply is logged as
            // completed.
            byte[] arr1 = new byte[3] { 0x31, 0x04, 0x00 };
            if (sendMsg(arr1) == null)
                return;

            printMsgs.Add("Erase completed!");
        }

        private void btnWriteAllECUParams_Click(object sender, EventArgs e)
        {
            // Setting this false silences the per-value "Operation done!" boxes; each return below
            // sets it back to true.
            onlyOneParam = false;

            // Forced true so the first write always runs; every later check reads the value the
            // previous write handler stored.
            SuccessOperation = true;
            if (SuccessOperation)
                btnECUwrite_0_Click(sender, e);
            else
            {
                onlyOneParam = true;
                return;
            }
            // The 200 ms pauses block the UI thread, so the window does not repaint during the
            // sequence of twelve writes.
            Thread.Sleep(200);

            if (SuccessOperation)
                btnECUwrite_1_Click(sender, e);
            else
            {
                onlyOneParam = true;
                return;
            }
            Thread.Sleep(200);

            if (SuccessOperation)
                btnECUwrite_2_Click(sender, e);
            else
            {
                onlyOneParam = true;
                return;
            }
            Thread.Sleep(200);

            if (SuccessOperation)
                btnECUwrite_3_Click(sender, e);
            else
            {
                onlyOneParam = true;
                return;
            }
            Thread.Sleep(200);

            if (SuccessOperation)
                btnECUwrite_4_Click(sender, e);
            else
            {
                onlyOneParam = true;
                return;
            }
            Thread.Sleep(200);

            if (SuccessOperation)
                btnECUwrite_5_Click(sender, e);
            else
            {
                onlyOneParam = true;
                return;
            }
            Thread.Sleep(200);

            if (SuccessOperation)
                btnECUwrite_6_Click(sender, e);
            else
            {
                onlyOneParam = true;
                return;
            }
            Thread.Sleep(200);

            if (SuccessOperation)
                btnECUwrite_7_Click(sender, e);
            else
            {
                onlyOneParam = true;
                return;
            }
            Thread.Sleep(200);

            if (SuccessOperation)
                btnECUwrite_8_Click(sender, e);
            else
            {
                onlyOneParam = true;
                return;
            }
            Thread.Sleep(200);

            if (SuccessOperation)
                btnECUwrite_9_Click(sender, e);
            else
            {
                onlyOneParam = true;
                return;
            }
            Thread.Sleep(200);

            // Write 10 (0xF18A) is skipped; the sequence goes from write 9 straight to write 11.
            if (SuccessOperation)
                btnECUwrite_11_Click(sender, e);
            else
            {
                onlyOneParam = true;
                return;
            }

            

            Thread.Sleep(200);
            if (SuccessOperation)
                btnECUwrite_12_Click(sender, e);
            else
            {
                onlyOneParam = true;
                return;
            }

            Thread.Sleep(200);
            // Reached only if writes 0..9 and 11 succeeded. The box shows only if write 12 also
            // succeeded.
            if (SuccessOperation)
                MessageBox.Show("Все параметры переданы", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
            onlyOneParam = true;
        }

        private void btnClearBBMsgs_Click(object sender, EventArgs e)
        {
           // Clears only listBlackBox; lbxInfo is cleared by btnInfoClear_Click.
           listBlackBox.Items.Clear();
        }
    }
}
