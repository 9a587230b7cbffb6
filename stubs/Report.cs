// Stand-ins for the maker's report libraries (ReportLib, CommonLib.Exporter): the report form that
// lays out the monthly event counts and saves them as HTML, RTF and PDF, and the scheduled report
// manager that keeps the monthly report's switch and history in the registry.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using CommonLib;
using CommonLib.Channels;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace CommonLib.Exporter
{
    public enum SCHEDULE_REPORT_INTERVAL { DAILY, WEEKLY, MONTHLY }

    public class ScheduledReportMan
    {
        public const string REG_TIMER = "Report\\MonthlyReport";   // "1" turns the monthly report on
        public const string REG_HISTORY = "Report\\MonthlyHistory"; // months reported, "yyyy-MM;..."

        public string GetTimerRegValue()
        {
            string strValue = "";
            CommUtil.GetRegValue(REG_TIMER, ref strValue);
            return strValue;
        }

        public bool IsPrevReportGenerated(SCHEDULE_REPORT_INTERVAL interval, DateTime now)
        {
            string strHistory = "";
            CommUtil.GetRegValue(REG_HISTORY, ref strHistory);
            return strHistory.Contains(now.AddMonths(-1).ToString("yyyy-MM"));
        }

        // The previous month's query when its report is due; bCheckHistory false when the caller has checked.
        public CommonLib.Control.LogQuery ScheduleMonthlyReport(bool bCheckHistory)
        {
            DateTime now = DateTime.Now;
            if (bCheckHistory && IsPrevReportGenerated(SCHEDULE_REPORT_INTERVAL.MONTHLY, now))
                return null;
            CommonLib.Control.LogQuery query = new CommonLib.Control.LogQuery();
            query.m_bReport = true;
            query.m_dtEnd = new DateTime(now.Year, now.Month, 1);
            query.m_dtStart = query.m_dtEnd.AddMonths(-1);
            foreach (BaseUnit unit in DataCenter.GetInstance().GetChannels())
            {
                if (unit is Recorder)
                    query.m_lstDevUuid.Add(unit.Uuid);
            }
            return query;
        }

        public void SaveScheduledReportGenHistory(DateTime reportDate, SCHEDULE_REPORT_INTERVAL interval)
        {
            string strHistory = "";
            CommUtil.GetRegValue(REG_HISTORY, ref strHistory);
            CommUtil.SetRegValue(REG_HISTORY, strHistory + reportDate.ToString("yyyy-MM") + ";");
        }
    }
}

namespace ReportLib
{
    // The report of one month's event counts: <Report year month><Event type name count/></Report>.
    public class ReportForm
    {
        private XmlDocument m_Data;
        private string m_strTitle = "";
        private List<string[]> m_lstColumn = new List<string[]>(); // attribute, header
        private List<string[]> m_lstRow = new List<string[]>();
        private bool m_bRtf;

        public ReportForm(ref XmlDocument Data, bool bScheduled)
        {
            m_Data = Data;
        }

        public bool IsTotalCountZero(XmlDocument Data)
        {
            foreach (XmlElement evt in Data.GetElementsByTagName("Event"))
            {
                if (Convert.ToInt32(evt.GetAttribute("count")) != 0)
                    return false;
            }
            return true;
        }

        // The definition: <ReportDefinition title><Column field header/></ReportDefinition>, beside the program.
        public void DataBind(string strDefinition)
        {
            XmlDocument def = new XmlDocument();
            def.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, strDefinition));
            m_strTitle = def.DocumentElement.GetAttribute("title");
            m_lstColumn.Clear();
            foreach (XmlElement col in def.GetElementsByTagName("Column"))
                m_lstColumn.Add(new[] { col.GetAttribute("field"), col.GetAttribute("header") });
        }

        public void EnableRTFExtension() { m_bRtf = true; }

        public void RefreshReport()
        {
            m_lstRow.Clear();
            XmlElement root = m_Data.DocumentElement;
            m_strTitle = string.Format("{0} {1}-{2}", m_strTitle, root.GetAttribute("year"), root.GetAttribute("month").PadLeft(2, '0'));
            foreach (XmlElement evt in m_Data.GetElementsByTagName("Event"))
                m_lstRow.Add(m_lstColumn.ConvertAll(c => evt.GetAttribute(c[0])).ToArray());
        }

        public void SaveReportAsHTML(string strPath)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("<html><head><meta charset=\"utf-8\"><title>{0}</title></head><body><h1>{0}</h1><table border=\"1\">\n<tr>", Escape(m_strTitle));
            m_lstColumn.ForEach(c => sb.AppendFormat("<th>{0}</th>", Escape(c[1])));
            sb.Append("</tr>\n");
            foreach (string[] row in m_lstRow)
                sb.Append("<tr>" + string.Concat(Array.ConvertAll(row, v => "<td>" + Escape(v) + "</td>")) + "</tr>\n");
            sb.Append("</table></body></html>\n");
            Write(strPath, sb.ToString());
        }

        // Writes the .rtf beside the .rtf.html.
        public void ConvertHTMLtoRTF(string strHtmlPath)
        {
            if (!m_bRtf)
                return;
            WriteRtf(strHtmlPath.Substring(0, strHtmlPath.Length - 5), m_strTitle, Table().ConvertAll(r => string.Join("\t", r)));
        }

        public void SaveReportAsPDF(string strPath)
        {
            SetFontResolver();
            PdfDocument doc = new PdfDocument();
            PdfPage page = doc.AddPage();
            using (XGraphics gfx = XGraphics.FromPdfPage(page))
            {
                XFont title = new XFont("DejaVu Sans", 16);
                XFont font = new XFont("DejaVu Sans", 11);
                gfx.DrawString(m_strTitle, title, XBrushes.Black, new XPoint(40, 60));
                double y = 100;
                foreach (string[] line in Table())
                {
                    for (int i = 0; i < line.Length; i++)
                        gfx.DrawString(line[i], font, XBrushes.Black, new XPoint(40 + i * 160, y));
                    y += 20;
                }
            }
            doc.Save(CreateFolder(strPath));
        }

        public void SaveReportWithNoData(string strYear, string strMonth, string strPath)
        {
            WriteRtf(strPath, string.Format("{0}-{1}", strYear, strMonth.PadLeft(2, '0')), new List<string> { "No event data." });
        }

        private static void WriteRtf(string strPath, string strTitle, List<string> lines)
        {
            StringBuilder sb = new StringBuilder("{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0 Arial;}}\n\\b " + RtfEscape(strTitle) + "\\b0\\par\n");
            lines.ForEach(l => sb.Append(RtfEscape(l).Replace("\t", "\\tab ") + "\\par\n"));
            Write(strPath, sb.Append("}\n").ToString());
        }

        // The column headers, then the rows.
        private List<string[]> Table()
        {
            List<string[]> table = new List<string[]> { m_lstColumn.ConvertAll(c => c[1]).ToArray() };
            table.AddRange(m_lstRow);
            return table;
        }

        private static string CreateFolder(string strPath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(strPath)));
            return strPath;
        }

        private static void Write(string strPath, string strText)
        {
            File.WriteAllText(CreateFolder(strPath), strText);
        }

        private static string Escape(string s) { return System.Security.SecurityElement.Escape(s); }

        private static string RtfEscape(string s)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in s)
                sb.Append(c == '\\' || c == '{' || c == '}' ? "\\" + c : c > 127 ? "\\u" + (int)c + "?" : c.ToString());
            return sb.ToString();
        }

        private static void SetFontResolver()
        {
            if (GlobalFontSettings.FontResolver == null)
                GlobalFontSettings.FontResolver = new DejaVuFontResolver();
        }

        // PDFsharp finds no system fonts under Mono: every face is the machine's DejaVu Sans.
        private class DejaVuFontResolver : IFontResolver
        {
            public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic) { return new FontResolverInfo("DejaVuSans"); }
            public byte[] GetFont(string faceName) { return File.ReadAllBytes("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf"); }
        }
    }
}
