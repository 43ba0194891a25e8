/*
 * Runs a CAN diagnostic tool through the TSMaster API on channel CAN1, sending on Sender_ID and
 * accepting replies only from Receive_ID, with ISO-TP framing (first frame 0x1L, consecutive 0x2N,
 * flow control 0x30) built by hand in 8-byte frames. CGW_burn flashes two images in turn (BOT,
 * then TOP) with UDS request-download, transfer-data, transfer-exit and an MD5 check, pacing
 * frames with Thread.Sleep and honouring the manual-step flag sendmsg. It also touches the
 * m_burnThread reference, which it clears on failure. The black-box trigger table is packed into
 * one 301-byte layout and written under identifier 0x0102, and btnReadBBParams_Click decodes that
 * same layout. JournalReading reads a 8192-byte link table and a record area from the gateway,
 * pairs matching bottom and top records into JournalRecord and lists their time and error mask.
 * Every sent and received frame is logged as hex text into printMsgs.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using TSMaster;

namespace Test
{
    public partial class Form1 : Form
    {
        // Firmware update
        #region firmwareUpdateCGW

        public void CGW_burn()
        {
            // Poll counter for the receive loops below; it is reset to 0 after each awaited
            // answer, and in automatic mode reaching 100 polls ends the wait with an error.
            UInt16 cnt = 0;

            // Capacity 100 matches the count passed to every tsfifo_receive_can_message_list call
            // in this method.
            TLIBCAN[] RxBuffer = new TLIBCAN[100];
            int rxLen = 0;
            Byte[] Data = new Byte[8];
            // One frame object is reused for every transmission; only FData is rewritten before
            // each send, so any byte not set for a frame keeps the value from the previous one.
            TLIBCAN TxBuffer = new TLIBCAN(APP_CHANNEL.APP_CAN1, Sender_ID, true, true, false, 8, Data);
            // Declared outside the image loop. In the block loop it means a frame needing a
            // gateway reply was just sent: after a first frame the reply is flow control, and
            // after the last consecutive frame it is the 0x76 block acknowledgement. It is back at
            // false when each image finishes.
            bool responseOK = false;
            UInt16 ECUsCount = 0;
            // Pass 0 flashes the BOT image and pass 1 the TOP image, so the bottom image is always
            // written first.
            while (ECUsCount < 2) // перепрошивка от "снизу вверх"
            {
                int bytesSent = 0;
                bool answerReceived = false;
                UInt32 addrFirmware = Firmware.firmwareStartAddress;
                Int32 DataLengthCount = 0;
                // Block counter for 0x36 frames, restarted at 1 for each image; the gateway must
                // echo it in its 0x76 reply.
                byte blockIndex = 1;
                // Per-block consecutive-frame counter; only its low nibble reaches the wire.
                byte programmingIndex = 1;
                // The result is discarded, so frames already queued before the request are not
                // examined as answers to it.
                rxLen = TsMasterApi.tsfifo_receive_can_message_list(ref RxBuffer, 100, APP_CHANNEL.APP_CAN1, READ_TX_RX_DEF.ONLY_RX_MESSAGES);
                List<byte> byteBuffer = new List<byte>();
                byte[] MD5;
                // Keeps the block loop below running; every error path that aborts the thread
                // clears it first.
                Firmware.DownloadingFirmware = true;
                if (ECUsCount == 0)
                {
                    addrFirmware = Firmware.firmwareStartAddress;
                    byteBuffer.AddRange(clearFirmwareBOT);
                    MD5 = Firmware.BOTmd5;
                }
                else
                {
                    // The TOP image uses the same start address with bit 28 set.
                    addrFirmware = Firmware.firmwareStartAddress | 0x10000000;
                    byteBuffer.AddRange(clearFirmwareTOP);
                    MD5 = Firmware.TOPmd5;
                }

                // формируем сообщение запроса на перепрошивку
                DataLengthCount = 0x0c;
                // ISO-TP first frame: byte 0 is 0x10 plus the high nibble of the length, byte 1
                // the low byte, so 0x0C gives 10 0C. The 12 payload bytes are 34 00 44 01, four
                // address bytes (two here, two in the next frame) and the four-byte image size.
                TxBuffer.FData[0] = (byte)((DataLengthCount >> 8) | 0x10); // first frame
                TxBuffer.FData[1] = ((byte)DataLengthCount); //tx length 12 byte
                TxBuffer.FData[2] = 0x34;
                TxBuffer.FData[3] = 0x00;
                TxBuffer.FData[4] = 0x44;
                TxBuffer.FData[5] = 0x01;
                TxBuffer.FData[6] = ((byte)(addrFirmware >> 24));
                TxBuffer.FData[7] = ((byte)(addrFirmware >> 16));
                // In manual mode each frame waits, polling every 50 ms, until sendmsg is set true
                // elsewhere. Clearing it right after means the next frame needs a new step.
                if (chbxManual.Checked)
                    while (!sendmsg)
                    {
                        Thread.Sleep(50);
                    }

                sendmsg = false;

                printMsgs.Add(String.Format("Tx {0:X2} {1:X2} {2:X2} {3:X2} {4:X2} {5:X2} {6:X2} {7:X2}", TxBuffer.FData[0], TxBuffer.FData[1], TxBuffer.FData[2], TxBuffer.FData[3], TxBuffer.FData[4], TxBuffer.FData[5], TxBuffer.FData[6], TxBuffer.FData[7]));
                // A non-zero result means the frame was not queued, and the method returns
                // immediately, ending the update for both images.
                if (TsMasterApi.tsapp_transmit_can_async(ref TxBuffer) != 0)
                {
                    return;
                }
                Thread.Sleep(5);

                // ждем flow affirmative
                if (!flowAffirmative()) // ждем flow affirmative
                {
                    // The request is not continued without flow control. The download flag and the
                    // m_burnThread reference are cleared, and then the current thread is aborted.
                    Firmware.DownloadingFirmware = false;
                    m_burnThread = null;
                    Thread.CurrentThread.Abort();
                    Thread.CurrentThread.Join();
                }
                // отправляем длину файла прошивки на ECU
                cnt = 0;
                // Consecutive frame 0x21 completes the request: the low two address bytes, then
                // the image length big-endian, e.g. 0x0001F400 bytes goes out as 00 01 F4 00.
                TxBuffer.FData[0] = 0x21;
                TxBuffer.FData[1] = ((byte)(addrFirmware >> 8));
                TxBuffer.FData[2] = ((byte)(addrFirmware));
                TxBuffer.FData[3] = ((byte)((byteBuffer.Count) >> 24));
                TxBuffer.FData[4] = ((byte)((byteBuffer.Count) >> 16));
                TxBuffer.FData[5] = ((byte)((byteBuffer.Count) >> 8));
                TxBuffer.FData[6] = ((byte)(byteBuffer.Count));
                TxBuffer.FData[7] = 0;
                if (chbxManual.Checked)
                    while (!sendmsg)
                    {
                        Thread.Sleep(50);
                    }

                sendmsg = false;

                printMsgs.Add(String.Format("Tx {0:X2} {1:X2} {2:X2} {3:X2} {4:X2} {5:X2} {6:X2} {7:X2}", TxBuffer.FData[0], TxBuffer.FData[1], TxBuffer.FData[2], TxBuffer.FData[3], TxBuffer.FData[4], TxBuffer.FData[5], TxBuffer.FData[6], TxBuffer.FData[7]));
                if (TsMasterApi.tsapp_transmit_can_async(ref TxBuffer) != 0)
                {
                    return;
                }
                Thread.Sleep(5);
                // ждем положительный ответ
                while (!answerReceived)
                {
                    // Each pass takes up to 100 queued frames and scans all of them before
                    // sleeping again.
                    rxLen = TsMasterApi.tsfifo_receive_can_message_list(ref RxBuffer, 100, APP_CHANNEL.APP_CAN1, READ_TX_RX_DEF.ONLY_RX_MESSAGES);
                    // проверка наличия сообщений в очереди
                    if (rxLen > 0)
                    {
                        for (int i = 0; i < rxLen; i++)
                        {
                            printMsgs.Add(String.Format("   Rx {0:X2} {1:X2} {2:X2} {3:X2} {4:X2} {5:X2} {6:X2} {7:X2}", RxBuffer[i].FData[0], RxBuffer[i].FData[1], RxBuffer[i].FData[2], RxBuffer[i].FData[3], RxBuffer[i].FData[4], RxBuffer[i].FData[5], RxBuffer[i].FData[6], RxBuffer[i].FData[7]));
                            // A single frame (PCI below 0x08) from the gateway with 0x74, which is
                            // 0x34 + 0x40, is the positive reply to the download request.
                            if ((RxBuffer[i].FIdentifier == Receive_ID) && (RxBuffer[i].FData[0] < 0x08) && (RxBuffer[i].FData[1] == 0x74))
                            {
                                answerReceived = true;
                            }
                            // 0x7F is a negative reply; its reason code in byte 3 goes to NRC and
                            // the update ends.
                            if ((RxBuffer[i].FIdentifier == Receive_ID) && (RxBuffer[i].FData[0] < 0x08) && (RxBuffer[i].FData[1] == 0x7f))
                            {
                                NRC(RxBuffer[i].FData[3]);
                                return;
                            }
                        }
                    }
                    Thread.Sleep(5);
                    // The timeout applies only in automatic mode: 100 polls with 5 ms sleeps,
                    // roughly half a second plus receive time. In manual mode the wait has no
                    // limit.
                    if (!chbxManual.Checked)
                    {
                        cnt++;
                        if (cnt == 100)
                        {
                            MessageBox.Show("CGW not answered", "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                    }
                }
                // ответ получен
                answerReceived = false;
                cnt = 0;
                // From here DataLengthCount counts the ISO-TP bytes of the current block still to
                // be sent in consecutive frames; 0 means the next pass starts a new block.
                DataLengthCount = 0; // техническая переменная, будет нужна для отправки прошивки

                // Each pass ends by sending exactly one frame at the transmit call below; the
                // break taken when the image is exhausted is the normal exit.
                while (Firmware.DownloadingFirmware) //программирование блоками
                {
                    if (DataLengthCount == 0) // ждем первый блок
                    {
                        // Set only after the last consecutive frame of a block, so the first block
                        // starts without waiting for an acknowledgement.
                        if (responseOK) // блок отправлен, ждем подтверждение
                        {
                            while (!answerReceived)
                            {
                                rxLen = TsMasterApi.tsfifo_receive_can_message_list(ref RxBuffer, 100, APP_CHANNEL.APP_CAN1, READ_TX_RX_DEF.ONLY_RX_MESSAGES);
                                if (rxLen > 0)
                                {
                                    for (int i = 0; i < rxLen; i++)
                                    {
                                        printMsgs.Add(String.Format("   Rx {0:X2} {1:X2} {2:X2} {3:X2} {4:X2} {5:X2} {6:X2} {7:X2}", RxBuffer[i].FData[0], RxBuffer[i].FData[1], RxBuffer[i].FData[2], RxBuffer[i].FData[3], RxBuffer[i].FData[4], RxBuffer[i].FData[5], RxBuffer[i].FData[6], RxBuffer[i].FData[7]));
                                        // The acknowledgement must carry the same block index that
                                        // was sent, so a late reply for an earlier block is not
                                        // accepted.
                                        if ((RxBuffer[i].FIdentifier == Receive_ID) && (RxBuffer[i].FData[0] < 0x08) && (RxBuffer[i].FData[1] == 0x76) && (RxBuffer[i].FData[2] == blockIndex)) // Положительный ответ 0x76 и номер блока 0x
                                        {
                                            answerReceived = true;
                                        }
                                        if ((RxBuffer[i].FIdentifier == Receive_ID) && (RxBuffer[i].FData[0] < 0x08) && (RxBuffer[i].FData[1] == 0x7f)) // Ошибка 0x7f
                                        {
                                            NRC(RxBuffer[i].FData[3]);
                                            Firmware.DownloadingFirmware = false;
                                            m_burnThread = null;
                                            Thread.CurrentThread.Abort();
                                            Thread.CurrentThread.Join();
                                            return;
                                        }
                                    }
                                }
                                // Sleeps of 50 ms here give an automatic-mode limit of about 5
                                // seconds per block acknowledgement.
                                Thread.Sleep(50);
                                if (!chbxManual.Checked)
                                {
                                    cnt++;
                                    if (cnt == 100)
                                    {
                                        MessageBox.Show("Нет подтверждения от шлюза!", "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                        Firmware.DownloadingFirmware = false;
                                        m_burnThread = null;
                                        Thread.CurrentThread.Abort();
                                        Thread.CurrentThread.Join();
                                        return;
                                    }
                                }

                            }

                            answerReceived = false;
                            cnt = 0;
                            // blockIndex is a byte, so after block 255 the next index sent is 0.
                            blockIndex++;
                            responseOK = false;

                        }

                        if (bytesSent < byteBuffer.Count)
                        {
                            programmingIndex = 1; //сбрасываем счетчик сегментов
                                                  //отправляем первую часть
                            DataLengthCount = 0x802;
                            TxBuffer.FData[0] = (byte)((DataLengthCount >> 8) | 0x10); // first frame
                            TxBuffer.FData[1] = ((byte)DataLengthCount);
                            TxBuffer.FData[2] = 0x36;
                            TxBuffer.FData[3] = blockIndex;
                            for (int i = 4; i < 8; i++)
                            {
                                if (bytesSent < byteBuffer.Count)
                                {
                                    TxBuffer.FData[i] = byteBuffer[bytesSent];
                                    bytesSent++;
                                }
                            }

                            if (chbxManual.Checked)
                            {
                                while (!sendmsg)
                                {
                                    Thread.Sleep(50);
                                }

                                sendmsg = false;
                            }

                            printMsgs.Add(String.Format("Tx {0:X2} {1:X2} {2:X2} {3:X2} {4:X2} {5:X2} {6:X2} {7:X2}", TxBuffer.FData[0], TxBuffer.FData[1], TxBuffer.FData[2], TxBuffer.FData[3], TxBuffer.FData[4], TxBuffer.FData[5], TxBuffer.FData[6], TxBuffer.FData[7]));
                            // The first frame carried 6 of the 2050 bytes, leaving 2044, which is
                            // exactly 292 consecutive frames of 7 bytes.
                            DataLengthCount = DataLengthCount - 6;
                            // Here the flag means the gateway's flow control must be checked
                            // before the first consecutive frame.
                            responseOK = true;
                        }
                        else
                        {
                            // Leaves the loop before the transmit call, so nothing is sent on the
                            // pass that finds the image done.
                            break;
                        }

                    }
                    else
                    {
                        // ждем flow affirmative
                        if (responseOK)
                        {
                            // Flow control is checked once per block, right after the first frame.
                            // The following consecutive frames go out with only the 1 ms sleep
                            // between them.
                            if (!flowAffirmative())  // flow 0x30, ожидаем приема подтверждения со шлюза, если не пришло сообщение, завершаем прошивку
                            {
                                Firmware.DownloadingFirmware = false;
                                m_burnThread = null;
                                Thread.CurrentThread.Abort();
                                Thread.CurrentThread.Join();
                            }
                        }
                        responseOK = false;

                        // Sequence nibble: programmingIndex 1 gives 0x21, 15 gives 0x2F, 16 wraps
                        // to 0x20, 17 back to 0x21.
                        TxBuffer.FData[0] = (byte)(0x20 + (programmingIndex & 0x0f));
                        for (int i = 1; i < 8; i++)
                        {
                            // Slots past the block length are zero-filled. If the image ends
                            // inside a block, the count still runs down to zero, so the ISO-TP
                            // length stays 2050 while slots past the image end are left unwritten.
                            if (DataLengthCount > 0)
                            {
                                if (bytesSent < byteBuffer.Count)
                                {
                                    TxBuffer.FData[i] = byteBuffer[bytesSent];
                                    bytesSent++;
                                }
                                DataLengthCount--;
                            }
                            else
                                TxBuffer.FData[i] = 0x00;
                        }
                        // After the block's last frame the next pass goes into the acknowledgement
                        // wait.
                        if (DataLengthCount == 0)
                            responseOK = true;

                        programmingIndex++;

                    }
                    // About 1 ms between consecutive frames; nothing else paces the block after
                    // its flow control.
                    Thread.Sleep(1);
                    if (TsMasterApi.tsapp_transmit_can_async(ref TxBuffer) != 0)
                    {
                        return;
                    }
                    // Progress grows by 7 per frame sent, first frames included.
                    Firmware.progress = Firmware.progress + 7;

                }

                // After the TOP image the bar is forced to its maximum, whatever the per-frame sum
                // reached.
                if (ECUsCount == 1)
                    Firmware.progress = (uint)firmwareUpdateProgress.Maximum;

                // Single frame 01 37 ends the transfer. No reply is waited for, and a positive
                // 0x77 reply is passed over by the MD5 wait below, which matches only 0x71 FF and
                // 0x7F.
                TxBuffer.FData[0] = 0x01;
                TxBuffer.FData[1] = 0x37;
                for (byte i = 2; i < 8; i++)
                    TxBuffer.FData[i] = 0;
                if (chbxManual.Checked)
                    while (!sendmsg)
                    {
                        Thread.Sleep(50);
                    }
                sendmsg = false;
                if (TsMasterApi.tsapp_transmit_can_async(ref TxBuffer) != 0)
                {
                    return;
                }
                Thread.Sleep(10);

                // дособираем и отправляем MD5 сумму
                if (bytesSent == byteBuffer.Count)
                {
                    // Reached when the block loop stopped after sending every byte. 0x13 = 19
                    // bytes: 31 FF 01 plus the 16 MD5 bytes, split 3, 7 and 6 over three frames.
                    DataLengthCount = 0x13;
                    TxBuffer.FData[0] = (byte)((DataLengthCount >> 8) | 0x10); // first frame
                    TxBuffer.FData[1] = ((byte)DataLengthCount);
                    TxBuffer.FData[2] = 0x31;
                    TxBuffer.FData[3] = 0xFF;
                    TxBuffer.FData[4] = 0x01;
                    TxBuffer.FData[5] = MD5[0];
                    TxBuffer.FData[6] = MD5[1];
                    TxBuffer.FData[7] = MD5[2];
                    // The MD5 frames are sent without the manual-mode wait used for the other
                    // frames.
                    if (TsMasterApi.tsapp_transmit_can_async(ref TxBuffer) != 0)
                    {
                        return;
                    }

                    printMsgs.Add(String.Format("md5 Tx {0:X2} {1:X2} {2:X2} {3:X2} {4:X2} {5:X2} {6:X2} {7:X2}", TxBuffer.FData[0], TxBuffer.FData[1], TxBuffer.FData[2], TxBuffer.FData[3], TxBuffer.FData[4], TxBuffer.FData[5], TxBuffer.FData[6], TxBuffer.FData[7]));
                    Thread.Sleep(1);

                    // ждем flow affirmative
                    if (!flowAffirmative())
                    {
                        Firmware.DownloadingFirmware = false;
                        m_burnThread = null;
                        Thread.CurrentThread.Abort();
                        Thread.CurrentThread.Join();
                    }

                    TxBuffer.FData[0] = 0x21;
                    for (int i = 1; i < 8; i++)
                        TxBuffer.FData[i] = MD5[i + 2];
                    if (TsMasterApi.tsapp_transmit_can_async(ref TxBuffer) != 0)
                    {
                        return;
                    }

                    printMsgs.Add(String.Format("md5 Tx {0:X2} {1:X2} {2:X2} {3:X2} {4:X2} {5:X2} {6:X2} {7:X2}", TxBuffer.FData[0], TxBuffer.FData[1], TxBuffer.FData[2], TxBuffer.FData[3], TxBuffer.FData[4], TxBuffer.FData[5], TxBuffer.FData[6], TxBuffer.FData[7]));
                    Thread.Sleep(1);
                    TxBuffer.FData[0] = 0x22;
                    for (int i = 1; i < 7; i++)
                        TxBuffer.FData[i] = MD5[i + 9];
                    TxBuffer.FData[7] = 0;
                    if (TsMasterApi.tsapp_transmit_can_async(ref TxBuffer) != 0)
                    {
                        return;
                    }

                    printMsgs.Add(String.Format("md5 Tx {0:X2} {1:X2} {2:X2} {3:X2} {4:X2} {5:X2} {6:X2} {7:X2}", TxBuffer.FData[0], TxBuffer.FData[1], TxBuffer.FData[2], TxBuffer.FData[3], TxBuffer.FData[4], TxBuffer.FData[5], TxBuffer.FData[6], TxBuffer.FData[7]));
                    answerReceived = false;
                    while (!answerReceived)
                    {
                        rxLen = TsMasterApi.tsfifo_receive_can_message_list(ref RxBuffer, 100, APP_CHANNEL.APP_CAN1, READ_TX_RX_DEF.ONLY_RX_MESSAGES);
                        // проверка наличия сообщений в очереди
                        if (rxLen > 0)
                        {
                            for (int i = 0; i < rxLen; i++)
                            {
                                printMsgs.Add(String.Format("   Rx {0:X2} {1:X2} {2:X2} {3:X2} {4:X2} {5:X2} {6:X2} {7:X2}", RxBuffer[i].FData[0], RxBuffer[i].FData[1], RxBuffer[i].FData[2], RxBuffer[i].FData[3], RxBuffer[i].FData[4], RxBuffer[i].FData[5], RxBuffer[i].FData[6], RxBuffer[i].FData[7]));
                                // 0x71 with 0xFF in byte 2 is the positive reply to the MD5
                                // request.
                                if ((RxBuffer[i].FIdentifier == Receive_ID) && (RxBuffer[i].FData[0] < 0x08) && (RxBuffer[i].FData[1] == 0x71) && (RxBuffer[i].FData[2] == 0xFF))
                                {
                                    answerReceived = true;
                                }
                                if ((RxBuffer[i].FIdentifier == Receive_ID) && (RxBuffer[i].FData[0] < 0x08) && (RxBuffer[i].FData[1] == 0x7f))
                                {
                                    NRC(RxBuffer[i].FData[3]);
                                    Firmware.DownloadingFirmware = false;
                                    m_burnThread = null;
                                    Thread.CurrentThread.Abort();
                                    Thread.CurrentThread.Join();
                                    return;
                                }
                            }
                        }
                        Thread.Sleep(50);
                        if (!chbxManual.Checked)
                        {
                            cnt++;
                            if (cnt == 100)
                            {
                                MessageBox.Show("Нет подтверждения от шлюза!", "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                Firmware.DownloadingFirmware = false;
                                m_burnThread = null;
                                Thread.CurrentThread.Abort();
                                Thread.CurrentThread.Join();
                                return;
                            }
                        }

                    }
                }

                // Moves on to the TOP image; the 50 ms sleep separates the two download sessions.
                ECUsCount++; // переходим к перепрошивке следующего блока
                Thread.Sleep(50);

            }
            // Reached only after both images have completed every step without an error return or
            // abort.
            Firmware.DownloadingFirmware = false;
            MessageBox.Show("Done!");
        }
        #endregion firmwareUpdateCGW

        #region BlackBox

        /// <summary>
        /// Packs the trigger form into one byte list: a channel mask, 30 SPN triggers of 6 bytes
        /// and 10 ID triggers of 12 bytes, 301 bytes in all. This is the layout
        /// btnReadBBParams_Click decodes.
        /// </summary>
        private void btnBBTriggersLoad_Click(object sender, EventArgs e)
        {
            try
            {
                TextBox txtBx;
                List<byte> list = new List<byte>();
                byte Bb = 0x00;
                // Byte 0 is a mask with bit 0 for channel 1 up to bit 5 for channel 6; e.g.
                // channels 1 and 3 give 0x05.
                if (chkBxBBEnablleCh1.Checked)
                    Bb |= 0x01;
                if (chkBxBBEnablleCh2.Checked)
                    Bb |= 0x02;
                if (chkBxBBEnablleCh3.Checked)
                    Bb |= 0x04;
                if (chkBxBBEnablleCh4.Checked)
                    Bb |= 0x08;
                if (chkBxBBEnablleCh5.Checked)
                    Bb |= 0x10;
                if (chkBxBBEnablleCh6.Checked)
                    Bb |= 0x20;
                list.Add(Bb);
                // SPN trigger i takes bytes 1+6i to 6+6i: channel, source address, then the SPN as
                // four bytes big-endian.
                for (Int32 i = 0; i < 30; i++) // 30 триггеров из SPN
                {
                    // Find searches nested controls too; an empty result makes [0] throw, which
                    // the catch below reports.
                    txtBx =  (TextBox)Controls.Find("txtBxTrigChannel" + i.ToString(), true)[0];
                    // The channel is parsed as decimal, the source address as hex and the SPN as
                    // decimal; text that does not parse or does not fit throws into the catch.
                    list.Add(Convert.ToByte(txtBx.Text, 10));
                    txtBx =  (TextBox)Controls.Find("txtBxTrigSA" + i.ToString(), true)[0];
                    list.Add(Convert.ToByte(txtBx.Text, 16));
                    txtBx =  (TextBox)Controls.Find("txtBxTrigSPN" + i.ToString(), true)[0];
                    UInt32 dublword = Convert.ToUInt32(txtBx.Text);
                    list.Add((byte)(dublword >> 24));
                    list.Add((byte)(dublword >> 16));
                    list.Add((byte)(dublword >> 8));
                    list.Add((byte)(dublword));
                }
                // заполняем сообщения по ID
                for (Int32 i = 30; i < 40; i++) // триггеры по ID
                {
                    // ID trigger i (30..39) takes 12 bytes from 181+12(i-30): channel, CAN ID (4
                    // bytes), length, shift, compare value (4 bytes), comparison code.
                    txtBx =  (TextBox)Controls.Find("txtBxTrigChannel" + i.ToString(), true)[0];
                    list.Add(Convert.ToByte(txtBx.Text, 10));
                    txtBx =  (TextBox)Controls.Find("txtBxIDTrig" + i.ToString(), true)[0];
                    // The CAN ID and the compare value are parsed as hex, length and shift as
                    // decimal.
                    UInt32 dublword = Convert.ToUInt32(txtBx.Text, 16);
                    list.Add((byte)(dublword >> 24));
                    list.Add((byte)(dublword >> 16));
                    list.Add((byte)(dublword >> 8));
                    list.Add((byte)(dublword));
                    txtBx =  (TextBox)Controls.Find("txtBxLengthTrig" + i.ToString(), true)[0];
                    list.Add(Convert.ToByte(txtBx.Text, 10));
                    txtBx =  (TextBox)Controls.Find("txtBxShiftTrig" + i.ToString(), true)[0];
                    list.Add(Convert.ToByte(txtBx.Text, 10));
                    txtBx =  (TextBox)Controls.Find("txtBxMeasureTrig" + i.ToString(), true)[0];
                    dublword = Convert.ToUInt32(txtBx.Text, 16);
                    list.Add((byte)(dublword >> 24));
                    list.Add((byte)(dublword >> 16));
                    list.Add((byte)(dublword >> 8));
                    list.Add((byte)(dublword));
                    // The comparison becomes 0 for "<=", 1 for "==" and 2 for ">=". Any other text
                    // adds no byte, which moves every later byte one place earlier.
                    ComboBox cmbBx =  (ComboBox)Controls.Find("cbbTrig" + i.ToString(), true)[0];
                    if (cmbBx.Text == "<=")
                    {
                        list.Add(0x00);
                    }
                    if (cmbBx.Text == "==")
                    {
                        list.Add(0x01);
                    }
                    if (cmbBx.Text == ">=")
                    {
                        list.Add(0x02);
                    }
                }
                // Sent with service 0x2E under identifier 0x0102; the success box appears only
                // when SendLess4kBToCan returns true.
                if (SendLess4kBToCan(list, 0x2e, 0x0102))
                    MessageBox.Show("Operation done!");
            }
            catch (Exception ex)
            {
                // Parse errors, missing controls and exceptions from the send all end here with
                // the message shown; nothing is sent if parsing fails.
                MessageBox.Show(ex.Message, "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }


        #endregion BlackBox

        #region Триггера

        /// <summary>
        /// Reads the table under identifier 0x0102 and lists it with the offsets used by
        /// btnBBTriggersLoad_Click.
        /// </summary>
        private void btnReadBBParams_Click(object sender, EventArgs e)
        {
            listTriggers.Items.Clear();
            string msg;
            bool exit = true;
            // A null result means the read failed and is reported as such at the end.
            Byte[] Data = readingDataFromCGW(0x0102);
            if (Data != null)
            {
                // If the first 16 bytes are all 0xFF the table is treated as never written; a
                // single other byte is enough to decode it.
                for (Int32 i = 0; i < 16; i++)
                {
                    if (Data[i] != 0xff)
                        exit = false;
                }
                if (exit)
                {
                    listTriggers.Items.Add("Triggers not loaded in CGW");
                    return;
                }

                listTriggers.Items.Add(String.Format("Black Box Enabled: {0:X2}", Data[0]));
                listTriggers.Items.Add("Triggers in CGW:");
                for (Int32 i = 0; i < 30; i++)
                {
                    msg = i.ToString();
                    // SPN trigger i is listed only when both its channel and its source address
                    // are non-zero.
                    if ((Data[1 + i * 6] != 0) && (Data[2 + i * 6] != 0))
                    {
                        msg = msg + String.Format(" Ch= {0:X2}", Data[1 + i * 6]);
                        msg = msg + String.Format(" SA= {0:X2}", Data[2 + i * 6]);
                        // Rebuilds the big-endian SPN, e.g. 00 00 00 BE gives 190, printed in
                        // decimal.
                        UInt32 dublword = (UInt32)(Data[3 + i * 6] << 24 | Data[4 + i * 6] << 16 | Data[5 + i * 6] << 8 | Data[6 + i * 6]);
                        msg = msg + String.Format(" SPN= {0:G}", dublword);
                    }
                    else
                        msg += " No trigger";
                    listTriggers.Items.Add(msg);
                }
                for (Int32 i = 0; i < 10; i++)
                {
                    msg = (i + 30).ToString();
                    // ID triggers start at 181 = 1 + 30×6. A trigger counts as set when any byte
                    // of its CAN ID is non-zero; e.g. i = 9 uses bytes 289 to 300.
                    if ((Data[182 + i * 12] != 0) | (Data[183 + i * 12] != 0) | (Data[184 + i * 12] != 0) | (Data[185 + i * 12] != 0))
                    {
                        msg = msg + String.Format(" Ch= {0:X}", (Data[181 + i * 12]));
                        msg = msg + String.Format(" ID= 0x{0:X2}{1:X2}{2:X2}{3:X2}", Data[182 + i * 12], Data[183 + i * 12], Data[184 + i * 12], Data[185 + i * 12]);
                        msg = msg + String.Format(" Len= {0:G}", (Data[186 + i * 12]));
                        msg = msg + String.Format(" Shift= {0:G}", (Data[187 + i * 12]));
                        listTriggers.Items.Add(msg);
                        msg = "      Value ";
                        // The comparison code at offset 11 of the trigger is mapped back to its
                        // operator; values other than 0, 1 and 2 show as "Err".
                        switch (Data[192 + i * 12])
                        {
                            case 0x00:
                                msg += "<=";
                                break;
                            case 0x01:
                                msg += "==";
                                break;
                            case 0x02:
                                msg += ">=";
                                break;
                            default:
                                msg += "Err";
                                break;
                        }
                        // A set ID trigger fills two list lines, this one with the operator and
                        // the compare value in hex.
                        msg = msg + String.Format(" 0x{0:X2}{1:X2}{2:X2}{3:X2}", Data[188 + i * 12], Data[189 + i * 12], Data[190 + i * 12], Data[191 + i * 12]);
                    }
                    else
                        msg += " No trigger";
                    listTriggers.Items.Add(msg);

                }
            }
            else
                listTriggers.Items.Add("Triggers not loaded from CGW");
        }

        #endregion Триггера
        #region Журнал

        #region Новый журнал 23-05-2023

        /// <summary>
        /// Reads the link table (identifier 0x1100) and then the record area (0x1101) with
        /// hand-built ISO-TP. It splits the records into bottom and top halves, joins pairs that
        /// agree on bytes 2..19 into JournalRecord and prints each joined record's time and error
        /// mask. Setting stopReadBB makes either receive loop return.
        /// </summary>
        private void JournalReading()
        {
            UInt16 cnt = 0;

            TLIBCAN[] RxBuffer = new TLIBCAN[100];
            int rxLen = 0;
            Byte[] Data = new Byte[8];
            TLIBCAN TxBuffer = new TLIBCAN(APP_CHANNEL.APP_CAN1, Sender_ID, true, true, false, 8, Data);
            bool responseOK = false;

            // Chosen from the length of the record response's first frame; it sets both the
            // expected total size and the part length used when splitting.
            byte recordsFormat = 0;

            List<byte> byteBuffer = new List<byte>();
            List<byte> splitListBuffer = new List<byte>();

            UInt32 DataLength = 0;

            // Cleared at the start, so only a stop requested during this read ends it.
            stopReadBB = false;
            listBlackBox.Items.Clear();
            JournalRecord.Clear();
            #region запрос топ/бот списка

            // The result is discarded, so frames already queued are not taken as part of the
            // reply.
            rxLen = TsMasterApi.tsfifo_receive_can_message_list(ref RxBuffer, 100, APP_CHANNEL.APP_CAN1, READ_TX_RX_DEF.ONLY_RX_MESSAGES);
            // Single frame 03 22 11 00: ReadDataByIdentifier for 0x1100.
            TxBuffer.FData[0] = 0x03; //length 3 byte
            TxBuffer.FData[1] = 0x22;
            TxBuffer.FData[2] = 0x11;
            TxBuffer.FData[3] = 0x00;

            printMsgs.Add(String.Format("Tx {0:X2} {1:X2} {2:X2} {3:X2} {4:X2} {5:X2} {6:X2} {7:X2}", TxBuffer.FData[0], TxBuffer.FData[1], TxBuffer.FData[2], TxBuffer.FData[3], TxBuffer.FData[4], TxBuffer.FData[5], TxBuffer.FData[6], TxBuffer.FData[7]));
            if (TsMasterApi.tsapp_transmit_can_async(ref TxBuffer) != 0)
            {
                return;
            }
            Thread.Sleep(5);

            //6 байтный запрос на получение с шлюза listBuffer
            while (!responseOK)
            {
                // responseOK is never set in this method, so collecting 8192 bytes is the normal
                // exit. Each response adds 2048 bytes, so four responses are needed, each starting
                // with its own first frame and no new request.
                if (byteBuffer.Count >= 8192)
                    break;
                if (stopReadBB)
                    return;
                rxLen = TsMasterApi.tsfifo_receive_can_message_list(ref RxBuffer, 100, APP_CHANNEL.APP_CAN1, READ_TX_RX_DEF.ONLY_RX_MESSAGES);
                // проверка наличия сообщений в очереди
                if (rxLen > 0)
                {
                    for (int i = 0; i < rxLen; i++)
                    {

                        if ((RxBuffer[i].FIdentifier == Receive_ID) && (RxBuffer[i].FData[0] < 0x08) && (RxBuffer[i].FData[1] == 0x7f))
                        {
                            NRC(RxBuffer[i].FData[3]);
                            return;
                        }

                        // First frame 18 03 means an ISO-TP length of 0x803 = 2051: 62 11 00 and
                        // 2048 data bytes. Bytes 2..4 are the reply header, so only bytes 5..7 are
                        // kept.
                        if ((RxBuffer[i].FIdentifier == Receive_ID) && (RxBuffer[i].FData[0] == 0x18) && (RxBuffer[i].FData[1] == 0x03))
                        {
                            // ответ пришел
                            DataLength = ((UInt32)(RxBuffer[i].FData[0] & 0x0f) << 8 | RxBuffer[i].FData[1]);
                            // 2051 − 6 bytes already in this frame leaves 2045 data bytes still to
                            // come in consecutive frames.
                            byteBuffer.Add(RxBuffer[i].FData[5]);
                            byteBuffer.Add(RxBuffer[i].FData[6]);
                            byteBuffer.Add(RxBuffer[i].FData[7]);
                            DataLength -= 6;
                            //высылаем flow 
                            cnt = 0;
                            // Flow control 30 00 01 asks for the rest of the response with no
                            // further flow control and a 1 ms gap between frames.
                            TxBuffer.FData[0] = 0x30;
                            TxBuffer.FData[1] = 0x00;
                            TxBuffer.FData[2] = 0x01;
                            TxBuffer.FData[3] = 0x00;
                            if (TsMasterApi.tsapp_transmit_can_async(ref TxBuffer) != 0)
                            {
                                return;
                            }

                        }
                        else
                        {
                            // получили в ответ несколько блоков
                            if ((RxBuffer[i].FIdentifier == Receive_ID) && (RxBuffer[i].FData[0] > 0x1F))
                            {
                                // Every frame from the gateway with PCI 0x20 or above adds its
                                // bytes until DataLength reaches zero; extra bytes in the last
                                // frame are dropped.
                                for (byte j = 1; j < 8; j++)
                                {
                                    if (DataLength > 0)
                                    {
                                        byteBuffer.Add(RxBuffer[i].FData[j]);
                                        DataLength--;
                                    }
                                }

                            }
                        }
                    }
                }
                Thread.Sleep(5);
                // cnt is reset only when a first frame arrives, so each response must begin within
                // about 100 polls of the previous one.
                cnt++;
                if (cnt == 100)
                {
                    MessageBox.Show("CGW not answered", "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }

            topSpisok.Clear();
            botSpisok.Clear();

            // The struct is filled in place and copied into the list by each Add, so reusing one
            // local does not alias entries.
            _list list;

            // The 8192 bytes are read as 2048 little-endian 32-bit words, giving 1024 entries per
            // list.
            for (int i = 0; i < 8192; i += 4)
            {
                UInt32 wordCountBit = (UInt32)((byteBuffer[i + 3] << 24) | (byteBuffer[i + 2] << 16) | (byteBuffer[i + 1] << 8) | byteBuffer[i]);
                // Bits 0–13 give previous and bits 14–27 next; bits 28–31 are four one-bit flags.
                // E.g. bytes 01 40 00 90 form 0x90004001: previous 1, next 1, freeze_flag 1,
                // freeze_start 0, freeze_end 0, empty_flag 1.
                list.previuos = wordCountBit & 0x00003FFF;
                list.next = (wordCountBit & 0x0FFFC000) >> 14;
                list.freeze_flag = (Byte)((wordCountBit & 0x10000000) >> 28);
                list.freeze_start = (Byte)((wordCountBit & 0x20000000) >> 29);
                list.freeze_end = (Byte)((wordCountBit & 0x40000000) >> 30);
                list.empty_flag = (Byte)((wordCountBit & 0x80000000) >> 31);


                // The first 4096 bytes fill botSpisok and the rest fill topSpisok.
                if (i < 4096)
                    botSpisok.Add(list);
                else
                    topSpisok.Add(list);
            }
            #endregion запрос топ/бот списка

            #region запрос записей
            // Same draining and framing as the first request, now for identifier 0x1101;
            // responseOK is still false, so again only size, stop, error or timeout ends the loop.
            rxLen = TsMasterApi.tsfifo_receive_can_message_list(ref RxBuffer, 100, APP_CHANNEL.APP_CAN1, READ_TX_RX_DEF.ONLY_RX_MESSAGES);
            TxBuffer.FData[0] = 0x03; //length 3 byte
            TxBuffer.FData[1] = 0x22;
            TxBuffer.FData[2] = 0x11;
            TxBuffer.FData[3] = 0x01;

            printMsgs.Add(String.Format("Tx {0:X2} {1:X2} {2:X2} {3:X2} {4:X2} {5:X2} {6:X2} {7:X2}", TxBuffer.FData[0], TxBuffer.FData[1], TxBuffer.FData[2], TxBuffer.FData[3], TxBuffer.FData[4], TxBuffer.FData[5], TxBuffer.FData[6], TxBuffer.FData[7]));
            if (TsMasterApi.tsapp_transmit_can_async(ref TxBuffer) != 0)
            {
                return;
            }
            Thread.Sleep(5);

            //7 байтный запрос на получение с шлюза splitListBuffer
            while (!responseOK)
            {
                // Expected totals: format 0 needs 0x1FE0 = 8160 bytes (4 parts of 2040), format 1
                // needs 0x7D0 = 2000 (2 of 1000) and format 2 needs 0x5000 = 20480 (10 of 2048).
                // The count must land on the total exactly.
                if (recordsFormat == 0)
                {
                    if (splitListBuffer.Count == 0x1fe0)
                        break;
                }
                else
                {
                    if (recordsFormat == 1)
                    {
                        if (splitListBuffer.Count == 0x7D0)
                            break;
                    }
                    else
                    {
                        if (splitListBuffer.Count == 0x5000)
                            break;
                    }
                }
                if (stopReadBB)
                    return;
                rxLen = TsMasterApi.tsfifo_receive_can_message_list(ref RxBuffer, 100, APP_CHANNEL.APP_CAN1, READ_TX_RX_DEF.ONLY_RX_MESSAGES);
                // проверка наличия сообщений в очереди
                if (rxLen > 0)
                {
                    for (int i = 0; i < rxLen; i++)
                    {
                        if ((RxBuffer[i].FIdentifier == Receive_ID) && (RxBuffer[i].FData[0] < 0x08) && (RxBuffer[i].FData[1] == 0x7f))
                        {
                            NRC(RxBuffer[i].FData[3]);
                            return;
                        }

                        // A first frame is recognised by its header 62 11 01 rather than by a
                        // fixed length, because the length varies with the record format.
                        if ((RxBuffer[i].FIdentifier == Receive_ID) && (RxBuffer[i].FData[0] > 0x0f) && (RxBuffer[i].FData[2] == 0x62) && (RxBuffer[i].FData[3] == 0x11) && (RxBuffer[i].FData[4] == 0x01))
                        {
                            // ответ пришел
                            DataLength = (((UInt32)(RxBuffer[i].FData[0] & 0x0f) << 8) | RxBuffer[i].FData[1]);
                            // Data per part is the ISO-TP length minus the 3 header bytes: 2043 →
                            // 2040, 1003 → 1000, 2051 → 2048. Any other length keeps the previous
                            // format.
                            if (DataLength == 2043)
                                recordsFormat = 0;
                            if (DataLength == 1003)
                                recordsFormat = 1;
                            if (DataLength == 2051)
                                recordsFormat = 2;
                            splitListBuffer.Add(RxBuffer[i].FData[5]);
                            splitListBuffer.Add(RxBuffer[i].FData[6]);
                            splitListBuffer.Add(RxBuffer[i].FData[7]);
                            DataLength -= 6;

                            //высылаем flow 
                            cnt = 0;
                            TxBuffer.FData[0] = 0x30;
                            TxBuffer.FData[1] = 0x00;
                            TxBuffer.FData[2] = 0x01;
                            TxBuffer.FData[3] = 0x00;
                            if (TsMasterApi.tsapp_transmit_can_async(ref TxBuffer) != 0)
                            {
                                return;
                            }
                        }
                        else
                        {
                            // получили в ответ несколько блоков
                            if ((RxBuffer[i].FIdentifier == Receive_ID) && (RxBuffer[i].FData[0] > 0x1F))
                            {
                                for (byte j = 1; j < 8; j++)
                                {
                                    if (DataLength > 0)
                                    {
                                        splitListBuffer.Add(RxBuffer[i].FData[j]);
                                        DataLength--;
                                    }
                                }
                            }
                        }
                    }
                }
                Thread.Sleep(5);
                cnt++;
                if (cnt == 100)
                {
                    MessageBox.Show("CGW not answered", "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
            #endregion запрос записей

            List<List<byte>> BotList = new List<List<byte>>();
            List<List<byte>> TopList = new List<List<byte>>();

            // Both calls get the same list, but JournalRecordsSorting removes the range it took,
            // so the first call sorts the first half into BotList and the second call sorts the
            // second half into TopList.
            int halfCount = splitListBuffer.Count / 2;
            BotList.AddRange(JournalRecordsSorting(splitListBuffer, halfCount, recordsFormat));
            TopList.AddRange(JournalRecordsSorting(splitListBuffer, halfCount, recordsFormat));

            String msg = "";
            // Debug mode dumps every non-empty record in hex, bottom half first, then a separator
            // line, then the top half.
            if (chBxDebug.Checked)
            {
                #region вывод записей в браузер
                foreach (var item in BotList)
                {
                    msg = "";
                    foreach (var recordByte in item)
                    {
                        msg += string.Format("{0:X2} ", recordByte);
                    }
                    listBlackBox.Items.Add(msg);
                    // Selecting the last item keeps the newest line in view.
                    listBlackBox.SelectedIndex = listBlackBox.Items.Count - 1;
                }

                msg = "======================================================";
                listBlackBox.Items.Add(msg);
                listBlackBox.SelectedIndex = listBlackBox.Items.Count - 1;

                foreach (var item in TopList)
                {
                    msg = "";
                    foreach (var recordByte in item)
                    {
                        msg += string.Format("{0:X2} ", recordByte);
                    }
                    listBlackBox.Items.Add(msg);
                    listBlackBox.SelectedIndex = listBlackBox.Items.Count - 1;
                }
                #endregion вывод записей в браузер
            }

            #region поиск и добавление в коллекцию
            // Every bottom record is compared with every top record, so a bottom record can join
            // more than one top record.
            foreach (var botitem in BotList)
            {
                foreach (var topitem in TopList)
                {
                    bool same = true;
                    List<byte> list1 = new List<byte>();
                    // A pair matches when bytes 2..19 are equal; bytes 0–1 and 20–23 may differ.
                    for (byte i = 2; i < 20; i++)
                    {

                        if (botitem[i] != topitem[i])
                        {
                            same = false;
                            break;
                        }

                    }
                    if (same)
                    {
                        // Joined record of 26 bytes: bottom 0–1, top 0–19, bottom 20–21, top
                        // 20–21. Bytes 22–23 of both halves are left out.
                        list1.AddRange(botitem.GetRange(0, 2));
                        list1.AddRange(topitem.GetRange(0, 20));
                        list1.AddRange(botitem.GetRange(20, 2));
                        list1.AddRange(topitem.GetRange(20, 2));

                        JournalRecord.Add(list1);
                    }

                }
            }
            #endregion поиск и добавление в коллекцию

            #region анализ и вывод
            UInt32 index = 0;
            if (JournalRecord.Count > 0)
            {
                foreach (var JournalRec in JournalRecord)
                {
                    msg = "";
                    // Joined bytes 8..21 are top bytes 6..19, which lie inside the compared range,
                    // so the time and error mask agree in both halves.
                    var dateData = JournalTimeAnalyze(JournalRec);
                    // Six bytes, 16 through 21, read big-endian into a 48-bit mask.
                    UInt64 ErrMask = (((UInt64)JournalRec[16] << 40) | ((UInt64)JournalRec[17] << 32) | ((UInt64)JournalRec[18] << 24) | ((UInt64)JournalRec[19] << 16) | ((UInt64)JournalRec[20] << 8) | (UInt64)(JournalRec[21]));
                    msg += String.Format("{0}  ", (index++));
                    // The year byte counts from 1985, e.g. 38 is shown as 2023.
                    msg += String.Format("date {0}/{1}/{2} {3:D2}:{4:D2}:{5:D2}    ", (dateData.day), dateData.month, (dateData.year + 1985), dateData.hour, dateData.min, dateData.sec);
                    // The mask is rendered by the errorTriggers enum's ToString.
                    msg += ((errorTriggers)ErrMask).ToString();
                    listBlackBox.Items.Add(msg);
                    listBlackBox.SelectedIndex = listBlackBox.Items.Count - 1;
                }
            }
            else
            {
                listBlackBox.Items.Add("Нет замороженных событий");
            }
            #endregion анализ и вывод
        }

        /// <summary>
        /// Takes the first count bytes from buffer, removes them, and cuts them into 24-byte
        /// records within each part of partLength bytes. Bytes left at the end of a part are
        /// skipped, and records made only of 0xFF are dropped.
        /// </summary>
        private List<List<byte>> JournalRecordsSorting(List<byte> buffer, int count, byte recordsFormat)
        {
            List<List<byte>> records = new List<List<byte>>();
            List<byte> half = buffer.GetRange(0, count);
            // Removing the range is what makes the next call on the same buffer start at the
            // second half.
            buffer.RemoveRange(0, count);

            int partLength = 2040; // записи приходят частями: 2040 байт (recordsFormat 0), 1000 (1), 2048 (2)
            if (recordsFormat == 1)
                partLength = 1000;
            if (recordsFormat == 2)
                partLength = 2048;

            // E.g. format 0: a half of 4080 bytes is two parts of 2040, each holding exactly 85
            // records.
            for (int part = 0; part < count; part += partLength)
            {
                // Format 1 fits 41 records in a 1000-byte part and skips 16 bytes. Format 2 fits
                // 85 records in 2048 and skips 8.
                for (int i = part; (i + 24 <= part + partLength) && (i + 24 <= count); i += 24) // хвост части - заполнитель
                {
                    List<byte> record = half.GetRange(i, 24);
                    if (record.Exists(b => b != 0xFF)) // запись из одних 0xFF пуста
                        records.Add(record);
                }
            }
            return records;
        }

        /// <summary>
        /// Decodes bytes 8..15 of a joined record; the offsets are unchanged from the record
        /// layout.
        /// </summary>
        private quaderenTime JournalTimeAnalyze(List<byte> record)
        {
            quaderenTime time;
            // Seconds are kept in quarter-second steps, e.g. 120 gives 30.
            time.sec = (byte)(record[8] / 4); // 0.25 s/bit
            time.min = record[9];
            time.hour = record[10];
            time.month = record[11];
            // The day is kept in quarter-day steps, e.g. 60 gives 15.
            time.day = (byte)(record[12] / 4); // 0.25 day/bit
            time.year = record[13]; // + 1985
            // The offsets are filled in here but the listing in JournalReading prints only day,
            // month, year, hour, minute and second.
            time.min_offset = record[14];
            time.hour_offset = record[15];
            return time;
        }
        #endregion Новый журнал 23-05-2023
        #endregion Журнал
    }
}
