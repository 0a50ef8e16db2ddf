/*
 * Exercises the static Common helpers with xUnit: argument cleanup, form setup, logging, hex and
 * colour conversion, volume, tool launching, byte inversion and XML attribute access. Each test
 * builds its own input, mostly temporary files with unique names, calls a helper and checks form
 * properties, file contents or return values. The audio volume and the ran.log files beside the
 * test binary are shared state outside the tests, which is why the tool test deletes those logs
 * first.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using CommonAPI;
using Xunit;

namespace CommonAPI.Tests
{
    public class CommonTests
    {
        /// <summary>
        /// GetTempFileName creates an empty file with a unique name, so writing the content over it
        /// hands callers a file that already exists.
        /// </summary>
        private static string TempFile(string sContent)
        {
            string sPath = Path.GetTempFileName();
            File.WriteAllText(sPath, sContent);
            return sPath;
        }

        [Fact]
        public void ChangeArgsRemovesQuotesAndBrackets()
        {
            // The outer quotes and the brackets inside them are stripped while inner spaces stay;
            // null and whitespace-only input both give an empty string.
            Assert.Equal("C:\\a b.xml", Common.ChangeArgs("\"[C:\\a b.xml]\""));
            Assert.Equal("", Common.ChangeArgs(null));
            Assert.Equal("", Common.ChangeArgs("  "));
        }

        [Fact]
        public void SetWindowTopMostMakesFormFullScreen()
        {
            using (Form form = new Form())
            {
                Common.SetWindowTopMost(form);
                Assert.Equal(FormWindowState.Maximized, form.WindowState);
                Assert.Equal(FormBorderStyle.None, form.FormBorderStyle);
                Assert.True(form.TopMost);
                Assert.Equal(Screen.PrimaryScreen.Bounds.Size, form.Size);
            }
        }

        [Fact]
        public void SetWindowMinimizedMinimizesForm()
        {
            using (Form form = new Form())
            {
                Common.SetWindowMinimized(form);
                Assert.Equal(FormWindowState.Minimized, form.WindowState);
            }
        }

        [Fact]
        public void AddLabelPutsLabelOnForm()
        {
            using (Form form = new Form())
            {
                int iCount = form.Controls.Count;
                Common.AddLabel(form, Common.Default_Label_Pos_X, Common.Default_Label_Pos_Y);
                Common.AddLabel(form, 10, 20, 30, 40);
                Assert.Equal(iCount + 2, form.Controls.Count);
                // The default position constants give a 400 by 100 label at (100, 100), the
                // four-number overload takes x, y, width and height, and each label is appended
                // after the existing controls.
                Assert.Equal(new Rectangle(100, 100, 400, 100), Assert.IsType<Label>(form.Controls[iCount]).Bounds);
                Assert.Equal(new Rectangle(10, 20, 30, 40), Assert.IsType<Label>(form.Controls[iCount + 1]).Bounds);
            }
        }

        [Fact]
        public void WriteLogFileAppendsLineAndCreatesFile()
        {
            string sPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log");
            Common.WriteLogFile(sPath, "Main", "Info", "first");
            Common.WriteLogFile(sPath, "Main", "Error", "second");
            // Each entry ends with CRLF, so one element per call remains; the patterns require
            // [time][source][level][message], with any non-bracket text as the time.
            string[] lines = File.ReadAllText(sPath).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(2, lines.Length);
            Assert.Matches(@"^\[[^\]]+\]\[Main\]\[Info\]\[first\]$", lines[0]);
            Assert.Matches(@"^\[[^\]]+\]\[Main\]\[Error\]\[second\]$", lines[1]);
        }

        [Fact]
        public void WriteLogFileOldAppendsOnlyToExistingFile()
        {
            string sPath = TempFile("old\r\n");
            // This variant appends after existing content but creates nothing when the file is
            // absent.
            Common.WriteLogFile_OLD(sPath, "Main", "Info", "text");
            Assert.Matches(@"^old\r\n\[[^\]]+\]\[Main\]\[Info\]\[text\]\r\n$", File.ReadAllText(sPath));

            string sMissing = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log");
            Common.WriteLogFile_OLD(sMissing, "Main", "Info", "text");
            Assert.False(File.Exists(sMissing));
        }

        [Fact]
        public void StringToHexGivesTwoDigitsPerByte()
        {
            // 'A' is 0x41, 'B' is 0x42 and the newline is 0x0A, so each character becomes two
            // uppercase hex digits, with the leading zero kept.
            Assert.Equal("41420A", Common.StringToHex("AB\n"));
        }

        [Fact]
        public void GetRGBAndGetColorSplitColourNumber()
        {
            int iR, iG, iB;
            // 16711680 is 0xFF0000, so red comes from the top byte; 65280 is 0x00FF00 and GetColor
            // maps it to pure green.
            Common.GetRGB("16711680", out iR, out iG, out iB);
            Assert.Equal(new[] { 255, 0, 0 }, new[] { iR, iG, iB });
            Assert.Equal(Color.FromArgb(0, 255, 0), Common.GetColor("65280"));
        }

        [Fact]
        public void SetVolumeThenGetVolumePerChannel()
        {
            // Compared to three decimal places: setting one channel leaves the other unchanged,
            // the no-argument read must give 0.75 here, and the no-argument set writes both
            // channels.
            Common.SetVolume(0.25f, 0);
            Assert.Equal(0.25f, Common.GetVolume(0), 3);
            Common.SetVolume(0.75f, 1);
            Assert.Equal(0.75f, Common.GetVolume(1), 3);
            Assert.Equal(0.25f, Common.GetVolume(0), 3);
            Assert.Equal(0.75f, Common.GetVolume(), 3);
            Common.SetVolume(0.5f);
            Assert.Equal(0.5f, Common.GetVolume(0), 3);
            Assert.Equal(0.5f, Common.GetVolume(1), 3);
        }

        [Fact]
        public void SetVolUpAndSetAutoRotationStartTheirTools()
        {
            string sLog = Path.Combine(Application.StartupPath, "ran.log");
            string sCommonLog = Path.Combine(Application.StartupPath, "Common", "ran.log");
            // Old logs are deleted so that only lines from this run count; the call for a missing
            // executable must return without throwing.
            File.Delete(sLog);
            File.Delete(sCommonLog);
            Common.SetVolUp();
            Common.SetAutoRotation(true);
            Common.SetAutoRotation(false);
            Common.RunProcess("missing.exe");
            // Polls every 100 ms for up to about 10 seconds, because the launched tools write
            // these files after the calls return.
            for (int i = 0; i < 100 && (!File.Exists(sLog) || !File.Exists(sCommonLog) || File.ReadAllLines(sCommonLog).Length < 2); i++)
                Thread.Sleep(100);
            Assert.Equal(new[] { "vol.exe" }, File.ReadAllLines(sLog));
            string[] lines = File.ReadAllLines(sCommonLog);
            // The two rotation tools may finish in either order, so the lines are sorted before
            // comparing.
            Array.Sort(lines);
            Assert.Equal(new[] { "AutoRotationOff.exe", "AutoRotationOn.exe" }, lines);
        }

        [Fact]
        public void ComplementFileInvertsBytes()
        {
            string sPath = Path.GetTempFileName();
            File.WriteAllBytes(sPath, new byte[] { 0x00, 0x0F, 0xFF });
            Assert.True(Common.ComplementFile(sPath));
            // Each byte is inverted, so 0x0F becomes 0xF0; a second pass restores the original,
            // and a missing file gives false.
            Assert.Equal(new byte[] { 0xFF, 0xF0, 0x00 }, File.ReadAllBytes(sPath));
            Assert.True(Common.ComplementFile(sPath));
            Assert.Equal(new byte[] { 0x00, 0x0F, 0xFF }, File.ReadAllBytes(sPath));
            Assert.False(Common.ComplementFile(sPath + ".missing"));
        }

        [Fact]
        public void XmlReadsAndWritesAttrItems()
        {
            string sPath = TempFile("<Items><Attr name=\"Timeout (s)\" type=\"int\" default=\"5\" value=\"3\" max=\"60\" range=\"1-60\"/></Items>");
            // The name lookup ignores case, so "timeout (S)" finds "Timeout (s)" under Items.
            AttrItem ai = Common.XmlGetAttrItem(sPath, "Items", "timeout (S)");
            Assert.Equal(new[] { "Timeout (s)", "int", "5", "3", "60", "1-60" }, new[] { ai.name, ai.type, ai.defaultValue, ai.value, ai.max, ai.range });

            ai.value = "7";
            ai.max = "90";
            // Rereading from disk proves that both the whole-item write and the single-attribute
            // write were saved.
            Assert.True(Common.XmlSetAttrItem(sPath, "Items", ai));
            Assert.True(Common.XmlSetAttrValue(sPath, "Items", "Timeout (s)", "default", "8"));
            ai = Common.XmlGetAttrItem(sPath, "Items", "Timeout (s)");
            Assert.Equal(new[] { "7", "90", "8" }, new[] { ai.value, ai.max, ai.defaultValue });
        }

        [Fact]
        public void XmlUnknownNameOrMissingFileFails()
        {
            string sPath = TempFile("<Items><Attr name=\"Timeout (s)\" value=\"3\"/></Items>");
            AttrItem ai = new AttrItem();
            ai.name = "Other";
            // An unknown name gives null or false rather than an exception.
            Assert.Null(Common.XmlGetAttrItem(sPath, "Items", "Other"));
            Assert.False(Common.XmlSetAttrItem(sPath, "Items", ai));
            Assert.False(Common.XmlSetAttrValue(sPath, "Items", "Other", "value", "1"));

            string sMissing = sPath + ".missing";
            Assert.Null(Common.XmlGetAttrItem(sMissing, "Items", "Timeout (s)"));
            // A missing file fails the same way, even when given a valid item read from the
            // existing file.
            Assert.False(Common.XmlSetAttrItem(sMissing, "Items", Common.XmlGetAttrItem(sPath, "Items", "Timeout (s)")));
            Assert.False(Common.XmlSetAttrValue(sMissing, "Items", "Timeout (s)", "value", "1"));
        }
    }
}
