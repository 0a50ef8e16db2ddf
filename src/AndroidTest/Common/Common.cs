/*
 * Shared helpers for a Windows Forms test tool: window placement, log appending, hex and colour
 * conversion, wave-out volume control, launching helper programs beside the executable,
 * byte-inverting files and reading or writing attribute rows in an XML settings file. All members
 * are static and keep no state between calls. The XML helpers each load the file fresh, act on the
 * first child whose "name" attribute matches case-insensitively, and save straight back, so
 * consecutive calls see each other's changes. Most helpers swallow exceptions and report failure
 * only through a false or null return.
 */
using System;
using System.Text;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;
using System.Xml;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;

namespace CommonAPI
{
    /// <summary>
    /// Holds one settings row read by XmlGetAttrItem and written by XmlSetAttrItem; each field
    /// mirrors the XML attribute of the same name, except defaultValue, which maps to "default".
    /// </summary>
    public class AttrItem
    {
        public string name;
        /// <summary>
        /// Read from and written to the "default" attribute; a missing attribute reads as an empty
        /// string.
        /// </summary>
        public string defaultValue;
        public string type;
        public string value;
        public string max;
        public string range;
    }

    public static class Common
    {
        public const int RET_PASS = 1;
        public const int RET_FAIL = 0;
        public const int RET_CANCEL = -1;
        public const int RET_NOACTIVE = -2;
        public const int RET_NULL = 100;
        public const string Attr_Name_GUI = "Application with GUI";
        public const string Attr_Name_Device_Description = "Device Description";
        public const string Attr_Name_Exe_Path = "Application";
        public const string Attr_Name_Timeout = "Timeout (s)";
        /// <summary>
        /// Win32 SetWindowPos values: -2 places the window behind all topmost windows, and 0x0040
        /// shows it.
        /// </summary>
        private const int HWND_NOTOPMOST = -2;
        private const int SWP_SHOWWINDOW = 0x0040;
        public const int Default_Label_Pos_X		= 100;
        public const int Default_Label_Pos_Y		= 100;

        [DllImport("user32.dll")]
        private static extern IntPtr FindWindowEx(int hwndParent, int hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hwnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowPos(IntPtr hwnd, int hWndInsertAfter, int x, int y, int cx, int cy, int wFlags);

        [DllImport("winmm.dll")]
        private static extern int waveOutSetVolume(IntPtr hwo, uint dwVolume);

        [DllImport("winmm.dll")]
        private static extern int waveOutGetVolume(IntPtr hwo, out uint dwVolume);

        /// <summary>
        /// Strips every double quote and square bracket, e.g. ["a"] becomes a; null, empty or
        /// whitespace-only input yields an empty string, not null.
        /// </summary>
        public static string ChangeArgs(string str)
        {
            string retVal = "";
            if (!string.IsNullOrWhiteSpace(str))
            {
                retVal = str.Replace("\"", "").Replace("[", "").Replace("]", "");
            }
            return retVal;
        }

        /// <summary>
        /// The taskbar, found by its window class, is pushed out of the topmost layer so the
        /// borderless form can cover it.
        /// </summary>
        public static void SetWindowTopMost(Form form)
        {
            IntPtr hTaskBar = FindWindowEx(0, 0, "Shell_TrayWnd", "");
            System.Console.WriteLine(hTaskBar.ToString());
            // The form is set back to Normal before the border is removed and it is maximized
            // again, and its size is then forced to the primary screen's bounds.
            form.WindowState = System.Windows.Forms.FormWindowState.Normal;
            SetWindowPos(hTaskBar, HWND_NOTOPMOST, 0, 0, 0, 0, SWP_SHOWWINDOW);
            form.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            form.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            form.TopMost = true;
            form.Width = Screen.PrimaryScreen.Bounds.Width;
            form.Height = Screen.PrimaryScreen.Bounds.Height;
        }

        /// <summary>
        /// Does the same taskbar step as SetWindowTopMost but leaves the border and topmost flag
        /// untouched before minimizing.
        /// </summary>
        public static void SetWindowMinimized(Form form)
        {
            IntPtr hTaskBar = FindWindowEx(0, 0, "Shell_TrayWnd", "");
            System.Console.WriteLine(hTaskBar.ToString());
            form.WindowState = System.Windows.Forms.FormWindowState.Normal;
            SetWindowPos(hTaskBar, HWND_NOTOPMOST, 0, 0, 0, 0, SWP_SHOWWINDOW);
            form.WindowState = System.Windows.Forms.FormWindowState.Minimized;
        }

        /// <summary>
        /// Serialises appends across processes with a named global mutex. The out flag is true when
        /// this call created the mutex and so already owns it; otherwise it waits up to 100 ms. The
        /// text is appended even if that wait times out, and the finally block releases only when
        /// ownership was actually gained.
        /// </summary>
        public static void WriteLogFile(string sPath,string sSection, string sType, string sText)
        {
            bool initiallyOwned = true;
            bool hasHandle = false;
            bool isMutexAcquired = false;
            Mutex mt = null;
            try
            {
                mt = new Mutex(initiallyOwned, @"Global\iMT_12BB6B8E-7CE6-4351-AA12-8560A7918F5F", out hasHandle);
                if (!hasHandle)
                    isMutexAcquired = mt.WaitOne(100);
                // Each entry is one line shaped [time][section][type][text] and is appended as
                // UTF-8.
                string data = string.Format("[{0}][{1}][{2}][{3}]\r\n",
                                            DateTime.Now.ToString(),
                                            sSection,
                                            sType,
                                            sText);
                File.AppendAllText(sPath, data, Encoding.UTF8);
            }
            catch (AbandonedMutexException ex)
            {
                Console.Write(ex.Message);
            }
            catch (Exception ex)
            {
            }
            finally
            {
                if (mt != null)
                {
                    if (hasHandle | isMutexAcquired)
                        mt.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Unlike WriteLogFile, it does nothing when the file is missing and never creates one. It
        /// retries a failing append every 100 ms and gives up after 51 failed attempts, about five
        /// seconds.
        /// </summary>
        public static void WriteLogFile_OLD(string sPath, string sSection, string sType, string sText)
        {
            if (!File.Exists(sPath)) return;
            bool bResult = false;
            int iCount = 0;
            while (!bResult)
            {
                try
                {
                    FileStream fs = new FileStream(sPath, FileMode.Append);
                    StreamWriter sw = new StreamWriter(fs, Encoding.Default);
                    sw.Write("[" + DateTime.Now.ToString() + "][" + sSection + "][" + sType + "][" + sText + "]\r\n");
                    sw.Close();
                    fs.Close();
                    bResult = true;
                }
                catch (Exception e)
                {
                    Thread.Sleep(100);
                    iCount = iCount + 1;
                    if (iCount > 50) bResult = true;
                }
            }
        }

        /// <summary>
        /// Encodes with the system ANSI code page, then writes two upper-case hex digits per byte,
        /// e.g. "AB" gives 4142.
        /// </summary>
        public static string StringToHex(string str)
        {
            StringBuilder sb = new StringBuilder();
            Byte[] buffer = System.Text.Encoding.Default.GetBytes(str);
            for (int i = 0; i < buffer.Length; i++)
            {
                sb.Append(Convert.ToString(buffer[i], 16).PadLeft(2, '0'));
            }
            return sb.ToString().ToUpper();
        }    
            
        /// <summary>
        /// Parses a decimal integer, formats it as six hex digits and splits them into R, G and B,
        /// e.g. 16711680 gives FF0000, so 255, 0, 0. The split assumes a value from 0 to 16777215.
        /// </summary>
        public static void GetRGB(string sNum, out int iR, out int iG, out int iB)
        {
            int iResult = int.Parse(sNum);
            String hex = String.Format("{0:X6}", iResult);
            iR = int.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
            iG = int.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
            iB = int.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
        }

        /// <summary>
        /// Uses the same decimal-to-RRGGBB split as GetRGB and returns an opaque colour.
        /// </summary>
        public static Color GetColor(string sNum)
        {
            int iResult = int.Parse(sNum);
            String hex = String.Format("{0:X6}", iResult);
            int iR = int.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
            int iG = int.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
            int iB = int.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
            return Color.FromArgb(iR,iG,iB);
        }

        /// <summary>
        /// vol is scaled onto 0..65535, e.g. 0.5 gives 32767. Channel 0 sets left only, 1 sets
        /// right only, and any other value sets both.
        /// </summary>
        public static void SetVolume(float vol, int channel = 2)
        {
            uint newVolume = (uint)(ushort.MaxValue*vol);
            uint L = 0;
            uint R = 0;
            uint currentVolume = 0;

            // The current level is read first so the channel left unchanged keeps its old value.
            waveOutGetVolume(IntPtr.Zero, out currentVolume);

            if (channel == 0)
            {
                L = newVolume;
                R = (currentVolume >> 16) & 0xffff;
            }
            else if (channel == 1)
            {
                L = currentVolume & 0xffff;
                R = newVolume;
            }
            else
            {
                L = newVolume;
                R = newVolume;
            }

            // The wave-out word packs left in the low 16 bits and right in the high 16 bits.
            currentVolume = L | (R << 16);
            waveOutSetVolume(IntPtr.Zero, currentVolume);
        }

        /// <summary>
        /// Returns a fraction from 0 to 1. Channel 0 reads left, 1 reads right, and any other value
        /// reads the louder of the two, e.g. a raw word 0x7FFFFFFF gives left 0xFFFF, right 0x7FFF,
        /// so 1.0.
        /// </summary>
        public static float GetVolume(int channel = 2)
        {
            uint CurrVol = 0;
            uint L = 0;
            uint R = 0;
            uint dest;

            waveOutGetVolume(IntPtr.Zero, out CurrVol);
            L = (CurrVol & 0xffff);
            R = (CurrVol >> 16) & 0xffff;

            if (channel == 0)
            {
                dest = L;
            }
            else if (channel == 1)
            {
                dest = R;
            }
            else
            {
                dest = (L > R) ? L : R;
            }
            float retVal = (float)(dest * 1.0/ushort.MaxValue);
            return retVal;
        }

        public static void SetVolUp()
        {
            RunProcess("vol.exe");
        }

        public static void SetAutoRotation(bool bEnableAutoRotation)
        {
            RunProcess(bEnableAutoRotation ? @"Common\AutoRotationOn.exe" : @"Common\AutoRotationOff.exe");
        }

        /// <summary>
        /// The program name is resolved against the application's startup folder. A missing file
        /// returns quietly, a failed start is swallowed, and the call does not wait for the process
        /// to exit.
        /// </summary>
        public static void RunProcess(string sProc)
        {
            Process process = new Process();
            process.StartInfo.FileName = System.Windows.Forms.Application.StartupPath + @"\" + sProc;
            if (!File.Exists(process.StartInfo.FileName))       
                return;
            try
            {
                process.Start();
            }
            catch (Exception e) { }
        }

        /// <summary>
        /// Inverts every bit of every byte in place, e.g. 0x0F becomes 0xF0, so a second call
        /// restores the original. Returns false when the file is missing or a read or write fails.
        /// </summary>
        public static bool ComplementFile(string sPath)
        {
            bool retVal = false;
            if (!File.Exists(sPath))
                return retVal;
            try
            {
                byte[] buffer = File.ReadAllBytes(sPath);
                for (int i = 0; i < buffer.Length; i++)
                    buffer[i] = (byte)(~buffer[i] & 0xff);

                File.WriteAllBytes(sPath, buffer);
                retVal = true;
            }
            catch (Exception e) { }
            return retVal;
        }

        /// <summary>
        /// Adds an empty label at the given position; the size defaults to 400 by 100.
        /// </summary>
        public static void AddLabel(Form form, int x, int y, int w = 400, int h = 100)
        {
            Label label = new Label();
            label.SetBounds(x, y, w, h);
            form.Controls.Add(label);
        }

        /// <summary>
        /// sNodeName is an XPath to the parent element, and only the first child whose "name"
        /// attribute matches sAttrName case-insensitively gets sValueName set, after which the file
        /// is saved. A missing parent, or a non-element child met before the match (a comment, for
        /// example), throws inside the try and ends with false.
        /// </summary>
        public static bool XmlSetAttrValue(string sPath, string sNodeName, string sAttrName, string sValueName, string sAttrValue)
        {
            bool retVal = false;
            XmlDocument xml = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched while the file loads.
            xml.XmlResolver = null;
            try
            {
                xml.Load(sPath);
                XmlNodeList xnl = xml.SelectSingleNode(sNodeName).ChildNodes;
                foreach (XmlNode node in xnl)
                {
                    XmlElement xe = (XmlElement) node;
                    if (String.Compare(xe.GetAttribute("name"),sAttrName,true) == 0)
                    {
                        xe.SetAttribute(sValueName, sAttrValue);
                        xml.Save(sPath);
                        retVal = true;
                        break;
                    }
                }
            }
            catch (Exception e) {}
            return retVal;
        }

        /// <summary>
        /// Returns null when the file, parent node or matching row is absent; attributes missing
        /// from a found row come back as empty strings.
        /// </summary>
        public static AttrItem XmlGetAttrItem(string sPath, string sNodeName, string sAttrName)
        {
            AttrItem retVal = null;
            XmlDocument xml = new XmlDocument();
            xml.XmlResolver = null;
            try
            {
                xml.Load(sPath);
                XmlNodeList xnl = xml.SelectSingleNode(sNodeName).ChildNodes;
                foreach (XmlNode node in xnl)
                {
                    XmlElement xe = (XmlElement)node;
                    if (String.Compare(xe.GetAttribute("name"), sAttrName, true) == 0)
                    {
                        retVal = new AttrItem();
                        retVal.name = xe.GetAttribute("name");
                        retVal.defaultValue = xe.GetAttribute("default");
                        retVal.type = xe.GetAttribute("type");
                        retVal.value = xe.GetAttribute("value");
                        retVal.max = xe.GetAttribute("max");
                        retVal.range = xe.GetAttribute("range");
                        break;
                    }
                }
            }
            catch (Exception e) { }
            return retVal;
        }

        /// <summary>
        /// Matches the row by ai.name and overwrites its five other attributes, so any field left
        /// null or empty in ai is written as an empty attribute value. Only the first match is
        /// changed, and the file is saved only when a match is found.
        /// </summary>
        public static bool XmlSetAttrItem(string sPath, string sNodeName, AttrItem ai)
        {
            bool retVal = false;
            XmlDocument xml = new XmlDocument();
            xml.XmlResolver = null;
            try
            {
                xml.Load(sPath);
                XmlNodeList xnl = xml.SelectSingleNode(sNodeName).ChildNodes;
                foreach (XmlNode node in xnl)
                {
                    XmlElement xe = (XmlElement)node;
                    if (String.Compare(xe.GetAttribute("name"),ai.name, true) == 0)
                    {
                        xe.SetAttribute("default", ai.defaultValue);
                        xe.SetAttribute("type", ai.type);
                        xe.SetAttribute("value", ai.value);
                        xe.SetAttribute("max", ai.max);
                        xe.SetAttribute("range", ai.range);
                        xml.Save(sPath);
                        retVal = true;
                        break;
                    }
                }
            }
            catch (Exception e) { }
            return retVal;
        }
    }
}
