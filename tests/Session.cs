using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CommonLib.Channels;
using DllInstantMan;
using Example;
using SiteStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // One UI thread with a message loop for all tests, as the client shell has.
    public static class Ui
    {
        private static Form s_Main;

        static Ui()
        {
            ManualResetEvent ready = new ManualResetEvent(false);
            Form main = null;
            Thread thread = new Thread(() =>
            {
                main = new Form { ShowInTaskbar = false };
                IntPtr handle = main.Handle;
                Cursor.Position = new Point(Screen.PrimaryScreen.Bounds.Right - 1, Screen.PrimaryScreen.Bounds.Bottom - 1); // off the viewers
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne();
            s_Main = main;
        }

        public static T Run<T>(Func<T> f) { return (T)s_Main.Invoke(f); }
        public static void Run(Action a) { s_Main.Invoke(a); }
    }

    // The example's shell, InstantMan and the site stand-in with the sample site, joined as the example joins them.
    public class Session : IDisposable
    {
        public SiteManager Site = new SiteManager();
        public ClientShell Shell;
        public InstantMan Man;

        public Session(string strLogin = "login admin 1234 backup", string strSite = "site.xml")
        {
            Site.Load(strSite);
            Shell = Ui.Run(() => { ClientShell shell = new ClientShell(Site, null); shell.Show(); return shell; });
            Man = Shell.m_InstantMan;
            Assert.True(WaitFor(() => Site.Count("event CMS_EVENT_SHOW_VIEWER") > 0));
            if (strLogin != null)
                Login(strLogin);
        }

        public void Line(string strLine) { Site.RunLine(strLine); }

        // Logs in and waits until the manager has taken the system info (its texts are set).
        public void Login(string strLogin)
        {
            Line(strLogin);
            Assert.True(WaitFor(() => Ui.Run(() => Man.InstantLanguage.strTitle != "")));
        }

        public static bool WaitFor(Func<bool> condition, int nMilliseconds = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(nMilliseconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                Thread.Sleep(50);
            }
            return true;
        }

        public List<InstantViewer> Viewers { get { return Ui.Run(() => Application.OpenForms.OfType<InstantViewer>().Where(v => v.Visible).OrderBy(v => v.Order).ToList()); } }

        // Waits until n viewers are open and the manager has settled.
        public List<InstantViewer> WaitViewers(int n)
        {
            Assert.True(WaitFor(() => Viewers.Count == n), "expected " + n + " viewers, have " + Viewers.Count);
            Thread.Sleep(300);
            return Viewers;
        }

        public static Guid Uid(string strName) { return SiteManager.Uid(strName); }

        // Logs out first, so that an event still queued opens no viewer after the shell has gone.
        public void Dispose()
        {
            Line("logout");
            WaitFor(() => Man.m_nStatus == CommonLib.SERVICE_STATUS.SRV_STATUS_STOP);
            Ui.Run(() =>
            {
                foreach (Form form in Application.OpenForms.OfType<InstantViewer>().ToList())
                    form.Close();
                Shell.Close();
            });
        }
    }
}
