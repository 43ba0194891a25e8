/*
 * Drives the real Form1 through FormDriver to write and read the ECU identification fields over
 * the simulated bus, checking the message boxes raised and the text shown after a read. Index n of
 * Fields pairs the text box with the buttons btnECUwrite_n and btnECURead_n, and every test clicks
 * btnInit before sending anything. The last test makes TSMaster.Gateway silent while another
 * node's frame arrives before each FIFO read, so a request cannot end just because nothing is
 * received.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class EcuTests
{
    /// <summary>
    /// The order matters: position n must match the suffix of that field's write and read buttons.
    /// </summary>
    static readonly string[] Fields =
    {
        "txtbxVMECUSNDID", "txtbxVMECUSVNDID", "txtbxVINDID", "txtbxEROTANDID", "txtbxSNOETDID", "txtbxRSCOTSNDID",
        "txtbxPDDID", "txtbxEIDDID", "txtbxVMECUSCNDID", "txtbxVMECUSCVNDID", "txtbxSSIDDID", "txtbxECUMDDID",
        "txtbxECUSNDID", "txtbxVMECUHNDID", "txtbxSSECUHWNDID", "txtbxSSECUHWVNDID", "txtbxSSECUSWNDID", "txtbxSSECUSWVNDID"
    };

    static string Value(int n) // short values go in one frame through sendMsg, long ones through SendLess4kBToCan
    {
        // n = 4 gives "AB4", 3 characters; n = 17 gives "WDB9634031L123417", 17 characters, more
        // than one 8-byte frame can carry.
        return n % 2 == 0 ? "AB" + n : "WDB9634031L1234" + n;
    }

    [Fact]
    public void EachDidIsWrittenAndReadBack()
    {
        using (FormDriver ui = new FormDriver())
        {
            ui.Click("btnInit");
            for (int n = 0; n < Fields.Length; n++)
            {
                ui.Set(Fields[n], Value(n));
                ui.Click("btnECUwrite_" + n);
            }
            // Each write must raise exactly one "Operation done!" box; a missing or extra box
            // fails this sequence comparison.
            Assert.Equal(Enumerable.Repeat("Operation done!", Fields.Length), ui.Boxes);

            // The fields are emptied first, so the text after a read can only have come back from
            // the gateway.
            foreach (string field in Fields)
                ui.Set(field, "");
            for (int n = 0; n < Fields.Length; n++)
            {
                ui.Press("btnECURead_" + n);
                // The text is checked right after Press with no WaitFor, so the read must fill the
                // box before the mouse handlers return.
                Assert.Equal(Value(n), ui.Get<TextBox>(Fields[n]).Text);
            }
        }
    }

    [Fact]
    public void WriteAllSendsItsFieldsWithOneMessage()
    {
        // Indexes 10 and 13 to 17 are left out; only these twelve fields are filled before the
        // single write-all click.
        int[] written = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 11, 12 };
        using (FormDriver ui = new FormDriver())
        {
            ui.Click("btnInit");
            foreach (int n in written)
                ui.Set(Fields[n], "ALL" + n);
            ui.Click("btnWriteAllECUParams");
            // One box for all twelve fields, not one box per field.
            Assert.Equal(new[] { "Все параметры переданы" }, ui.Boxes);

            foreach (int n in written)
            {
                ui.Set(Fields[n], "");
                ui.Press("btnECURead_" + n);
                Assert.Equal("ALL" + n, ui.Get<TextBox>(Fields[n]).Text);
            }
        }
    }

    [Fact]
    public void AfterEraseAFieldReadsAsNrc31AndNothingIsSentBeforeInit()
    {
        using (FormDriver ui = new FormDriver())
        {
            ui.Click("btnInit");
            ui.Click("btnEraseECUParams");
            Assert.True(ui.LogHas("Erase completed!"));
            // After release nothing is connected, so the write that follows must raise no box at
            // all.
            ui.Click("btnRelease");

            ui.Set("txtbxVINDID", "XY");
            ui.Click("btnECUwrite_2");
            Assert.Empty(ui.Boxes);

            ui.Click("btnInit");
            ui.Press("btnECURead_2");
            // The erase removed the stored value, so the read gets negative response code 0x31 and
            // the field stays empty.
            Assert.Equal(new[] { "NRC 0x31 requestOutOfRange" }, ui.Boxes);
            Assert.Equal("", ui.Get<TextBox>("txtbxVINDID").Text);
        }
    }

    [Fact]
    public void SilentGatewayTimesOutAmidOtherTrafficAndAFailedWriteIsNotDone()
    {
        using (FormDriver ui = new FormDriver())
        {
            ui.Click("btnInit");
            ui.Set("txtbxVINDID", "AB");
            ui.Click("btnECUwrite_2");
            Assert.Equal(new[] { "Operation done!" }, ui.Boxes);

            // From here the gateway answers nothing, and for 30 seconds a foreign frame is queued
            // before every receive, so the receive FIFO is never empty.
            TSMaster.Gateway.Silent = true;
            TSMaster.TsMasterApi.OtherNodeSendsUntil = DateTime.Now.AddSeconds(30);
            Stopwatch watch = Stopwatch.StartNew();
            ui.Click("btnECUwrite_2"); // a single frame
            ui.Set("txtbxVINDID", "WDB9634031L12345");
            ui.Click("btnECUwrite_2"); // a first frame, waiting for the flow control
            ui.Press("btnECURead_2");
            // All three requests together must end in under 15 seconds.
            Assert.True(watch.ElapsedMilliseconds < 15000);
            // The single-frame write and the first-frame write each time out with a box; the read
            // ends with the transfer-finished text instead.
            Assert.Equal(new[] { "Operation done!", "CGW not answered", "CGW not answered", "Передача данных завершена" }, ui.Boxes);
        }
    }
}
