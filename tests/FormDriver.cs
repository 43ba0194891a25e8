// Test helper: shows the real Form1 under Xvfb and uses it as a person would: selects the tab of a control,
// clicks it, reads the log, answers the open-file dialog and closes each message box, noting its text.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each instance shows a new Form1 and runs a 20 ms timer that handles every other open form once:
/// a form with a private msgbox_text field is recorded in Boxes and closed, and any other form is
/// filled in as the open-file dialog with FileToOpen.
/// </summary>
public sealed class FormDriver : IDisposable
{
    const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

    public readonly Test.Form1 Form = new Test.Form1();
    public readonly List<string> Boxes = new List<string>();
    public string FileToOpen;
    /// <summary>
    /// Forms already handled, so a box that is still closing when the timer ticks again is not
    /// recorded twice.
    /// </summary>
    readonly HashSet<Form> answered = new HashSet<Form>();
    /// <summary>
    /// A Windows Forms timer ticks on the UI thread, so Answer runs only while messages are pumped,
    /// by DoEvents or by the modal loop of a message box.
    /// </summary>
    readonly System.Windows.Forms.Timer answerer = new System.Windows.Forms.Timer { Interval = 20 };

    public FormDriver(string state = null)
    {
        // The variable is read when the library is initialised, so it must be set before btnInit;
        // null removes any file that an earlier test set.
        Environment.SetEnvironmentVariable("CGW_STATE", state);
        // These switches are static and outlive a test, so each driver resets them.
        TSMaster.Gateway.Silent = false;
        TSMaster.TsMasterApi.OtherNodeSendsUntil = DateTime.MinValue;
        Form.Show();
        answerer.Tick += Answer;
        answerer.Start();
    }

    public static string StateFile(params string[] lines)
    {
        string path = Path.GetTempFileName();
        File.WriteAllLines(path, lines);
        return path;
    }

    public static string Hex(IEnumerable<byte> bytes)
    {
        return string.Concat(bytes.Select(b => b.ToString("X2")));
    }

    public T Get<T>(string name) where T : Control
    {
        // Find also searches nested containers; Single throws if the name is missing or found
        // twice.
        return (T)Form.Controls.Find(name, true).Single();
    }

    public void Show(Control control)
    {
        // Selects every enclosing tab page on the way up, so nested tab controls each show the
        // right page; DoEvents lets the selection take effect.
        for (Control c = control; c != null; c = c.Parent)
            if (c is TabPage)
                ((TabControl)c.Parent).SelectedTab = (TabPage)c;
        Application.DoEvents();
    }

    public void Click(string name)
    {
        Button button = Get<Button>(name);
        Show(button);
        // PerformClick raises Click only when the button can be selected, that is visible and
        // enabled, which is why its tab is shown first.
        button.PerformClick();
        Application.DoEvents();
    }

    public void Press(string name) // MouseDown, then MouseUp, as the ECU read buttons are used
    {
        Button button = Get<Button>(name);
        Show(button);
        MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0);
        // OnMouseDown and OnMouseUp are not public and are reached by reflection; no DoEvents
        // follows, so the handlers must finish their work before Press returns.
        typeof(Control).GetMethod("OnMouseDown", Private).Invoke(button, new object[] { e });
        typeof(Control).GetMethod("OnMouseUp", Private).Invoke(button, new object[] { e });
    }

    public void Set(string name, string text)
    {
        Get<Control>(name).Text = text;
    }

    public List<string> Items(string listBox)
    {
        return Get<ListBox>(listBox).Items.Cast<object>().Select(o => o.ToString()).ToList();
    }

    public List<string> Log
    {
        // Reads lbxInfo afresh on each call, so a saved copy does not follow later lines.
        get { return Items("lbxInfo"); }
    }

    public bool WaitFor(Func<bool> condition, int milliseconds = 10000)
    {
        Stopwatch watch = Stopwatch.StartNew();
        // The condition is checked before each pump; WaitFor(() => false, ms) is thus a pause that
        // keeps the form and its boxes running.
        while (!condition())
        {
            if (watch.ElapsedMilliseconds > milliseconds)
                return false;
            Application.DoEvents();
            Thread.Sleep(10);
        }
        return true;
    }

    public bool LogHas(string line)
    {
        return WaitFor(() => Log.Contains(line), 2000);
    }

    void Answer(object sender, EventArgs e)
    {
        // Copied first, because the forms closed here change OpenForms.
        foreach (Form open in Application.OpenForms.Cast<Form>().ToList())
        {
            if (open == Form || !answered.Add(open))
                continue;
            FieldInfo text = open.GetType().GetField("msgbox_text", Private);
            if (text != null)
            {
                Boxes.Add((string)text.GetValue(open));
                // The close is posted rather than done inside the tick.
                open.BeginInvoke(new Action(open.Close));
                continue;
            }
            // Any other form is taken as the open-file dialog: its file name box gets FileToOpen
            // and its open button is clicked.
            object dialog = open.GetType().GetField("owner", Private).GetValue(open);
            ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", Private).GetValue(dialog)).Text = FileToOpen;
            ((Button)typeof(FileDialog).GetField("openSaveButton", Private).GetValue(dialog)).PerformClick();
        }
    }

    public void Dispose()
    {
        Click("btnRelease");
        // Stopped only after the release click, so a box that the release raises is still
        // answered.
        answerer.Stop();
        Form.Close();
        Application.DoEvents();
    }
}
