/*
 * Builds an Intel HEX file holding two images, burns it with btnBurn and compares the bytes
 * TSMaster.Gateway stored at each image's address with the expected ones. The same file is then
 * flashed again in manual mode, where each bTest click moves the burn on by one frame, so the test
 * can check that nothing is sent before the first click.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class FirmwareTests
{
    static string Record(int address, byte type, byte[] data) // an Intel HEX record with its checksum
    {
        byte[] rec = new byte[] { (byte)data.Length, (byte)(address >> 8), (byte)address, type }.Concat(data).ToArray();
        // The checksum is the two's complement of the byte sum: bytes summing to 0x1F4 give
        // (byte)-0x1F4 = 0x0C.
        return ":" + FormDriver.Hex(rec) + ((byte)-rec.Sum(b => b)).ToString("X2");
    }

    static void AddImage(List<string> lines, byte upper, byte[] image, int gap)
    {
        // A type 4 record sets the upper address bits to upper and 0x01, that is 0x0001 for bot
        // and 0x1001 for top, which is why the images are read back at 0x00010000 and 0x10010000.
        lines.Add(Record(0, 4, new byte[] { upper, 0x01 }));
        for (int i = 0; i < image.Length; i += 16)
            if (i != gap)
                lines.Add(Record(i, 0, image.Skip(i).Take(16).ToArray()));
    }

    [Fact]
    public void BurnFlashesBotThenTopAndRunsAgainFrameByFrame()
    {
        byte[] bot = Enumerable.Range(0, 5000).Select(i => (byte)(i % 251)).ToArray();
        byte[] top = Enumerable.Range(0, 3000).Select(i => (byte)(i % 241)).ToArray();
        List<string> lines = new List<string>();
        AddImage(lines, 0x00, bot, 0x100);
        AddImage(lines, 0x10, top, -1);
        lines.Add(":00000001FF");
        string file = Path.GetTempFileName();
        File.WriteAllLines(file, lines);
        // The missing record at 0x100 is expected back as 0xFF, so the burn must fill gaps with
        // 0xFF.
        for (int i = 0x100; i < 0x110; i++)
            bot[i] = 0xFF;

        using (FormDriver ui = new FormDriver())
        {
            ProgressBar bar = ui.Get<ProgressBar>("firmwareUpdateProgress");
            Button burn = ui.Get<Button>("btnBurn");
            ui.FileToOpen = file;
            ui.Click("btnInit");
            Assert.False(burn.Enabled);
            ui.Click("OpenFile");
            // 8000 is the two images together, 5000 plus 3000 bytes.
            Assert.Equal("8000", ui.Get<Label>("laFrmwrLength").Text);

            int shown = 0;
            ui.Click("btnBurn");
            // The highest progress value is noted while waiting, because once the burn ends the
            // bar is hidden.
            Assert.True(ui.WaitFor(() => { shown = Math.Max(shown, bar.Value); return ui.Boxes.Contains("Done!"); }, 30000));
            Assert.Equal(bot, TSMaster.Gateway.ReadImage(0x00010000));
            Assert.Equal(top, TSMaster.Gateway.ReadImage(0x10010000));
            Assert.True(ui.WaitFor(() => burn.Enabled && !bar.Visible));
            // Two positive answers to routine 0xFF01, one for each image's MD5 check.
            Assert.Equal(2, ui.Log.Count(l => l.StartsWith("   Rx 03 71 FF 01")));
            Assert.True(shown > 0);

            ui.Get<CheckBox>("chbxManual").Checked = true;
            ui.Click("btnInfoClear");
            ui.Click("btnBurn");
            ui.WaitFor(() => false, 300);
            Assert.Empty(ui.Log);
            Assert.Equal(0, bar.Value);
            ui.Click("bTest");
            // The first click sends only the first frame of the request download; the next frame
            // of that request must wait for another click.
            Assert.True(ui.LogHas("Tx 10 0C 34 00 44 01 00 01"));
            ui.WaitFor(() => false, 300);
            Assert.DoesNotContain("Tx 21 00 00 00 00 13 88 00", ui.Log);
            // Clicks on until the second "Done!" box appears, one frame per click.
            Assert.True(ui.WaitFor(() => { ui.Click("bTest"); return ui.Boxes.Count == 2; }, 30000));
            Assert.Equal(new[] { "Done!", "Done!" }, ui.Boxes);
            Assert.Equal(top, TSMaster.Gateway.ReadImage(0x10010000));
        }
    }
}
