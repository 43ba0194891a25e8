using System.Windows.Forms;
using Xunit;

public class SmokeTest
{
    [Fact]
    public void Opens()
    {
        var f = new Test.Form1();
        f.Show();
        Application.DoEvents();
        Assert.Single(f.Controls.Find("tabMain", true));
        f.Close();
    }
}
