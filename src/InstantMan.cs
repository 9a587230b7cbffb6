/*
 * Turns event-action notifications into pop-up InstantViewer windows and manages those windows for
 * their whole life. OnEvent queues EventActionInfo events in m_LogQueue. A worker thread started
 * at login drains the queue every 500 ms and hands each event to DoEventActionByStub on the UI
 * thread, which builds an InstantViewerPopupInfo and calls ShowByUidList. User- and list-driven
 * pop-ups reach ShowByLog through a SHOW_INSTANT request and its reply. Both paths end in
 * InitialPlay, which creates a viewer while fewer than m_nMaxViewerCount are open, or ExceedPlay,
 * which reuses one by rotating order. Screen id slots, viewer orders and shared playback authority
 * (tracked in m_dicAuthorizedDevice between Request and OnResponse) are kept consistent by
 * InstantViewer_CloseEvent.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using CommonLib;
using CommonLib.Channels;
using CommonLib.IManager;
using CommonLib.Control;
using CommonLib.Exporter;
using LogLib;
using ReportLib;
using CommonCustomControlLib;
using CommonCustomControlLib.CustomControls;
using CommonCustomControlLib.CustomControls.Event;
using CommonCustomControlLib.CustomControls.Search;
using CommonCustomControlLib.CustomControls.Tile;
using System.Xml;
using CommonMessageForms;


namespace DllInstantMan
{   
    /// <summary>
    /// Registers as the MNG_INSTANT manager. It receives events and replies from the site manager
    /// through IInstantInput and sends requests back through RequestEx. It creates every pop-up
    /// InstantViewer it shows, and later unhooks and disposes them. Its own form is shrunk to 1×1
    /// in the constructor and is used as the UI-thread anchor for Invoke, BeginInvoke and screen
    /// lookups.
    /// </summary>
    public class InstantMan : BaseFormMan
    {
        public struct ViewerInfo
        {
            public InstantViewer Viewer;
            public int Order;
        }


        /// <summary>
        /// Signature of ShowByLog, used to re-invoke it through Invoke when it is called from a
        /// thread other than the UI thread.
        /// </summary>
        public delegate void DeleShowByLog(Log log, Guid nCamID, bool bPlayBack, bool bContext, EventActionTable EvtTable);
        public delegate void DelePopupInstantViewer();
        public delegate void WarningMessagePopUp(string LocText, string _time);
        /// <summary>
        /// Used by RemoveDataTimer_Tick to run RemoveRecordingData on the UI thread through
        /// BeginInvoke.
        /// </summary>
        private delegate void TimerEventFiredDelegate();

        /// <summary>
        /// Created stopped in InitGop, armed to fire once by RemoveLocalRecData when disk use
        /// passes the limit, and disposed in ReleaseGOP.
        /// </summary>
        public System.Threading.Timer RemoveDataTimer;
        public CommonModuleLib.PTZPanel Ptzctrlpanel;

        /// <summary>
        /// Number of viewers that may be open before new events reuse an existing viewer instead of
        /// creating one. It is also the number of screen id slots in m_dicXScreenID. Starts at 9
        /// and follows SysInfo.m_nInstantViewerCount through SetMaxViewerCount.
        /// </summary>
        private int m_nMaxViewerCount = 9;
        /// <summary>
        /// Base screen id. Slots run from 11 to 11 + m_nMaxViewerCount − 1. InitializeManager steps
        /// it while filling the slots and then puts it back to 11, and UpdateViewerMaxCount adds
        /// offsets to it, so it has to hold 11 between those calls.
        /// </summary>
        private uint m_xScreenID = 11;
        /// <summary>
        /// Open-viewer count, raised in InitialPlay and lowered in InstantViewer_CloseEvent.
        /// Compared with m_nMaxViewerCount to choose between creating a viewer and reusing one;
        /// when it reaches zero the layout cursors are reset.
        /// </summary>
        private int m_nCurrentViewerCount = 0;
        private CommonLib.IManager.DeleRequest Del_Request;
        /// <summary>
        /// Maps each screen id slot to whether an open viewer holds it. GetAvailableXScreenID sets
        /// a slot to true and the close handler sets it back to false. The dictionary object is the
        /// lock for slot lookup and resizing.
        /// </summary>
        private Dictionary<uint, bool> m_dicXScreenID = new Dictionary<uint, bool>();
        private Dictionary<uint, ViewerInfo> m_OrderInstantViewer = new Dictionary<uint, ViewerInfo>();
        /// <summary>
        /// Highest order handed out so far, guarded by m_orderLocker. While orders stay packed from
        /// 1 to n it equals the number of ordered viewers, because UpdateOrder lowers it by one for
        /// each close.
        /// </summary>
        private int m_order = 0;
        /// <summary>
        /// Confirmation keywords passed to viewers through InstantLanguage.KeyWordList. Filled at
        /// login from SysInfo.m_dicConfirmTypeItem, or from three language texts when the system
        /// supplies none.
        /// </summary>
        private List<string> StrKeyWord = new List<string>();    
        private ReportForm m_ReportForm;
        /// <summary>
        /// Holds the report XML last loaded by SetXmlDocument; ReportForm receives it by reference
        /// when a monthly report is built.
        /// </summary>
        private XmlDocument ReportXml = new XmlDocument();
        private ScheduledReportMan m_ScheduledReportMan = new ScheduledReportMan();
        /// <summary>
        /// A Windows Forms timer, so its Tick runs on the UI thread. RunTimer gives it a 10-second
        /// interval for the monthly report check.
        /// </summary>
        private System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Language singleton used for keyword and label texts.
        /// </summary>
        private CommonLib.Language CommonLanguage;

        private int m_nDiscardDuration;    // 초
        
        /// <summary>
        /// Date and time formats cached at the system reply; Evt_UpdateObject compares them with
        /// SysInfo to decide whether viewer screens must be refreshed.
        /// </summary>
        private CommonLib.DATE_FORMAT_TYPE m_nDateFormat = CommonLib.DATE_FORMAT_TYPE.DATE_YMD;
        private CommonLib.TIME_FORMAT_TYPE m_nTimeFormat = CommonLib.TIME_FORMAT_TYPE.TIME_24HR;
        /// <summary>
        /// Open viewers in creation order, each with an Order from 1 upward that RotateOrder cycles
        /// and UpdateOrder repacks. Most methods lock this list only long enough to copy it into an
        /// array and then call the viewers from the copy, so calls into viewers run outside the
        /// lock.
        /// </summary>
        private List<InstantViewer> ViewerOrderList = new List<InstantViewer>();
        private Dictionary<Guid, Camera> AlarmInfo = new Dictionary<Guid, Camera>();
        private Point LastLocation = new Point(0, 0);
        /// <summary>
        /// 0 makes GetDeviceName and the viewers use the recorder's Name; 1 makes them use Name2.
        /// Taken from SysInfo.m_bViewCamName2.
        /// </summary>
        public int m_nViewCameraNameOfDevice = 0; // default

        private List<Point> m_LstPopupLocation = new List<Point>();
        private List<bool> m_LstUsedLocation = new List<bool>();
        /// <summary>
        /// Single shared message form for the no-camera notice. It is null while not shown, so
        /// ActionExistPopUp reuses an open form instead of stacking copies.
        /// </summary>
        private OneBtnForm ActionExistForm;
        public bool m_bPlayerBeforeClosed = false;
        public bool m_bViewerBeforeClosed = false;

        private DataCenter m_DataCenter;
        /// <summary>
        /// Seconds from SysInfo.m_nNewEventDiscardTime, refreshed by InitialPlay and ExceedPlay.
        /// Under the timer rule a viewer is not taken over by a new event until this many seconds
        /// after its StartTime; 0 means viewers are not taken over at all.
        /// </summary>
        private int timegap = 0;
        public List<uint> m_ListAlarmCam = new List<uint>();
        public List<string> m_LinkedCamList = new List<string>();
        public InstantViewerLanguage InstantLanguage = new InstantViewerLanguage();
        /// <summary>
        /// Top-left corner for pop-up placement, 30 px in from the chosen monitor's origin.
        /// Recomputed on each SetInstantViewerLocation call made while SysInfo is present.
        /// </summary>
        private Point StartPoint = new Point(30, 30);

        private UserGroup CurrentUserGroup;
        private LANGUAGE_TYPE m_nCurLanguageType = LANGUAGE_TYPE.LT_ENGLISH;
        private DISPLAY_OSD_TYPE m_nCurDisplayOSDType = DISPLAY_OSD_TYPE.OSD_TYPE_NONE;
        /// <summary>
        /// Bounded buffer of EventActionInfo events. OnEvent fills it on its calling thread and the
        /// worker thread drains it; the queue object is the lock for both. Created at the first
        /// login and kept across later logins.
        /// </summary>
        private Queue m_LogQueue = null;
        /// <summary>
        /// Worker running InstantViewerPopupThread. Started in Evt_Login and stopped by
        /// LogThreadStop.
        /// </summary>
        private Thread m_WorkerThread = null;
        /// <summary>
        /// Loop flag for the worker. LogThreadStop sets it and Evt_Login clears it just before
        /// starting a new worker.
        /// </summary>
        private bool m_bExit = false;
        /// <summary>
        /// True while the recorder UI is locked. New viewers are created disabled and open ones are
        /// disabled through UILockInstantViewer.
        /// </summary>
        private bool m_bIsUILock = false;
        /// <summary>
        /// Set by CMS_EVENT_SHOW_VIEWER. While false, PopupInstantViewer still dequeues events but
        /// drops them without showing a viewer.
        /// </summary>
        private bool m_bShowViewer = false;

        /// <summary>
        /// Rights of the logged-in user group. The CAP_BACKUP bit decides whether a playback event
        /// opens playback or falls back to live video.
        /// </summary>
        private USER_CAP CurrentUserCap = USER_CAP.NONE;

        /// <summary>
        /// Layout cursors kept between pop-ups by SetInstantViewerLocation. LocCount is the row or
        /// row phase, IncreaseWidth the column index, and FloorTypeWidth and FloorTypeY the cascade
        /// step and side. All four are reset when the last viewer closes.
        /// </summary>
        private int LocCount;
        private int IncreaseWidth;
        private int FloorTypeWidth = 1;
        private int FloorTypeY = 1;
        /// <summary>
        /// Set at login when SysInfo supplies confirm-type items. While true, system updates do not
        /// replace the keywords with the default language texts.
        /// </summary>
        private bool bConfirmMenuItem = false;
        private Rectangle ManualInstantPopupRect = new Rectangle();
        /// <summary>
        /// Monitor rectangle of the last log tag that asked for a pop-up player, taken from
        /// EventLogTagObj.MonitorRect in Evt_ShowInstantPlayer.
        /// </summary>
        private Rectangle ManualPlayerPopupRect = new Rectangle();
        /// <summary>
        /// m_orderLocker guards m_order, m_updateLocker serialises UpdateOrder, and m_closeLocker
        /// serialises the close handler. All three are static, so they are shared by every
        /// InstantMan instance.
        /// </summary>
        private static object m_orderLocker = new object(); // 순서 변경시 Lock 용도
        private static object m_updateLocker = new object(); // 업데이트  용도
        private static object m_closeLocker = new object(); // 닫기 용도
        /// <summary>
        /// Sizes read from the INI entries as "w,h". The viewer size is rewritten from each closed
        /// viewer. A 0×0 size means none is saved, and new viewers then keep their own default
        /// size.
        /// </summary>
        private Size m_SizeInstantPlayer = new Size();
        private Size m_SizeInstantViewer = new Size();
        /// <summary>
        /// Keyed by device uid. The list holds the camera uids whose viewers share that device's
        /// playback authority, so the authority is released only when the list empties.
        /// </summary>
        private Dictionary<Guid, List<Guid>> m_dicAuthorizedDevice = new Dictionary<Guid, List<Guid>>(); // 인스턴트 플레이어에서 권한 요청중인 장비 목록 
        /// <summary>
        /// Password from the User item of the login event, handed to each new viewer's screen.
        /// </summary>
        private string m_strPassword = "";

        /// <summary>
        /// Sets the manager type and registers an input toward the site manager. It also creates
        /// the cleanup timer stopped and loads both saved window sizes. The 1×1 client size keeps
        /// this manager's own form out of sight.
        /// </summary>
        public InstantMan()
        {
            m_DataCenter = DataCenter.GetInstance();
            m_nManType = MAN_TYPE.MNG_INSTANT;
            CommonLanguage = Language.GetInstance();
            AddInput(new IInstantInput(this, MAN_TYPE.MNG_SITE));
            this.ClientSize = new System.Drawing.Size(1, 1);
            InitGop();
            string strPlayerSize = CommonLib.UI_INI_CONFIG.GetInitValue("InstantPlayer", "InstantPlayerSize");
            string strViewerSize = CommonLib.UI_INI_CONFIG.GetInitValue("InstantViewer", "InstantViewerSize");
            SetPlayerSize(strPlayerSize);
            SetViewerSize(strViewerSize);
        }
        /// <summary>
        /// Parses "width,height" into m_SizeInstantPlayer. An empty string leaves the size
        /// unchanged. Text that fails to parse, or has no part after the comma, gives 0×0.
        /// </summary>
        public void SetPlayerSize(string strSize)
        {
            try
            {
                if (strSize != "")
                {
                    string[] size = strSize.Split(',');
                    m_SizeInstantPlayer.Width = Convert.ToInt32(size[0]);
                    m_SizeInstantPlayer.Height = Convert.ToInt32(size[1]);
                }
            }catch
            {
                m_SizeInstantPlayer.Width = 0;
                m_SizeInstantPlayer.Height = 0;
            }
        }

        /// <summary>
        /// Parses "width,height" into m_SizeInstantViewer. The close handler writes "W, H" with a
        /// space, which integer parsing accepts, so "640, 480" gives 640×480. An empty string
        /// leaves the size unchanged; unparsable text, or text with no second part, gives 0×0.
        /// </summary>
        public void SetViewerSize(string strSize)
        {
            try
            {
                if (strSize != "")
                {
                    string[] size = strSize.Split(',');
                    m_SizeInstantViewer.Width = Convert.ToInt32(size[0]);
                    m_SizeInstantViewer.Height = Convert.ToInt32(size[1]);
                }
            }
            catch
            {
                m_SizeInstantViewer.Width = 0;
                m_SizeInstantViewer.Height = 0;
            }
        }
        #region 영상 이벤트 디스플레이 부분

        /// <summary>
        /// Body of the worker thread started at login. Every 500 ms it drains part of m_LogQueue
        /// when the model and settings allow instant viewers; otherwise events keep queuing in
        /// OnEvent's bounded queue. An exception ends the thread after logging, and events then
        /// wait until the next login starts a new worker.
        /// </summary>
        public void InstantViewerPopupThread()
        {
            try
            {
                while (!m_bExit)
                {
                    Thread.Sleep(500); //이벤트 버퍼 처리 주기 0.5 second

                    if (GetUseableInstantViewer()) //사용여부
                    {
                        PopupInstantViewer();
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.OutputDebugString((UInt32)UI_LOG_TYPE.UI_LOG_ERROR, this, string.Format("[EXCEPTION]  InstantViewerPopupThread : {0}", ex.Message));
            }
        }

        /// <summary>
        /// Handles at most MAX_INSTANT_VIEWER_CNT events per call. The count is taken from what is
        /// queued at the start, so events that arrive during the round wait for the next one. Each
        /// event goes to DoEventAction, which blocks this thread while the UI thread builds the
        /// pop-up.
        /// </summary>
        public void PopupInstantViewer()
        {
            if (m_LogQueue == null)
                return;

            int max = 0;
            lock (m_LogQueue)
            {
                if (m_LogQueue.Count == 0)
                    return;

                // Example: with 3 events queued and a larger cap, max is 3, and a fourth event
                // queued during the loop is left for the next call.
                if (m_LogQueue.Count > DEF_VALUE.MAX_INSTANT_VIEWER_CNT)
                    max = DEF_VALUE.MAX_INSTANT_VIEWER_CNT;
                else
                    max = m_LogQueue.Count;
            }

            // The lock is held only to dequeue: DoEventAction waits for the UI thread, whose
            // OnEvent takes the same lock to queue the next event.
            for (int i = 0; i < max; i++)
            {
                // One item is dequeued per pass under the queue lock, so OnEvent can keep adding
                // events between passes.
                EventObj evt_obj;
                lock (m_LogQueue)
                    evt_obj = (EventObj)m_LogQueue.Dequeue();

                // A stop status ends the round at once and leaves the rest queued. A hidden-viewer
                // state consumes each event without showing it.
                if (m_nStatus == SERVICE_STATUS.SRV_STATUS_STOP)
                    return;
                if (m_bShowViewer == false)
                    continue;

                DoEventAction(evt_obj);
            }
        }

        /// <summary>
        /// Asks the worker to leave its loop and waits up to 5 seconds. A worker still alive after
        /// that is aborted and then joined. Nothing happens when no worker exists, and
        /// m_WorkerThread is null afterwards in every case.
        /// </summary>
        public void LogThreadStop()
        {
            if (m_WorkerThread != null)
            {
                m_bExit = true;
                
                // 5초 정도 대기후 Thread Join을 끝내지 못하면 강제로 Abort 시킨다
                if (m_WorkerThread.Join(5000) == false)
                {
                    if (m_WorkerThread.IsAlive)
                    {
                        m_WorkerThread.Abort();
                        m_WorkerThread.Join();
                    }
                }
                m_WorkerThread = null;
            }
        }

        /// <summary>
        /// Teardown in this order: message thread, cleanup timer, sound, worker. PlaySound with a
        /// null sound name stops whatever PlaySound is playing, including a looping alarm started
        /// by PlaySound().
        /// </summary>
        public void Release()
        {
            this.StopMsgThread();
            ReleaseGOP();
            Win32API.PlaySound(null, IntPtr.Zero, Win32API.PlaySoundFlags.SND_SYNC);
            // Thread Stop
            LogThreadStop();
        }

        /// <summary>
        /// Links an input from another manager by wrapping it in a new IInstantInputSink, whose
        /// Request forwards to this manager's Request.
        /// </summary>
        public override int AcceptInput(IManInput Input)
        {
            IManInputSink InputSink = new IInstantInputSink(this);
            AddInputSink(InputSink);
            InputSink.AcceptInput(Input);
            return 0;
        }

        /// <summary>
        /// Moves to INIT and starts the message thread that PushMessage feeds. Events are not
        /// queued until START, which is set only in Evt_Login.
        /// </summary>
        public override int StartService()
        {
            m_nStatus = CommonLib.SERVICE_STATUS.SRV_STATUS_INIT;
            StartMsgThread();
            return 0;
        }
        /// <summary>
        /// STOP makes OnEvent ignore everything except logout, makes ShowByUidList return early and
        /// makes PopupInstantViewer end its round.
        /// </summary>
        public override int StopService()
        {
            m_nStatus = CommonLib.SERVICE_STATUS.SRV_STATUS_STOP;
            StopMsgThread();
            return 0;
        }

        /// <summary>
        /// VMD_NVR models need the INI switch. TOWER models follow SysInfo.m_bUseInstantViewer and
        /// report false while SysInfo is null. Every other model returns false, so no event is
        /// queued or shown for it.
        /// </summary>
        public bool GetUseableInstantViewer()
        {
            if (CommUtil.GetModelType() == MODEL_TYPE.VMD_NVR && INI_VALUE.USE_VMD_INSTANTVIEWER)
            {
                return true;
            }
            else if (CommUtil.GetModelType() == MODEL_TYPE.TOWER)
            {
                if (m_DataCenter.SysInfo != null)
                {
                    return m_DataCenter.SysInfo.m_bUseInstantViewer; //사용 설정 저장
                }
            }

            return false;
        }
        /// <summary>
        /// Called from Res_GetObject and from system update events. Without SysInfo it drops the
        /// limit to 1 without touching the screen id slots.
        /// </summary>
        public void SetMaxViewerCount()
        {
            if (m_DataCenter.SysInfo != null)
            {
                // The count is set with its screen id slots added or removed.
                UpdateViewerMaxCount(m_DataCenter.SysInfo.m_nInstantViewerCount);
            }
            else
            {
                // Only the limit changes here, so the slot dictionary keeps its previous ids.
                m_nMaxViewerCount = 1;
                Trace.WriteLine("[Instant Manager]System Info Reading Failed");
            }      
        }
        // 매니져에 처음 로드 될때 뷰어 초기화
        public void InitializeManager()
        {
            // 기본 최대 Viewer Count(9) 만큼 x screen id를 넣어 놓는다
            m_dicXScreenID = new Dictionary<uint, bool>();
            // Fills the slot dictionary with ids 11 to 19, all free, by stepping m_xScreenID from
            // 11, then sets the base back to 11. Called at each login, so any earlier slot states
            // are discarded along with the old dictionary.
            for (int i = 0; i < 9; i++)
            {
                m_dicXScreenID[m_xScreenID++] = false;
            }
            m_xScreenID = 11;
        }

        /// <summary>
        /// Returns the first free slot found while enumerating the dictionary and marks it taken,
        /// all under the dictionary lock. Example: slots 11 and 12 taken and 13 free → 13. When
        /// every slot is taken, 11 is returned and marked again.
        /// </summary>
        public uint GetAvailableXScreenID()
        {
            uint uiScreenID = 11;
            lock (m_dicXScreenID)
            {
                foreach (KeyValuePair<uint, bool> kvp in m_dicXScreenID)
                {
                    if (kvp.Value == false)
                    {
                        uiScreenID = kvp.Key;
                        break;
                    }
                }
                m_dicXScreenID[uiScreenID] = true;

                return uiScreenID;
            }
        }
        
        /// <summary>
        /// Gives a new viewer the next order number and appends it to ViewerOrderList under
        /// m_orderLocker. Example: with three ordered viewers m_order is 3, so the new one gets 4.
        /// When m_order is already above m_nMaxViewerCount, the viewer keeps its Order unchanged
        /// and is not added to the list.
        /// </summary>
        public void SetAvailableOrder(InstantViewer _Viewer)
        {
            try
            {
                lock (m_orderLocker)
                {
                    if (m_order <= m_nMaxViewerCount)
                    {
                        _Viewer.Order = ++m_order;
                        ViewerOrderList.Add(_Viewer);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.OutputDebugString((UInt32)UI_LOG_TYPE.UI_LOG_ERROR, this, string.Format("[EXCEPTION]  SetAvailableOrder : {0} ", ex.Message));
            }

        }
        /// <summary>
        /// Removes the viewer that holds the closed order, detaches the close handler and disposes
        /// the viewer. It then shifts every higher order down by one so orders stay packed from 1.
        /// Example: orders 1, 2, 3, 4 and order 2 closes → the others become 1, 2, 3 and m_order
        /// drops from 4 to 3. Called from the close handler under m_closeLocker.
        /// </summary>
        public void UpdateOrder(int _order)
        {

            lock (m_updateLocker)
            {
                if (ViewerOrderList.Count == 0)
                    return;

                int findorder = 0;

                // The loop index is a byte, so the scan covers list positions 0 to 255.
                for (byte i = 0; i < ViewerOrderList.Count; i++)
                {
                    if (ViewerOrderList[i].Order == _order)
                    {
                        findorder = i;
                        break;
                    }
                }

                InstantViewer TempViewer = ViewerOrderList[findorder];
                ViewerOrderList.RemoveAt(findorder);

                lock (InstantViewer.m_CloseLocker)
                {
                    TempViewer.CloseEvent -= InstantViewer_CloseEvent;
                }
                TempViewer.Dispose();
                TempViewer = null;

                // Only orders above the removed one move, so relative order among the remaining
                // viewers is kept.
                for (byte i = 0; i < ViewerOrderList.Count; i++)
                {
                    if (_order < ViewerOrderList[i].Order)
                    {
                        ViewerOrderList[i].Order = ViewerOrderList[i].Order - 1;
                    }
                }
                lock (m_orderLocker)
                {
                    --m_order;
                }
            }
            
        }

        /// <summary>
        /// Moves every viewer one step forward in the cycle: each order drops by one and order 1
        /// wraps to the end. Example: three viewers at 1, 2, 3 with a limit of 3 become 3, 1, 2.
        /// The viewer ExceedPlay just reused goes last, and the next-oldest becomes order 1 and is
        /// the next to be reused.
        /// </summary>
        public void RotateOrder()
        {
            InstantViewer[] arrinstantViewer = null;
            lock (ViewerOrderList)
            {
                if (ViewerOrderList.Count != 0)
                {
                    arrinstantViewer = new InstantViewer[ViewerOrderList.Count];
                    ViewerOrderList.CopyTo(arrinstantViewer);
                }
            }
            if (arrinstantViewer != null)
            {
                for (int i = 0; i < arrinstantViewer.Length; i++)
                {
                    arrinstantViewer[i].Order -= 1;
                    if (arrinstantViewer[i].Order == 0)
                    {
                        // At the limit, order 1 wraps to m_nMaxViewerCount; with fewer viewers
                        // than the limit it wraps to the number of viewers instead.
                        if (arrinstantViewer.Length == m_nMaxViewerCount)
                            arrinstantViewer[i].Order = m_nMaxViewerCount;
                        else
                            arrinstantViewer[i].Order = arrinstantViewer.Length;
                    }
                }
            }

        }
        /// <summary>
        /// Resizes the slot dictionary to a new viewer limit by adding or removing ids counted from
        /// m_xScreenID. Example: 9 → 12 adds free ids 20, 21 and 22; 9 → 6 removes 19, 18 and 17.
        /// Open viewers are not closed when the limit shrinks.
        /// </summary>
        public void UpdateViewerMaxCount(int _UpdateMaxcount)
        {
            lock (m_dicXScreenID)
            {
                if (m_nMaxViewerCount < _UpdateMaxcount) // 개수가 증가된 경우
                {
                    for (int i = m_nMaxViewerCount; i < _UpdateMaxcount; i++)
                    {
                        m_dicXScreenID[this.m_xScreenID + (uint)i] = false;
                    }
                }
                else if (m_nMaxViewerCount > _UpdateMaxcount) // 개수가 줄어든 경우
                {
                    for (int i = m_nMaxViewerCount - 1; i >= _UpdateMaxcount; i--)
                    {
                        m_dicXScreenID.Remove(this.m_xScreenID + (uint)i);
                    }
                }
                m_nMaxViewerCount = _UpdateMaxcount;
            }
        }
        /// <summary>
        /// Places a new viewer on the monitor set in SysInfo.m_Monitor[7] using one of three
        /// layouts. Layout 1 fills rows left to right, 0 cascades, and 2 fills each column top then
        /// bottom. The layout comes from SysInfo.m_nInstantLocation when the INI size option is on,
        /// and is 1 otherwise. Cursor fields keep the position between calls, so each viewer
        /// continues from the previous one.
        /// </summary>
        public void SetInstantViewerLocation(ref InstantViewer TempInstantViewer, bool bAuto)
        {

            int type = 0;
            int count = 0;
            int virtualPt = 0;
            // Nominal tile size of 440 by 584. It drives the column and row gaps and the wrap
            // test, not the viewer's own size.
            int divWidth = 440;
            int divHeight = 584;

            if (INI_VALUE.SETUP_INSTANTVIEWER_SIZE)
            {
                this.GetInstantAdditionalInfo(ref type, ref count);
            }
            else
            {
                type = 1;
            }
            int col = 0;
            int row = 0;
            SystemInfo sysInfo = m_DataCenter.SysInfo;
            if (sysInfo != null)
            {
                int monitorIndex = 0;
                // A monitor setting beyond the number of screens falls back to the first screen;
                // otherwise the 1-based setting is turned into a 0-based index.
                if (Screen.AllScreens.Length < sysInfo.m_Monitor[7].m_nMonitorIndex)
                {
                    monitorIndex = 0;
                }
                else
                {
                    monitorIndex = sysInfo.m_Monitor[7].m_nMonitorIndex - 1;
                }

                // Integer division comes first. A 1920-pixel-wide screen gives 1920 / 440 = 4,
                // times 2 = 8 columns; a 1080-pixel-high screen gives 1 row.
                col = Screen.AllScreens[monitorIndex].Bounds.Width / divWidth * 2;
                row = Screen.AllScreens[monitorIndex].Bounds.Height / divHeight;
                // Right edge of the chosen screen in virtual-desktop coordinates; tiles wrap
                // before passing it.
                virtualPt = Screen.AllScreens[monitorIndex].Bounds.X + Screen.AllScreens[monitorIndex].Bounds.Width;
                StartPoint.X = Screen.AllScreens[monitorIndex].Bounds.X + 30;
                StartPoint.Y = Screen.AllScreens[monitorIndex].Bounds.Y + 30;
            }

            int tilegap = 0;
            int ycordgap = 0;

            // Viewers step a full tile plus 5 px when all of them fit across. Otherwise they
            // overlap, stepping half a tile. Example: 9 viewers and 8 columns give a 220 px step.
            if (m_nMaxViewerCount <= col)
            {
                tilegap = divWidth + 5;
            }
            else
            {
                tilegap = divWidth / 2;
            }

            // With one row on screen, the second row starts half a tile (292 px) lower; with more
            // rows it starts a full tile plus 5 px (589 px) lower.
            if (row <= 1)
            {
                ycordgap = divHeight / 2;
            }
            else
            {
                ycordgap = divHeight + 5;
            }

            if (type == 1)
            {
                // Wraps when the next tile's right edge would pass the screen's right edge.
                // Example on a 1920-pixel screen at X 0 with a 220 px step: 30 + 6·220 + 440 =
                // 1790 fits and 30 + 7·220 + 440 = 2010 does not, so seven viewers go across
                // before the row changes. LocCount alternates between rows 0 and 1.
                if (StartPoint.X + IncreaseWidth * tilegap + divWidth > virtualPt)
                {
                    IncreaseWidth = 0;
                    ++LocCount;
                    if (LocCount == 2)
                    {
                        LocCount = 0;
                    }
                }

                Win32API.MoveWindow(TempInstantViewer.Handle, StartPoint.X + (IncreaseWidth * tilegap), (StartPoint.Y + (LocCount * ycordgap)), TempInstantViewer.Width, TempInstantViewer.Height, true);
                ++IncreaseWidth;
            }
            else if (type == 0)
            {

                // Cascade of five steps, each 30 px right and down. At step 6 the cascade restarts
                // at step 1 on the other side; side 2 is shifted right by the viewer width plus
                // 120 px.
                if (FloorTypeWidth == 6)
                {
                    FloorTypeWidth = 1;
                    if (FloorTypeY == 1)
                    {
                        FloorTypeY = 2;
                    }
                    else if (FloorTypeY == 2)
                    {
                        FloorTypeY = 1;
                    }
                }

                if (FloorTypeY == 1)
                {
                    // Each step goes 30 px down from StartPoint.Y, which includes the screen's Y
                    // origin.
                    Win32API.MoveWindow(TempInstantViewer.Handle, StartPoint.X + (30 * FloorTypeWidth), StartPoint.Y + (30 * (FloorTypeWidth - 1)), TempInstantViewer.Width, TempInstantViewer.Height, true);
                }
                else
                {
                    Win32API.MoveWindow(TempInstantViewer.Handle, StartPoint.X + (30 * FloorTypeWidth) + TempInstantViewer.Width + 120, StartPoint.Y + (30 * (FloorTypeWidth - 1)), TempInstantViewer.Width, TempInstantViewer.Height, true);
                }

                ++FloorTypeWidth;
            }
            else if (type == 2)
            {
                // Odd calls (LocCount 1) place the viewer at the top of the current column. Even
                // calls place it one row gap lower and then advance the column, wrapping to column
                // 0 when the next column would pass the right edge.
                ++LocCount;
                if (LocCount == 1)
                {
                    if (StartPoint.X + IncreaseWidth * tilegap + divWidth > virtualPt)
                    {
                        IncreaseWidth = 0;
                    }
                    Win32API.MoveWindow(TempInstantViewer.Handle, StartPoint.X + (IncreaseWidth * tilegap), StartPoint.Y, TempInstantViewer.Width, TempInstantViewer.Height, true);

                }
                else if (LocCount == 2)
                {
                    Win32API.MoveWindow(TempInstantViewer.Handle, StartPoint.X + (IncreaseWidth * tilegap), (StartPoint.Y + ycordgap), TempInstantViewer.Width, TempInstantViewer.Height, true);
                    LocCount = 0;
                    ++IncreaseWidth;

                    if (StartPoint.X + IncreaseWidth * tilegap + divWidth > virtualPt)
                    {
                        IncreaseWidth = 0;
                    }
                }

            }

        }
        /// <summary>
        /// Shows an event while the viewer limit is not reached. A viewer already showing the same
        /// log uuid and type is refreshed and reused. Otherwise a new viewer is built, given an
        /// order and a screen id, placed, shown, and started in live or playback mode. bUseTimer is
        /// true for event-action pop-ups and false for user-requested ones; it turns on the
        /// auto-close timer and the discard-time rule.
        /// </summary>
        public void InitialPlay(InstantViewerPopupInfo InsPopupInfo, bool bUseTimer)
        {
            InstantViewer[] arrinstantViewer = null;

            lock (ViewerOrderList)
            {
                if (ViewerOrderList.Count != 0)
                {
                    arrinstantViewer = new InstantViewer[ViewerOrderList.Count];
                    ViewerOrderList.CopyTo(arrinstantViewer);
                }
            }
            if (arrinstantViewer != null)
            {
                for (int j = 0; j < arrinstantViewer.Length; j++)
                {
                    // Matching needs both the log uuid and the log type, so two event types from
                    // one source open separate viewers.
                    if (arrinstantViewer[j].CurrentLog.Uuid == InsPopupInfo.log.Uuid && arrinstantViewer[j].CurrentLog.m_nType == InsPopupInfo.log.m_nType)
                    {
                        // 인스턴트 뷰어에서 마우스가 위에 있을 경우 해당 장비에 대한 Play는 하지 않음.
                        if (!CheckSelectedViewer())
                        {
                            arrinstantViewer[j].Activate(InsPopupInfo, false);
                            // 뷰어의 현재 타일에 영상이 Open 되어 있지 않을 경우 Open 한다.
                            TileStatus status = arrinstantViewer[j].m_InsXScreen.GetSelectedTileStatus();
                            // Live video is reopened only when the selected tile has nothing open,
                            // the viewer is not in playback, and the event has at least one
                            // camera.
                            if (status != null && status.m_bMediaOpen == false && (arrinstantViewer[j].m_CurInsPopUpInfo.bPlayBack == false) && InsPopupInfo.ActionCamList.Count != 0)
                            {
                                // The camera being started is also recorded as the export camera
                                // of this popup info.
                                InsPopupInfo.nVideoExportUID = InsPopupInfo.ActionCamList[0];
                                arrinstantViewer[j].Start(new List<Guid> { InsPopupInfo.ActionCamList[0] });
                            }
                        }
                        // Refreshing restarts the viewer's discard window, so under the timer rule
                        // ExceedPlay will not take it over until timegap seconds from now.
                        arrinstantViewer[j].StartTime = System.DateTime.Now;
                        arrinstantViewer[j].CurrentEventId = InsPopupInfo.log.Uuid;
                        if (InsPopupInfo.ActionCamList.Count != 0)
                        {
                            SystemInfo sysInfo = m_DataCenter.SysInfo;
                            if (sysInfo != null)
                            {
                                timegap = sysInfo.m_nNewEventDiscardTime;

                                // With a discard time of 0 and the timer rule on, the viewer keeps
                                // its current event information; in every other case it takes the
                                // new event's.
                                if (!(timegap == 0 && bUseTimer == true))
                                {
                                    arrinstantViewer[j].SetEventInformation(InsPopupInfo);
                                }
                            }
                            arrinstantViewer[j].CurrentCamId = InsPopupInfo.ActionCamList[0];
                        }
                        return;
                    }
                }
            }

            // The saved size is read again because a viewer closed since construction may have
            // stored a new size in the INI file.
            string strSize = CommonLib.UI_INI_CONFIG.GetInitValue("InstantViewer", "InstantViewerSize");
            SetViewerSize(strSize);
            InstantViewer TempInstantViewer = new InstantViewer();
            if (m_SizeInstantViewer.Width != 0)
            {
                TempInstantViewer.Size = m_SizeInstantViewer;
            }
            // The viewer gets the login password, the data center and the current texts before it
            // is ordered or shown.
            TempInstantViewer.m_InsXScreen.strUserPassword = m_strPassword;
            TempInstantViewer.SetDataCenter(m_DataCenter);
            TempInstantViewer.SetComponentText(this.InstantLanguage);

            // Order and screen id are assigned before the viewer is positioned and shown. The
            // screen id is passed together with the request delegate the viewer uses to reach
            // Request.
            SetAvailableOrder(TempInstantViewer);

            TempInstantViewer.CurLayoutPattern = LAYOUT_PATTERN.VSPT_SINGLE;
            uint uiScreenID = this.GetAvailableXScreenID();
            TempInstantViewer.SetRequest(uiScreenID, new DeleRequest(this.Request));
            TempInstantViewer.CurrentEventId = InsPopupInfo.log.Uuid;
            if (InsPopupInfo.ActionCamList.Count != 0)
            {
                TempInstantViewer.CurrentCamId = InsPopupInfo.ActionCamList[0];
            }
            else
            {
                TempInstantViewer.CurrentCamId = Guid.Empty;
            }
            TempInstantViewer.StartTime = System.DateTime.Now;
            // Placement moves the window handle before Show; the saved size is applied just after
            // Show through SetInitSize.
            SetInstantViewerLocation(ref TempInstantViewer, InsPopupInfo.bAuto);
            TempInstantViewer.Show(InsPopupInfo, false);
            // 초기 사이징 적용
            TempInstantViewer.SetInitSize(m_SizeInstantViewer);
            // The auto-close timer starts only for event-action pop-ups and only when a discard
            // duration is set; user-opened viewers get no auto-close timer.
            if (bUseTimer == true && m_DataCenter.SysInfo.m_nInstantDiscardDuration != 0)
            {
                TempInstantViewer.StartAutoFormCloseTimer();
            }

            // During a UI lock new viewers are shown disabled, like the open ones.
            if (m_bIsUILock)
            {
                TempInstantViewer.Enabled = false;
            }

            if(InsPopupInfo.ActionCamList.Count != 0)
            {
                if (InsPopupInfo.ActionCamList.Count > 0)
                {
                    // A Guid.Empty first camera is the placeholder for events without video, so no
                    // stream is started for it.
                    if (InsPopupInfo.ActionCamList[0] != Guid.Empty)
                    {

                        InsPopupInfo.nVideoExportUID = InsPopupInfo.ActionCamList[0];
                        TempInstantViewer.m_CurInsPopUpInfo = InsPopupInfo;
                        // CAP_BACKUP decides playback. Without it a playback request becomes live
                        // video, and bPlayBack is cleared in the popup info so later comparisons
                        // in ExceedPlay treat the viewer as live.
                        bool bAuthority = (CurrentUserCap & USER_CAP.CAP_BACKUP) == USER_CAP.CAP_BACKUP;
                        if (!InsPopupInfo.bPlayBack)
                        {
                            TempInstantViewer.EnablePlayBackUI(false);
                            // Live start: the playback controls are hidden and the timeline is
                            // marked for loading before the first camera is started.
                            TempInstantViewer.bTimeLineLoad = true;
                            TempInstantViewer.Start(new List<Guid> { InsPopupInfo.ActionCamList[0] });
                        }
                        else if (InsPopupInfo.bPlayBack)
                        {
                            if (!bAuthority)
                            {
                                TempInstantViewer.EnablePlayBackUI(false);
                                TempInstantViewer.bTimeLineLoad = true;
                                InsPopupInfo.bPlayBack = false;
                                TempInstantViewer.Start(new List<Guid> { InsPopupInfo.ActionCamList[0] });
                            }
                            else
                            {
                                TempInstantViewer.EnablePlayBackUI(true);
                                Guid Device_Uid = GetParentUID(InsPopupInfo.ActionCamList[0]);
                                // A result of -1 is handled by asking for the search calendar
                                // directly. This class's Request returns -1 when the device
                                // already has playback authority, after adding the camera to that
                                // device's list and sending nothing to the site manager.
                                int nret = TempInstantViewer.Request_Authority(new DeleRequest(this.Request), Device_Uid, InsPopupInfo.ActionCamList[0], true);
                                if (nret == -1)
                                {
                                    TempInstantViewer.Request_SearchCalendar(InsPopupInfo.m_nPlayBackUID);
                                }                           
                            }                            
                        }
                    }
                }
                // Event details and colours are set whenever the event has cameras, including the
                // Guid.Empty placeholder.
                TempInstantViewer.SetEventInformation(InsPopupInfo);
                TempInstantViewer.SetEventColorByEventInfo(m_DataCenter.EvtTable);
            }
            // The close handler frees the screen id, repacks the orders and may release playback
            // authority when this viewer closes.
            TempInstantViewer.CloseEvent += new EventHandler(InstantViewer_CloseEvent);
            // Raised only here and lowered only in InstantViewer_CloseEvent.
            m_nCurrentViewerCount++;
            
        }
        /// <summary>
        /// Handles an event when the viewer limit is reached, so no viewer is created. A viewer
        /// already showing the same event is refreshed. Otherwise the viewer with order 1 is taken
        /// over, and RotateOrder then moves it to the end of the cycle. Under the timer rule a
        /// viewer is reused only after timegap seconds have passed since its StartTime.
        /// </summary>
        public void ExceedPlay(InstantViewerPopupInfo InsPopupInfo, bool bUseTimer)
        {
            Guid eventid = InsPopupInfo.log.Uuid;
            bool bPlayCamera = false; // flag to play other Camera uid
            DateTime mytime = System.DateTime.Now;
            InstantViewer[] arrinstantViewer = null;
            lock (ViewerOrderList)
            {
                if (ViewerOrderList.Count != 0)
                {
                    arrinstantViewer = new InstantViewer[ViewerOrderList.Count];
                    ViewerOrderList.CopyTo(arrinstantViewer);
                }
            }
            if (arrinstantViewer != null)
            {
                SystemInfo sysInfo = m_DataCenter.SysInfo;
                if (sysInfo != null)
                {
                    // timegap is refreshed from SysInfo here; without SysInfo the value from the
                    // previous call stays in force.
                    timegap = sysInfo.m_nNewEventDiscardTime;

                    // Discard time 0 under the timer rule: no viewer is replaced or reopened, and
                    // viewers showing this event only reapply their IMV preset.
                    if (timegap == 0)
                    {
                        if (bUseTimer)//타이머를 사용하는 경우
                        {
                            for (int i = 0; i < arrinstantViewer.Length; i++)
                            {
                                if (arrinstantViewer[i].CurrentLog.Uuid == eventid && arrinstantViewer[i].CurrentLog.m_nType == InsPopupInfo.log.m_nType)
                                {
                                    arrinstantViewer[i].SetIMVPreset();
                                }
                            }
                            return;
                        }
                    }

                }

                // Same log uuid and type as an open viewer: that viewer is refreshed in place and
                // no other viewer is touched.
                for (int i = 0; i < arrinstantViewer.Length; i++)
                {
                    if (arrinstantViewer[i].CurrentLog.Uuid == eventid && arrinstantViewer[i].CurrentLog.m_nType == InsPopupInfo.log.m_nType)
                    {
                        // 기존에 활성화중인 거랑 같은 이벤트라면
                        if (!bUseTimer)//타이머를 사용하지 않는 경우
                        {
                            bPlayCamera = true;
                        }
                        else
                        {
                            DateTime TimeCompare = arrinstantViewer[i].StartTime;
                            // Example with timegap 10 and StartTime t: an event at t + 7 s leaves
                            // the viewer alone; one at t + 12 s refreshes it.
                            if (TimeCompare.AddTicks(timegap * System.TimeSpan.TicksPerSecond) <= mytime)//같은 이벤트일때 대기시간이 넘은 경우...
                            {
                                bPlayCamera = true;
                            }
                            else
                            {
                                bPlayCamera = false;
                            }
                        }
                        if (bPlayCamera)
                        {
                            // 인스턴트 뷰어에서 마우스가 위에 있을 경우 해당 장비에 대한 Play는 하지 않음.
                            if (!CheckSelectedViewer())
                            {
                                bool bPlayBackCompare = false;
                                // A change between live and playback forces the media to be
                                // reopened even when the tile already shows video.
                                if (arrinstantViewer[i].m_CurInsPopUpInfo.bPlayBack != InsPopupInfo.bPlayBack)
                                {
                                    bPlayBackCompare = true;
                                }
                                arrinstantViewer[i].Activate(InsPopupInfo, true);
                                // 뷰어의 현재 타일에 영상이 Open 되어 있지 않을 경우 Open 한다.
                                TileStatus status = arrinstantViewer[i].m_InsXScreen.GetSelectedTileStatus();
                                // && binds tighter than ||, so a mode change reopens the media
                                // even when the tile status is null.
                                if (status != null && status.m_bMediaOpen == false || bPlayBackCompare)
                                {
                                        if (InsPopupInfo.ActionCamList.Count != 0)
                                        {
                                            arrinstantViewer[i].MediaClose();
                                            arrinstantViewer[i].InitTimeLineCtrl();
                                            if (InsPopupInfo.bPlayBack)  // 이벤트 타입이 플레이백 이라면...
                                            {
                                                bool bAuthority = (CurrentUserCap & USER_CAP.CAP_BACKUP) == USER_CAP.CAP_BACKUP;
                                                if (bAuthority)
                                                {
                                                    arrinstantViewer[i].EnablePlayBackUI(true);

                                                    int nRet = arrinstantViewer[i].Request_Authority(new DeleRequest(this.Request), GetParentUID(InsPopupInfo.m_nPlayBackUID), InsPopupInfo.m_nPlayBackUID, true);
                                                    if (nRet == -1)
                                                    {
                                                        arrinstantViewer[i].Request_SearchCalendar(InsPopupInfo.m_nPlayBackUID);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Switching to live releases playback authority for
                                                // the previous playback camera first. Request sends
                                                // nothing to the site manager while other cameras
                                                // are still listed for that device.
                                                arrinstantViewer[i].Request_Authority(new DeleRequest(this.Request), GetParentUID(InsPopupInfo.m_nPlayBackUID), InsPopupInfo.m_nPlayBackUID, false);
                                                arrinstantViewer[i].EnablePlayBackUI(false);
                                                InsPopupInfo.nVideoExportUID = InsPopupInfo.ActionCamList[0];
                                                arrinstantViewer[i].Start(new List<Guid> { InsPopupInfo.ActionCamList[0] });
                                            }
                                        }
                                }
                            }
                            // StartTime and event id are updated whenever the viewer is refreshed,
                            // even when the play step above was skipped because a viewer was
                            // selected.
                            arrinstantViewer[i].StartTime = mytime;
                            arrinstantViewer[i].CurrentEventId = eventid;
                            if (InsPopupInfo.ActionCamList.Count != 0)
                            {
                                arrinstantViewer[i].SetEventInformation(InsPopupInfo);
                            }
                            bPlayCamera = false;
                        }

                        // The same-event path returns without RotateOrder, so refreshing a viewer
                        // does not change which one is taken over next.
                        return;
                    }
                }
                for (int i = 0; i < arrinstantViewer.Length; i++)
                {
                    // Order 1 marks the viewer to be taken over next. If its discard time has not
                    // passed the event is dropped, but the loop only breaks, so RotateOrder still
                    // runs and the next event tries the following viewer.
                    if (arrinstantViewer[i].Order == 1)
                    {
                        if (!bUseTimer)//타이머를 사용하지 않는 경우
                        {
                            bPlayCamera = true;
                        }
                        else
                        {
                            // Same timer rule as above: StartTime + timegap seconds must be at or
                            // before now.
                            if (arrinstantViewer[i].StartTime.AddTicks(timegap * System.TimeSpan.TicksPerSecond) <= mytime)
                            {
                                bPlayCamera = true;
                            }
                            else
                            {
                                bPlayCamera = false;
                            }
                        }
                        if (!bPlayCamera)
                        {
                            break;
                        }
                        arrinstantViewer[i].StartTime = mytime;
                        if (InsPopupInfo.ActionCamList.Count > 0)
                        {
                            TileStatus status = arrinstantViewer[i].m_InsXScreen.GetSelectedTileStatus();
                            // The selected tile shows a different camera, so it is closed and its
                            // timeline reset before the new event's video opens.
                            if (status != null && status.m_CamUuid != InsPopupInfo.ActionCamList[0])
                            {
                                arrinstantViewer[i].MediaClose();
                                arrinstantViewer[i].InitTimeLineCtrl();

                            }
                        }
                        // The event id is taken over even when the play step below is skipped
                        // because a viewer is selected.
                        arrinstantViewer[i].CurrentEventId = eventid;
                        // 인스턴트 뷰어에서 마우스가 위에 있을 경우 해당 장비에 대한 Play는 하지 않음.
                        if (!CheckSelectedViewer())
                        {
                            // The previous playback device and camera are read before
                            // m_CurInsPopUpInfo is replaced, so their authority can still be
                            // released afterwards.
                            Guid PlayBackDevice_Uid = GetParentUID(arrinstantViewer[i].m_CurInsPopUpInfo.m_nPlayBackUID);
                            Guid preCameraUid = arrinstantViewer[i].m_CurInsPopUpInfo.m_nPlayBackUID;

                            bool bPlayBackCompare = false;
                            if (arrinstantViewer[i].m_CurInsPopUpInfo.bPlayBack != InsPopupInfo.bPlayBack)
                            {
                                bPlayBackCompare = true;
                            }


                            bool bPrePlayBack = false;

                            if (arrinstantViewer[i].m_CurInsPopUpInfo.bPlayBack)
                            {
                                bPrePlayBack = true;
                            }

                            // Taking over a viewer restarts its auto-close countdown for
                            // event-action pop-ups with a discard duration.
                            if (bUseTimer && m_DataCenter.SysInfo.m_nInstantDiscardDuration != 0)
                            {
                                arrinstantViewer[i].RestartAutoFormCloseTimer();
                            }
                            arrinstantViewer[i].Activate(InsPopupInfo, false);
                            // 뷰어의 현재 타일에 영상이 Open 되어 있지 않을 경우 Open 한다.
                            TileStatus status = arrinstantViewer[i].m_InsXScreen.GetSelectedTileStatus();
                            if (status != null && status.m_bMediaOpen == false || bPlayBackCompare)
                            {
                                if (InsPopupInfo.ActionCamList.Count > 0)
                                {
                                    if (InsPopupInfo.ActionCamList[0] != Guid.Empty)
                                    {
                                        InsPopupInfo.nVideoExportUID = InsPopupInfo.ActionCamList[0];
                                        Guid DeviceUid = GetParentUID(InsPopupInfo.ActionCamList[0]);

                                        // The first camera also becomes the playback camera, so
                                        // authority bookkeeping and a later release refer to it.
                                        InsPopupInfo.m_nPlayBackUID = InsPopupInfo.ActionCamList[0];

                                        arrinstantViewer[i].m_CurInsPopUpInfo = InsPopupInfo;

                                        // 아래 코드는 플레이백 이벤트에서 dst 가 아닌 일반 이벤트가 들어왔을때 백업 권한을 보냄
                                        bool bAuthority = (CurrentUserCap & USER_CAP.CAP_BACKUP) == USER_CAP.CAP_BACKUP;
                                        if (!InsPopupInfo.bPlayBack)
                                        {
                                            if (bPrePlayBack)
                                            {
                                                arrinstantViewer[i].Request_Authority(new DeleRequest(this.Request), PlayBackDevice_Uid, preCameraUid, false);
                                            }
                                            arrinstantViewer[i].EnablePlayBackUI(false);
                                            arrinstantViewer[i].Start(new List<Guid> { InsPopupInfo.ActionCamList[0] });
                                        }
                                        else
                                        {
                                            // Playback without CAP_BACKUP falls back to live and
                                            // clears bPlayBack, as in InitialPlay.
                                            if (!bAuthority)
                                            {

                                                arrinstantViewer[i].EnablePlayBackUI(false);
                                                InsPopupInfo.bPlayBack = false;
                                                arrinstantViewer[i].Start(new List<Guid> { InsPopupInfo.ActionCamList[0] });
                                            }
                                            else
                                            {
                                                arrinstantViewer[i].EnablePlayBackUI(true);
                                                int nRet = arrinstantViewer[i].Request_Authority(new DeleRequest(this.Request), DeviceUid, InsPopupInfo.ActionCamList[0], true);
                                                if (nRet == -1)
                                                {
                                                    arrinstantViewer[i].Request_SearchCalendar(InsPopupInfo.m_nPlayBackUID);
                                                }
                                                // After taking authority for the new camera, the
                                                // authority for the previous playback camera is
                                                // released, unless it is the camera just taken.
                                                if (bPrePlayBack && preCameraUid != InsPopupInfo.ActionCamList[0])
                                                    nRet = arrinstantViewer[i].Request_Authority(new DeleRequest(this.Request), PlayBackDevice_Uid, preCameraUid, false);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Without cameras the viewer keeps its previous event information.
                        if (InsPopupInfo.ActionCamList.Count == 0)
                        {
                            break;
                        }
                        arrinstantViewer[i].SetEventInformation(InsPopupInfo);
                        break;
                    }
                }

                // Runs whether or not the order-1 viewer was taken over, moving order 1 to the
                // end.
                RotateOrder();
            }
        }

        /// <summary>
        /// True when any open viewer has m_bSelected set. Play requests are then skipped for every
        /// viewer, not only the selected one.
        /// </summary>
        public bool CheckSelectedViewer()
        {
            InstantViewer[] arrinstantViewer = null;
            lock (ViewerOrderList)
            {
                if (ViewerOrderList.Count != 0)
                {
                    arrinstantViewer = new InstantViewer[ViewerOrderList.Count];
                    ViewerOrderList.CopyTo(arrinstantViewer);
                }
            }
            if (arrinstantViewer != null)
            {
                for (int i = 0; i < arrinstantViewer.Length; i++)
                {
                    if (arrinstantViewer[i].m_bSelected == true)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the recorder's Name or Name2 depending on m_nViewCameraNameOfDevice. A uid that
        /// is not exactly a Recorder gives an empty string.
        /// </summary>
        public string GetDeviceName(Guid uid)
        {
            DataCenter datacenter = DataCenter.GetInstance();
            BaseUnit unit = datacenter.GetChannel(uid);
            if (unit != null && unit.GetType() == typeof(CommonLib.Channels.Recorder))
            {
                CommonLib.Channels.Recorder rec = (Recorder)unit;
                if (rec != null)
                {
                    if (m_nViewCameraNameOfDevice == 0)
                    {
                        return rec.Name;
                    }
                    else
                    {
                        return rec.Name2;
                    }
                }
                else
                {
                    return "";
                }
            }
            return "";
        }

        /// <summary>
        /// Looks one level up: returns the channel's parent only when that parent is exactly a
        /// Recorder. The uid's own unit is never returned here; GetPosTime and GetTime fall back to
        /// it with ??.
        /// </summary>
        public CommonLib.Channels.Recorder Search_DeviceInfo(Guid nUID)
        {
            CommonLib.Channels.Recorder Tmp_DeviceInfo = null;
            DataCenter datacenter = DataCenter.GetInstance();
            BaseUnit unit = datacenter.GetChannel(nUID);
            if (unit != null)
            {
                BaseUnit unitDevice = datacenter.GetChannel(unit.ParentUuid);
                if (unitDevice != null && unitDevice.GetType() == typeof(CommonLib.Channels.Recorder))
                {
                    Tmp_DeviceInfo = (Recorder)unitDevice;
                }
            }
            return Tmp_DeviceInfo;
        }
        /// <summary>
        /// Chooses the playback start for type 9101 logs. The device clock now is estimated as
        /// SYSTEM_TIME.Now shifted by DeviceTime − pcTime, in whole seconds. An event at least 30 s
        /// older than that keeps sysPlaytime; a newer one starts 30 s before the event.
        /// </summary>
        public CommonLib.SYSTEM_TIME GetPosDeviceTime(DateTime pcTime, DateTime DeviceTime, CommonLib.SYSTEM_TIME sysDeviceTime, CommonLib.SYSTEM_TIME sysPlaytime)
        {
            SYSTEM_TIME datetime;

            {
                if (pcTime >= DeviceTime)
                {
                    TimeSpan checktime = pcTime - DeviceTime;

                    // Example: pcTime = DeviceTime + 5 s, so device-now is Now − 5 s. For event
                    // time E and Now = E + 40 s, device-now is E + 35 s ≥ E + 30 s, and
                    // sysPlaytime is returned. With Now = E + 20 s the result is E − 30 s.
                    datetime = SYSTEM_TIME.Now.AddSeconds((int)checktime.TotalSeconds * -1);

                    if (sysDeviceTime.AddSeconds(30) <= datetime)
                    {
                        return sysPlaytime;
                    }
                    else
                    {
                        int iEventPreTime = 30;

                        return sysDeviceTime.AddSeconds(-iEventPreTime);
                    }
                }
                else
                {
                    // Device clock ahead of the PC: the same test, with the offset added instead
                    // of subtracted.
                    TimeSpan checktime = DeviceTime - pcTime;

                    SYSTEM_TIME PrevDate = SYSTEM_TIME.Now.AddSeconds((int)checktime.TotalSeconds);


                    if (sysDeviceTime.AddSeconds(30) <= PrevDate)
                    {
                        return sysPlaytime;
                    }
                    else
                    {
                        int iEventPreTime = 30;
                        return sysDeviceTime.AddSeconds(-iEventPreTime);
                    }
                }
            }
        }
        /// <summary>
        /// Chooses where playback starts relative to the event's device time sysDeviceTime, using
        /// the same device-now estimate as GetPosDeviceTime. Recent events (under 30 s old) and
        /// context requests start max(m_nSeqPlayPreTime, 30) s early. Older non-context events
        /// start m_nSeqPlayPreTime s early, or exactly at the event when bEpos is set.
        /// </summary>
        public CommonLib.SYSTEM_TIME GetDeviceTime(DateTime pcTime, DateTime DeviceTime, CommonLib.SYSTEM_TIME sysDeviceTime, Boolean bContext, Boolean bEpos = false)
        {
            CommonLib.SYSTEM_TIME datetime;

            {
                if (pcTime >= DeviceTime)
                {
                    TimeSpan checktime = pcTime - DeviceTime;

                    datetime = CommonLib.SYSTEM_TIME.Now.AddSeconds((int)checktime.TotalSeconds * -1);



                    // Event at least 30 s old by the device clock.
                    if (sysDeviceTime.AddSeconds(30) <= datetime)
                    {
                        if (bContext)
                        {
                            // Example with m_nSeqPlayPreTime 10: an old context request starts 30
                            // s before the event, while an old non-context request starts 10 s
                            // before it.
                            int iEventPreTime = CommonLib.Channels.DataCenter.GetInstance().SysInfo.m_nSeqPlayPreTime;
                            if (iEventPreTime < 30)
                                iEventPreTime = 30;
                            return sysDeviceTime.AddSeconds(-iEventPreTime);
                        }
                        else
                        {
                            // For bEpos the event time itself is the start; otherwise the pre-time
                            // is applied without the 30-second floor.
                            if (bEpos)
                                return sysDeviceTime;
                            else
                                return sysDeviceTime.AddSeconds(CommonLib.Channels.DataCenter.GetInstance().SysInfo.m_nSeqPlayPreTime * -1);
                        }
                    }
                    else
                    {
                        // A recent event always gets at least 30 s of lead-in, so the start lies
                        // before the event even if the pre-time is shorter.
                        int iEventPreTime = CommonLib.Channels.DataCenter.GetInstance().SysInfo.m_nSeqPlayPreTime;
                        if (iEventPreTime < 30)
                            iEventPreTime = 30;
                        return sysDeviceTime.AddSeconds(-iEventPreTime);
                    }
                }
                else
                {
                    TimeSpan checktime = DeviceTime - pcTime;
                    CommonLib.SYSTEM_TIME datetime2 = CommonLib.SYSTEM_TIME.Now.AddSeconds((int)checktime.TotalSeconds);
                    if (sysDeviceTime.AddSeconds(30) <= datetime2)
                    {
                        if (bContext)
                        {
                            int iEventPreTime = CommonLib.Channels.DataCenter.GetInstance().SysInfo.m_nSeqPlayPreTime;
                            if (iEventPreTime < 30)
                                iEventPreTime = 30;
                            return sysDeviceTime.AddSeconds(-iEventPreTime);
                        }
                        else
                        {
                            if (bEpos)
                                return sysDeviceTime;
                            else
                                return sysDeviceTime.AddSeconds(CommonLib.Channels.DataCenter.GetInstance().SysInfo.m_nSeqPlayPreTime * -1);
                        }
                    }
                    else
                    {
                        int iEventPreTime = CommonLib.Channels.DataCenter.GetInstance().SysInfo.m_nSeqPlayPreTime;
                        if (iEventPreTime < 30)
                            iEventPreTime = 30;
                        return sysDeviceTime.AddSeconds(-iEventPreTime);
                    }
                }
            }
        }
        /// <summary>
        /// Class instantviewer 의 CloseEvent 가 발생했을 경우 발생되는 Event handler
        /// </summary>
        /// <param name="sender">sender instance</param>
        /// <param name="e">event args</param> 
        private void InstantViewer_CloseEvent(object sender, EventArgs e)
        {
            // Handles CloseEvent. The sender is a CloseInfo carrying the viewer's screen id,
            // order, size, camera and playback flag, not the viewer itself. Under m_closeLocker it
            // frees the screen id, disposes the viewer through UpdateOrder, saves the last size
            // and updates playback authority. When the last viewer closes it resets the layout
            // cursors and releases the remaining authority.
            lock (m_closeLocker)
            {
                m_bViewerBeforeClosed = true;
                // The indexer adds the id again if the limit shrank while this viewer was open.
                m_dicXScreenID[((CloseInfo)sender).xscreenid] = false;
                int _order = ((CloseInfo)sender).order;
                this.UpdateOrder(_order);
                m_nCurrentViewerCount--;
                //현재 사이즈 저장
                m_SizeInstantViewer.Height = ((CloseInfo)sender).Height;
                m_SizeInstantViewer.Width = ((CloseInfo)sender).Width;
                // Written as "W, H". SetViewerSize accepts the space because integer parsing skips
                // leading white space, so the next viewer opens at this size.
                string strSize = String.Format("{0}, {1}", ((CloseInfo)sender).Width, ((CloseInfo)sender).Height);
                
                CommonLib.UI_INI_CONFIG.SetIniValue("InstantViewer", "InstantViewerSize", strSize);

                //만약 뷰어창에 하나라도 떠있으면 PlayBack은 제외 한다.
                {
                    Guid Uid = GetParentUID(((CloseInfo)sender).nUID);
                    // Request, called below while this lock is held, locks the same dictionary
                    // again; .NET monitors are re-entrant on one thread, so the nested lock
                    // succeeds.
                    lock (m_dicAuthorizedDevice)
                    {
                        // Playback authority for a device is released only when its last viewer
                        // closes. The key is the camera's device and nUID, the camera, is removed
                        // from its list.
                        if (((CloseInfo)sender).bPlayBack && m_dicAuthorizedDevice.ContainsKey(Uid))
                        {
                            if (m_dicAuthorizedDevice.Count != 0)
                            {
                                List<Guid> lstDeviceUid = m_dicAuthorizedDevice[Uid];
                                if (lstDeviceUid.Contains(((CloseInfo)sender).nUID))
                                {
                                    lstDeviceUid.Remove(((CloseInfo)sender).nUID);
                                }
                                // The entry is put back only when cameras remain. A device with no
                                // cameras left is therefore absent when the release below reaches
                                // Request, which then forwards it to the site manager.
                                m_dicAuthorizedDevice.Remove(Uid);
                                if (lstDeviceUid.Count != 0)
                                {
                                    m_dicAuthorizedDevice[Uid] = lstDeviceUid;
                                }
                                
                                //해당 장비에 대한 다른 휄오픈  마지막 뷰어에 대해서만 백업권한 풀어준다.
                                if (lstDeviceUid.Count == 0)
                                {
                                    this.Request_Authority(Uid, ((CloseInfo)sender).nUID, false);
                                }
                            }

                        }

                    }
                }
                // Resetting the cursors makes the next viewer start at the first layout position
                // again.
                if (m_nCurrentViewerCount == 0)
                {
                    LocCount = 0;
                    IncreaseWidth = 0;
                    FloorTypeWidth = 1;
                    FloorTypeY = 1;

                    // 인스턴트뷰어가 모두 닫힘.
                    lock (m_dicAuthorizedDevice)
                    {
                        // The release requests run on a snapshot, because Request removes entries
                        // from m_dicAuthorizedDevice while this loop runs.
                        Dictionary<Guid, List<Guid>> dicTmp = new Dictionary<Guid, List<Guid>>();
                        if (m_dicAuthorizedDevice.Count != 0)
                        {
                            // The copy holds the same list objects, so removals made by Request
                            // show up in dicTmp's lists too.
                            foreach(KeyValuePair<Guid, List<Guid>> kvp in m_dicAuthorizedDevice)
                            {
                                dicTmp[kvp.Key] = kvp.Value;
                            }
                            
                            foreach (KeyValuePair<Guid, List<Guid>> kvp in dicTmp)
                            {
                                List<Guid> Uid = kvp.Value;
                                if (Uid.Count != 0)
                                {
                                    // The first camera of each list is released. Request removes
                                    // it from the list and forwards the release when that list
                                    // becomes empty.
                                    this.Request_Authority(kvp.Key, Uid[0], false);
                                }
                            }
                            dicTmp.Clear();
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Builds a CMS_REQ_POLICY request that names the camera as node and the device in a
        /// SearchAuthority for the backup stream. PLAYBACK_S asks for playback authority and
        /// PLAYBACK_E gives it back. The request goes through Request below, which may answer it
        /// locally.
        /// </summary>
        public int Request_Authority(Guid Device_UID, Guid nCamUID, Boolean get_authority)
        {
            RequestObj ReqObj = new RequestObj();
            ReqObj.m_nNodeUuid = nCamUID;
            ReqObj.m_nCommand = REQ_TYPE.CMS_REQ_POLICY;
            SearchAuthority searchAuthority = new SearchAuthority();
            searchAuthority.Uuid = Device_UID;
            searchAuthority.m_nStreamType = STREAM_TYPE.BACKUP_STREAM;
            ReqObj.m_lstData.Add(searchAuthority);

            if (get_authority)
            {
                ReqObj.m_nSubCommand = SUB_REQ_TYPE.CMS_REQ_STREAM_AUTHORITY_PLAYBACK_S;
            }
            else
            {
                ReqObj.m_nSubCommand = SUB_REQ_TYPE.CMS_REQ_STREAM_AUTHORITY_PLAYBACK_E;
            }

            return this.Request(ref ReqObj);
        }
        public void SetRequest(DeleRequest Send_Request)
        {
            Del_Request = Send_Request;
        }
        /// <summary>
        /// Playback-authority requests are partly answered here from m_dicAuthorizedDevice.
        /// Everything else, and any authority request not answered locally, is stamped with
        /// MNG_INSTANT and sent to the site manager with RequestEx. Return values: 0 when forwarded
        /// or ignored, −1 when answered locally.
        /// </summary>
        public override int Request(ref RequestObj ReqObj)
        {
            switch (ReqObj.m_nCommand)
            {
                case REQ_TYPE.CMS_REQ_POLICY:
                    if (ReqObj.m_lstData.Count != 0)
                    {
                        Guid uid = ReqObj.m_nNodeUuid;
                        // Start on a device already authorized: add the camera, send nothing,
                        // return −1. A first start is forwarded, and the device enters the
                        // dictionary only when OnResponse sees success. Example: D holds [A]; a
                        // start for B gives [A, B] and returns −1.
                        if (ReqObj.m_nSubCommand == SUB_REQ_TYPE.CMS_REQ_STREAM_AUTHORITY_PLAYBACK_S)
                        {
                            SearchAuthority authority = ReqObj.m_lstData[0] as SearchAuthority;
                            if (authority == null)
                            {
                                // A first data item that is not a SearchAuthority ends the call
                                // with 0 and nothing is sent.
                                return 0;
                            }
                            lock (m_dicAuthorizedDevice)
                            {
                                if (m_dicAuthorizedDevice.ContainsKey(authority.Uuid))
                                {
                                    List<Guid> lstTmp = m_dicAuthorizedDevice[authority.Uuid];
                                    if (!lstTmp.Contains(uid))
                                        lstTmp.Add(uid);
                                    m_dicAuthorizedDevice.Remove(authority.Uuid);
                                    m_dicAuthorizedDevice[authority.Uuid] = lstTmp;
                                    return -1;
                                }
                            }
                        }
                        else
                        {
                            SearchAuthority authority = ReqObj.m_lstData[0] as SearchAuthority;
                            if (authority == null)
                            {
                                return 0;
                            }

                            // End: the camera is removed, and while others remain the release is
                            // not sent and −1 is returned. Example: D holds [A, B]; an end for A
                            // gives [B] and −1; an end for B removes the entry and the release
                            // goes to the site manager.
                            lock (m_dicAuthorizedDevice)
                            {
                                if (m_dicAuthorizedDevice.ContainsKey(authority.Uuid))
                                {
                                    List<Guid> lstTmp = m_dicAuthorizedDevice[authority.Uuid];
                                    if (lstTmp.Contains(uid))
                                        lstTmp.Remove(uid);

                                    m_dicAuthorizedDevice.Remove(authority.Uuid);

                                    if (lstTmp.Count != 0)
                                    {
                                        m_dicAuthorizedDevice[authority.Uuid] = lstTmp;
                                        return -1;
                                    }
                                }
                            }
                        }
                    }
                    // Forwarded requests are tagged with this manager as requestor, so the reply
                    // is routed back to OnResponse.
                    ReqObj.PushRequestor(MAN_TYPE.MNG_INSTANT);
                    RequestEx(ref ReqObj, MAN_TYPE.MNG_SITE);
                    return 0;
                default:
                    ReqObj.PushRequestor(MAN_TYPE.MNG_INSTANT);
                    RequestEx(ref ReqObj, MAN_TYPE.MNG_SITE);
                    break;
            }
            return 0;
        }

        public delegate void DeleActionExistPopUp();

        /// <summary>
        /// Shows the fixed info message for events with no linked camera. While the form exists,
        /// another call only resets its text and activates it. The form is centred horizontally on
        /// the monitor set in SysInfo.m_Monitor[5].
        /// </summary>
        public void ActionExistPopUp()
        {
            SystemInfo sysInfo = m_DataCenter.SysInfo;
            if (ActionExistForm == null)
            {
                Screen screen = Screen.FromControl(this);
                ActionExistForm = new OneBtnForm("재생 가능 영상 없음", CommonMessageForms.MSG_IMAGE_TYPE.MSG_INFO, screen);
                // Closing the form calls CloseActionExistPopUp, which disposes it and clears the
                // field so the next call builds a new one.
                ActionExistForm.DeleCloseForm = this.CloseActionExistPopUp;
                ActionExistForm.MessageText = string.Format("이벤트 액션 테이블에 연동된 카메라가 없습니다.");
                if (sysInfo != null)
                {
                    int monitorIndex = 0;
                    if (Screen.AllScreens.Length < sysInfo.m_Monitor[5].m_nMonitorIndex)
                    {
                        monitorIndex = 0;
                    }
                    else
                    {
                        monitorIndex = sysInfo.m_Monitor[5].m_nMonitorIndex - 1;

                    }
                    // 인스턴트 화면 확인 팝업 화면을 가운데로 이동.
                    ActionExistForm.Show();
                    // The window is shown first so that it has a handle, then moved.
                    Win32API.MoveWindow(ActionExistForm.Handle, Screen.AllScreens[monitorIndex].Bounds.X + ((Screen.AllScreens[monitorIndex].Bounds.Width / 2) - (ActionExistForm.Width / 2)), ((Screen.AllScreens[monitorIndex].Bounds.Height - this.Height) / 2 - (ActionExistForm.Height / 2)), ActionExistForm.Width, ActionExistForm.Height, true);
                }
            }
            else
            {
                ActionExistForm.MessageText = string.Format("이벤트 액션 테이블에 연동된 카메라가 없습니다.");
                ActionExistForm.Activate();
            }
        }

        private void CloseActionExistPopUp()
        {
            if (ActionExistForm != null)
            {
                ActionExistForm.Dispose();
                ActionExistForm = null;
            }
        }

        /// <summary>
        /// Parent uid for cameras (Camera or a subclass) and for channels that are exactly Epos; it
        /// serves as the device key for playback authority. Any other or unknown uid gives
        /// Guid.Empty.
        /// </summary>
        public Guid GetParentUID(Guid uid)
        {
            BaseUnit channel = m_DataCenter.GetChannel(uid);
            if (channel != null && channel is CommonLib.Channels.Camera)
            {
                return channel.ParentUuid;
            }
            else if(channel != null && channel.GetType() == typeof(CommonLib.Channels.Epos))
            {
                return channel.ParentUuid;
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Matches an action's instant option to the requested mode: playback needs
        /// ACTION_ONLY_PLAYBACK and live needs ACTION_NORMAL. Any other option value fails both.
        /// </summary>
        public bool CheckCameraAction(bool bPlayBack, uint nInstantType)
        {
            if (bPlayBack)
            {
                if (nInstantType == (uint)ACTION_ADDITIONAL_OPTION.ACTION_ONLY_PLAYBACK)
                    return true;
                else
                    return false;
            }
            else
            {
                if (nInstantType == (uint)ACTION_ADDITIONAL_OPTION.ACTION_NORMAL)
                    return true;
                else
                    return false;
            }
        }

        private delegate void ShowInstantManagerDelegate();

        /// <summary>
        /// Opens a viewer for a log chosen by the user or from a list, re-invoking itself on the UI
        /// thread when needed. It builds the camera list from the log source's channel type and the
        /// event action table, computes the event and playback times, then calls InitialPlay or
        /// ExceedPlay without the timer rule. The first camera in the list is the one played.
        /// </summary>
        public void ShowByLog(Log log, Guid nCamID, bool bPlayBack, bool bContext, EventActionTable EvtTable)
        {
            if (this.InvokeRequired)
            {
                DeleShowByLog del = new DeleShowByLog(this.ShowByLog);
                this.Invoke(del, new object[] { log, nCamID, bPlayBack, bContext, EvtTable });
            }
            else
            {
                Guid GuidPos = Guid.Empty;
                List<Guid> lstGuid = new List<Guid>();

                // An unknown source uid ends the call without a pop-up.
                BaseUnit unit = m_DataCenter.GetChannel(log.Uuid);
                if (unit == null)
                    return;
                else if (unit.GetType() == typeof(CommonLib.Channels.Sensor))
                {
                    CommonLib.Channels.Sensor sensor = unit as CommonLib.Channels.Sensor;
                    if (sensor == null)
                    {
                        return;
                    }
                    // For sensors, relays and HA servers only the last CameraAction in the table
                    // counts, since each match overwrites refAction.
                    EventActionTable.CameraAction refAction = null;
                    if (EvtTable != null)
                    {
                        if (EvtTable.m_bEnable)
                        {
                            for (int i = 0; i < EvtTable.m_lstAction.Count; i++)
                            {
                                if (EvtTable.m_lstAction[i].GetType() == typeof(EventActionTable.CameraAction))
                                {
                                    refAction = EvtTable.m_lstAction[i] as EventActionTable.CameraAction;
                                }
                            }
                        }
                    }
                    // Camera order: the action's camera first, then the sensor's linked cameras
                    // when keep-device-event is on. A sensor with neither gets a Guid.Empty
                    // placeholder, for which InitialPlay starts no video.
                    if (refAction != null && CheckCameraAction(bPlayBack, refAction.m_bInstantViewer))
                    {
                        if (GetAssignedDevice(refAction.m_Uuid))
                            lstGuid.Add(refAction.m_Uuid);
                        if (this.GetKeepDeviceEventValue())
                        {
                            for (int i = 0; i < sensor.m_lstCameraGuid.Count; i++)
                            {
                                if (GetAssignedDevice(sensor.m_lstCameraGuid[i]))
                                {
                                    if (!lstGuid.Contains(sensor.m_lstCameraGuid[i]))
                                        lstGuid.Add(sensor.m_lstCameraGuid[i]);
                                }
                            }
                        }
                    }
                    else if (this.GetKeepDeviceEventValue())
                    {
                        for (int i = 0; i < sensor.m_lstCameraGuid.Count; i++)
                        {
                            if (GetAssignedDevice(sensor.m_lstCameraGuid[i]))
                            {
                                if (!lstGuid.Contains(sensor.m_lstCameraGuid[i]))
                                    lstGuid.Add(sensor.m_lstCameraGuid[i]);
                            }
                        }
                    }
                    else
                    {
                        lstGuid.Add(Guid.Empty);
                    }
                }

                else if (unit is CommonLib.Channels.Camera)
                {
                    // For cameras, nCamID leads the list when assigned; matching actions follow,
                    // and the log's own uuid is added last. The table is consulted only when it is
                    // enabled.
                    if (GetAssignedDevice(nCamID))
                    {
                        lstGuid.Add(nCamID);
                    }
                    if (EvtTable != null)
                    {
                        if (EvtTable.m_bEnable)
                        {
                            for (int i = 0; i < EvtTable.m_lstAction.Count; i++)
                            {
                                if (EvtTable.m_lstAction[i].GetType() == typeof(EventActionTable.CameraAction))
                                {
                                    EventActionTable.CameraAction refAction = EvtTable.m_lstAction[i] as EventActionTable.CameraAction;
                                    if (refAction != null && GetAssignedDevice(refAction.m_Uuid) && CheckCameraAction(bPlayBack, refAction.m_bInstantViewer))
                                    {
                                        if (!lstGuid.Contains(refAction.m_Uuid))
                                            lstGuid.Add(refAction.m_Uuid);
                                    }
                                }
                            }
                            // Assignment is checked on the log's device uuid, but the uuid added
                            // is the camera's own.
                            if (GetAssignedDevice(log.m_DeviceUuid) && !lstGuid.Contains(log.Uuid))
                                lstGuid.Add(log.Uuid);
                        }
                    }
                }
                else if (unit.GetType() == typeof(CommonLib.Channels.Recorder))
                {
                    // For recorders every matching, assigned CameraAction is added, in table
                    // order.
                    if (EvtTable != null)
                    {
                        if (EvtTable.m_bEnable)
                        {
                            for (int i = 0; i < EvtTable.m_lstAction.Count; i++)
                            {
                                if (EvtTable.m_lstAction[i].GetType() == typeof(EventActionTable.CameraAction))
                                {
                                    EventActionTable.CameraAction refAction = EvtTable.m_lstAction[i] as EventActionTable.CameraAction;
                                    if (refAction != null && GetAssignedDevice(refAction.m_Uuid) && CheckCameraAction(bPlayBack, refAction.m_bInstantViewer))
                                    {
                                        if (!lstGuid.Contains(refAction.m_Uuid))
                                            lstGuid.Add(refAction.m_Uuid);
                                    }
                                }
                            }
                        }
                    }
                }
                else if (unit.GetType() == typeof(CommonLib.Channels.Relay))
                {
                    CommonLib.Channels.Relay relay = unit as CommonLib.Channels.Relay;
                    if (relay == null)
                    {
                        return;
                    }
                    EventActionTable.CameraAction refAction = null;
                    if (EvtTable != null)
                    {
                        if (EvtTable.m_bEnable)
                        {
                            for (int i = 0; i < EvtTable.m_lstAction.Count; i++)
                            {
                                if (EvtTable.m_lstAction[i].GetType() == typeof(EventActionTable.CameraAction))
                                {
                                    refAction = EvtTable.m_lstAction[i] as EventActionTable.CameraAction;
                                }
                            }
                        }
                    }
                    if (refAction != null && CheckCameraAction(bPlayBack, refAction.m_bInstantViewer))
                    {
                        if (GetAssignedDevice(refAction.m_Uuid))
                            lstGuid.Add(refAction.m_Uuid);
                    }
                }
                else if (unit.GetType() == typeof(CommonLib.Channels.HAServer))
                {
                    EventActionTable.CameraAction refAction = null;
                    if (EvtTable != null)
                    {
                        if (EvtTable.m_bEnable)
                        {
                            for (int i = 0; i < EvtTable.m_lstAction.Count; i++)
                            {
                                if (EvtTable.m_lstAction[i].GetType() == typeof(EventActionTable.CameraAction))
                                {
                                    refAction = EvtTable.m_lstAction[i] as EventActionTable.CameraAction;
                                }
                            }
                        }
                    }
                    if (refAction != null && CheckCameraAction(bPlayBack, refAction.m_bInstantViewer))
                    {
                        if (GetAssignedDevice(refAction.m_Uuid))
                            lstGuid.Add(refAction.m_Uuid);
                    }
                }
                else if (unit.GetType() == typeof(CommonLib.Channels.Epos))
                {
                    CommonLib.Channels.Epos epos = unit as CommonLib.Channels.Epos;
                    if (epos != null)
                    {
                        GuidPos = epos.Uuid;
                        for (int j = 0; j < epos.m_lstCameraGuid.Count; j++)
                        {
                            bool bUsePolicy = false;
                            // Without any site configuration the method returns and no viewer
                            // opens.
                            List<BaseConfig> siteConfigList = m_DataCenter.GetConfigList(CONFIGURATION_TYPE.SITE);
                            if (siteConfigList == null || siteConfigList.Count == 0)
                            {
                                return;
                            }
                            SiteTable sitetable = m_DataCenter.GetSiteTable(siteConfigList[0].Uuid);
                            List<SiteTable.ChannelNode> nodes = sitetable.List;
                            CommonLib.Channels.Camera channel = m_DataCenter.GetChannel(epos.m_lstCameraGuid[j]) as CommonLib.Channels.Camera;
                            // Only cameras without the audio capability bit and assigned to the
                            // site are added.
                            if (channel != null && (channel.Capability & DEVICE_CAP.CAP_AUDIO) <= 0)
                            {
                                bUsePolicy = GetAssignedDevice(channel.Uuid);
                                if (!lstGuid.Contains(epos.m_lstCameraGuid[j]))
                                {
                                    if (bUsePolicy)
                                        lstGuid.Add(epos.m_lstCameraGuid[j]);
                                }
                            }
                        }
                    }
                }
                // An empty list gets a Guid.Empty placeholder, so lstGuid[0] below always exists.
                if (lstGuid.Count == 0)
                    lstGuid.Add(Guid.Empty);

                // User-driven pop-ups are marked non-automatic; nPosID carries the Epos uid, or
                // Guid.Empty for other sources.
                InstantViewerPopupInfo info = new InstantViewerPopupInfo();
                info.ActionCamList = lstGuid;
                info.m_nPlayBackUID = lstGuid[0];
                info.log = log;
                info.bAuto = false;
                info.bPlayBack = bPlayBack;
                info.bContext = bContext;
                info.nPosID = GuidPos;

                SYSTEM_TIME sysTime = new SYSTEM_TIME();

                // Type 9101 logs take their time from GetPosTime (the play time tick when one is
                // set) and their playback start from GetPosDeviceTime; that start also becomes the
                // event time.
                if (log.m_nType == 9101)
                {
                    sysTime = GetPosTime(log);

                    // ntime is the device-local time from the log's own device tick and serves as
                    // the event's device time in the check below.
                    SYSTEM_TIME ntime = GetTime(info.log);

                    info.PlaybackTimestamp = GetPosDeviceTime(info.log.m_tTime, ntime.ToDateTime(), ntime, sysTime);
                    info.EventOccurTime = info.PlaybackTimestamp;
                }
                else
                {
                    if (info.bContext)
                    {
                        // Context requests build the event time directly from the log's m_tTime,
                        // with DST cleared.
                        sysTime.wYear = (short)info.log.m_tTime.Year;
                        sysTime.wMonth = (Byte)info.log.m_tTime.Month;
                        sysTime.wDay = (Byte)info.log.m_tTime.Day;
                        sysTime.wHour = (Byte)info.log.m_tTime.Hour;
                        sysTime.wMinute = (Byte)info.log.m_tTime.Minute;
                        sysTime.wSecond = (Byte)info.log.m_tTime.Second;
                        sysTime.bDST = 0;
                        info.EventOccurTime = sysTime;
                        sysTime.AddSeconds(-30);
                    }
                    else
                    {
                        // Other requests convert the device tick with the recorder's time zone.
                        sysTime = GetTime(info.log);
                        info.EventOccurTime = sysTime;
                    }
                    info.PlaybackTimestamp = GetDeviceTime(info.log.m_tTime, sysTime.ToDateTime(), sysTime, bContext);
                }
                // Below the limit a viewer may be created; at the limit an existing one is reused.
                if (m_nCurrentViewerCount < m_nMaxViewerCount)
                {
                    this.InitialPlay(info, false);

                }
                else
                {
                    this.ExceedPlay(info, false);

                }
            }

        }

        /// <summary>
        /// Entry point for event-action pop-ups, which use the timer rule. It stores the
        /// device-local event time in log.m_tLocalTime before choosing InitialPlay or ExceedPlay.
        /// </summary>
        public void ShowByUidList(InstantViewerPopupInfo InsPopupInfo)
        {
            if (m_nStatus == CommonLib.SERVICE_STATUS.SRV_STATUS_STOP)
                return;


            {
                SYSTEM_TIME sysTime = GetTime(InsPopupInfo.log);
                InsPopupInfo.log.m_tLocalTime = sysTime.ToDateTime();
            }

            if (m_nCurrentViewerCount < m_nMaxViewerCount)
            {
                InitialPlay(InsPopupInfo, true);
            }
            else if (m_nCurrentViewerCount >= m_nMaxViewerCount)
            {
                ExceedPlay(InsPopupInfo, true);
            }

        }
        /// <summary>
        /// Plays the configured alarm sound when the first data item is an EventActionInfo with the
        /// SND_BUZZER bit set; other events are ignored.
        /// </summary>
        public void DoSoundPlay(EventObj evtobj)
        {
            // 이벤트 액션에 의한 사운드 
            if (evtobj.m_lstData.Count > 0 && evtobj.m_lstData[0] != null && evtobj.m_lstData[0].GetType() == typeof(EventActionInfo))
            {
                EventActionInfo actionInfo = evtobj.m_lstData[0] as EventActionInfo;
                //소리재생 및 인스턴트 
                if (actionInfo != null && (actionInfo.m_nActionType & (uint)CommonLib.Channels.EVENT_ACTION.SND_BUZZER) == (uint)CommonLib.Channels.EVENT_ACTION.SND_BUZZER)
                {
                    PlaySound();
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread, re-invoking itself when needed, and turns one queued
        /// EventActionInfo into a pop-up. Camera actions build the camera list, presets and export
        /// flag and go to ShowByUidList. POPUP shows the event without video. An IMVPRESET-only
        /// action updates viewers that are already open. The branches are tested in that order, so
        /// the first matching branch wins.
        /// </summary>
        public int DoEventActionByStub(EventObj EvtObj)
        {
            if (this.InvokeRequired)
            {
                DeleOnEvent del = new DeleOnEvent(this.DoEventActionByStub);
                this.Invoke(del, new object[] { EvtObj });
            }
            else
            {
                if (EvtObj.m_lstData.Count > 0 && EvtObj.m_lstData[0].GetType() == typeof(EventActionInfo))
                {
                    EventActionInfo EvtActInfo = EvtObj.m_lstData[0] as EventActionInfo;
                    InstantViewerPopupInfo InsPopInfo = new InstantViewerPopupInfo();
                    InsPopInfo.bAuto = true;

                    if (EvtActInfo != null)
                    {
                        LogManager.OutputDebugString((UInt32)UI_LOG_TYPE.UI_LOG_DIAGNOSTIC, this, string.Format("[EVENTACTION] EvtActInfo.m_nActionType :{0} ", EvtActInfo.m_nActionType));
                        // CAMERA or CAMERA_NPLAYBACK selects the video path, even when POPUP or
                        // IMVPRESET bits are also set.
                        if ((EvtActInfo.m_nActionType & (uint)EVENT_ACTION.CAMERA) == (uint)EVENT_ACTION.CAMERA ||
                            (EvtActInfo.m_nActionType & (uint)EVENT_ACTION.CAMERA_NPLAYBACK) == (uint)EVENT_ACTION.CAMERA_NPLAYBACK)
                        {
                            List<Guid> lstGuid = new List<Guid>();
                            // The action's configured camera leads the list when it is assigned to
                            // the site.
                            if (GetAssignedDevice(EvtActInfo.m_MetaInfo.m_InstantViewer.m_cameraGuid))
                            {
                                lstGuid.Add(EvtActInfo.m_MetaInfo.m_InstantViewer.m_cameraGuid);
                            }
                            BaseUnit unit = m_DataCenter.GetChannel(EvtActInfo.m_MetaInfo.m_Log.Uuid);
                            if (unit != null)
                            {
                                if (unit.GetType() == typeof(CommonLib.Channels.Sensor))
                                {
                                    CommonLib.Channels.Sensor sensor = unit as CommonLib.Channels.Sensor;
                                    if (sensor != null && GetKeepDeviceEventValue())
                                    {
                                        for (int j = 0; j < sensor.m_lstCameraGuid.Count; j++)
                                        {
                                            // A linked camera is kept when its parent device is
                                            // assigned, whereas ShowByLog checks the camera uid
                                            // itself.
                                            if (GetAssignedDevice(GetParentUID(sensor.m_lstCameraGuid[j])))  // 사이트에 할당된 장비인지 확인한다.
                                            {
                                                if (!lstGuid.Contains(sensor.m_lstCameraGuid[j]))
                                                    lstGuid.Add(sensor.m_lstCameraGuid[j]);
                                            }
                                        }
                                    }
                                }
                                else if (unit is CommonLib.Channels.Camera)
                                {
                                    CommonLib.Channels.Camera cam = unit as CommonLib.Channels.Camera;
                                    if (cam != null && GetAssignedDevice(cam.ParentUuid) && !lstGuid.Contains(cam.Uuid))
                                        lstGuid.Add(cam.Uuid);
                                }
                                // Presets apply only to the camera that will be played,
                                // lstGuid[0]. A multi-image camera sets bImmerVison and a fisheye
                                // camera sets bFishEye. Values are copied as floats, and a later
                                // match in the list overwrites an earlier one.
                                if ((EvtActInfo.m_nActionType & (uint)EVENT_ACTION.IMVPRESET) == (uint)EVENT_ACTION.IMVPRESET && lstGuid.Count > 0)
                                {
                                    for (int j = 0; j < EvtActInfo.m_MetaInfo.m_lstImmvPresetInfo.Count; j++)
                                    {
                                        BaseUnit camunit = m_DataCenter.GetChannel(EvtActInfo.m_MetaInfo.m_lstImmvPresetInfo[j].m_nCamGUID);
                                        CommonLib.Channels.Camera cam = camunit as CommonLib.Channels.Camera;
                                        if (cam != null && cam.ChannelSubType == CommonLib.Channels.CHANNEL_SUB_TYPE.CHN_SUB_MULTIIMAGE)
                                        {
                                            if (EvtActInfo.m_MetaInfo.m_lstImmvPresetInfo[j].m_nCamGUID == lstGuid[0])
                                            {
                                                InsPopInfo.imvPreset.nCamUID = EvtActInfo.m_MetaInfo.m_lstImmvPresetInfo[j].m_nCamGUID;
                                                InsPopInfo.imvPreset.fPan = (float)EvtActInfo.m_MetaInfo.m_lstImmvPresetInfo[j].m_PresetInfo.m_nPan;
                                                InsPopInfo.imvPreset.fTilt = (float)EvtActInfo.m_MetaInfo.m_lstImmvPresetInfo[j].m_PresetInfo.m_nTilt;
                                                InsPopInfo.imvPreset.fZoom = (float)EvtActInfo.m_MetaInfo.m_lstImmvPresetInfo[j].m_PresetInfo.m_nZoom;
                                                InsPopInfo.imvPreset.bImmerVison = true;
                                            }
                                        }
                                        else if (cam != null && cam.ChannelSubType == CommonLib.Channels.CHANNEL_SUB_TYPE.CHN_SUB_FISHEYE && EvtActInfo.m_MetaInfo.m_lstImmvPresetInfo[j].m_nCamGUID == lstGuid[0])
                                        {
                                            InsPopInfo.imvPreset.nCamUID = EvtActInfo.m_MetaInfo.m_lstImmvPresetInfo[j].m_nCamGUID;
                                            InsPopInfo.imvPreset.fPan = (float)EvtActInfo.m_MetaInfo.m_lstImmvPresetInfo[j].m_PresetInfo.m_nPan;
                                            InsPopInfo.imvPreset.fTilt = (float)EvtActInfo.m_MetaInfo.m_lstImmvPresetInfo[j].m_PresetInfo.m_nTilt;
                                            InsPopInfo.imvPreset.fZoom = (float)EvtActInfo.m_MetaInfo.m_lstImmvPresetInfo[j].m_PresetInfo.m_nZoom;
                                            InsPopInfo.imvPreset.bFishEye = true;
                                        }
                                    }
                                }
                                // The REPORT bit marks the pop-up for video export.
                                if ((EvtActInfo.m_nActionType & (uint)EVENT_ACTION.REPORT) == (uint)EVENT_ACTION.REPORT)
                                    InsPopInfo.bVideoExport = true;
                            }
                            InsPopInfo.ActionCamList = lstGuid;
                            InsPopInfo.log = EvtActInfo.m_MetaInfo.m_Log;
                            
                            // 플레이백의 해당 타임에서는 하나의 장비만 플레이백을 할 수 있다.
                            if (lstGuid.Count != 0)
                            {
                                // Only the first camera becomes the playback camera.
                                InsPopInfo.m_nPlayBackUID = lstGuid[0];
                            }
                            // CAMERA_NPLAYBACK asks for playback; InitialPlay and ExceedPlay still
                            // fall back to live without CAP_BACKUP.
                            if ((EvtActInfo.m_nActionType & (uint)EVENT_ACTION.CAMERA_NPLAYBACK) == (uint)EVENT_ACTION.CAMERA_NPLAYBACK)
                            {
                                InsPopInfo.bPlayBack = true;
                            }

                            SYSTEM_TIME sysTime = new SYSTEM_TIME();
                            // For type 9101 logs, a "playtime" parameter on the MQ_Event becomes
                            // PlayTimeTick, so GetPosTime uses it instead of the device tick. When
                            // the parameter text is empty, or there is no event object, GetTime is
                            // used.
                            if (InsPopInfo.log.m_nType == 9101)
                            {
                                MQ_Event decListenerevent = InsPopInfo.log.m_evtExtraInfo as MQ_Event;
                                if(decListenerevent != null)
                                {
                                    string strPlaytime = "";
                                    decListenerevent.Parameter.TryGetValue("playtime", out strPlaytime);
                                    if(strPlaytime != "")
                                    {
                                        InsPopInfo.log.PlayTimeTick = Convert.ToUInt64(strPlaytime);

                                        sysTime = GetPosTime(InsPopInfo.log);
                                    }
                                    else
                                    {
                                        sysTime = GetTime(InsPopInfo.log);
                                    }
                                }
                                else
                                {
                                    sysTime = GetTime(InsPopInfo.log);
                                }
                                
                            }
                            else
                            {
                                sysTime = GetTime(InsPopInfo.log);
                            }
                            // Event-action pop-ups use neither the context rule nor the bEpos rule
                            // when the playback start is chosen.
                            InsPopInfo.PlaybackTimestamp = GetDeviceTime(InsPopInfo.log.m_tTime, sysTime.ToDateTime(), sysTime, false, false);
                            InsPopInfo.EventOccurTime = sysTime;

                            // 인스턴트 뷰어 팝업 쓰레드에서 맨 아래 메서드 호출
                            this.ShowByUidList(InsPopInfo);
                        }
                        else if ((EvtActInfo.m_nActionType & (uint)EVENT_ACTION.POPUP) == (uint)EVENT_ACTION.POPUP)
                        {
                            // POPUP carries a single Guid.Empty camera, so the viewer shows the
                            // event details without starting a stream.
                            InsPopInfo.bVideoExport = false;
                            InsPopInfo.ActionCamList = new List<Guid> { Guid.Empty };
                            InsPopInfo.log = EvtActInfo.m_MetaInfo.m_Log;
                            InsPopInfo.bPlayBack = false;
                            // 인스턴트 뷰어 팝업 쓰레드에서 맨 아래 메서드 호출
                            this.ShowByUidList(InsPopInfo);
                        }
                        else if ((EvtActInfo.m_nActionType & (uint)EVENT_ACTION.IMVPRESET) == (uint)EVENT_ACTION.IMVPRESET)
                        {
                            // IMVPRESET alone: no new viewer is made, and open viewers are updated
                            // in place.
                            InstantViewer[] arrinstantViewer = null;
                            lock (ViewerOrderList)
                            {
                                if (ViewerOrderList.Count != 0)
                                {
                                    arrinstantViewer = new InstantViewer[ViewerOrderList.Count];
                                    ViewerOrderList.CopyTo(arrinstantViewer);
                                }
                            }
                            if (arrinstantViewer != null)
                            {
                                for (int i = 0; i < arrinstantViewer.Length; i++)
                                {
                                    for(int j = 0; j< EvtActInfo.m_MetaInfo.m_lstImmvPresetInfo.Count; j++)
                                    {
                                        BaseUnit camunit = m_DataCenter.GetChannel(EvtActInfo.m_MetaInfo.m_lstImmvPresetInfo[j].m_nCamGUID);
                                        CommonLib.Channels.Camera cam = camunit as CommonLib.Channels.Camera;
                                        if(cam != null && cam.ChannelSubType == CommonLib.Channels.CHANNEL_SUB_TYPE.CHN_SUB_MULTIIMAGE)
                                        {
                                            // A multi-image preset is applied only to viewers
                                            // whose current camera is the preset's camera.
                                            if (EvtActInfo.m_MetaInfo.m_lstImmvPresetInfo[j].m_nCamGUID == arrinstantViewer[i].CurrentCamId)
                                            {
                                                InsPopInfo.imvPreset.nCamUID = EvtActInfo.m_MetaInfo.m_lstImmvPresetInfo[j].m_nCamGUID;
                                                InsPopInfo.imvPreset.fPan = (float)EvtActInfo.m_MetaInfo.m_lstImmvPresetInfo[j].m_PresetInfo.m_nPan;
                                                InsPopInfo.imvPreset.fTilt = (float)EvtActInfo.m_MetaInfo.m_lstImmvPresetInfo[j].m_PresetInfo.m_nTilt;
                                                InsPopInfo.imvPreset.fZoom = (float)EvtActInfo.m_MetaInfo.m_lstImmvPresetInfo[j].m_PresetInfo.m_nZoom;
                                                InsPopInfo.imvPreset.bImmerVison = true;
                                                InsPopInfo.log = EvtActInfo.m_MetaInfo.m_Log;
                                                arrinstantViewer[i].m_CurInsPopUpInfo = InsPopInfo;
                                                arrinstantViewer[i].SetIMVPreset();
                                            }                                          
                                        }
                                        else if(cam != null && cam.ChannelSubType == CommonLib.Channels.CHANNEL_SUB_TYPE.CHN_SUB_FISHEYE)
                                        {
                                            InsPopInfo.imvPreset.nCamUID = EvtActInfo.m_MetaInfo.m_lstImmvPresetInfo[j].m_nCamGUID;
                                            InsPopInfo.imvPreset.fPan = (float)EvtActInfo.m_MetaInfo.m_lstImmvPresetInfo[j].m_PresetInfo.m_nPan;
                                            InsPopInfo.imvPreset.fTilt = (float)EvtActInfo.m_MetaInfo.m_lstImmvPresetInfo[j].m_PresetInfo.m_nTilt;
                                            InsPopInfo.imvPreset.fZoom = (float)EvtActInfo.m_MetaInfo.m_lstImmvPresetInfo[j].m_PresetInfo.m_nZoom;
                                            InsPopInfo.imvPreset.bFishEye = true;
                                            InsPopInfo.log = EvtActInfo.m_MetaInfo.m_Log;
                                            arrinstantViewer[i].m_CurInsPopUpInfo = InsPopInfo;
                                            arrinstantViewer[i].SetFishEyePreset();
                                        }
                                    }
                                    
                                }
                            }
                        }
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Filters queued events: PLAY_VIDEO with the POSVIDEO sub-command is ignored, NOTIFY goes
        /// to DoEventActionByStub, and any other command is dropped. It runs on the worker thread,
        /// which waits while DoEventActionByStub runs on the UI thread through Invoke.
        /// </summary>
        private int DoEventAction(EventObj EvtObj)
        {
            EVENT_TYPE Cmd = EvtObj.m_nCommand;
            if (Cmd == EVENT_TYPE.CMS_EVENT_PLAY_VIDEO)
            {
                if (EvtObj.m_nSubCommand == SUB_EVENT_TYPE.CMS_EVENT_PLAY_POSVIDEO)
                    return 0;
            }
            else if (Cmd == EVENT_TYPE.CMS_EVENT_NOTIFY)
            {
                DoEventActionByStub(EvtObj);
            }

            return 0;
        }

        /// <summary>
        /// Plays SysInfo.m_strSoundFileName asynchronously, looping for ENUM_SND_LOOP_REPEAT and
        /// once for ENUM_SND_LOOP_ONCE. Nothing plays when the name is empty, the loop type is NONE
        /// or the file is missing. A loop continues until Release or
        /// CMS_EVENT_NORECORDINGEVENT_SOUND_STOP calls PlaySound with a null sound.
        /// </summary>
        public void PlaySound()
        {
            try
            {
                SystemInfo info = m_DataCenter.SysInfo;
                if (info != null)
                {
                    System.IO.FileInfo fi = new System.IO.FileInfo(info.m_strSoundFileName);
                    if (info.m_strSoundFileName != "" && info.m_nSoundLoopType != SOUND_LOOP_TYPE.ENUM_SND_NONE && fi.Exists)
                    {
                        if (info.m_nSoundLoopType == SOUND_LOOP_TYPE.ENUM_SND_LOOP_REPEAT)
                        {
                            // A new asynchronous PlaySound call replaces any sound already
                            // playing, so repeated alarms restart the sound rather than overlap
                            // it.
                            Win32API.PlaySound(info.m_strSoundFileName, IntPtr.Zero, Win32API.PlaySoundFlags.SND_ASYNC | Win32API.PlaySoundFlags.SND_LOOP);
                        }
                        else if (info.m_nSoundLoopType == SOUND_LOOP_TYPE.ENUM_SND_LOOP_ONCE)
                        {
                            Win32API.PlaySound(info.m_strSoundFileName, IntPtr.Zero, Win32API.PlaySoundFlags.SND_ASYNC);
                        }
                    }
                    else
                    {
                        Trace.WriteLine("설정된 사운드 파일이 없음.");
                    }
                }
            }
            catch (System.IO.FileNotFoundException fe)
            {
                LogManager.OutputDebugString((UInt32)UI_LOG_TYPE.UI_LOG_ERROR, this, string.Format("[EXCEPTION]  PlaySound File Exception: {0} ", fe.Message));
            }
            catch (Exception ex)
            {
                LogManager.OutputDebugString((UInt32)UI_LOG_TYPE.UI_LOG_ERROR, this, string.Format("[EXCEPTION]  PlaySound Sound Exception: {0} ", ex.Message));
            }

        }

        /// <summary>
        /// Reads m_bKeepDeviceEvent from the first client configuration, or returns false when
        /// there is none. When true, a sensor's linked cameras join the pop-up's camera list.
        /// </summary>
        public bool GetKeepDeviceEventValue()
        {
            List<BaseConfig> config = m_DataCenter.GetConfigList(CONFIGURATION_TYPE.CLIENT);

            if (config.Count > 0)
            {
                ClientConfig cfg = config[0] as ClientConfig;
                if (cfg != null)
                    return cfg.m_bKeepDeviceEvent;
            }
            return false;
        }

        /// <summary>
        /// Sets sensor only when the uid is exactly a Sensor; otherwise the caller's variable is
        /// left as it was.
        /// </summary>
        public void GetSensorInfo(Guid uid, ref CommonLib.Channels.Sensor sensor)
        {
            BaseUnit unit = m_DataCenter.GetChannel(uid);

            if (unit != null && unit.GetType() == typeof(CommonLib.Channels.Sensor))
            {
                sensor = (CommonLib.Channels.Sensor)unit;
            }

            return;
        }
        
        /// <summary>
        /// Broadcasts an event to every open viewer. Like the other broadcast helpers, it copies
        /// ViewerOrderList under its lock and calls the viewers from the copy, so the list can
        /// change during the loop without affecting the iteration.
        /// </summary>
        public int OnEventToInstantViewer(EventObj EvtObj)
        {
            InstantViewer[] arrinstantViewer = null;
            lock (ViewerOrderList)
            {
                if (ViewerOrderList.Count != 0)
                {
                    arrinstantViewer = new InstantViewer[ViewerOrderList.Count];
                    ViewerOrderList.CopyTo(arrinstantViewer);
                }
            }
            if (arrinstantViewer != null)
            {
                for (int i = 0; i < arrinstantViewer.Length; i++)
                {
                    arrinstantViewer[i].OnEvent(EvtObj);
                }
            }
            return 0;
        }
        /// <summary>
        /// Fallback keywords: three fixed language texts, used when the system supplies no
        /// confirm-type items.
        /// </summary>
        public void SetKeyWordLangText()
        {
            if (StrKeyWord.Count != 0)
            {
                StrKeyWord.Clear();
            }
            StrKeyWord.Add(CommonLanguage.GetText("IDS_CMS_EVENT_NORMAL"));
            StrKeyWord.Add(CommonLanguage.GetText("IDS_CMS_EVENT_ABNORMAL"));
            StrKeyWord.Add(CommonLanguage.GetText("IDS_CMS_EVENT_ETC"));

            InstantLanguage.KeyWordList = StrKeyWord;
        }
        /// <summary>
        /// Returns the Log carried by the event, or builds one from an EventLogTagObj. Any other
        /// first item, or no data, gives null. Status text maps New or NEW, Confirmed, and LOG or
        /// Log to the confirm states; other text leaves the Log's default status.
        /// </summary>
        public Log MakeLog(EventObj EvtObj)
        {
            Log cLog = null;
            if (EvtObj.m_lstData.Count == 0)
                return null;
            if (EvtObj.m_lstData[0].GetType() == typeof(Log))
            {
                cLog = EvtObj.m_lstData[0] as Log;
            }
            else if(EvtObj.m_lstData[0].GetType() == typeof(EventLogTagObj))
            {
                EventLogTagObj tag = (EventLogTagObj)EvtObj.m_lstData[0];
                cLog = new Log();
                cLog.Uuid = tag.m_nUID;
                cLog.m_DeviceUuid = tag.m_nDevUID;
                cLog.m_strDescription = tag.m_strConFirmDescription; //확인 시 입력된 설명 

                cLog.m_strKeyword = tag.Keyword;//키워드
                cLog.m_strUser = tag.User;//확인 유저
                cLog.m_nDeviceTime = tag.m_DeviceTick; //장비에서 온 시간.

                cLog.m_nType = tag.m_nType;

                cLog.m_evtExtraInfo = tag.m_evtExternalObj;

                if (tag.Status == "New" || tag.Status == "NEW")
                    cLog.m_nStatus = CONFIRM_STATUS.CONFIRM_NEW; //new 이벤트
                else if (tag.Status == "Confirmed")
                    cLog.m_nStatus = CONFIRM_STATUS.CONFIRM_CONFIRMED;
                else if (tag.Status == "LOG" || tag.Status == "Log")
                    cLog.m_nStatus = CONFIRM_STATUS.CONFIRM_LOG;

                cLog.m_nLogID = tag.LogUid;

                // Year 1 is the value of an unset DateTime, so such times are not copied and the
                // Log keeps its own values.
                if (tag.DtConfirmTime.Year != 1)
                    cLog.m_tConfirmTime = tag.DtConfirmTime; //확인 시간

                if (tag.DtOccurrencePCTime.Year != 1)
                    cLog.m_tTime = tag.DtOccurrencePCTime; //pc time

                if (tag.DtOccurrenceDeviceTime.Year != 1)
                    cLog.m_tLocalTime = tag.DtOccurrenceDeviceTime; //발생 장비의 시간

                cLog.m_strKeyword = tag.Keyword;//키워드
                cLog.m_nSourceType = tag.CurrentLog.m_nSourceType;
                cLog.m_strLogMsg = tag.CurrentLog.m_strLogMsg;
                // PlayTimeTick is copied only when set, so GetPosTime otherwise falls back to the
                // device tick.
                if(tag.PlayTimeTick !=0)
                {
                    cLog.PlayTimeTick = tag.PlayTimeTick;
                }
                
                
            }

            return cLog;
        }
        /// <summary>
        /// Login prepares the pop-up pipeline in this order: user rights and password, keywords, a
        /// system info request, fresh screen id slots, the scheduled report, the queue and a new
        /// worker thread, and finally the START status that lets OnEvent queue events.
        /// </summary>
        int Evt_Login(EventObj EvtObj)
        {
            m_bIsUILock = false;
            for (int i = 0; i < EvtObj.m_lstData.Count; i++)
            {
                if (EvtObj.m_lstData[i].GetType() == typeof(UserGroup))
                {
                    UserGroup userGroup = EvtObj.m_lstData[i] as UserGroup;
                    if (userGroup == null)
                        return 0;
                    // A later UserGroup or User item in the data overwrites an earlier one.
                    CurrentUserCap = userGroup.m_nPermission;
                    CurrentUserGroup = userGroup;
                }
                else if (EvtObj.m_lstData[i].GetType() == typeof(User))
                {
                    User user = EvtObj.m_lstData[i] as User;
                    if(user != null)
                    {
                        m_strPassword = user.m_strPassword;
                    }
                }
            }

            if(StrKeyWord.Count != 0)
            {
                StrKeyWord.Clear();
            }
            // Each confirm-type item's text becomes one keyword.
            if(m_DataCenter.SysInfo != null && m_DataCenter.SysInfo.m_dicConfirmTypeItem != null)
            {
                foreach(var dic in m_DataCenter.SysInfo.m_dicConfirmTypeItem)
                {
                    StrKeyWord.Add(dic.Value);
                }
            }
            
            InstantLanguage.KeyWordList = StrKeyWord;

            if (m_DataCenter.SysInfo != null && m_DataCenter.SysInfo.m_dicConfirmTypeItem != null && m_DataCenter.SysInfo.m_dicConfirmTypeItem.Count != 0)
            {
                bConfirmMenuItem = true;
            }
            // With no confirm-type items the three default keywords are used.
            if (StrKeyWord.Count == 0)
            {
                SetKeyWordLangText();
            }
            {

                RequestObj req = new RequestObj();
                req.m_nCommand = REQ_TYPE.CMS_REQ_GET_OBJECT;
                req.m_nSubCommand = SUB_REQ_TYPE.CMS_REQ_SYSTEM;
                // The reply is handled in Res_GetObject, which applies the viewer limit and caches
                // the display settings.
                this.Request(ref req);

                // 최대 Viewer Count 만큼  Id Dic을 초기화 함.
                this.InitializeManager();

                
                //스케줄리포트 기능 매니저에서 처리하기로 함
                if (INI_VALUE.SCHEDULE_REPORT)
                {
                    // The scheduled monthly report is set up only when the INI switch is on.
                    this.InitializeScheduledReportingTask();
                }

                // The queue is kept across logins, so events left from a previous session are
                // still processed.
                if (m_LogQueue == null)
                    m_LogQueue = new Queue();

                // Thread Start
                // A new worker thread is started on each login; a worker still running from a
                // login without a logout between them is stopped first.
                LogThreadStop();
                // m_bExit is cleared after the old worker is stopped, because LogThreadStop sets
                // it.
                m_bExit = false;
                m_WorkerThread = null;
                m_WorkerThread = new Thread(InstantViewerPopupThread);
                m_WorkerThread.Start();
                // Queuing in OnEvent begins only from here.
                m_nStatus = CommonLib.SERVICE_STATUS.SRV_STATUS_START;
                return 0;
            }
        }
        /// <summary>
        /// Returns false for a tag with status "LOG" and type 3002, for any tag with status "Log",
        /// and for any tag of type 6000; true otherwise.
        /// </summary>
        public bool AvailableShowInstantViewer(EventLogTagObj TempLogTag)
        {
            if ((TempLogTag.m_strStatus == "LOG" && TempLogTag.m_nType == 3002 && TempLogTag.m_nType != 3207 && TempLogTag.m_nType != 3209) ||
                (TempLogTag.m_strStatus == "Log") || (TempLogTag.m_nType == 6000))
                return false;
            else
                return true;
        }
        /// <summary>
        /// Filters the tag or log, then asks the site manager for the event's action table with
        /// SHOW_INSTANT and param 2. The reply comes back to OnResponse, and Res_ShowInstantViewer
        /// opens it live, since only param 0 means playback.
        /// </summary>
        int Evt_ShowInstantViewer(EventObj EvtObj)
        {
            {
                if (EvtObj.m_lstData[0].GetType() == typeof(EventLogTagObj))
                {
                    EventLogTagObj tag = EvtObj.m_lstData[0] as EventLogTagObj;
                    if (tag == null)
                        return 0;
                    if (AvailableShowInstantViewer(tag) == false)
                        return 0;
                }
                else if (EvtObj.m_lstData[0].GetType() == typeof(Log))
                {
                    Log LogObj = EvtObj.m_lstData[0] as Log;
                    if (LogObj == null)
                        return 0;
                    // Logs of type 6000 or 3000, and logs already in the LOG state, are not shown.
                    if (LogObj.m_nType == 6000 || LogObj.m_nType == 3000 ||
                    LogObj.m_nStatus == CONFIRM_STATUS.CONFIRM_LOG)
                        return 0;
                }

                RequestObj req = new RequestObj();
                req.m_nCommand = REQ_TYPE.CMS_REQ_GET_OBJECT;
                req.m_nSubCommand = SUB_REQ_TYPE.CMS_REQ_SHOW_INSTANT;
                // Param 2 is one of the two values OnResponse passes on to Res_ShowInstantViewer,
                // where it means live.
                req.m_nParam = 2;
                req.m_nNodeUuid = EvtObj.m_Uuid;
                req.m_lstData.Add(MakeLog(EvtObj));

                this.Request(ref req);              
            }
            return 0;
        }

        /// <summary>
        /// Finds the time zone of the recorder behind a uid. When the unit's channel type value is
        /// 0x1008 the unit itself is used; otherwise its parent is used if that parent is exactly a
        /// Recorder. Returns null when neither applies.
        /// </summary>
        public TimeZoneInfo2 GetDeviceTzi(Guid nUID)
        {
            TimeZoneInfo2 tzi = null;
            BaseUnit unit = m_DataCenter.GetChannel(nUID);
            if (unit != null)
            {
                CommonLib.Channels.Recorder Tmp_DeviceInfo = null;
                if ((int)(unit.ChannelType) == 0x1008)
                {
                    Tmp_DeviceInfo = (Recorder)unit;
                }
                else
                {
                    Tmp_DeviceInfo = m_DataCenter.GetChannel(unit.ParentUuid) as CommonLib.Channels.Recorder;
                }
                if (Tmp_DeviceInfo != null && Tmp_DeviceInfo.GetType() == typeof(CommonLib.Channels.Recorder))
                {
                    tzi = Tmp_DeviceInfo.m_TimeZone;
                }
            }

            return tzi;
        }

        /// <summary>
        /// Converts the log's tick to the device's local wall time with its DST flag. The tick is
        /// PlayTimeTick when set, else m_nDeviceTime, truncated to 32 bits. With a recorder time
        /// zone the tick is read as UTC and converted to that zone; without one it is read as local
        /// time. When no recorder is found at all, the result is the log's m_tTime with DST 0.
        /// </summary>
        public SYSTEM_TIME GetPosTime(Log log)
        {
            TimeZoneInfo2 tzi = GetDeviceTzi(log.Uuid);
            
            DateTime ntime = new DateTime();
            SYSTEM_TIME time = new SYSTEM_TIME();
            

            uint systick = 0;
            if (log.PlayTimeTick != 0)
                systick = (uint)log.PlayTimeTick;
            else
                systick = (uint)log.m_nDeviceTime;

            if (tzi != null)  // 타임존 정보가 있다면 타임존을 변환한다.
            {
                DateTime utcTime = CommUtil.ConvertTimeTToDateTime(systick, DateTimeKind.Utc);

                TimeZoneInfo timezoneInfo = tzi.GetTimeZoneInfo();
                ntime = TimeZoneInfo.ConvertTime(utcTime, timezoneInfo);
            }
            else  // 없다면 단순 Local 로 변경
            {
                DateTime dateTime = CommUtil.ConvertTimeTToDateTime(systick, DateTimeKind.Local);
                time = new SYSTEM_TIME(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second, 0);
            }

            // 현재 타임존의 DST 를 체크한다
            CommonLib.Channels.Recorder tmp_DeviceInfo = Search_DeviceInfo(log.Uuid) ?? m_DataCenter.GetChannel(log.Uuid) as CommonLib.Channels.Recorder;
            // Recorder lookup: the parent of the log source first, then the source itself when it
            // is a Recorder.
            if (tmp_DeviceInfo != null)
            {
                if (tmp_DeviceInfo.m_TimeZone != null)
                {
                    time = new SYSTEM_TIME(ntime.Year, ntime.Month, ntime.Day, ntime.Hour, ntime.Minute, ntime.Second, 0);
                    // DST is judged for the converted time in the recorder's own time zone.
                    time.bDST = tmp_DeviceInfo.m_TimeZone.IsDaylightSavingTime(ntime) ? (Byte)1 : (Byte)0;
                }
            }
            else
            {
                time = new SYSTEM_TIME(log.m_tTime.Year, log.m_tTime.Month, log.m_tTime.Day, log.m_tTime.Hour, log.m_tTime.Minute, log.m_tTime.Second, 0);
                time.bDST = 0;
            }

            return time;
        }
       

        /// <summary>
        /// Same conversion as GetPosTime, but it always starts from m_nDeviceTime and ignores
        /// PlayTimeTick.
        /// </summary>
        public SYSTEM_TIME GetTime(Log log)
        {
            TimeZoneInfo2 tzi = GetDeviceTzi(log.Uuid);
            DateTime ntime = new DateTime();
            SYSTEM_TIME time = new SYSTEM_TIME();

            uint systick = (uint)log.m_nDeviceTime;

            if (tzi != null)  // 타임존 정보가 있다면 타임존을 변환한다.
            {
                DateTime utcTime = CommUtil.ConvertTimeTToDateTime(systick, DateTimeKind.Utc);

                TimeZoneInfo timezoneInfo = tzi.GetTimeZoneInfo();
                ntime = TimeZoneInfo.ConvertTime(utcTime, timezoneInfo);
            }
            else  // 없다면 단순 Local 로 변경
            {
                DateTime dateTime = CommUtil.ConvertTimeTToDateTime(systick, DateTimeKind.Local);
                time = new SYSTEM_TIME(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second, 0);
            }

            // 현재 타임존의 DST 를 체크한다
            CommonLib.Channels.Recorder tmp_DeviceInfo = Search_DeviceInfo(log.Uuid) ?? m_DataCenter.GetChannel(log.Uuid) as CommonLib.Channels.Recorder;
            if (tmp_DeviceInfo != null)
            {
                if (tmp_DeviceInfo.m_TimeZone != null)
                {
                    time = new SYSTEM_TIME(ntime.Year, ntime.Month, ntime.Day, ntime.Hour, ntime.Minute, ntime.Second, 0);
                    time.bDST = tmp_DeviceInfo.m_TimeZone.IsDaylightSavingTime(ntime) ? (Byte)1 : (Byte)0;
                }
            }
            else
            {
                time = new SYSTEM_TIME(log.m_tTime.Year, log.m_tTime.Month, log.m_tTime.Day, log.m_tTime.Hour, log.m_tTime.Minute, log.m_tTime.Second, 0);
                time.bDST = 0;
            }

            return time;
        }

        /// <summary>
        /// Param 1 (manual) opens a playback viewer straight away through ShowByLog with context
        /// timing. Any other param asks the site manager first, and only a reply with param 0 or 2
        /// comes back through Res_ShowInstantViewer.
        /// </summary>
        int Evt_ShowInstantPlayer(EventObj EvtObj)
        {
            if (EvtObj.m_nParam == 1)    // manual
            {
                if (EvtObj.m_lstData.Count > 0)
                {
                    EventLogTagObj logtag = EvtObj.m_lstData[0] as EventLogTagObj;
                    if (logtag != null)
                    {
                        ManualPlayerPopupRect = logtag.MonitorRect;    

                        Log newLog = MakeLog(EvtObj);
                        if (newLog != null)
                        {
                            // 원래 디바이스 시간으로 변경한다
                            if(logtag.m_nType != 9101)
                            {
                                // ShowByLog builds the context event time from m_tTime, so m_tTime
                                // is replaced with the tag's device time; type 9101 logs keep
                                // theirs.
                                newLog.m_tTime = logtag.DeviceTime.ToDateTime();
                            }
                            

                            // The tag's uid is passed as the camera id, in playback and context
                            // mode, with no action table.
                            this.ShowByLog(newLog, logtag.m_nUID, true, true, null);
                        }
                    }
                }
            }
            else        // list
            {
                EventLogTagObj logtag;
                if(EvtObj.m_lstData.Count > 0)
                {
                    logtag = EvtObj.m_lstData[0] as EventLogTagObj;
                    if(logtag != null)
                    {
                        ManualPlayerPopupRect = logtag.MonitorRect;
                    }
                }
                RequestObj req = new RequestObj();
                req.m_nCommand = REQ_TYPE.CMS_REQ_GET_OBJECT;
                req.m_nSubCommand = SUB_REQ_TYPE.CMS_REQ_SHOW_INSTANT;
                // The event's param travels in the request; OnResponse acts only on a reply whose
                // param is 0 (playback) or 2 (live).
                req.m_nParam = EvtObj.m_nParam;
                req.m_nNodeUuid = EvtObj.m_Uuid;
                req.m_lstData.Add(MakeLog(EvtObj));

                this.Request(ref req);
            }
            return 0;
        }

        /// <summary>
        /// Pushes the current InstantLanguage texts to each viewer and then forwards the event to
        /// it.
        /// </summary>
        public int UpdateLanguageInstantViewer(EventObj EvtObj)
        {
            InstantViewer[] arrinstantViewer = null;
            lock (ViewerOrderList)
            {
                if (ViewerOrderList.Count != 0)
                {
                    arrinstantViewer = new InstantViewer[ViewerOrderList.Count];
                    ViewerOrderList.CopyTo(arrinstantViewer);
                }
            }
            if (arrinstantViewer != null)
            {
                for (int i = 0; i < arrinstantViewer.Length; i++)
                {
                    arrinstantViewer[i].SetComponentText(InstantLanguage);
                    arrinstantViewer[i].OnEvent(EvtObj);
                }
            }
            return 0;
        }
        /// <summary>
        /// Forwards display-setting changes (OSD, date and time format) to each viewer's screen.
        /// </summary>
        public void UpdateInstantViewerXScreen(EventObj EvtObj)
        {
            InstantViewer[] arrinstantViewer = null;
            lock (ViewerOrderList)
            {
                if (ViewerOrderList.Count != 0)
                {
                    arrinstantViewer = new InstantViewer[ViewerOrderList.Count];
                    ViewerOrderList.CopyTo(arrinstantViewer);
                }
            }
            if (arrinstantViewer != null)
            {
                for (int i = 0; i < arrinstantViewer.Length; i++)
                {
                    arrinstantViewer[i].m_InsXScreen.OnEvent(EvtObj);
                }
            }
        }

        /// <summary>
        /// Restarts every viewer's auto-close timer after the discard duration changes.
        /// </summary>
        public void UpdateInstantViewerAutoFormCloseTimer(EventObj EvtObj)
        {
            InstantViewer[] arrinstantViewer = null;
            lock (ViewerOrderList)
            {
                if (ViewerOrderList.Count != 0)
                {
                    arrinstantViewer = new InstantViewer[ViewerOrderList.Count];
                    ViewerOrderList.CopyTo(arrinstantViewer);
                }
            }
            if (arrinstantViewer != null)
            {
                for (int i = 0; i < arrinstantViewer.Length; i++)
                {
                    arrinstantViewer[i].RestartAutoFormCloseTimer();
                }
            }
        }

        /// <summary>
        /// Switches each viewer between camera Name and Name2 and forwards the event.
        /// </summary>
        public void UpdateViewCameraNameOfDevice(EventObj EvtObj, int nNameOfDevice)
        {
            InstantViewer[] arrinstantViewer = null;
            lock (ViewerOrderList)
            {
                if (ViewerOrderList.Count != 0)
                {
                    arrinstantViewer = new InstantViewer[ViewerOrderList.Count];
                    ViewerOrderList.CopyTo(arrinstantViewer);
                }
            }
            if (arrinstantViewer != null)
            {
                for (int i = 0; i < arrinstantViewer.Length; i++)
                {
                    arrinstantViewer[i].UpdateViewCameraNameOfDevice(nNameOfDevice);
                    arrinstantViewer[i].OnEvent(EvtObj);
                }
            }
        }
        /// <summary>
        /// System updates compare SysInfo with the values cached from the system reply and push
        /// only what changed. Language, OSD and date/time changes form one else-if chain, so one
        /// event handles at most one of them, with language first. Discard duration and camera-name
        /// mode are checked independently.
        /// </summary>
        int Evt_UpdateObject(EventObj EvtObj)
        {
            if (EvtObj.m_nSubCommand == SUB_EVENT_TYPE.CMS_EVENT_SYSTEM)
            {
                if (!bConfirmMenuItem)
                {
                    SetKeyWordLangText();
                }
                // Each system update re-applies the viewer limit, adding or removing screen id
                // slots.
                this.SetMaxViewerCount();
                if (EvtObj.m_lstData[0].GetType() == typeof(SystemInfo))
                {
                    SystemInfo info = EvtObj.m_lstData[0] as SystemInfo;
                    if (info != null)
                    {
                        if (m_nCurLanguageType != info.m_nLanguage)
                        {
                            m_nCurLanguageType = info.m_nLanguage;
                            this.InitLanguage();
                            this.UpdateLanguageInstantViewer(EvtObj);
                        }
                        
                        else if (m_nCurDisplayOSDType != info.m_nDisplayOSD)
                        {
                            m_nCurDisplayOSDType = info.m_nDisplayOSD;
                            this.UpdateInstantViewerXScreen(EvtObj);
                        }
                        else if (m_nDateFormat != info.m_nDateFormat || m_nTimeFormat != info.m_nTimeFormat)
                        {
                            m_nDateFormat = info.m_nDateFormat;
                            m_nTimeFormat = info.m_nTimeFormat;
                            this.UpdateInstantViewerXScreen(EvtObj);
                        }

                        if (m_nDiscardDuration != info.m_nInstantDiscardDuration)
                        {
                            m_nDiscardDuration = info.m_nInstantDiscardDuration;
                            this.UpdateInstantViewerAutoFormCloseTimer(EvtObj);
                        }
                        int nViewCamName2 = info.m_bViewCamName2 ? 1 : 0;
                        if (nViewCamName2 != this.m_nViewCameraNameOfDevice)
                        {
                            this.UpdateViewCameraNameOfDevice(EvtObj, info.m_bViewCamName2 ? 1 : 0);
                            m_nViewCameraNameOfDevice = info.m_bViewCamName2 ? 1 : 0;
                        }
                    }
                }
            }
            else if (EvtObj.m_nSubCommand == SUB_EVENT_TYPE.CMS_EVENT_LANGUAGE_OBJECT)
            {
                this.UpdateLanguageInstantViewer(EvtObj);
            }
            else if (EvtObj.m_nSubCommand == SUB_EVENT_TYPE.CMS_EVENT_USER_GROUP)
            {
                UserGroup group = EvtObj.m_lstData[0] as UserGroup;
                // Only the logged-in user's own group updates the rights; every group update is
                // forwarded to the viewers.
                if (group != null && CurrentUserGroup.Uuid == group.Uuid)
                {
                    lock (CurrentUserGroup)
                    {
                        CurrentUserGroup = group;
                        CurrentUserCap = group.m_nPermission;
                    }
                }
                this.OnEventToInstantViewer(EvtObj);
            }
            else
                this.OnEventToInstantViewer(EvtObj);
            return 0;
        }
        /// <summary>
        /// STOP is set before forwarding, so OnEvent drops new events; the worker is stopped last.
        /// Events already queued stay in m_LogQueue until the next login.
        /// </summary>
        private int Evt_Logout(EventObj EvtObj)
        {
            m_bIsUILock = false;
            this.m_nStatus = CommonLib.SERVICE_STATUS.SRV_STATUS_STOP;
            this.OnEventToInstantViewer(EvtObj);
            // Thread Stop
            LogThreadStop();
            return 0;
        }
        /// <summary>
        /// Sends a PTZ control event only to the first viewer showing the camera named in its
        /// PtzAuthority; events with other data are ignored.
        /// </summary>
        int Evt_PtzAuthority(EventObj EvtObj)
        {
            InstantViewer[] arrinstantViewer = null;
            if (EvtObj.m_lstData[0].GetType() != typeof(CommonLib.Control.PtzAuthority))
                return 0;
            CommonLib.Control.PtzAuthority ptzAuthority = (CommonLib.Control.PtzAuthority)EvtObj.m_lstData[0];

            lock (ViewerOrderList)
            {
                if (ViewerOrderList.Count != 0)
                {
                    arrinstantViewer = new InstantViewer[ViewerOrderList.Count];
                    ViewerOrderList.CopyTo(arrinstantViewer);
                }
            }
            if (arrinstantViewer != null)
            {
                for (int i = 0; i < arrinstantViewer.Length; i++)
                {
                    if (ptzAuthority.Uuid == arrinstantViewer[i].CurrentCamId)
                    {
                        arrinstantViewer[i].OnEvent(EvtObj);
                        break;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Stores the show flag that PopupInstantViewer checks before showing each queued event.
        /// </summary>
        private int Evt_ShowViewer(EventObj evt)
        {
            if (evt.m_lstData.Count == 0)
                return 0;
            if (evt.m_lstData[0].GetType() != typeof(CommonLib.Control.ShowViewer))
                return 0;

            CommonLib.Control.ShowViewer showviewer = evt.m_lstData[0] as CommonLib.Control.ShowViewer;
            if (showviewer == null)
                return 0;

            m_bShowViewer = showviewer.m_bShow;
            return 0;
        }

        /// <summary>
        /// Entry for events from the site manager; IInstantInput hands calls from other threads to
        /// PushMessage. EventActionInfo events are queued for the worker, the sound check runs for
        /// each event that gets past the status check, and the command is then dispatched. While
        /// stopped, only logout is processed.
        /// </summary>
        public override int OnEvent(EventObj EvtObj)
        {
            // Nothing is processed once the form is being disposed.
            if (IsDisposed || Disposing)
                return 0;
            if (m_nStatus == SERVICE_STATUS.SRV_STATUS_STOP && EvtObj.m_nCommand != EVENT_TYPE.CMS_EVENT_LOGOUT)
                return 0;

            // 인스턴트 뷰어 동작 중인 경우에만 큐에 Push함
            if (m_nStatus == CommonLib.SERVICE_STATUS.SRV_STATUS_START && m_LogQueue != null && GetUseableInstantViewer() == true)
            {
                if (EvtObj.m_lstData != null && EvtObj.m_lstData.Count > 0)
                {
                    // The queue keeps the newest MAX_INSTANT_VIEWER_CNT events: when it is full
                    // the oldest is dropped before the new one is added.
                    if (EvtObj.m_lstData[0].GetType() == typeof(EventActionInfo))
                    {
                        lock (m_LogQueue)
                        {
                            LogManager.OutputDebugString((UInt32)EventAction.EVTACT, this, string.Format("[EVENTACTION] Receive EventActionInfo"));
                            if (m_LogQueue.Count < DEF_VALUE.MAX_INSTANT_VIEWER_CNT)
                            {
                                m_LogQueue.Enqueue(EvtObj);
                            }
                            else
                            {
                                m_LogQueue.Dequeue();
                                m_LogQueue.Enqueue(EvtObj);
                            }
                        }
                    }
                }
            }

            // 모델이 VMD NVR 이 아닐 경우에만 동작해야 한다.
            // VMD NVR 의 경우 알람팝업 매니저 통해서 동작한다.
            if (CommUtil.GetModelType() != MODEL_TYPE.VMD_NVR)
                this.DoSoundPlay(EvtObj);


            switch (EvtObj.m_nCommand)
            {
                // CMS_EVENT_OPEN_INSTANT either restores all viewers (ACTIVATE_INSTANT) or asks
                // for a new pop-up.
                case EVENT_TYPE.CMS_EVENT_OPEN_INSTANT:
                    if (EvtObj.m_nSubCommand == SUB_EVENT_TYPE.CMS_EVENT_ACTIVATE_INSTANT)
                    {
                        this.ActivateAllInstantViewer(EvtObj);
                    }
                    else
                    {
                        this.Evt_ShowInstantViewer(EvtObj);
                    }
                    break;
                case EVENT_TYPE.CMS_EVENT_LOG_POPUP:
                    this.Evt_ShowInstantPlayer(EvtObj);
                    break;
                case EVENT_TYPE.CMS_EVENT_POLICY:
                    OnEventToInstantViewer(EvtObj);
                    break;
                case EVENT_TYPE.CMS_EVENT_UPDATE_OBJECT:
                    this.Evt_UpdateObject(EvtObj);
                    break;
                case EVENT_TYPE.CMS_EVENT_LOGIN:
                    this.Evt_Login(EvtObj);
                    break;
                case EVENT_TYPE.CMS_EVENT_LOGOUT:
                    this.Evt_Logout(EvtObj);
                    break;
                case EVENT_TYPE.CMS_EVENT_PTZ_AUTHORITY:
                case EVENT_TYPE.CMS_EVENT_PTZ_PRESET:
                case EVENT_TYPE.CMS_EVENT_PTZ_AUX:
                    this.OnEventToInstantViewer(EvtObj);
                    break;
                case EVENT_TYPE.CMS_EVENT_PTZ_CONTROL:
                    this.Evt_PtzAuthority(EvtObj);
                    break;
                case EVENT_TYPE.CMS_EVENT_PLAY_VIDEO:
                    {
                        // POSVIDEO play events close the viewers showing the same log.
                        if(EvtObj.m_nCommand == EVENT_TYPE.CMS_EVENT_PLAY_VIDEO && EvtObj.m_nSubCommand == SUB_EVENT_TYPE.CMS_EVENT_PLAY_POSVIDEO) // 포스로 인하여 서브명령이 추가됨
                            this.ConfirmedInstantViewerClose(EvtObj);
                    }
                    break;
                case EVENT_TYPE.CMS_EVENT_MEDIA_OPEN:
                case EVENT_TYPE.CMS_EVENT_MEDIA_CLOSE:
                case EVENT_TYPE.CMS_EVENT_PLAYBACK_SEEK:
                case EVENT_TYPE.CMS_EVENT_MEDIA_GET_FRAME_NEXT:
                case EVENT_TYPE.CMS_EVENT_MEDIA_GET_FRAME_REVERSE:
                case EVENT_TYPE.CMS_EVENT_MEDIA_STATUS:
                case EVENT_TYPE.CMS_EVENT_DEVICE_STATUS:
                    this.OnEventToInstantViewer(EvtObj);
                    break;
                case EVENT_TYPE.CMS_EVENT_TIMER:
                    // Starts or stops the monthly report timer.
                    this.OnOffTimer(EvtObj);
                    break;
                case EVENT_TYPE.CMS_EVENT_SHOW_VIEWER:
                    this.Evt_ShowViewer(EvtObj);
                    break;
                case EVENT_TYPE.CMS_EVENT_NORECORDINGEVENT_SOUND_STOP:
                    //소리 무한 루프인 NVR의 경우, 이벤트 발생 시 중지를 위한 이벤트 
                    Win32API.PlaySound(null, IntPtr.Zero, Win32API.PlaySoundFlags.SND_SYNC);
                    break;
                case EVENT_TYPE.CMS_EVENT_NORECORDINGNVR_LOCKED:
                    // UI 락이 걸린 경우 이벤트
                    m_bIsUILock = true;
                    // Enabled is the inverse of the lock flag, so locking disables every open
                    // viewer and unlocking enables them again.
                    this.UILockInstantViewer(!m_bIsUILock);
                    break;
                case EVENT_TYPE.CMS_EVENT_NORECORDINGNVR_UNLOCKED:
                    // UI 락이 풀린 경우 이벤트
                    m_bIsUILock = false;
                    this.UILockInstantViewer(!m_bIsUILock);
                    break;
                case EVENT_TYPE.CMS_EVENT_POSCONNECT:
                case EVENT_TYPE.CMS_EVENT_POSDISCONNECT:
                case EVENT_TYPE.CMS_EVENT_POSDATA:
                    this.OnEventToInstantViewer(EvtObj);
                    break;
                case EVENT_TYPE.CMS_EVENT_SEARCH_CALENDAR:
                    this.OnEventToInstantViewer(EvtObj);
                    break;
                default:
                    break;
            }

            return 0;
        }

        /// <summary>
        /// Restores every viewer to the normal window state, bringing minimized ones back.
        /// </summary>
        public int ActivateAllInstantViewer(EventObj EvtObj)
        {
            InstantViewer[] arrinstantViewer = null;

            lock (ViewerOrderList)
            {
                if (ViewerOrderList.Count != 0)
                {
                    arrinstantViewer = new InstantViewer[ViewerOrderList.Count];
                    ViewerOrderList.CopyTo(arrinstantViewer);
                }
            }
            if (arrinstantViewer != null)
            {
                for (int i = 0; i < arrinstantViewer.Length; i++)
                {
                    arrinstantViewer[i].WindowState = FormWindowState.Normal;
                }
            }
            return 0;
        }
        /// <summary>
        /// Sets Enabled on every open viewer; new viewers pick up the lock state in InitialPlay.
        /// </summary>
        public int UILockInstantViewer(bool bEnable)
        {
            InstantViewer[] arrinstantViewer = null;

            lock (ViewerOrderList)
            {
                if (ViewerOrderList.Count != 0)
                {
                    arrinstantViewer = new InstantViewer[ViewerOrderList.Count];
                    ViewerOrderList.CopyTo(arrinstantViewer);
                }
            }
            if (arrinstantViewer != null)
            {
                for (int i = 0; i < arrinstantViewer.Length; i++)
                {
                    arrinstantViewer[i].Enabled = bEnable;
                }
            }
            return 0;
        }
        private delegate void DeleConfirmedInstantViewerClose(EventObj EvtObj);
        /// <summary>
        /// Closes, on the UI thread, each viewer whose current log has the same uuid and log id as
        /// the event's Log. A match needs both values, so other events from the same source stay
        /// open.
        /// </summary>
        public void ConfirmedInstantViewerClose(EventObj EvtObj)
        {
            if (this.InvokeRequired)
            {
                DeleConfirmedInstantViewerClose del = new DeleConfirmedInstantViewerClose(this.ConfirmedInstantViewerClose);
                this.Invoke(del, new object[] { EvtObj });
            }
            else
            {
                InstantViewer[] arrinstantViewer = null;
                Log cLog = EvtObj.m_lstData[0] as Log;
                if (cLog != null)
                {
                    lock (ViewerOrderList)
                    {
                        if (ViewerOrderList.Count != 0)
                        {
                            arrinstantViewer = new InstantViewer[ViewerOrderList.Count];
                            ViewerOrderList.CopyTo(arrinstantViewer);
                        }
                    }
                    if (arrinstantViewer != null)
                    {
                        for (int i = 0; i < arrinstantViewer.Length; i++)
                        {
                            if (cLog.Uuid == arrinstantViewer[i].CurrentLog.Uuid && cLog.m_nLogID == arrinstantViewer[i].CurrentLog.m_nLogID)
                            {
                                arrinstantViewer[i].Close();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Broadcasts a reply to every open viewer.
        /// </summary>
        public void OnResponseToInstantViewer(RequestObj ResObj)
        {
            InstantViewer[] arrinstantViewer = null;
            lock (ViewerOrderList)
            {
                if (ViewerOrderList.Count != 0)
                {
                    arrinstantViewer = new InstantViewer[ViewerOrderList.Count];
                    ViewerOrderList.CopyTo(arrinstantViewer);
                }
            }
            if (arrinstantViewer != null)
            {
                for (int i = 0; i < arrinstantViewer.Length; i++)
                {
                    arrinstantViewer[i].OnResponse(ResObj);
                }
            }
        }
        /// <summary>
        /// Fills InstantLanguage from the language table. Called on each system reply and when the
        /// language changes, before the texts are pushed to the viewers.
        /// </summary>
        private void InitLanguage()
        {
            InstantLanguage.strlbTime = CommonLanguage.GetText("IDS_CMS_EVENT_OCCURTIME");
            InstantLanguage.strlbStatus = CommonLanguage.GetText("IDS_CMS_STATUS");
            InstantLanguage.strlbUserName = CommonLanguage.GetText("IDS_CMS_USER");
            InstantLanguage.strlbEvtType = CommonLanguage.GetText("IDS_CMS_EVENT_TYPE");
            InstantLanguage.strlbType = CommonLanguage.GetText("IDS_CMS_ALARMSTATUS_MESSAGE");
            InstantLanguage.strlbConfirm = CommonLanguage.GetText("IDS_CMS_STATUSACTION_MESSAGE");
            InstantLanguage.strbtConfirm = CommonLanguage.GetText("IDS_CMS_EVENT_CONFRIM");
            InstantLanguage.strNowPercent = CommonLanguage.GetText("IDS_CMS_SCRREN_NOWPECENT");
            InstantLanguage.strZoomIn = CommonLanguage.GetText("IDS_CMS_SCREEN_ZOOMIN");
            InstantLanguage.strZoomOut = CommonLanguage.GetText("IDS_CMS_SCREEN_ZOOMOUT");
            InstantLanguage.strOriginalSize = CommonLanguage.GetText("IDS_CMS_SCREEN_ORIGINALSIZE");

            InstantLanguage.strDevice = CommonLanguage.GetText("IDS_CMS_DEVICE");
            InstantLanguage.strOccurTime = CommonLanguage.GetText("IDS_CMS_EVENT_OCCURTIME");
            InstantLanguage.strConfirmTime = CommonLanguage.GetText("IDS_CMS_EVENT_CONFIRMTIME");

            InstantLanguage.strMotion = CommonLanguage.GetText("IDS_CMS_MOTION");
            InstantLanguage.strSensor = CommonLanguage.GetText("IDS_CMS_SENSOR");
            InstantLanguage.strPassing = CommonLanguage.GetText("IDS_CMS_PASSING");
            InstantLanguage.strEntering = CommonLanguage.GetText("IDS_CMS_ENTERING");
            InstantLanguage.strExiting = CommonLanguage.GetText("IDS_CMS_EXTING");
            InstantLanguage.strAppearing = CommonLanguage.GetText("IDS_CMS_APPEARING");
            InstantLanguage.strDisAppearing = CommonLanguage.GetText("IDS_CMS_DISAPPEARING");
            InstantLanguage.strSceneChange = CommonLanguage.GetText("IDS_CMS_SCENE_CHANGE");
            InstantLanguage.strTracking = CommonLanguage.GetText("IDS_CMS_TRACKING");
            InstantLanguage.strFaceDetect = CommonLanguage.GetText("IDS_CMS_FACE_DETECTING");
            InstantLanguage.strIllegalParking = CommonLanguage.GetText("IDS_CMS_EVENT_ILLEGAL_PARKING");
            InstantLanguage.strCrowding = CommonLanguage.GetText("IDS_CMS_EVENT_CROWDING");
            InstantLanguage.strWrongWay = CommonLanguage.GetText("IDS_CMS_EVENT_WRONGWAY");


            InstantLanguage.strVaMd = CommonLanguage.GetText("IDS_CMS_EVENT_MD");
            InstantLanguage.strVaMdZone = CommonLanguage.GetText("IDS_CMS_EVENT_MD_ZONE");
            InstantLanguage.strVideoLoss = CommonLanguage.GetText("IDS_CMS_VIDEO_LOSS");
            InstantLanguage.strSystem = CommonLanguage.GetText("IDS_CMS_SYSTEM");
            InstantLanguage.strTitle = CommonLanguage.GetText("IDS_CMS_INSTANT_VIEWER");
            InstantLanguage.strLinkedCam = CommonLanguage.GetText("IDS_CMS_INSTANT_LINKEDCAM");
            InstantLanguage.strScreenCapture = CommonLanguage.GetText("IDS_CMS_SCREEN_CAPTURE");
            InstantLanguage.strWrongPath = CommonLanguage.GetText("IDS_CMS_WRONG_PATH");
            InstantLanguage.strNotEnoughStorage = CommonLanguage.GetText("IDS_CMS_NOTENOUGH_STORAGE");
            InstantLanguage.strScreenCaptureCompleted = CommonLanguage.GetText("IDS_CMS_SCREENSAVE_COMPLETED");
            InstantLanguage.strScreenCaptureSucceed = CommonLanguage.GetText("IDS_CMS_SUCCEED_SCREENSAVE");
            InstantLanguage.strPrintInfoFromText = CommonLanguage.GetText("IDS_CMS_SCREENPRINT_INFO");
            InstantLanguage.strConfirmed = CommonLanguage.GetText("IDS_CMS_EVENT_CONFIRMED");
            InstantLanguage.strLog = CommonLanguage.GetText("IDS_CMS_LOG");
            InstantLanguage.strNew = CommonLanguage.GetText("IDS_CMS_NEW");
            InstantLanguage.strIvDetect = CommonLanguage.GetText("IDS_CMS_IV");
            InstantLanguage.strAudioDetection = CommonLanguage.GetText("IDS_CMS_AUDIO_DETECT");

            InstantLanguage.strDeviceDisConnect = CommonLanguage.GetText("IDS_CMS_LOG_DISCONNECT");
            InstantLanguage.strlbDescription = CommonLanguage.GetText("IDS_CMS_DESCRIPTION");
            InstantLanguage.strlbDeviceTime = CommonLanguage.GetText("IDS_CMS_EVENT_DEVICEOCCURTIME");
            InstantLanguage.strbtnGoto = CommonLanguage.GetText("IDS_CMS_GOTO_PALY");
            InstantLanguage.strRepeatPlayback = CommonLanguage.GetText("IDS_CMS_REPEAT_PLAYBACK");
        }
        /// <summary>
        /// Caches the system settings that Evt_UpdateObject later compares against, applies the
        /// viewer limit and loads the texts.
        /// </summary>
        public int Res_GetObject(RequestObj ResObj)
        {
            if (ResObj.m_nSubCommand == SUB_REQ_TYPE.CMS_REQ_SYSTEM)
            {
                SetMaxViewerCount();
                SystemInfo info = m_DataCenter.SysInfo;
                
                if (info != null)
                {

                    // These cached values are the baseline for change detection in
                    // Evt_UpdateObject.
                    m_nCurLanguageType = info.m_nLanguage;
                    m_nCurDisplayOSDType = info.m_nDisplayOSD;
                    m_nDateFormat = info.m_nDateFormat;
                    m_nTimeFormat = info.m_nTimeFormat;

                    m_nDiscardDuration = info.m_nInstantDiscardDuration;

                    this.InitLanguage();
                    m_nViewCameraNameOfDevice = info.m_bViewCamName2 ? 1 : 0;
                }
                
            }

            return 0;
        }

        /// <summary>
        /// Takes the user group's rights from a login reply; a null UserGroup item stops the scan.
        /// </summary>
        int Res_Login(RequestObj ResObj)
        {
            for (int i = 0; i < ResObj.m_lstData.Count; i++)
            {
                if (ResObj.m_lstData[i].GetType() == typeof(UserGroup))
                {
                    UserGroup userGroup = ResObj.m_lstData[i] as UserGroup;
                    if (userGroup == null)
                        break;
                    CurrentUserCap = userGroup.m_nPermission;
                    CurrentUserGroup = userGroup;
                }
            }
            return 0;
        }

        /// <summary>
        /// Routes a PTZ reply to the first viewer showing that camera. The first data item is cast
        /// directly rather than with as.
        /// </summary>
        int Res_PtzControl(RequestObj ResObj)
        {
            InstantViewer[] arrinstantViewer = null;

            CommonLib.Control.PtzCtrl ptzCtrl = (CommonLib.Control.PtzCtrl)ResObj.m_lstData[0];
            if (ptzCtrl != null)
            {
                lock (ViewerOrderList)
                {
                    if (ViewerOrderList.Count != 0)
                    {
                        arrinstantViewer = new InstantViewer[ViewerOrderList.Count];
                        ViewerOrderList.CopyTo(arrinstantViewer);
                    }
                }
                if (arrinstantViewer != null)
                {
                    for (int i = 0; i < arrinstantViewer.Length; i++)
                    {
                        if (ptzCtrl.Uuid == arrinstantViewer[i].CurrentCamId)
                        {
                            arrinstantViewer[i].OnResponse(ResObj);
                            break;
                        }
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Media-open replies go to every viewer, not only to the one that asked.
        /// </summary>
        int Res_MediaOpen(RequestObj ResObj)
        {
            MediaReq mediaReq = ResObj.m_lstData[0] as MediaReq;
            InstantViewer[] arrinstantViewer = null;
            if (mediaReq != null)
            {
                lock (ViewerOrderList)
                {
                    if (ViewerOrderList.Count != 0)
                    {
                        arrinstantViewer = new InstantViewer[ViewerOrderList.Count];
                        ViewerOrderList.CopyTo(arrinstantViewer);
                    }
                }
                if (arrinstantViewer != null)
                {
                    for (int i = 0; i < arrinstantViewer.Length; i++)
                    {
                        arrinstantViewer[i].OnResponse(ResObj);
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// PTZ authority replies go to the first viewer whose current camera matches.
        /// </summary>
        int Res_PtzAuthority(RequestObj ResObj)
        {
            CommonLib.Control.PtzAuthority req = ResObj.m_lstData[0] as CommonLib.Control.PtzAuthority;
            InstantViewer[] arrinstantViewer = null;
            if (req != null)
            {
                lock (ViewerOrderList)
                {
                    if (ViewerOrderList.Count != 0)
                    {
                        arrinstantViewer = new InstantViewer[ViewerOrderList.Count];
                        ViewerOrderList.CopyTo(arrinstantViewer);
                    }
                }
                if (arrinstantViewer != null)
                {
                    for (int i = 0; i < arrinstantViewer.Length; i++)
                    {
                        if (req.Uuid == arrinstantViewer[i].CurrentCamId)
                        {
                            arrinstantViewer[i].OnResponse(ResObj);
                            break;
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Picks the action table and the log from the reply, the last of each type winning, and
        /// opens the log through ShowByLog. Param 0 means playback and any other value live. The
        /// log's own uuid is passed as the camera id.
        /// </summary>
        public void Res_ShowInstantViewer(RequestObj Resobj)
        {
            EventActionTable evtActTable = null;
            Log log = null;
            for (int i = 0; i < Resobj.m_lstData.Count; i++)
            {
                if (Resobj.m_lstData[i].GetType() == typeof(EventActionTable))
                {
                    evtActTable = Resobj.m_lstData[i] as EventActionTable;
                }
                else if (Resobj.m_lstData[i].GetType() == typeof(Log))
                {
                    log = Resobj.m_lstData[i] as Log;
                }
            }
            bool bPlayback = false;
            if (Resobj.m_nParam == 0)
            {
                bPlayback = true;
            }
            if (log != null)
            {
                ShowByLog(log, log.Uuid, bPlayback, false, evtActTable);
            }
        }
        /// <summary>
        /// Dispatches replies from the site manager. Most are broadcast to the open viewers; login,
        /// system, pop-up, authority and report replies also update this manager's state.
        /// </summary>
        public override int OnResponse(RequestObj ResObj)
        {
            if (IsDisposed || Disposing)
                return 0;
            switch (ResObj.m_nCommand)
            {
                case REQ_TYPE.CMS_REQ_LOGIN:
                    return this.Res_Login(ResObj);
                case REQ_TYPE.CMS_REQ_GET_OBJECT:
                    if (ResObj.m_nSubCommand == SUB_REQ_TYPE.CMS_REQ_SYSTEM)
                    {
                        this.Res_GetObject(ResObj);
                    }
                    else if (ResObj.m_nSubCommand == SUB_REQ_TYPE.CMS_REQ_SHOW_INSTANT && (ResObj.m_nParam == 0 || ResObj.m_nParam == 2))
                    {
                        this.Res_ShowInstantViewer(ResObj);
                    }
                    break;
                case REQ_TYPE.CMS_REQ_SET_OBJECT:
                    {
                        SystemInfo info = m_DataCenter.SysInfo;
                        // After settings are saved, the camera-name mode is refreshed from
                        // SysInfo.
                        m_nViewCameraNameOfDevice = info.m_bViewCamName2 ? 1 : 0;
                    }
                    break;
                case REQ_TYPE.CMS_REQ_POLICY:
                    // A successful or partly successful playback start records the device with the
                    // requesting camera, unless the device is already recorded; later starts for
                    // that device are then answered locally by Request. The reply still reaches
                    // every viewer.
                    if (ResObj.m_nSubCommand == SUB_REQ_TYPE.CMS_REQ_STREAM_AUTHORITY_PLAYBACK_S && (ResObj.m_nResCode == RES_CODE.RES_SUCCESS || ResObj.m_nResCode == RES_CODE.RES_ERR_SUCCESS_SOME))
                    {
                        lock (m_dicAuthorizedDevice)
                        {
                            if (ResObj.m_lstData.Count != 0)
                            {
                                CommonLib.Control.SearchAuthority authority = ResObj.m_lstData[0] as CommonLib.Control.SearchAuthority;
                                if (authority != null && !m_dicAuthorizedDevice.ContainsKey(authority.Uuid))
                                {
                                    List<Guid> lstTmp = new List<Guid>();
                                    lstTmp.Add(ResObj.m_nNodeUuid);
                                    m_dicAuthorizedDevice[authority.Uuid] = lstTmp;

                                }
                            }

                        }
                    }

                    this.OnResponseToInstantViewer(ResObj);
                    break;
                case REQ_TYPE.CMS_REQ_PTZ_CONTROL:
                    return this.Res_PtzControl(ResObj);
                case REQ_TYPE.CMS_REQ_MEDIA_OPEN:
                    return this.Res_MediaOpen(ResObj);
                case REQ_TYPE.CMS_REQ_MEDIA_CLOSE:
                case REQ_TYPE.CMS_REQ_MEDIA_PAUSE:
                case REQ_TYPE.CMS_REQ_MEDIA_RESUME:
                    this.OnResponseToInstantViewer(ResObj);
                    break;
                case REQ_TYPE.CMS_REQ_PTZ_AUTHORITY:
                    return this.Res_PtzAuthority(ResObj);
                case REQ_TYPE.CMS_REQ_PLAYBACK_SEEK:
                case REQ_TYPE.CMS_REQ_PLAYBACK_PLAY:
                case REQ_TYPE.CMS_REQ_PLAYBACK_STOP:
                    this.OnResponseToInstantViewer(ResObj);
                    break;
                case REQ_TYPE.CMS_REQ_SEARCH_CALENDAR:
                    this.OnResponseToInstantViewer(ResObj);
                    break;
                case REQ_TYPE.CMS_REQ_SEARCH_TIMELINE:
                case REQ_TYPE.CMS_REQ_SEARCH_RECORD:
                case REQ_TYPE.CMS_REQ_SEARCH_THUMBNAIL:
                    this.OnResponseToInstantViewer(ResObj);
                    break;
                case REQ_TYPE.CMS_REQ_MEDIA_GET_FRAME_NEXT:
                case REQ_TYPE.CMS_REQ_MEDIA_GET_FRAME_REVERSE:
                case REQ_TYPE.CMS_REQ_POS_DATA:
                    this.OnResponseToInstantViewer(ResObj);
                    break;
                case REQ_TYPE.CMS_REQ_MAKE_REPORT_XML: // 월별 보고서 생성 응답부분
                    // A partial failure shows an error box; anything else goes on to build the
                    // report.
                    if (ResObj.m_nResCode == RES_CODE.RES_ERR_FAILURE_SOME)
                    {
                        System.Windows.Forms.MessageBox.Show("월별보고서 생성실패. 이벤트 데이터를 가져오는 데 실패했습니다.", "Error",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);

                    }
                    else
                        this.ReceiveLogResult(ResObj);

                    break;
                default:
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Returns true when the uid is a node in the first site configuration's table, and false
        /// when there is no site configuration or no such node.
        /// </summary>
        public bool GetAssignedDevice(Guid CamGuid)
        {
            List<BaseConfig> siteConfigList = m_DataCenter.GetConfigList(CONFIGURATION_TYPE.SITE);
            if (siteConfigList == null || siteConfigList.Count == 0)
            {
                return false;
            }
            SiteTable sitetable = m_DataCenter.GetSiteTable(siteConfigList[0].Uuid);
            List<SiteTable.ChannelNode> nodes = sitetable.List;

            SiteTable.ChannelNode node = nodes.Find(ch => ch.m_Uuid == CamGuid);
            if(node != null)
            {
                return true;
            }

            return false;
        }

        #endregion

        #region 로컬 녹화 데이터 및 보고서

        /// <summary>
        /// The timer is created with infinite due time and period, so it does not fire until
        /// RemoveLocalRecData arms it.
        /// </summary>
        public void InitGop()
        {
            RemoveDataTimer = new System.Threading.Timer(new TimerCallback(RemoveDataTimer_Tick), this, Timeout.Infinite, Timeout.Infinite);
        }

        public void ReleaseGOP()
        {
            if (RemoveDataTimer != null)
            {
                RemoveDataTimer.Dispose();
                RemoveDataTimer = null;
            }
        }

        /// <summary>
        /// When the GOP GUI option is on and disk use is over the limit, arms the timer to fire
        /// once at once. The deletion itself runs from the timer callback.
        /// </summary>
        public void RemoveLocalRecData()
        {
            if (INI_VALUE.CONSOLE_USEGOPGUI)
            {
                if (CheckRecordAmount())
                {
                    Trace.WriteLine("영상 삭제 필요");
                    // A due time of 0 fires immediately, and a period of 0 means the timer does
                    // not repeat.
                    RemoveDataTimer.Change(0, 0);
                    return;
                }
                Trace.WriteLine("영상 삭제 불필요 함.");
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. BeginInvoke moves RemoveRecordingData to the UI thread and
        /// EndInvoke waits for it to finish.
        /// </summary>
        private void RemoveDataTimer_Tick(object state)
        {
            IAsyncResult result = this.BeginInvoke(new TimerEventFiredDelegate(RemoveRecordingData));
            this.EndInvoke(result);
        }

        /// <summary>
        /// Frees space on the record drive. Once use exceeds the limit it deletes top-level files
        /// of the record folder, in the order SortFiles.CompareFileByDate sorts them, and rechecks
        /// after each one until use is below limit − 100. Example: with 950 in use, files are
        /// deleted until the reading drops below 800. An exception stops the deletions and is only
        /// traced.
        /// </summary>
        public void RemoveRecordingData()
        {
            try
            {
                SystemInfo sysInfo = m_DataCenter.SysInfo;
                if (sysInfo != null)
                {
                    ulong freeBytesAvailable, totalBytes, totalFreeBytes;
                    ulong usedAmount = 0;
                    ulong limitAmount = 900;
                    Win32API.GetDiskFreeSpaceEx(sysInfo.m_strRecordPath, out freeBytesAvailable, out totalBytes, out totalFreeBytes);
                    // Used space in whole units of 1024³ bytes, truncated; the limit of 900 is in
                    // the same unit.
                    usedAmount = (totalBytes - totalFreeBytes) / 1024 / 1024 / 1024;
                    Trace.WriteLine(string.Format("용량 상한선 : {0} MB", limitAmount));
                    Trace.WriteLine(string.Format("사용중인 용량 : {0} MB", usedAmount));
                    if (limitAmount < usedAmount && System.IO.Directory.Exists(sysInfo.m_strRecordPath))
                    {
                        string[] files = System.IO.Directory.GetFiles(sysInfo.m_strRecordPath);
                        IComparer comparer = new SortFiles.CompareFileByDate();
                        // Sorting uses SortFiles.CompareFileByDate, so deletion order follows file
                        // dates, not names.
                        Array.Sort(files, comparer);
                        foreach (string file in files)
                        {
                            Trace.WriteLine(file);
                            Win32API.GetDiskFreeSpaceEx(sysInfo.m_strRecordPath, out freeBytesAvailable, out totalBytes, out totalFreeBytes);
                            usedAmount = (totalBytes - totalFreeBytes) / 1024 / 1024 / 1024;
                            // limitAmount − 100 is 800, so deletion stops once use is 799 or less.
                            if (limitAmount - 100 > usedAmount)
                            {
                                break;
                            }
                            Trace.WriteLine(string.Format("사용중인 용량 : {0}", usedAmount));
                            Trace.WriteLine(string.Format("데이터 지우기 :{0}", file));
                            System.IO.File.Delete(file);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("인스턴트 뷰어에서 RemoveRecordingData 실패함");
                Trace.WriteLine(ex);
            }
        }

        /// <summary>
        /// Returns true when used space, in the same truncated 1024³-byte units, exceeds 900; false
        /// otherwise or without SysInfo.
        /// </summary>
        public bool CheckRecordAmount()
        {
            SystemInfo sysInfo = m_DataCenter.SysInfo;
            if (sysInfo != null)
            {
                ulong freeBytesAvailable, totalBytes, totalFreeBytes;
                ulong usedAmount = 0;
                ulong limitAmount = 900;
                Win32API.GetDiskFreeSpaceEx(sysInfo.m_strRecordPath, out freeBytesAvailable, out totalBytes, out totalFreeBytes);
                usedAmount = (totalBytes - totalFreeBytes) / 1024 / 1024 / 1024;
                if (limitAmount < usedAmount)
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        public void DoInstantPlayerByGOP(EventObj EvtObj)
        {
            if (EvtObj.m_nCommand == EVENT_TYPE.CMS_EVENT_LOG_POPUP)
            {
                if (EvtObj.m_lstData.Count == 0)
                    return;
                if (EvtObj.m_lstData[0].GetType() != typeof(EventLogTagObj))
                    return;
                EventLogTagObj logTag = (EventLogTagObj)EvtObj.m_lstData[0];
                if (logTag == null)
                    return;
                logTag.Copy();
            }
        }

        /// <summary>
        /// Builds the monthly report from a LogQuery reply flagged as a report. Files go under the
        /// install path read from the registry value Console\Path, plus \Report\. An all-zero
        /// report is saved through SaveReportWithNoData; otherwise it is saved as HTML, converted
        /// to RTF and saved as PDF. The reported month is then recorded with
        /// SaveScheduledReportGenHistory.
        /// </summary>
        public void ReceiveLogResult(RequestObj ResObj)
        {
            if (ResObj.m_lstData[0].GetType() == typeof(CommonLib.Control.LogQuery))
            {
                CommonLib.Control.LogQuery logQuery = (CommonLib.Control.LogQuery)ResObj.m_lstData[0];
                if (logQuery.m_bReport)
                {
                    try
                    {
                        SetXmlDocument(logQuery.m_xmlBuffer);
                        if (ResObj.m_nParam == (int)CommonLib.Control.LogQueryType.MONTHLY_REPORT)
                        {
                            // The report covers the previous month: month 1 of year Y reports
                            // month 12 of Y − 1; any other month reports the previous month of the
                            // same year.
                            int year = DateTime.Now.Month == 1 ? DateTime.Now.Year - 1 : DateTime.Now.Year;
                            int month = DateTime.Now.Month == 1 ? 12 : DateTime.Now.Month - 1;
                            string strInstallPath = "";
                            CommUtil.GetRegValue("Console\\Path", ref strInstallPath);
                            string strReportPath = string.Format("{0}\\Report\\", strInstallPath);
                            // The month is not zero-padded: year Y and month 3 give
                            // MonthlyReport_Y3.rtf.html. Removing 5 characters gives the .rtf
                            // name; removing 9 and adding .pdf gives the PDF name.
                            string strFileName = string.Format("MonthlyReport_{0}{1}.rtf.html", year.ToString(), month.ToString());
                            m_ReportForm = new ReportForm(ref ReportXml, true);
                            if (m_ReportForm.IsTotalCountZero(ReportXml))
                            {
                                m_ReportForm.SaveReportWithNoData(year.ToString(), month.ToString(), string.Format("{0}{1}", strReportPath, strFileName.Substring(0, strFileName.Length - 5)));
                            }
                            else
                            {
                                m_ReportForm.DataBind("System\\scheduledreport.xml");
                                m_ReportForm.EnableRTFExtension();
                                m_ReportForm.RefreshReport();
                                m_ReportForm.SaveReportAsHTML(string.Format("{0}{1}", strReportPath, strFileName));
                                m_ReportForm.ConvertHTMLtoRTF(string.Format("{0}{1}", strReportPath, strFileName));
                                m_ReportForm.SaveReportAsPDF(string.Format("{0}{1}{2}", strReportPath, strFileName.Substring(0, strFileName.Length - 9), ".pdf"));
                            }
                            // History is keyed to the first day of the reported month.
                            DateTime reportDate = new DateTime(year, month, 1);
                            m_ScheduledReportMan.SaveScheduledReportGenHistory(reportDate, SCHEDULE_REPORT_INTERVAL.MONTHLY);
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(string.Format("[EXCEPTION] OnResponseEx의 OnResponse(CMD:{0})에서 예외발생!, {1}", ResObj.m_nCommand, ex.Message));
                    }
                }
            }
        }

        /// <summary>
        /// Loads the report XML into ReportXml with no XmlResolver, so no external resources are
        /// fetched while parsing. A parse error is traced and rethrown to ReceiveLogResult's
        /// handler.
        /// </summary>
        public void SetXmlDocument(string XmlData)
        {
            try
            {
                ReportXml.XmlResolver = null;
                ReportXml.LoadXml(XmlData);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format(" [Event Viewer Error Loading XML Data] : {0}", ex.Message));
                // No report is made from the previous document.
                throw;
            }
        }

        /// <summary>
        /// Sends a report XML request. The query type travels in m_nParam, and ReceiveLogResult
        /// checks the reply's m_nParam for MONTHLY_REPORT.
        /// </summary>
        public void RequestXML(CommonLib.Control.LogQuery filter, CommonLib.Control.LogQueryType queryType)
        {
            RequestObj request = new RequestObj(REQ_TYPE.CMS_REQ_MAKE_REPORT_XML);
            request.m_lstData.Add(filter);
            request.m_nParam = (int)queryType;
            this.Request(ref request);
        }

        /// <summary>
        /// A timer event with param 1 starts the monthly check; any other value stops it.
        /// </summary>
        public void OnOffTimer(EventObj eventObj)
        {
            if (eventObj.m_nParam == 1)
            {
                RunTimer(SCHEDULE_REPORT_INTERVAL.MONTHLY);
            }
            else
            {
                timer.Stop();
            }
        }

        /// <summary>
        /// Checks every 10 s. Removing the handler before adding it keeps a single subscription
        /// however often RunTimer is called.
        /// </summary>
        public void RunTimer(SCHEDULE_REPORT_INTERVAL interval)
        {
            timer.Interval = 10000;
            if (interval == SCHEDULE_REPORT_INTERVAL.MONTHLY)
            {
                timer.Tick -= new EventHandler(ScheduleMonthlyReport);
                timer.Tick += new EventHandler(ScheduleMonthlyReport);
            }
            timer.Start();
        }

        /// <summary>
        /// On each tick asks ScheduledReportMan for a monthly filter; a null filter sends no
        /// request.
        /// </summary>
        public void ScheduleMonthlyReport(object obj, EventArgs args)
        {
            CommonLib.Control.LogQuery filter = m_ScheduledReportMan.ScheduleMonthlyReport(true);
            if (filter != null)
            {
                CheckAssignedDeviceForReport(ref filter);
                RequestXML(filter, CommonLib.Control.LogQueryType.MONTHLY_REPORT);
            }
        }

        private void CheckAssignedDeviceForReport(ref CommonLib.Control.LogQuery filter)
        {
            if (filter.m_lstDevUuid.Count != 0)
            {
                for (int i = 0; i < filter.m_lstDevUuid.Count; i++)
                {
                    if (filter.m_lstDevUuid[i] != Guid.Empty)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Runs at login when the INI switch is on. If the registry value is "1", it requests the
        /// previous month's report at once when IsPrevReportGenerated reports it missing, then
        /// starts the 10 s timer.
        /// </summary>
        private void InitializeScheduledReportingTask()
        {
            if (m_ScheduledReportMan.GetTimerRegValue().Equals("1"))
            {
                if (!m_ScheduledReportMan.IsPrevReportGenerated(SCHEDULE_REPORT_INTERVAL.MONTHLY, DateTime.Now))
                {
                    CommonLib.Control.LogQuery filter = m_ScheduledReportMan.ScheduleMonthlyReport(false);
                    if (filter != null)
                    {
                        CheckAssignedDeviceForReport(ref filter);
                        RequestXML(filter, CommonLib.Control.LogQueryType.MONTHLY_REPORT);
                    }
                }
                RunTimer(SCHEDULE_REPORT_INTERVAL.MONTHLY);
            }
        }

        public uint GetNextMillitary(uint EvtID)
        {
            return 0;
        }

        /// <summary>
        /// Copies SysInfo's instant location and size settings; without SysInfo both refs keep
        /// their values. SetInstantViewerLocation uses the location as its layout type.
        /// </summary>
        public void GetInstantAdditionalInfo(ref int Location, ref int Size)
        {
            SystemInfo sysInfo = m_DataCenter.SysInfo;
            if (sysInfo != null)
            {
                Location = sysInfo.m_nInstantLocation;
                Size = sysInfo.m_nInstantSize;
            }
        }

        /// <summary>
        /// Builds a new message form on each call, holding the location text and time and centred
        /// horizontally on the monitor set in SysInfo.m_Monitor[5].
        /// </summary>
        public void MessagePopUp(string LocText, string _time)
        {
            SystemInfo sysInfo = m_DataCenter.SysInfo;
            Screen screen = Screen.FromControl(this);
            OneBtnForm messageForm = new OneBtnForm("감시 불가 지역", CommonMessageForms.MSG_IMAGE_TYPE.MSG_INFO, screen);
            messageForm.MessageText = string.Format("{0}{1}\r\n일시:{2}", LocText, "감시 불가 지역에서 이벤트가 발생하였습니다.", _time);
            if (sysInfo != null)
            {
                int monitorIndex = 0;
                if (Screen.AllScreens.Length < sysInfo.m_Monitor[5].m_nMonitorIndex)
                {
                    monitorIndex = 0;
                }
                else
                {
                    monitorIndex = sysInfo.m_Monitor[5].m_nMonitorIndex - 1;
                }
                messageForm.Show();
                Win32API.MoveWindow(messageForm.Handle, Screen.AllScreens[monitorIndex].Bounds.X + ((Screen.AllScreens[monitorIndex].Bounds.Width / 2) - (messageForm.Width / 2)), ((Screen.AllScreens[monitorIndex].Bounds.Height - this.Height) / 2 - (messageForm.Height / 2)), messageForm.Width, messageForm.Height, true);
            }
        }

        public void DoEventActionRfid(EventObj EvtObj)
        {
            Log log = EvtObj.m_lstData[0] as Log;
            List<uint> lstCamera = new List<uint>();
            if (log != null)
            {
                EventActionTable evtTable = new EventActionTable(Guid.Empty, Guid.Empty);
            }
        }

        /// <summary>
        /// For a log pop-up tag, shows a modal message when the EventActionTable built here is not
        /// enabled or has no CameraAction.
        /// </summary>
        public void DoInstantPlayerByRFID(EventObj EvtObj)
        {
            if (EvtObj.m_nCommand == EVENT_TYPE.CMS_EVENT_LOG_POPUP)
            {
                if (EvtObj.m_lstData[0].GetType() != typeof(EventLogTagObj))
                    return;
                EventLogTagObj logTag = (EventLogTagObj)EvtObj.m_lstData[0];
                if (logTag == null)
                    return;
                logTag.Copy();
                bool bExistCameraAction = false;
                EventActionTable evtTable = new EventActionTable(Guid.Empty, Guid.Empty);
                if (evtTable.m_bEnable)
                {
                    for (int i = 0; i < evtTable.m_lstAction.Count; i++)
                    {
                        if (evtTable.m_lstAction[i].GetType() == typeof(EventActionTable.CameraAction))
                        {
                            bExistCameraAction = true;
                            break;
                        }
                    }
                }
                if (!bExistCameraAction)
                {
                    OneBtnForm messageForm = new OneBtnForm(" ", CommonMessageForms.MSG_IMAGE_TYPE.MSG_INFO, Screen.FromControl(this));
                    messageForm.MessageText = "정의된 이벤트 액션이 존재하지 않습니다.\r\n이벤트 액션 설정을 확인해 주세요.";
                    messageForm.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Returns the fourth token that CommUtil.ParseStrings yields for the description split on
        /// '^', or an empty string when parsing fails.
        /// </summary>
        public string GetRfCardid(string logDescription)
        {
            List<string> lstToken = new List<string>();
            bool bParsed = CommUtil.ParseStrings(logDescription, '^', ref lstToken);
            if (bParsed)
            {
                return lstToken[3];
            }
            return "";
        }

        /// <summary>
        /// SysInfo's instant discard duration, or 0 without SysInfo.
        /// </summary>
        public int GetPopupDuration()
        {
            SystemInfo sysInfo = m_DataCenter.SysInfo;
            if (sysInfo != null)
            {
                return sysInfo.m_nInstantDiscardDuration;
            }
            return 0;
        }

        #endregion

        /// <summary>
        /// Input through which other managers reach this one. Calls arriving off the form's thread
        /// are queued with PushMessage for the message thread started in StartService; calls on the
        /// form's thread go straight to OnEvent or OnResponse. Media calls are passed straight
        /// through in both cases.
        /// </summary>
        public class IInstantInput : IManInput
        {
            public IInstantInput(IBaseMan IMan, MAN_TYPE nDestManType)
            {
                m_nManType = MAN_TYPE.MNG_INSTANT;
                m_nDestManType = nDestManType;
                m_BaseMan = IMan;
            }
            public override int OnResponse(RequestObj ResObj)
            {
                if ((m_BaseMan as InstantMan).InvokeRequired)
                {
                    (m_BaseMan as InstantMan).PushMessage(ResObj);
                    return 0;
                }

                return m_BaseMan.OnResponse(ResObj);
            }
            public override int OnEvent(EventObj EvtObj)
            {
                if ((m_BaseMan as InstantMan).InvokeRequired)
                {
                    (m_BaseMan as InstantMan).PushMessage(EvtObj);
                    return 0;
                }

                return m_BaseMan.OnEvent(EvtObj);
            }
            public override int OnMedia(MediaObj MedObj)
            {
                return m_BaseMan.OnMedia(MedObj);
            }
        }
        /// <summary>
        /// Sink created for each accepted input. Requests it receives go to this manager's Request,
        /// which may answer authority requests locally before anything is forwarded to the site
        /// manager.
        /// </summary>
        public class IInstantInputSink : IManInputSink
        {

            public IInstantInputSink(IBaseMan baseMan)
            {
                m_nManType = MAN_TYPE.MNG_INSTANT;
                m_nDestManType = MAN_TYPE.MNG_SITE;
                m_BaseMan = baseMan;
            }

            ~IInstantInputSink()
            {
            }

            public override int Request(ref RequestObj ReqObj)
            {
                return m_BaseMan.Request(ref ReqObj);
            }
        }

    }

}
