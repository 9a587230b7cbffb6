/*
 * A top-most popup form that shows one event's details above a video tile for a camera linked to
 * that event, and can switch the tile to playback. All state comes from the current
 * InstantViewerPopupInfo, which feeds the info text, the presets, the playback target and the data
 * sent on close. Before any playback answer arrives, SetRequest must be called, because
 * Request_SearchCalendar invokes the stored delegate without a check. Playback runs in three
 * steps. Request_Authority arms a wait flag, a matching policy answer in OnResponse sends a
 * calendar request, and a calendar answer for this screen opens playback only if the event's day
 * was recorded. Closing stops the timer and the media, then raises CloseEvent once.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using CommonLib;
using CommonLib.Channels;
using CommonLib.IManager;
using CommonCustomControlLib;
using CommonCustomControlLib.CustomControls.Search;
using CommonCustomControlLib.CustomControls.Tile;

namespace DllInstantMan
{
    /// <summary>
    /// 인스턴트 뷰어: 이벤트 하나의 정보와 연동 카메라의 라이브 또는 플레이백 영상을 보여주는 팝업
    /// </summary>
    public class InstantViewer : Form
    {
        /// <summary>
        /// This lock is static, so it is shared by every viewer. Close notifications from different
        /// viewers therefore run one at a time.
        /// </summary>
        public static object m_CloseLocker = new object();
        /// <summary>
        /// The sender is a CloseInfo, not the form. OnFormClosed clears the event before invoking
        /// it, so it fires at most once per viewer.
        /// </summary>
        public event EventHandler CloseEvent;

        /// <summary>
        /// This class never reads Order except to copy it into CloseInfo.order when the form
        /// closes.
        /// </summary>
        public int Order;
        /// <summary>
        /// Show, Activate and SetEventInformation replace this log. Its m_nType chooses the header
        /// colour in SetEventColorByEventInfo.
        /// </summary>
        public Log CurrentLog = new Log();
        public Guid CurrentEventId;
        /// <summary>
        /// This class never assigns it. OnEvent compares it with the event uuid to filter PTZ
        /// messages.
        /// </summary>
        public Guid CurrentCamId;
        public DateTime StartTime { get; set; }
        /// <summary>
        /// The initial info has a null log, so SetComponentText or UpdateViewCameraNameOfDevice
        /// called before Show leave the info label unchanged.
        /// </summary>
        public InstantViewerPopupInfo m_CurInsPopUpInfo = new InstantViewerPopupInfo();
        /// <summary>
        /// OpenPlayBack sets this to true and InitTimeLineCtrl clears it.
        /// </summary>
        public bool bTimeLineLoad;
        public LAYOUT_PATTERN CurLayoutPattern;
        public bool m_bSelected;
        public XScreen m_InsXScreen = new XScreen();

        private DataCenter m_DataCenter;
        private InstantViewerLanguage m_Language = new InstantViewerLanguage();
        /// <summary>
        /// It is sent as m_nParam of the calendar request and compared on the answer, so calendar
        /// answers meant for other screens are ignored.
        /// </summary>
        private uint m_nScreenID;
        private DeleRequest m_DelRequest;
        /// <summary>
        /// A value of 0 selects BaseUnit.Name; any other value selects Name2.
        /// </summary>
        private int m_nViewCameraNameOfDevice;
        /// <summary>
        /// RestartAutoFormCloseTimer starts nothing until StartAutoFormCloseTimer has set this.
        /// </summary>
        private bool m_bAutoClose;
        /// <summary>
        /// It is true only between a playback-start authority request and its answer. OnResponse
        /// ignores policy answers while it is false.
        /// </summary>
        private bool m_bWaitAuthority;
        /// <summary>
        /// This is a Windows Forms timer, so its Tick, which closes the form, runs on the UI
        /// thread.
        /// </summary>
        private Timer m_AutoCloseTimer = new Timer();
        private Panel m_pnHeader = new Panel();
        private Label m_lbInfo = new Label();
        private ComboBox m_cbKeyword = new ComboBox();
        private Panel m_pnPlayBack = new Panel();
        private Button m_btnGoto = new Button();

        public InstantViewer()
        {
            Size = new Size(430, 570);
            StartPosition = FormStartPosition.Manual;
            TopMost = true;
            ShowInTaskbar = false;
            m_pnHeader.Dock = DockStyle.Top;
            // This thin strip is coloured by event type in SetEventColorByEventInfo.
            m_pnHeader.Height = 8;
            m_lbInfo.Dock = DockStyle.Top;
            m_lbInfo.Height = 170;
            m_lbInfo.Padding = new Padding(6);
            m_cbKeyword.Dock = DockStyle.Top;
            m_cbKeyword.DropDownStyle = ComboBoxStyle.DropDownList;
            m_InsXScreen.Dock = DockStyle.Fill;
            m_pnPlayBack.Dock = DockStyle.Bottom;
            m_pnPlayBack.Height = 32;
            m_pnPlayBack.Visible = false;
            m_btnGoto.Dock = DockStyle.Left;
            m_btnGoto.Width = 140;
            // The button opens playback directly, without going through the authority and calendar
            // steps.
            m_btnGoto.Click += (s, e) => OpenPlayBack();
            m_pnPlayBack.Controls.Add(m_btnGoto);
            // Docking is laid out from the last added control backwards. The header, added last,
            // therefore sits at the very top, above the label and the keyword list, while the
            // screen fills what the bottom bar leaves.
            Controls.Add(m_InsXScreen);
            Controls.Add(m_pnPlayBack);
            Controls.Add(m_cbKeyword);
            Controls.Add(m_lbInfo);
            Controls.Add(m_pnHeader);
            m_AutoCloseTimer.Tick += (s, e) => Close();
            // This runs after every control is added, so it wires the whole tree. Controls added
            // later are not tracked.
            TrackMouse(this);
        }

        // 마우스가 뷰어 위에 있는 동안 m_bSelected 가 true
        private void TrackMouse(Control control)
        {
            control.MouseEnter += (s, e) => m_bSelected = true;
            // Moving from the form into a child raises MouseLeave on the parent, so the cursor is
            // checked again instead of clearing the flag. For example, going from the label into
            // the tile keeps m_bSelected true because the cursor is still inside ClientRectangle.
            control.MouseLeave += (s, e) => m_bSelected = ClientRectangle.Contains(PointToClient(Cursor.Position));
            foreach (Control child in control.Controls)
                TrackMouse(child);
        }

        public void SetDataCenter(DataCenter dataCenter)
        {
            m_DataCenter = dataCenter;
            // dataCenter is used without a null check. When SysInfo is null, the name mode keeps
            // its current value.
            if (m_DataCenter.SysInfo != null)
                UpdateViewCameraNameOfDevice(m_DataCenter.SysInfo.m_bViewCamName2 ? 1 : 0);
        }

        public void SetComponentText(InstantViewerLanguage language)
        {
            m_Language = language;
            Text = language.strTitle;
            m_btnGoto.Text = language.strbtnGoto;
            // The list is cleared first, so calling this again with another language does not
            // duplicate keywords.
            m_cbKeyword.Items.Clear();
            m_cbKeyword.Items.AddRange(language.KeyWordList.ToArray());
            // This redraws the info label in the new language.
            SetEventInformation(m_CurInsPopUpInfo);
        }

        public void SetRequest(uint nScreenID, DeleRequest DelRequest)
        {
            m_nScreenID = nScreenID;
            m_DelRequest = DelRequest;
            // The tile gets the same screen id and delegate, so its media requests and the
            // viewer's own requests carry one id.
            m_InsXScreen.SetRequest(nScreenID, DelRequest);
        }

        public void Show(InstantViewerPopupInfo info, bool bActivate)
        {
            // The info is stored before showing because SetIMVPreset and SetFishEyePreset read it.
            // Show does not fill the info label or open media; SetEventInformation and Start do
            // that.
            m_CurInsPopUpInfo = info;
            CurrentLog = info.log;
            base.Show();
            if (bActivate)
                base.Activate();
            SetIMVPreset();
            SetFishEyePreset();
        }

        public void Activate(InstantViewerPopupInfo info, bool bActivate)
        {
            m_CurInsPopUpInfo = info;
            CurrentLog = info.log;
            // Restoring from minimized first makes BringToFront take visible effect. Unlike Show,
            // this applies no presets.
            if (WindowState == FormWindowState.Minimized)
                WindowState = FormWindowState.Normal;
            BringToFront();
            if (bActivate)
                base.Activate();
        }

        // 0 이면 기본 크기 유지
        public void SetInitSize(Size size)
        {
            // Both sides must be nonzero. For example, (430, 0) leaves the size unchanged.
            if (size.Width != 0 && size.Height != 0)
                Size = size;
        }

        public void UpdateViewCameraNameOfDevice(int nNameOfDevice)
        {
            m_nViewCameraNameOfDevice = nNameOfDevice;
            m_InsXScreen.m_nViewCameraNameOfDevice = nNameOfDevice;
            SetEventInformation(m_CurInsPopUpInfo);
        }

        private string GetName(Guid uid)
        {
            // An unset data center or an unknown uid, including Guid.Empty, gives an empty name.
            BaseUnit unit = m_DataCenter == null ? null : m_DataCenter.GetChannel(uid);
            if (unit == null)
                return "";
            return m_nViewCameraNameOfDevice == 0 ? unit.Name : unit.Name2;
        }

        private string GetEventTypeText(Log log)
        {
            InstantViewerLanguage l = m_Language;
            // Unlisted type codes fall back to the log message, or to the number when the message
            // is empty. For example, type 7000 with no message shows "7000".
            switch (log.m_nType)
            {
                case 1000: return l.strMotion;
                case 1001: return l.strVaMd;
                case 1002: return l.strVaMdZone;
                case 2000: return l.strSensor;
                case 3000: return l.strVideoLoss;
                case 3002: return l.strDeviceDisConnect;
                case 4000: return l.strSystem;
                case 5000: return l.strIvDetect;
                case 5001: return l.strPassing;
                case 5002: return l.strEntering;
                case 5003: return l.strExiting;
                case 5004: return l.strAppearing;
                case 5005: return l.strDisAppearing;
                case 5006: return l.strSceneChange;
                case 5007: return l.strTracking;
                case 5008: return l.strFaceDetect;
                case 5009: return l.strIllegalParking;
                case 5010: return l.strCrowding;
                case 5011: return l.strWrongWay;
                case 6001: return l.strAudioDetection;
                default: return log.m_strLogMsg != "" ? log.m_strLogMsg : log.m_nType.ToString();
            }
        }

        public void SetEventInformation(InstantViewerPopupInfo info)
        {
            Log log = info.log;
            if (log == null)
                return;
            CurrentLog = log;
            // The linked camera is the first entry of ActionCamList. The device is that camera's
            // parent when the camera is known, and log.m_DeviceUuid otherwise.
            Guid camUid = info.ActionCamList.Count != 0 ? info.ActionCamList[0] : Guid.Empty;
            BaseUnit cam = m_DataCenter == null ? null : m_DataCenter.GetChannel(camUid);
            Guid deviceUid = cam != null ? cam.ParentUuid : log.m_DeviceUuid;
            string strStatus = log.m_nStatus == CONFIRM_STATUS.CONFIRM_NEW ? m_Language.strNew : log.m_nStatus == CONFIRM_STATUS.CONFIRM_CONFIRMED ? m_Language.strConfirmed : m_Language.strLog;
            // A SYSTEM_TIME with year 0 counts as unset and shows an empty device time.
            string strDeviceTime = info.EventOccurTime.wYear != 0 ? CommUtil.GetDateTimeString(info.EventOccurTime.ToDateTime()) : "";
            m_lbInfo.Text = string.Join("\n", new[] {
                m_Language.strDevice + " : " + GetName(deviceUid),
                m_Language.strLinkedCam + " : " + GetName(camUid),
                m_Language.strlbEvtType + " : " + GetEventTypeText(log) + " (" + GetName(log.Uuid) + ")",
                m_Language.strlbTime + " : " + CommUtil.GetDateTimeString(log.m_tTime),
                m_Language.strlbDeviceTime + " : " + strDeviceTime,
                m_Language.strlbStatus + " : " + strStatus,
                m_Language.strlbUserName + " : " + log.m_strUser,
                m_Language.strlbDescription + " : " + log.m_strDescription,
                m_Language.strlbConfirm + " : " + log.m_strKeyword });
        }

        public void SetEventColorByEventInfo(Dictionary<uint, Color> EvtTable)
        {
            Color color;
            // A null table or an unlisted type gives the default control colour.
            m_pnHeader.BackColor = EvtTable != null && EvtTable.TryGetValue(CurrentLog.m_nType, out color) ? color : SystemColors.Control;
        }

        public void StartAutoFormCloseTimer()
        {
            m_bAutoClose = true;
            RestartAutoFormCloseTimer();
        }

        // 현재 시스템 설정의 지속 시간(초) 후에 닫힌다. 0 이면 닫지 않는다.
        public void RestartAutoFormCloseTimer()
        {
            m_AutoCloseTimer.Stop();
            // The duration is read again at every restart, so a changed setting takes effect on
            // the next restart. For example, 30 gives a 30000 ms interval. Stopping first means
            // each call restarts the countdown from zero.
            int nDuration = m_DataCenter != null && m_DataCenter.SysInfo != null ? m_DataCenter.SysInfo.m_nInstantDiscardDuration : 0;
            if (!m_bAutoClose || nDuration == 0)
                return;
            m_AutoCloseTimer.Interval = nDuration * 1000;
            m_AutoCloseTimer.Start();
        }

        public void Start(List<Guid> lstCamera)
        {
            // Only the first camera is opened, live, with a default time. An empty list or a
            // Guid.Empty first entry opens nothing.
            if (lstCamera.Count != 0 && lstCamera[0] != Guid.Empty)
                m_InsXScreen.OpenMedia(lstCamera[0], false, new SYSTEM_TIME());
        }

        public void MediaClose()
        {
            m_InsXScreen.CloseMedia();
        }

        public void InitTimeLineCtrl()
        {
            // Clearing the wait flag makes a late authority answer be ignored.
            bTimeLineLoad = false;
            m_bWaitAuthority = false;
        }

        public void EnablePlayBackUI(bool bEnable)
        {
            m_pnPlayBack.Visible = bEnable;
        }

        public int Request_Authority(DeleRequest DelRequest, Guid Device_UID, Guid nCamUID, bool get_authority)
        {
            // The request goes through the DelRequest argument, not the stored delegate. Its
            // result is passed back to the caller.
            RequestObj req = new RequestObj(REQ_TYPE.CMS_REQ_POLICY);
            req.m_nSubCommand = get_authority ? SUB_REQ_TYPE.CMS_REQ_STREAM_AUTHORITY_PLAYBACK_S : SUB_REQ_TYPE.CMS_REQ_STREAM_AUTHORITY_PLAYBACK_E;
            req.m_nNodeUuid = nCamUID;
            req.m_lstData.Add(new CommonLib.Control.SearchAuthority { Uuid = Device_UID, m_nStreamType = STREAM_TYPE.BACKUP_STREAM });
            // The flag is set before sending, so an answer delivered during the DelRequest call is
            // still accepted. The end request (get_authority false) does not arm it.
            if (get_authority)
                m_bWaitAuthority = true;
            return DelRequest(ref req);
        }

        // 이벤트가 있는 달의 녹화 날짜를 요청한다
        public void Request_SearchCalendar(Guid nCamUID)
        {
            // Clearing the flag here stops a repeated authority answer from sending a second
            // calendar request.
            m_bWaitAuthority = false;
            RequestObj req = new RequestObj(REQ_TYPE.CMS_REQ_SEARCH_CALENDAR);
            req.m_nNodeUuid = nCamUID;
            req.m_nParam = (int)m_nScreenID;
            req.m_lstData.Add(new SearchCalendar { Uuid = nCamUID, m_nYear = m_CurInsPopUpInfo.PlaybackTimestamp.wYear, m_nMonth = m_CurInsPopUpInfo.PlaybackTimestamp.wMonth });
            m_DelRequest(ref req);
        }

        private void OpenPlayBack()
        {
            // The current stream is closed first, then the playback camera is opened at
            // PlaybackTimestamp.
            m_InsXScreen.CloseMedia();
            m_InsXScreen.OpenMedia(m_CurInsPopUpInfo.m_nPlayBackUID, true, m_CurInsPopUpInfo.PlaybackTimestamp);
            bTimeLineLoad = true;
        }

        public void OnResponse(RequestObj ResObj)
        {
            switch (ResObj.m_nCommand)
            {
                case REQ_TYPE.CMS_REQ_MEDIA_OPEN:
                    m_InsXScreen.OnResponse(ResObj);
                    break;
                case REQ_TYPE.CMS_REQ_POLICY:
                    // Only a start answer for the current playback camera is accepted, and only
                    // while waiting. The flag is cleared whatever the result.
                    if (m_bWaitAuthority && ResObj.m_nSubCommand == SUB_REQ_TYPE.CMS_REQ_STREAM_AUTHORITY_PLAYBACK_S && ResObj.m_nNodeUuid == m_CurInsPopUpInfo.m_nPlayBackUID)
                    {
                        // Full success and partial success both go on to the calendar search.
                        if (ResObj.m_nResCode == RES_CODE.RES_SUCCESS || ResObj.m_nResCode == RES_CODE.RES_ERR_SUCCESS_SOME)
                            Request_SearchCalendar(m_CurInsPopUpInfo.m_nPlayBackUID);
                        else
                            m_InsXScreen.ShowMessage("No playback authority");
                        m_bWaitAuthority = false;
                    }
                    break;
                case REQ_TYPE.CMS_REQ_SEARCH_CALENDAR:
                    SearchCalendar calendar = ResObj.m_lstData.Count != 0 ? ResObj.m_lstData[0] as SearchCalendar : null;
                    if (ResObj.m_nParam != (int)m_nScreenID || calendar == null)
                        break;
                    // For example, a PlaybackTimestamp day of 14 with recorded days {3, 14} opens
                    // playback; day 15 shows "No recording".
                    if (calendar.m_lstDay.Contains(m_CurInsPopUpInfo.PlaybackTimestamp.wDay))
                        OpenPlayBack();
                    else
                        m_InsXScreen.ShowMessage("No recording");
                    break;
                case REQ_TYPE.CMS_REQ_PTZ_CONTROL:
                case REQ_TYPE.CMS_REQ_PTZ_AUTHORITY:
                    // The message depends only on the result code, whatever the camera.
                    m_InsXScreen.ShowMessage(ResObj.m_nResCode == RES_CODE.RES_SUCCESS ? "PTZ" : "PTZ failed");
                    break;
            }
        }

        public void OnEvent(EventObj EvtObj)
        {
            switch (EvtObj.m_nCommand)
            {
                case EVENT_TYPE.CMS_EVENT_LOGOUT:
                    // Closing runs OnFormClosed, which stops the media and raises CloseEvent.
                    Close();
                    break;
                case EVENT_TYPE.CMS_EVENT_UPDATE_OBJECT:
                    // The text is refreshed first because channel names may have changed; the tile
                    // then handles the event as well.
                    SetEventInformation(m_CurInsPopUpInfo);
                    m_InsXScreen.OnEvent(EvtObj);
                    break;
                case EVENT_TYPE.CMS_EVENT_PTZ_CONTROL:
                case EVENT_TYPE.CMS_EVENT_PTZ_AUTHORITY:
                case EVENT_TYPE.CMS_EVENT_PTZ_PRESET:
                case EVENT_TYPE.CMS_EVENT_PTZ_AUX:
                    // PTZ_CONTROL is shown for any camera; the other PTZ events only for
                    // CurrentCamId. Substring(14) removes the 14 characters of "CMS_EVENT_PTZ_",
                    // so CMS_EVENT_PTZ_PRESET shows "PTZ PRESET".
                    if (EvtObj.m_Uuid == CurrentCamId || EvtObj.m_nCommand == EVENT_TYPE.CMS_EVENT_PTZ_CONTROL)
                        m_InsXScreen.ShowMessage("PTZ " + EvtObj.m_nCommand.ToString().Substring(14));
                    break;
                case EVENT_TYPE.CMS_EVENT_POSDATA:
                    // Only data for this popup's nPosID is shown, using the first item's ToString.
                    if (EvtObj.m_Uuid == m_CurInsPopUpInfo.nPosID && EvtObj.m_lstData.Count != 0)
                        m_InsXScreen.ShowMessage(EvtObj.m_lstData[0].ToString());
                    break;
                default:
                    m_InsXScreen.OnEvent(EvtObj);
                    break;
            }
        }

        public void SetIMVPreset()
        {
            ImvPreset preset = m_CurInsPopUpInfo.imvPreset;
            // Both preset methods read the same imvPreset. SetPreset replaces the text, so if both
            // flags are set, Show's later fisheye call wins.
            if (preset.bImmerVison)
                m_InsXScreen.SetPreset(string.Format("IMV preset P{0} T{1} Z{2}", preset.fPan, preset.fTilt, preset.fZoom));
        }

        public void SetFishEyePreset()
        {
            ImvPreset preset = m_CurInsPopUpInfo.imvPreset;
            if (preset.bFishEye)
                m_InsXScreen.SetPreset(string.Format("Fisheye preset P{0} T{1} Z{2}", preset.fPan, preset.fTilt, preset.fZoom));
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // After the base call, the timer stops so it cannot fire Close again, and the media is
            // closed before notifying.
            base.OnFormClosed(e);
            m_AutoCloseTimer.Stop();
            m_InsXScreen.CloseMedia();
            lock (m_CloseLocker)
            {
                // The handler is copied and cleared under the shared lock, so it is invoked once.
                // CloseInfo takes the size at closing and the playback camera and flag from the
                // current info.
                EventHandler handler = CloseEvent;
                CloseEvent = null;
                if (handler != null)
                    handler(new CloseInfo { xscreenid = m_nScreenID, order = Order, Width = Width, Height = Height, nUID = m_CurInsPopUpInfo.m_nPlayBackUID, bPlayBack = m_CurInsPopUpInfo.bPlayBack }, EventArgs.Empty);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The tile is in Controls, so base.Dispose disposes it. Only the timer, which is not a
            // control, needs an explicit dispose.
            if (disposing)
                m_AutoCloseTimer.Dispose();
            base.Dispose(disposing);
        }
    }
}
