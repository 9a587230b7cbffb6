// Stand-ins for the maker's control libraries (CommonLib.Control, CommonCustomControlLib,
// CommonMessageForms, CommonModuleLib): request data objects, the event log tag, the message form,
// and the video tile control, a renderer stand-in that cannot decode video and paints what its tile shows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using CommonLib;
using CommonLib.Channels;
using CommonLib.IManager;

namespace CommonLib.Control
{
    public enum LogQueryType { LOG_SEARCH = 0, MONTHLY_REPORT = 2 }

    public class SearchAuthority
    {
        public Guid Uuid; // the device
        public STREAM_TYPE m_nStreamType;
    }

    public class PtzAuthority
    {
        public Guid Uuid; // the camera
    }

    public class PtzCtrl
    {
        public Guid Uuid; // the camera
    }

    public class ShowViewer
    {
        public bool m_bShow;
    }

    public class MediaReq
    {
        public Guid Uuid; // the camera
        public uint m_nScreenID;
        public bool m_bPlayBack;
        public SYSTEM_TIME m_PlayTime;
        public string m_strPassword = "";
    }

    public class LogQuery
    {
        public bool m_bReport;
        public DateTime m_dtStart;
        public DateTime m_dtEnd;
        public List<Guid> m_lstDevUuid = new List<Guid>();
        public string m_xmlBuffer = "";
    }
}

namespace CommonCustomControlLib
{
    public enum LAYOUT_PATTERN { VSPT_SINGLE }
}

namespace CommonCustomControlLib.CustomControls
{
    public static class SortFiles
    {
        // Orders file paths oldest first.
        public class CompareFileByDate : IComparer
        {
            public int Compare(object x, object y)
            {
                return File.GetLastWriteTime((string)x).CompareTo(File.GetLastWriteTime((string)y));
            }
        }
    }
}

namespace CommonCustomControlLib.CustomControls.Search
{
    // A calendar search: the request names the camera and month, the answer lists the recorded days.
    public class SearchCalendar
    {
        public Guid Uuid;
        public int m_nYear;
        public int m_nMonth;
        public List<int> m_lstDay = new List<int>();
    }
}

namespace CommonCustomControlLib.CustomControls.Event
{
    public class EventLogTagObj
    {
        public Guid m_nUID;
        public Guid m_nDevUID;
        public long LogUid;
        public uint m_nType;
        public string m_strStatus = "";
        public string Status { get { return m_strStatus; } set { m_strStatus = value; } }
        public string m_strConFirmDescription = "";
        public string Keyword = "";
        public string User = "";
        public ulong m_DeviceTick;
        public ulong PlayTimeTick;
        public object m_evtExternalObj;
        public DateTime DtConfirmTime;
        public DateTime DtOccurrencePCTime;
        public DateTime DtOccurrenceDeviceTime;
        public SYSTEM_TIME DeviceTime;
        public Rectangle MonitorRect;
        public Log CurrentLog = new Log();

        public EventLogTagObj Copy() { return (EventLogTagObj)MemberwiseClone(); }
    }
}

namespace CommonCustomControlLib.CustomControls.Tile
{
    public class TileStatus
    {
        public bool m_bMediaOpen;
        public Guid m_CamUuid;
        public bool m_bPlayBack;
        public string m_strMessage = "";
    }

    // Stand-in for the video tile renderer: it sends its tile's media requests, keeps the tile status
    // from the answers and paints the camera name, LIVE or the advancing playback time, the OSD clock
    // and the preset applied. It decodes no video.
    public class XScreen : UserControl
    {
        public string strUserPassword = "";
        public int m_nViewCameraNameOfDevice;
        private uint m_nScreenID;
        private DeleRequest m_DelRequest;
        private TileStatus m_Status = new TileStatus();
        private SYSTEM_TIME m_PlayTime;
        private DateTime m_dtOpen;
        private string m_strPreset = "";
        private Timer m_Timer = new Timer();

        public XScreen()
        {
            DoubleBuffered = true;
            BackColor = Color.Black;
            m_Timer.Interval = 1000;
            m_Timer.Tick += (s, e) => Invalidate();
            m_Timer.Start();
        }

        public void SetRequest(uint nScreenID, DeleRequest DelRequest)
        {
            m_nScreenID = nScreenID;
            m_DelRequest = DelRequest;
        }

        public TileStatus GetSelectedTileStatus() { return m_Status; }

        public void OpenMedia(Guid CamUuid, bool bPlayBack, SYSTEM_TIME PlayTime)
        {
            m_Status = new TileStatus { m_CamUuid = CamUuid, m_bPlayBack = bPlayBack, m_strMessage = "Connecting" };
            m_PlayTime = PlayTime;
            SendMedia(REQ_TYPE.CMS_REQ_MEDIA_OPEN);
            Invalidate();
        }

        public void CloseMedia()
        {
            if (m_Status.m_CamUuid != Guid.Empty)
                SendMedia(REQ_TYPE.CMS_REQ_MEDIA_CLOSE);
            m_Status = new TileStatus();
            m_strPreset = "";
            Invalidate();
        }

        public void ShowMessage(string strMessage)
        {
            m_Status.m_strMessage = strMessage;
            Invalidate();
        }

        public void SetPreset(string strPreset)
        {
            m_strPreset = strPreset;
            Invalidate();
        }

        private void SendMedia(REQ_TYPE nCommand)
        {
            if (m_DelRequest == null)
                return;
            RequestObj req = new RequestObj(nCommand);
            req.m_nNodeUuid = m_Status.m_CamUuid;
            req.m_nParam = (int)m_nScreenID;
            req.m_lstData.Add(new CommonLib.Control.MediaReq { Uuid = m_Status.m_CamUuid, m_nScreenID = m_nScreenID, m_bPlayBack = m_Status.m_bPlayBack, m_PlayTime = m_PlayTime, m_strPassword = strUserPassword });
            m_DelRequest(ref req);
        }

        public void OnResponse(RequestObj ResObj)
        {
            CommonLib.Control.MediaReq media = ResObj.m_lstData.Count > 0 ? ResObj.m_lstData[0] as CommonLib.Control.MediaReq : null;
            if (ResObj.m_nCommand != REQ_TYPE.CMS_REQ_MEDIA_OPEN || media == null || media.m_nScreenID != m_nScreenID || media.Uuid != m_Status.m_CamUuid)
                return;
            m_Status.m_bMediaOpen = ResObj.m_nResCode == RES_CODE.RES_SUCCESS;
            m_Status.m_strMessage = m_Status.m_bMediaOpen ? "" : "Media open failed";
            m_dtOpen = DateTime.Now;
            Invalidate();
        }

        // Display settings are read again on paint; a media close or device status for the tile's camera changes it.
        public void OnEvent(EventObj EvtObj)
        {
            if (EvtObj.m_Uuid == m_Status.m_CamUuid && m_Status.m_CamUuid != Guid.Empty)
            {
                if (EvtObj.m_nCommand == EVENT_TYPE.CMS_EVENT_MEDIA_CLOSE)
                {
                    m_Status.m_bMediaOpen = false;
                    m_Status.m_strMessage = "Media closed";
                }
                else if (EvtObj.m_nCommand == EVENT_TYPE.CMS_EVENT_DEVICE_STATUS)
                    m_Status.m_strMessage = EvtObj.m_nParam == 0 ? "Disconnected" : "";
            }
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            DataCenter dc = DataCenter.GetInstance();
            List<string> lines = new List<string>();
            BaseUnit cam = dc.GetChannel(m_Status.m_CamUuid);
            if (cam != null)
                lines.Add(m_nViewCameraNameOfDevice == 0 ? cam.Name : cam.Name2);
            if (m_Status.m_bMediaOpen)
                lines.Add(m_Status.m_bPlayBack ? "PLAYBACK " + CommUtil.GetDateTimeString(m_PlayTime.ToDateTime() + (DateTime.Now - m_dtOpen)) : "LIVE");
            if (m_Status.m_strMessage != "")
                lines.Add(m_Status.m_strMessage);
            if (m_strPreset != "")
                lines.Add(m_strPreset);
            if (dc.SysInfo != null && dc.SysInfo.m_nDisplayOSD != DISPLAY_OSD_TYPE.OSD_TYPE_NONE)
                lines.Add(CommUtil.GetDateTimeString(DateTime.Now));
            e.Graphics.DrawString(string.Join("\n", lines), Font, Brushes.White, 6, 6);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                m_Timer.Dispose();
            base.Dispose(disposing);
        }
    }
}

namespace CommonMessageForms
{
    public enum MSG_IMAGE_TYPE { MSG_INFO }

    public delegate void DeleCloseForm();

    // A message box form: a title, an icon, the message and one OK button.
    public class OneBtnForm : Form
    {
        public DeleCloseForm DeleCloseForm;
        private Label m_lbMessage = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft };

        public string MessageText { get { return m_lbMessage.Text; } set { m_lbMessage.Text = value; } }

        public OneBtnForm(string strTitle, MSG_IMAGE_TYPE nImageType, Screen screen)
        {
            Text = strTitle;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.Manual;
            Size = new Size(360, 170);
            Location = new Point(screen.Bounds.X + (screen.Bounds.Width - Width) / 2, screen.Bounds.Y + (screen.Bounds.Height - Height) / 2);
            PictureBox icon = new PictureBox { Dock = DockStyle.Left, Width = 48, SizeMode = PictureBoxSizeMode.CenterImage };
            icon.Image = SystemIcons.Information.ToBitmap();
            Button btnOk = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            btnOk.Click += (s, e) => Close();
            Controls.Add(m_lbMessage);
            Controls.Add(icon);
            Controls.Add(btnOk);
            AcceptButton = btnOk;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            if (DeleCloseForm != null)
                DeleCloseForm();
        }
    }
}

namespace CommonModuleLib
{
    // The PTZ control panel; the manager only declares a field of it.
    public class PTZPanel : UserControl
    {
    }
}
