/*
 * Shows the Device Description setting from the XML file named by the first argument in a topmost
 * full-screen window, logs it to Example.log, and closes the window once the Timeout setting
 * elapses.
 */
using System;
using System.IO;
using System.Windows.Forms;
using CommonAPI;

namespace Example
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            string sPath = Common.ChangeArgs(args[0]);
            AttrItem description = Common.XmlGetAttrItem(sPath, "Settings", Common.Attr_Name_Device_Description);
            AttrItem timeout = Common.XmlGetAttrItem(sPath, "Settings", Common.Attr_Name_Timeout);

            Form form = new Form();
            Common.SetWindowTopMost(form);
            Common.AddLabel(form, Common.Default_Label_Pos_X, Common.Default_Label_Pos_Y);
            form.Controls[form.Controls.Count - 1].Text = description.value;
            Common.WriteLogFile(Path.Combine(Application.StartupPath, "Example.log"), "Example", "Info", description.value);

            Timer timer = new Timer();
            // Timeout is in seconds, so "5" gives a 5000 ms interval; the first tick closes the
            // form, which ends Application.Run.
            timer.Interval = int.Parse(timeout.value) * 1000;
            timer.Tick += delegate { form.Close(); };
            timer.Start();
            Application.Run(form);
        }
    }
}
