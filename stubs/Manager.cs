// Stand-in for the maker's manager framework (CommonLib, CommonLib.IManager): the message and
// request objects, the manager base form with its message thread, and the inputs that join managers.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace CommonLib
{
    public enum SERVICE_STATUS { SRV_STATUS_NONE, SRV_STATUS_INIT, SRV_STATUS_START, SRV_STATUS_STOP }

    public enum EVENT_TYPE
    {
        CMS_EVENT_NONE, CMS_EVENT_LOGIN, CMS_EVENT_LOGOUT, CMS_EVENT_NOTIFY, CMS_EVENT_OPEN_INSTANT, CMS_EVENT_LOG_POPUP,
        CMS_EVENT_POLICY, CMS_EVENT_UPDATE_OBJECT, CMS_EVENT_PTZ_AUTHORITY, CMS_EVENT_PTZ_PRESET, CMS_EVENT_PTZ_AUX,
        CMS_EVENT_PTZ_CONTROL, CMS_EVENT_PLAY_VIDEO, CMS_EVENT_MEDIA_OPEN, CMS_EVENT_MEDIA_CLOSE, CMS_EVENT_PLAYBACK_SEEK,
        CMS_EVENT_MEDIA_GET_FRAME_NEXT, CMS_EVENT_MEDIA_GET_FRAME_REVERSE, CMS_EVENT_MEDIA_STATUS, CMS_EVENT_DEVICE_STATUS,
        CMS_EVENT_TIMER, CMS_EVENT_SHOW_VIEWER, CMS_EVENT_NORECORDINGEVENT_SOUND_STOP, CMS_EVENT_NORECORDINGNVR_LOCKED,
        CMS_EVENT_NORECORDINGNVR_UNLOCKED, CMS_EVENT_POSCONNECT, CMS_EVENT_POSDISCONNECT, CMS_EVENT_POSDATA,
        CMS_EVENT_SEARCH_CALENDAR
    }

    public enum SUB_EVENT_TYPE
    {
        CMS_EVENT_NONE, CMS_EVENT_PLAY_POSVIDEO, CMS_EVENT_ACTIVATE_INSTANT, CMS_EVENT_SYSTEM, CMS_EVENT_LANGUAGE_OBJECT,
        CMS_EVENT_USER_GROUP
    }

    public enum REQ_TYPE
    {
        CMS_REQ_NONE, CMS_REQ_LOGIN, CMS_REQ_GET_OBJECT, CMS_REQ_SET_OBJECT, CMS_REQ_POLICY, CMS_REQ_PTZ_CONTROL,
        CMS_REQ_PTZ_AUTHORITY, CMS_REQ_MEDIA_OPEN, CMS_REQ_MEDIA_CLOSE, CMS_REQ_MEDIA_PAUSE, CMS_REQ_MEDIA_RESUME,
        CMS_REQ_PLAYBACK_SEEK, CMS_REQ_PLAYBACK_PLAY, CMS_REQ_PLAYBACK_STOP, CMS_REQ_SEARCH_CALENDAR,
        CMS_REQ_SEARCH_TIMELINE, CMS_REQ_SEARCH_RECORD, CMS_REQ_SEARCH_THUMBNAIL, CMS_REQ_MEDIA_GET_FRAME_NEXT,
        CMS_REQ_MEDIA_GET_FRAME_REVERSE, CMS_REQ_POS_DATA, CMS_REQ_MAKE_REPORT_XML
    }

    public enum SUB_REQ_TYPE
    {
        CMS_REQ_NONE, CMS_REQ_SYSTEM, CMS_REQ_SHOW_INSTANT, CMS_REQ_STREAM_AUTHORITY_PLAYBACK_S,
        CMS_REQ_STREAM_AUTHORITY_PLAYBACK_E
    }

    public enum RES_CODE { RES_NONE, RES_SUCCESS, RES_ERR_SUCCESS_SOME, RES_ERR_FAILURE_SOME }
}

namespace CommonLib.IManager
{
    public enum MAN_TYPE { MNG_NONE, MNG_SITE, MNG_INSTANT }

    public delegate int DeleRequest(ref RequestObj ReqObj);
    public delegate int DeleOnEvent(EventObj EvtObj);

    public class EventObj
    {
        public EVENT_TYPE m_nCommand;
        public SUB_EVENT_TYPE m_nSubCommand;
        public int m_nParam;
        public Guid m_Uuid;
        public List<object> m_lstData = new List<object>();

        public EventObj(EVENT_TYPE nCommand = EVENT_TYPE.CMS_EVENT_NONE, SUB_EVENT_TYPE nSubCommand = SUB_EVENT_TYPE.CMS_EVENT_NONE)
        {
            m_nCommand = nCommand;
            m_nSubCommand = nSubCommand;
        }
    }

    public class RequestObj
    {
        public REQ_TYPE m_nCommand;
        public SUB_REQ_TYPE m_nSubCommand;
        public int m_nParam;
        public Guid m_nNodeUuid;
        public RES_CODE m_nResCode;
        public List<object> m_lstData = new List<object>();
        private Stack<MAN_TYPE> m_stkRequestor = new Stack<MAN_TYPE>();

        public RequestObj() { }
        public RequestObj(REQ_TYPE nCommand) { m_nCommand = nCommand; }

        // The trail the answer follows back: each manager that passes the request on pushes itself.
        public void PushRequestor(MAN_TYPE nManType) { m_stkRequestor.Push(nManType); }
        public MAN_TYPE PopRequestor() { return m_stkRequestor.Count == 0 ? MAN_TYPE.MNG_NONE : m_stkRequestor.Pop(); }
    }

    public class MediaObj
    {
    }

    public interface IBaseMan
    {
        int AcceptInput(IManInput Input);
        int Request(ref RequestObj ReqObj);
        int OnEvent(EventObj EvtObj);
        int OnResponse(RequestObj ResObj);
        int OnMedia(MediaObj MedObj);
    }

    // An input belongs to a manager (m_BaseMan); another manager holds it to send that manager events and answers.
    public abstract class IManInput
    {
        public MAN_TYPE m_nManType;
        public MAN_TYPE m_nDestManType;
        public IBaseMan m_BaseMan;

        public virtual int OnEvent(EventObj EvtObj) { return m_BaseMan.OnEvent(EvtObj); }
        public virtual int OnResponse(RequestObj ResObj) { return m_BaseMan.OnResponse(ResObj); }
        public virtual int OnMedia(MediaObj MedObj) { return m_BaseMan.OnMedia(MedObj); }
    }

    // A sink holds the input of the manager at the other end, the way requests leave this manager.
    public abstract class IManInputSink
    {
        public MAN_TYPE m_nManType;
        public MAN_TYPE m_nDestManType;
        public IBaseMan m_BaseMan;
        public IManInput m_Input;

        public virtual int AcceptInput(IManInput Input)
        {
            m_Input = Input;
            return 0;
        }

        public virtual int Request(ref RequestObj ReqObj) { return m_BaseMan.Request(ref ReqObj); }
    }

    public class BaseFormMan : Form, IBaseMan
    {
        public MAN_TYPE m_nManType;
        public SERVICE_STATUS m_nStatus = SERVICE_STATUS.SRV_STATUS_NONE;
        private List<IManInput> m_lstInput = new List<IManInput>();
        private List<IManInputSink> m_lstInputSink = new List<IManInputSink>();
        private Queue<object> m_MsgQueue = new Queue<object>();
        private Thread m_MsgThread;
        private bool m_bMsgExit;

        public void AddInput(IManInput Input) { m_lstInput.Add(Input); }

        // The host asks for the input to hand to the manager at the other end.
        public IManInput GetInput(MAN_TYPE nDestManType) { return m_lstInput.Find(i => i.m_nDestManType == nDestManType); }

        public void AddInputSink(IManInputSink InputSink) { m_lstInputSink.Add(InputSink); }

        public virtual int AcceptInput(IManInput Input) { return 0; }
        public virtual int StartService() { return 0; }
        public virtual int StopService() { return 0; }
        public virtual int Request(ref RequestObj ReqObj) { return 0; }
        public virtual int OnEvent(EventObj EvtObj) { return 0; }
        public virtual int OnResponse(RequestObj ResObj) { return 0; }
        public virtual int OnMedia(MediaObj MedObj) { return 0; }

        public int RequestEx(ref RequestObj ReqObj, MAN_TYPE nDestManType)
        {
            foreach (IManInputSink sink in m_lstInputSink)
            {
                if (sink.m_Input != null && sink.m_Input.m_nManType == nDestManType)
                    return sink.m_Input.m_BaseMan.Request(ref ReqObj);
            }
            return -1;
        }

        public void StartMsgThread()
        {
            if (m_MsgThread != null)
                return;
            IntPtr handle = this.Handle; // the UI thread's handle that the messages are invoked on
            m_bMsgExit = false;
            m_MsgThread = new Thread(MsgThreadProc) { IsBackground = true, Name = "MsgThread" };
            m_MsgThread.Start();
        }

        public void StopMsgThread()
        {
            lock (m_MsgQueue)
            {
                m_bMsgExit = true;
                m_MsgQueue.Clear();
                Monitor.PulseAll(m_MsgQueue);
            }
            m_MsgThread = null;
        }

        public void PushMessage(object Msg)
        {
            lock (m_MsgQueue)
            {
                m_MsgQueue.Enqueue(Msg);
                Monitor.PulseAll(m_MsgQueue);
            }
        }

        private void MsgThreadProc()
        {
            while (true)
            {
                object msg;
                lock (m_MsgQueue)
                {
                    while (m_MsgQueue.Count == 0 && !m_bMsgExit)
                        Monitor.Wait(m_MsgQueue);
                    if (m_bMsgExit)
                        return;
                    msg = m_MsgQueue.Dequeue();
                }
                try
                {
                    if (IsDisposed)
                        return;
                    if (msg is EventObj)
                        Invoke(new DeleOnEvent(OnEvent), msg);
                    else if (msg is RequestObj)
                        Invoke(new Func<RequestObj, int>(OnResponse), msg);
                    else if (msg is Action)
                        Invoke((Action)msg);
                }
                catch (ObjectDisposedException) { return; }
                catch (Exception ex) { System.Diagnostics.Trace.WriteLine("[" + GetType().Name + "] message failed: " + ex); }
            }
        }
    }
}
