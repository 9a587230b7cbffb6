// Stand-in for the maker's common utilities (CommonLib, LogLib): SYSTEM_TIME, the INI file and its
// flags, the registry, the string tables, logging, and the Windows calls done with .NET.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Media;
using System.Windows.Forms;
using CommonLib.Channels;
using Microsoft.Win32;

namespace CommonLib
{
    public enum DATE_FORMAT_TYPE { DATE_YMD, DATE_MDY, DATE_DMY }
    public enum TIME_FORMAT_TYPE { TIME_24HR, TIME_12HR }
    public enum MODEL_TYPE { NONE, TOWER, VMD_NVR }

    public static class DEF_VALUE
    {
        public const int MAX_INSTANT_VIEWER_CNT = 16;
    }

    public struct SYSTEM_TIME
    {
        public short wYear;
        public byte wMonth;
        public byte wDay;
        public byte wHour;
        public byte wMinute;
        public byte wSecond;
        public byte bDST;

        public SYSTEM_TIME(int year, int month, int day, int hour, int minute, int second, int dst)
        {
            wYear = (short)year;
            wMonth = (byte)month;
            wDay = (byte)day;
            wHour = (byte)hour;
            wMinute = (byte)minute;
            wSecond = (byte)second;
            bDST = (byte)dst;
        }

        public SYSTEM_TIME(DateTime time) : this(time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second, 0) { }

        public static SYSTEM_TIME Now { get { return new SYSTEM_TIME(DateTime.Now); } }

        public DateTime ToDateTime() { return new DateTime(wYear, wMonth, wDay, wHour, wMinute, wSecond); }

        public SYSTEM_TIME AddSeconds(int nSeconds)
        {
            SYSTEM_TIME time = new SYSTEM_TIME(ToDateTime().AddSeconds(nSeconds));
            time.bDST = bDST;
            return time;
        }

        public static bool operator <=(SYSTEM_TIME a, SYSTEM_TIME b) { return a.ToDateTime() <= b.ToDateTime(); }
        public static bool operator >=(SYSTEM_TIME a, SYSTEM_TIME b) { return a.ToDateTime() >= b.ToDateTime(); }
    }

    // The program's INI file, beside the program.
    public static class UI_INI_CONFIG
    {
        public static string m_strPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config.ini");

        public static string GetInitValue(string strSection, string strKey)
        {
            lock (typeof(UI_INI_CONFIG))
            {
                string strCurSection = "";
                if (!File.Exists(m_strPath))
                    return "";
                foreach (string strLine in File.ReadAllLines(m_strPath))
                {
                    string line = strLine.Trim();
                    if (line.StartsWith("[") && line.EndsWith("]"))
                        strCurSection = line.Substring(1, line.Length - 2);
                    else if (strCurSection == strSection && IsKey(line, strKey))
                        return line.Substring(line.IndexOf('=') + 1).Trim();
                }
                return "";
            }
        }

        private static bool IsKey(string strLine, string strKey)
        {
            return strLine.IndexOf('=') > 0 && strLine.Substring(0, strLine.IndexOf('=')).Trim() == strKey;
        }

        public static void SetIniValue(string strSection, string strKey, string strValue)
        {
            lock (typeof(UI_INI_CONFIG))
            {
                List<string> lines = File.Exists(m_strPath) ? new List<string>(File.ReadAllLines(m_strPath)) : new List<string>();
                int nSection = lines.FindIndex(l => l.Trim() == "[" + strSection + "]");
                if (nSection < 0)
                {
                    lines.Add("[" + strSection + "]");
                    lines.Add(strKey + "=" + strValue);
                }
                else
                {
                    int i = nSection + 1;
                    for (; i < lines.Count && !lines[i].Trim().StartsWith("["); i++)
                    {
                        if (IsKey(lines[i], strKey))
                        {
                            lines[i] = strKey + "=" + strValue;
                            break;
                        }
                    }
                    if (i == lines.Count || lines[i].Trim().StartsWith("["))
                        lines.Insert(i, strKey + "=" + strValue);
                }
                File.WriteAllLines(m_strPath, lines);
            }
        }
    }

    // The console's feature flags, read from the INI file's [Console] section ("1" is on).
    public static class INI_VALUE
    {
        public static bool USE_VMD_INSTANTVIEWER { get { return Flag("UseVmdInstantViewer"); } }
        public static bool SETUP_INSTANTVIEWER_SIZE { get { return Flag("SetupInstantViewerSize"); } }
        public static bool SCHEDULE_REPORT { get { return Flag("ScheduleReport"); } }
        public static bool CONSOLE_USEGOPGUI { get { return Flag("UseGopGui"); } }

        private static bool Flag(string strKey) { return UI_INI_CONFIG.GetInitValue("Console", strKey) == "1"; }
    }

    public static class CommUtil
    {
        public const string REG_ROOT = "Software\\VideoClient";

        public static MODEL_TYPE GetModelType()
        {
            MODEL_TYPE type;
            return Enum.TryParse(UI_INI_CONFIG.GetInitValue("Console", "Model"), out type) ? type : MODEL_TYPE.NONE;
        }

        // strName is "Key\\Value" below the console's registry root.
        public static bool GetRegValue(string strName, ref string strValue)
        {
            int nSplit = strName.LastIndexOf('\\');
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(REG_ROOT + "\\" + strName.Substring(0, nSplit)))
            {
                object value = key == null ? null : key.GetValue(strName.Substring(nSplit + 1));
                if (value == null)
                    return false;
                strValue = value.ToString();
                return true;
            }
        }

        public static void SetRegValue(string strName, string strValue)
        {
            int nSplit = strName.LastIndexOf('\\');
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(REG_ROOT + "\\" + strName.Substring(0, nSplit)))
                key.SetValue(strName.Substring(nSplit + 1), strValue);
        }

        public static DateTime ConvertTimeTToDateTime(long nTime, DateTimeKind kind)
        {
            DateTime utc = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(nTime);
            return kind == DateTimeKind.Local ? utc.ToLocalTime() : utc;
        }

        public static bool ParseStrings(string strText, char cSeparator, ref List<string> lstToken)
        {
            if (string.IsNullOrEmpty(strText) || strText.IndexOf(cSeparator) < 0)
                return false;
            lstToken.AddRange(strText.Split(cSeparator));
            return true;
        }

        // A time in the system info's date and time format.
        public static string GetDateTimeString(DateTime time)
        {
            SystemInfo info = DataCenter.GetInstance().SysInfo;
            DATE_FORMAT_TYPE date = info == null ? DATE_FORMAT_TYPE.DATE_YMD : info.m_nDateFormat;
            TIME_FORMAT_TYPE hour = info == null ? TIME_FORMAT_TYPE.TIME_24HR : info.m_nTimeFormat;
            string strDate = date == DATE_FORMAT_TYPE.DATE_MDY ? "MM/dd/yyyy" : date == DATE_FORMAT_TYPE.DATE_DMY ? "dd/MM/yyyy" : "yyyy-MM-dd";
            string strTime = hour == TIME_FORMAT_TYPE.TIME_12HR ? "hh:mm:ss tt" : "HH:mm:ss";
            return time.ToString(strDate + " " + strTime, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    // The texts of the current language, from the string tables beside the program (lang/<language>.txt, ID=text).
    public class Language
    {
        private static Language m_Instance = new Language();
        private Dictionary<LANGUAGE_TYPE, Dictionary<string, string>> m_dicTable = new Dictionary<LANGUAGE_TYPE, Dictionary<string, string>>();

        public static Language GetInstance() { return m_Instance; }

        public string GetText(string strId)
        {
            SystemInfo info = DataCenter.GetInstance().SysInfo;
            LANGUAGE_TYPE type = info == null ? LANGUAGE_TYPE.LT_ENGLISH : info.m_nLanguage;
            lock (m_dicTable)
            {
                if (!m_dicTable.ContainsKey(type))
                {
                    Dictionary<string, string> table = new Dictionary<string, string>();
                    string strFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lang", (type == LANGUAGE_TYPE.LT_KOREAN ? "Korean" : "English") + ".txt");
                    if (File.Exists(strFile))
                    {
                        foreach (string line in File.ReadAllLines(strFile))
                        {
                            int nSplit = line.IndexOf('=');
                            if (nSplit > 0)
                                table[line.Substring(0, nSplit).Trim()] = line.Substring(nSplit + 1).Trim();
                        }
                    }
                    m_dicTable[type] = table;
                }
                string strText;
                return m_dicTable[type].TryGetValue(strId, out strText) ? strText : strId;
            }
        }
    }

    public static class Win32API
    {
        [Flags]
        public enum PlaySoundFlags { SND_SYNC = 0, SND_ASYNC = 1, SND_LOOP = 8 }

        private static SoundPlayer m_Player;
        public static string m_strPlayingFile; // the sound playing now, null when stopped
        public static bool m_bLoop;

        public static bool MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint)
        {
            System.Windows.Forms.Control control = System.Windows.Forms.Control.FromHandle(hWnd);
            if (control == null)
                return false;
            control.SetBounds(X, Y, nWidth, nHeight);
            return true;
        }

        // null stops what is playing; otherwise the WAV file plays once or, with SND_LOOP, repeats.
        public static bool PlaySound(string strSound, IntPtr hModule, PlaySoundFlags flags)
        {
            // Unlike the Win32 MoveWindow, which moves any window by handle, this stub moves only
            // windows that are .NET controls of this process, returns false for any other handle,
            // and ignores bRepaint.
            lock (typeof(Win32API))
            {
                if (m_Player != null)
                {
                    m_Player.Stop();
                    m_Player.Dispose();
                    m_Player = null;
                }
                m_strPlayingFile = strSound;
                m_bLoop = (flags & PlaySoundFlags.SND_LOOP) != 0;
                if (strSound == null)
                    return true;
                try
                {
                    m_Player = new SoundPlayer(strSound);
                    if (m_bLoop)
                        m_Player.PlayLooping();
                    else if ((flags & PlaySoundFlags.SND_ASYNC) != 0)
                        m_Player.Play();
                    else
                        m_Player.PlaySync();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("[Win32API] PlaySound: " + ex.Message);
                }
                return true;
            }
        }

        public static bool GetDiskFreeSpaceEx(string strPath, out ulong freeBytesAvailable, out ulong totalBytes, out ulong totalFreeBytes)
        {
            string strFull = Path.GetFullPath(strPath);
            DriveInfo drive = null;
            foreach (DriveInfo d in DriveInfo.GetDrives())
            {
                if (d.IsReady && strFull.StartsWith(d.RootDirectory.FullName) && (drive == null || d.RootDirectory.FullName.Length > drive.RootDirectory.FullName.Length))
                    drive = d;
            }
            freeBytesAvailable = drive == null ? 0 : (ulong)drive.AvailableFreeSpace;
            totalBytes = drive == null ? 0 : (ulong)drive.TotalSize;
            totalFreeBytes = drive == null ? 0 : (ulong)drive.TotalFreeSpace;
            return drive != null;
        }
    }
}

namespace LogLib
{
    public enum UI_LOG_TYPE : uint { UI_LOG_ERROR = 1, UI_LOG_DIAGNOSTIC = 2 }
    public enum EventAction : uint { EVTACT = 0x100 }

    public static class LogManager
    {
        public static void OutputDebugString(uint nType, object sender, string strMessage)
        {
            Trace.WriteLine(string.Format("[{0}] {1}", sender == null ? "" : sender.GetType().Name, strMessage));
        }
    }
}
