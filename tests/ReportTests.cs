/*
 * Drives the monthly report through a Session from end to end. Reset clears the install folder and
 * the report registry values. A timer line or a login then makes the manager build last month's
 * report. The tests wait for the files under Report\ and for the month to appear in the history
 * value. One test checks that a report is requested only once per month; the other checks the
 * login catch-up and the text written for a month without events.
 */
using System;
using System.IO;
using CommonLib;
using Xunit;

namespace Tests
{
    // The scheduled monthly report, saved under <install path>\Report\ with its history.
    public class ReportTests
    {
        static readonly string s_strInstall = Path.Combine(Path.GetTempPath(), "instant-install");
        static readonly DateTime s_Prev = DateTime.Now.AddMonths(-1);
        /// <summary>
        /// The month is not zero-padded: for March 2026 the base is MonthlyReport_20263, and the
        /// tests add .pdf, .rtf and .rtf.html to it.
        /// </summary>
        static readonly string s_strBase = Path.Combine(s_strInstall, "Report", string.Format("MonthlyReport_{0}{1}", s_Prev.Year, s_Prev.Month));

        /// <summary>
        /// Deleting the install folder first means any file found later was written during the
        /// test; the empty history means no month counts as done yet.
        /// </summary>
        static void Reset()
        {
            if (Directory.Exists(s_strInstall))
                Directory.Delete(s_strInstall, true);
            CommUtil.SetRegValue("Console\\Path", s_strInstall);
            CommUtil.SetRegValue("Report\\MonthlyReport", "1");
            CommUtil.SetRegValue("Report\\MonthlyHistory", "");
        }

        static string History() { string strValue = ""; CommUtil.GetRegValue("Report\\MonthlyHistory", ref strValue); return strValue; }

        [Fact]
        public void TimerRequestsTheDueReportOnce()
        {
            Reset();
            UI_INI_CONFIG.SetIniValue("Console", "ScheduleReport", "0"); // no catch-up at login
            try
            {
                using (Session s = new Session())
                {
                    s.Line("timer 1");
                    Assert.True(Session.WaitFor(() => File.Exists(s_strBase + ".pdf"), 15000));
                    Assert.Contains("<td>Motion</td><td>2</td>", File.ReadAllText(s_strBase + ".rtf.html"));
                    Assert.Contains("Motion\\tab 2\\par", File.ReadAllText(s_strBase + ".rtf"));
                    Assert.True(Session.WaitFor(() => History().Contains(s_Prev.ToString("yyyy-MM"))));
                    // Now that the month is in the history, this extra tick must not ask the site
                    // again; the half-second wait gives a second request time to be counted.
                    Ui.Run(() => s.Man.ScheduleMonthlyReport(null, EventArgs.Empty)); // the next tick
                    s.Line("timer 0");
                    System.Threading.Thread.Sleep(500);
                    Assert.Equal(1, s.Site.Count("request CMS_REQ_MAKE_REPORT_XML"));
                }
            }
            finally
            {
                // Restored in finally so the login catch-up test finds it set to 1 even when an
                // assert above fails.
                UI_INI_CONFIG.SetIniValue("Console", "ScheduleReport", "1");
            }
        }

        [Fact]
        public void LoginCatchesUpAMissedReportAndAnEmptyMonthSaysSo()
        {
            Reset();
            using (Session s = new Session())
            {
                Assert.True(Session.WaitFor(() => File.Exists(s_strBase + ".pdf")));
                s.Line("timer 0");
            }
            Reset();
            string strSite = Path.Combine(Path.GetTempPath(), "instant-site-nologs.xml");
            // Removes every tag starting with <Log from a copy of the sample site, so the month
            // has no events to report.
            File.WriteAllText(strSite, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText("site.xml"), "<Log [^>]*>", ""));
            using (Session s = new Session(strSite: strSite))
            {
                Assert.True(Session.WaitFor(() => File.Exists(s_strBase + ".rtf")));
                Assert.Contains("No event data.", File.ReadAllText(s_strBase + ".rtf"));
                // An empty month gets the RTF with its note but no PDF.
                Assert.False(File.Exists(s_strBase + ".pdf"));
                Assert.True(Session.WaitFor(() => History().Contains(s_Prev.ToString("yyyy-MM"))));
                s.Line("timer 0");
            }
        }
    }
}
