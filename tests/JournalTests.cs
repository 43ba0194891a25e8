/*
 * Loads journal records into DID 0x1101 of TSMaster.Gateway through a CGW_STATE file, reads the
 * black-box journal through Form1 and checks the lines listed in listBlackBox. Records are 24
 * bytes long; Event places a matching BOT and TOP pair, the BOT record in the first half of the
 * area and the TOP record in the second. The tests cover how time and trigger masks are shown,
 * erasing, reads split into parts, and stopping a read or timing out on a silent gateway.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class JournalTests
{
    // A frozen event: its BOT record at bot and its TOP record at top, equal in bytes 2-19; in the TOP record
    // bytes 6-13 hold the J1939 time and date, bytes 14-19 the error-trigger mask.
    static void Event(byte[] records, int bot, int top, byte[] time, ulong mask)
    {
        // Bytes 2 to 19 are built once and copied to both places, so the two copies differ only in
        // bytes 0 and 22.
        byte[] rec = new byte[24];
        rec[2] = 0x11;
        time.CopyTo(rec, 6);
        for (int i = 0; i < 6; i++)
            rec[19 - i] = (byte)(mask >> (8 * i));
        rec.CopyTo(records, top);
        // Set after the TOP copy, so 0xB0 in bytes 0 and 22 marks only the BOT record.
        rec[0] = 0xB0;
        rec[22] = 0xB0;
        rec.CopyTo(records, bot);
    }

    static string Raw(byte[] records, int at)
    {
        // Two hex digits and a space per byte, trailing space included, as the debug listing shows
        // a raw record.
        return string.Concat(records.Skip(at).Take(24).Select(b => b.ToString("X2") + " "));
    }

    static List<string> ReadJournal(FormDriver ui, string last)
    {
        ui.Click("btnReadJournal");
        // The click returns before the list is complete, so the test waits for the expected last
        // line.
        Assert.True(ui.WaitFor(() => ui.Items("listBlackBox").LastOrDefault() == last));
        return ui.Items("listBlackBox");
    }

    [Fact]
    public void ReadJournalListsFrozenEventsThenEraseFlashLeavesNone()
    {
        byte[] records = Enumerable.Repeat((byte)0xFF, 8160).ToArray();
        // Time bytes in the order seconds times 4, minutes, hours, month, day times 4, years since
        // 1985: 120, 20, 10, 6, 60 and 38 are shown as 15/6/2023 10:20:30.
        Event(records, 0, 4080, new byte[] { 30 * 4, 20, 10, 6, 15 * 4, 2023 - 1985, 0, 0 }, 0x21);
        Event(records, 24, 4104, new byte[] { 0, 0, 0, 1, 4, 2024 - 1985, 0, 0 }, 1UL << 33);
        // The 8160 bytes of 0x1101 are answered in four parts of 2040 bytes.
        string state = FormDriver.StateFile("1100 " + FormDriver.Hex(new byte[8192]), "1101 " + FormDriver.Hex(records));
        using (FormDriver ui = new FormDriver(state))
        {
            ui.Click("btnInit");
            ui.Get<CheckBox>("chBxDebug").Checked = true;
            List<string> items = ReadJournal(ui, "1  date 1/1/2024 00:00:00    Tr_33");
            // With debug on, the raw BOT records, a line of 54 '=' signs and the raw TOP records
            // come before the decoded events.
            Assert.Equal(new[] { Raw(records, 0), Raw(records, 24), new string('=', 54), Raw(records, 4080), Raw(records, 4104),
                "0  date 15/6/2023 10:20:30    Tr_0, Tr_5", "1  date 1/1/2024 00:00:00    Tr_33" }, items);

            ui.Get<CheckBox>("chBxDebug").Checked = false;
            ui.Click("btnEraseFlash");
            Assert.True(ui.LogHas("Erase completed!"));
            Assert.Single(ReadJournal(ui, "Нет замороженных событий"));
            // Clearing the list raises no box.
            ui.Click("btnClearBBMsgs");
            Assert.Empty(ui.Items("listBlackBox"));
            Assert.Empty(ui.Boxes);
        }
    }

    [Fact]
    public void RecordsComeInPartsOf1000Or2048BytesWithPaddingAfterTheLastRecord()
    {
        byte[] time = { 8, 30, 12, 12, 31 * 4, 2030 - 1985, 0, 0 };
        byte[] small = Enumerable.Repeat((byte)0xFF, 2000).ToArray(); // a part a half: 41 records, 16 bytes of padding
        // The pair takes the last record slot of each half, 960 and 1960, right before the 16
        // bytes of padding.
        Event(small, 40 * 24, 1000 + 40 * 24, time, 1);
        byte[] large = Enumerable.Repeat((byte)0xFF, 20480).ToArray(); // five parts a half: 85 records, 8 bytes of padding
        // BOT is the first record of the second part and TOP the last record of the fifth, ending
        // 8 bytes before the end at 20472.
        Event(large, 2048, 10240 + 4 * 2048 + 84 * 24, time, 1);
        foreach (byte[] records in new[] { small, large })
            using (FormDriver ui = new FormDriver(FormDriver.StateFile("1101 " + FormDriver.Hex(records))))
            {
                ui.Click("btnInit");
                // Only one event may be listed, so the records left as 0xFF must not count as
                // events.
                Assert.Single(ReadJournal(ui, "0  date 31/12/2030 12:30:02    Tr_0"));
            }
    }

    [Fact]
    public void StopEndsAReadInProgressAndASilentGatewayTimesOut()
    {
        // 8000 bytes of records: the read goes on waiting for a last part that never comes
        using (FormDriver ui = new FormDriver(FormDriver.StateFile("1101 " + FormDriver.Hex(Enumerable.Repeat((byte)0xFF, 8000)))))
        {
            ui.Click("btnInit");
            ui.Click("btnReadJournal");
            // Waits for the first 0x1101 request in the log, so Stop acts on a read already under
            // way.
            Assert.True(ui.WaitFor(() => ui.Log.Any(l => l.StartsWith("Tx 03 22 11 01"))));
            ui.Click("btnStopReadJournal");
            // The pause gives a stopped read time to raise a box or list a line before the
            // asserts.
            ui.WaitFor(() => false, 1500);
            Assert.Empty(ui.Boxes);
            Assert.Empty(ui.Items("listBlackBox"));

            TSMaster.Gateway.Silent = true;
            // With no answer and a foreign frame before every receive, the read must still end
            // with the timeout box.
            TSMaster.TsMasterApi.OtherNodeSendsUntil = DateTime.Now.AddSeconds(30);
            ui.Click("btnReadJournal");
            Assert.True(ui.WaitFor(() => ui.Boxes.Contains("CGW not answered")));
        }
    }
}
