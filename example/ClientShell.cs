// The start: a short client shell that loads the site stand-in, creates the instant manager,
// connects the two both ways, starts the manager and runs the event script.
using System;
using System.Drawing;
using System.Windows.Forms;
using CommonLib;
using CommonLib.Control;
using CommonLib.IManager;
using DllInstantMan;
using SiteStandIn;

namespace Example
{
    public class ClientShell : Form
    {
        public InstantMan m_InstantMan;
        public SiteManager m_Site;
        private string m_strScript;

        public ClientShell(SiteManager site, string strScript)
        {
            m_Site = site;
            m_strScript = strScript;
            Text = "Client shell";
            Size = new Size(320, 100);
            m_InstantMan = new InstantMan();
            site.AcceptInput(m_InstantMan.GetInput(MAN_TYPE.MNG_SITE));
            m_InstantMan.AcceptInput(site.m_Input);
            m_InstantMan.StartService();
            // A logout stops the service: it is started again before each login, after the events queued before it.
            site.LoginComing += () => m_InstantMan.PushMessage(new Action(() => m_InstantMan.StartService()));
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            EventObj evt = new EventObj(EVENT_TYPE.CMS_EVENT_SHOW_VIEWER);
            evt.m_lstData.Add(new ShowViewer { m_bShow = true });
            m_Site.SendEvent(evt);
            if (m_strScript != null)
                m_Site.RunScript(m_strScript);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            m_InstantMan.Release();
            base.OnFormClosed(e);
        }

        [STAThread]
        public static void Main(string[] args)
        {
            SiteManager site = new SiteManager();
            site.Load(args[0]);
            Application.Run(new ClientShell(site, args.Length > 1 ? args[1] : null));
        }
    }
}
