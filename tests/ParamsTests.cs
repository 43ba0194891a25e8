/*
 * Fills the parameter, table and trigger controls of Form1, loads them to TSMaster.Gateway and
 * reads them back, checking the log lines and list items the form shows. One test seeds DIDs
 * 0x0103 and 0x0105 through CGW_STATE, so a value that fails to convert is expected to leave the
 * seeded bytes in place while the other values still load.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class ParamsTests
{
    [Fact]
    public void LoadAllThenReadParamsShowsWhatWasEntered()
    {
        using (FormDriver ui = new FormDriver())
        {
            ui.Click("btnInit");
            ui.Get<ComboBox>("cbbSpeedCAN1").SelectedItem = "250"; // the others start on 500
            ui.Get<ComboBox>("cbbSpeedCAN4").SelectedItem = "1000";
            ui.Get<ComboBox>("cbbSpeedCAN5").SelectedItem = "125";
            ui.Set("txtBxWakeUpSource", "0102030405A6");
            ui.Set("txtBxSleepTimeout", "30");
            ui.Set("txtBxLEDKoef", "200");
            ui.Get<CheckBox>("chkbxLINmaster").Checked = true;
            ui.Click("btnLoadAllParams");
            ui.Click("btnParamsRead");

            // One speed code per channel in channel order: 125, 250, 500 and 1000 give 00, 01, 02
            // and 03, so 250, 500, 500, 1000, 125, 500 read back as 01 02 02 03 00 02.
            Assert.True(ui.LogHas("Speeds 01 02 02 03 00 02"));
            Assert.True(ui.LogHas("Wake Up src 01 02 03 04 05 A6"));
            // Decimal inputs come back in hex: sleep timeout 30 as 1E and LED factor 200 as C8;
            // the checked LIN master box shows as 01.
            Assert.True(ui.LogHas("Time idle 1E Fled C8 LIN_master 01 Self-Diag 00"));
            Assert.Empty(ui.Boxes);

            ui.Click("btnInfoClear");
            Assert.Empty(ui.Log);
        }
    }

    [Fact]
    public void AValueThatDoesNotConvertIsShownAndTheOthersAreLoaded()
    {
        // 0x0103 starts as 0A to 0F and 0x0105 as 0x64, 100, and these are the values expected
        // after the failed load.
        using (FormDriver ui = new FormDriver(FormDriver.StateFile("0103 0A0B0C0D0E0F", "0105 64")))
        {
            ui.Click("btnInit");
            // Seven hex digits and 300, which is above a byte's 255, are expected to fail, while
            // 30 is valid and loads.
            ui.Set("txtBxWakeUpSource", "0102030");
            ui.Set("txtBxLEDKoef", "300");
            ui.Set("txtBxSleepTimeout", "30");
            ui.Click("btnLoadAllParams");
            ui.Click("btnParamsRead");
            Assert.True(ui.LogHas("Wake Up src 0A 0B 0C 0D 0E 0F"));
            Assert.True(ui.LogHas("Time idle 1E Fled 64 LIN_master 00 Self-Diag 00"));
            // One box for each of the two values that failed.
            Assert.Equal(2, ui.Boxes.Count);

            // An empty SPN makes the trigger load raise a third box and no success box.
            ui.Set("txtBxTrigSPN0", "");
            ui.Click("btnBBTriggersLoad");
            Assert.Equal(3, ui.Boxes.Count);
            Assert.DoesNotContain("Operation done!", ui.Boxes);
        }
    }

    [Fact]
    public void ReadTableListsItsRowsAndMd5()
    {
        // 3016 bytes: 500 rows of 6 bytes, then 16 bytes shown as md5; i * 7 wraps as a byte, so
        // row 0 is 00 07 0E 15 1C 23.
        byte[] table = Enumerable.Range(0, 3016).Select(i => (byte)(i * 7)).ToArray();
        using (FormDriver ui = new FormDriver(FormDriver.StateFile("0101 " + FormDriver.Hex(table))))
        {
            ui.Click("btnInit");
            ui.Click("btnReadParams");
            Assert.True(ui.LogHas("0 00 07 0E 15 1C 23"));
            Assert.True(ui.LogHas("499 " + string.Join(" ", table.Skip(2994).Take(6).Select(b => b.ToString("X2")))));
            // The last 16 bytes are expected verbatim, not a hash computed by the test.
            Assert.True(ui.LogHas("md5 = " + FormDriver.Hex(table.Skip(3000))));
        }
    }

    [Fact]
    public void LoadedTriggersAreReadBack()
    {
        using (FormDriver ui = new FormDriver())
        {
            ui.Click("btnInit");
            // Channels 1 and 3 enabled read back as 05, bits 0 and 2.
            ui.Get<CheckBox>("chkBxBBEnablleCh1").Checked = true;
            ui.Get<CheckBox>("chkBxBBEnablleCh3").Checked = true;
            ui.Set("txtBxTrigChannel0", "1");
            ui.Set("txtBxTrigSA0", "21");
            ui.Set("txtBxTrigSPN0", "12345");
            ui.Set("txtBxTrigChannel30", "2");
            ui.Set("txtBxIDTrig30", "18FEF100");
            ui.Set("txtBxLengthTrig30", "8");
            ui.Set("txtBxShiftTrig30", "4");
            ui.Set("txtBxMeasureTrig30", "FF");
            ui.Get<ComboBox>("cbbTrig30").SelectedItem = ">=";
            ui.Click("btnBBTriggersLoad");
            Assert.Equal(new[] { "Operation done!" }, ui.Boxes);

            ui.Click("btnReadBBParams");
            List<string> items = ui.Items("listTriggers");
            // The first item is always the enable mask.
            Assert.Equal("Black Box Enabled: 05", items[0]);
            Assert.Contains("0 Ch= 01 SA= 21 SPN= 12345", items);
            // A trigger left empty reads back as No trigger.
            Assert.Contains("1 No trigger", items);
            Assert.Contains("30 Ch= 2 ID= 0x18FEF100 Len= 8 Shift= 4", items);
            // The >= condition with value FF is shown on an indented line, with the value padded
            // to eight hex digits.
            Assert.Contains("      Value >= 0x000000FF", items);
            Assert.Contains("31 No trigger", items);
        }
    }
}
