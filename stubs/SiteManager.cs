// Stand-in for the site manager and the surveillance server (the host's part, not the product's):
// it loads a site file into the DataCenter, answers the manager's requests from its own thread as a
// server would, and delivers the events of a script, one line an event. It prints each request,
// answer and event. Channels are named in the files; a channel's Uuid is made from its name.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using CommonLib;
using CommonLib.Channels;
using CommonLib.Control;
using CommonLib.IManager;
using CommonCustomControlLib.CustomControls.Event;
using CommonCustomControlLib.CustomControls.Search;

namespace SiteStandIn
{
    public class SiteManager : IBaseMan
    {
        public class SiteInput : IManInput
        {
            public SiteInput(IBaseMan site)
            {
                m_nManType = MAN_TYPE.MNG_SITE;
                m_nDestManType = MAN_TYPE.MNG_INSTANT;
                m_BaseMan = site;
            }
        }

        public SiteInput m_Input;
        public List<string> m_lstOutput = new List<string>(); // every line printed
        public event Action LoginComing; // the host starts its managers' services before each login
        private Dictionary<MAN_TYPE, IManInput> m_dicInput = new Dictionary<MAN_TYPE, IManInput>();
        private DataCenter m_DataCenter = DataCenter.GetInstance();
        private Dictionary<Guid, EventActionTable> m_dicAction = new Dictionary<Guid, EventActionTable>();
        private Dictionary<Guid, DateTime> m_dicRecordStart = new Dictionary<Guid, DateTime>();
        private Dictionary<uint, string> m_dicTypeName = new Dictionary<uint, string>();
        private List<Log> m_lstLog = new List<Log>();
        private Queue<RequestObj> m_AnswerQueue = new Queue<RequestObj>();
        private UserGroup m_UserGroup = new UserGroup { Uuid = Uid("group") };
        private string m_strPassword = "";
        private long m_nLogID = 1000;

        public SiteManager()
        {
            m_Input = new SiteInput(this);
            new Thread(AnswerThread) { IsBackground = true, Name = "SiteAnswer" }.Start();
        }

        public static Guid Uid(string strName)
        {
            using (MD5 md5 = MD5.Create())
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(strName)));
        }

        private void Print(string strLine)
        {
            lock (m_lstOutput)
                m_lstOutput.Add(strLine);
            Console.WriteLine("[site] " + strLine);
        }

        public int Count(string strText)
        {
            lock (m_lstOutput)
                return m_lstOutput.Count(l => l.Contains(strText));
        }

        #region site file

        public void Load(string strFile)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(strFile);
            m_DataCenter.Clear();
            m_dicAction.Clear();
            m_dicRecordStart.Clear();
            m_lstLog.Clear();
            SiteTable site = new SiteTable { Uuid = Uid("site") };
            foreach (XmlElement e in doc.DocumentElement.ChildNodes.OfType<XmlElement>())
            {
                switch (e.Name)
                {
                    case "System": LoadSystem(e); break;
                    case "Recorder":
                        Recorder rec = Add(new Recorder(), e, site);
                        if (e.GetAttribute("tz") != "")
                            rec.m_TimeZone = new TimeZoneInfo2(e.GetAttribute("tz"));
                        foreach (XmlElement c in e.GetElementsByTagName("Camera"))
                        {
                            Camera cam = Add(new Camera(), c, site);
                            cam.ParentUuid = rec.Uuid;
                            cam.ChannelSubType = Parse(c, "sub", CHANNEL_SUB_TYPE.CHN_SUB_NORMAL);
                            cam.Capability = c.GetAttribute("audio") == "1" ? DEVICE_CAP.CAP_AUDIO : DEVICE_CAP.NONE;
                            m_dicRecordStart[cam.Uuid] = DateTime.Parse(c.GetAttribute("record"));
                        }
                        break;
                    case "Sensor": Add(new Sensor(), e, site).m_lstCameraGuid = Names(e.GetAttribute("cameras")); break;
                    case "Pos": Add(new Epos(), e, site).m_lstCameraGuid = Names(e.GetAttribute("cameras")); break;
                    case "Relay": Add(new Relay(), e, site); break;
                    case "HAServer": Add(new HAServer(), e, site); break;
                    case "Action":
                        EventActionTable table = new EventActionTable(Uid(e.GetAttribute("channel")), Guid.NewGuid());
                        table.m_bEnable = e.GetAttribute("enable") != "0";
                        foreach (XmlElement c in e.GetElementsByTagName("Camera"))
                            table.m_lstAction.Add(new EventActionTable.CameraAction { m_Uuid = Uid(c.GetAttribute("name")), m_bInstantViewer = (uint)Parse(c, "option", ACTION_ADDITIONAL_OPTION.ACTION_NORMAL) });
                        m_dicAction[table.m_ChannelUuid] = table;
                        break;
                    case "EventType":
                        uint nType = uint.Parse(e.GetAttribute("code"));
                        m_dicTypeName[nType] = e.GetAttribute("name");
                        m_DataCenter.EvtTable[nType] = ColorTranslator.FromHtml(e.GetAttribute("color"));
                        break;
                    case "Log":
                        Log log = MakeLog(Uid(e.GetAttribute("channel")), uint.Parse(e.GetAttribute("type")));
                        DateTime month = DateTime.Today.AddDays(1 - DateTime.Today.Day).AddMonths(-int.Parse(e.GetAttribute("monthsAgo")));
                        log.m_tTime = log.m_tLocalTime = month.AddDays(int.Parse(e.GetAttribute("day")) - 1).AddHours(10);
                        break;
                }
            }
            m_DataCenter.AddConfig(CONFIGURATION_TYPE.SITE, site);
            m_DataCenter.AddConfig(CONFIGURATION_TYPE.CLIENT, new ClientConfig { Uuid = Uid("client"), m_bKeepDeviceEvent = doc.DocumentElement["System"].GetAttribute("keepDeviceEvent") == "1" });
            Print("loaded " + strFile);
        }

        private void LoadSystem(XmlElement e)
        {
            SystemInfo info = new SystemInfo();
            foreach (XmlAttribute a in e.Attributes)
            {
                if (a.Name != "keepDeviceEvent")
                    SetField(info, a.Name, a.Value);
            }
            foreach (XmlElement c in e.GetElementsByTagName("Confirm"))
                info.m_dicConfirmTypeItem[int.Parse(c.GetAttribute("id"))] = c.GetAttribute("text");
            m_DataCenter.SysInfo = info;
        }

        // A system info field by its name: numbers, true/false, enum names, text; m_Monitor takes the one-based monitor of all.
        private static void SetField(SystemInfo info, string strName, string strValue)
        {
            if (strName == "m_Monitor")
            {
                Array.ForEach(info.m_Monitor, m => m.m_nMonitorIndex = int.Parse(strValue));
                return;
            }
            FieldInfo field = typeof(SystemInfo).GetField(strName);
            if (field == null)
                throw new ArgumentException("no system field " + strName);
            Type type = field.FieldType;
            field.SetValue(info, type.IsEnum ? Enum.Parse(type, strValue) : Convert.ChangeType(strValue, type));
        }

        private T Add<T>(T unit, XmlElement e, SiteTable site) where T : BaseUnit
        {
            unit.Name = e.GetAttribute("name");
            unit.Name2 = e.GetAttribute("name2");
            unit.Uuid = Uid(unit.Name);
            if (e.GetAttribute("parent") != "")
                unit.ParentUuid = Uid(e.GetAttribute("parent"));
            m_DataCenter.AddChannel(unit);
            if (e.GetAttribute("assigned") != "0")
                site.List.Add(new SiteTable.ChannelNode { m_Uuid = unit.Uuid });
            return unit;
        }

        private static List<Guid> Names(string strNames)
        {
            return strNames.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(n => Uid(n.Trim())).ToList();
        }

        private static T Parse<T>(XmlElement e, string strAttr, T def) where T : struct
        {
            return e.GetAttribute(strAttr) == "" ? def : (T)Enum.Parse(typeof(T), e.GetAttribute(strAttr));
        }

        // A new log of a channel, now, with the next log id; kept for the report.
        private Log MakeLog(Guid channel, uint nType)
        {
            BaseUnit unit = m_DataCenter.GetChannel(channel);
            Log log = new Log { Uuid = channel, m_nType = nType, m_nStatus = CONFIRM_STATUS.CONFIRM_NEW };
            log.m_DeviceUuid = unit == null ? Guid.Empty : unit is Recorder ? unit.Uuid : unit.ParentUuid;
            log.m_nLogID = Interlocked.Increment(ref m_nLogID);
            log.m_tTime = log.m_tLocalTime = DateTime.Now;
            log.m_nDeviceTime = (ulong)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            lock (m_lstLog)
                m_lstLog.Add(log);
            return log;
        }

        private Log LastLog(Guid channel)
        {
            lock (m_lstLog)
                return m_lstLog.LastOrDefault(l => l.Uuid == channel);
        }

        #endregion

        #region requests and answers

        public int AcceptInput(IManInput Input)
        {
            m_dicInput[Input.m_nManType] = Input;
            return 0;
        }

        public int Request(ref RequestObj ReqObj)
        {
            Print(string.Format("request {0}/{1} param {2}", ReqObj.m_nCommand, ReqObj.m_nSubCommand, ReqObj.m_nParam));
            lock (m_AnswerQueue)
            {
                m_AnswerQueue.Enqueue(ReqObj);
                Monitor.Pulse(m_AnswerQueue);
            }
            return 0;
        }

        public int OnEvent(EventObj EvtObj) { return 0; }
        public int OnResponse(RequestObj ResObj) { return 0; }
        public int OnMedia(MediaObj MedObj) { return 0; }

        private void AnswerThread()
        {
            while (true)
            {
                RequestObj req;
                lock (m_AnswerQueue)
                {
                    while (m_AnswerQueue.Count == 0)
                        Monitor.Wait(m_AnswerQueue);
                    req = m_AnswerQueue.Dequeue();
                }
                try
                {
                    req.m_nResCode = Answer(req);
                    lock (m_lstOutput) // the answer is counted once it is handed on
                    {
                        Print(string.Format("answer {0}/{1} {2}", req.m_nCommand, req.m_nSubCommand, req.m_nResCode));
                        IManInput input;
                        if (m_dicInput.TryGetValue(req.PopRequestor(), out input))
                            input.OnResponse(req);
                    }
                }
                catch (Exception ex)
                {
                    Print("answer failed: " + ex);
                }
            }
        }

        private RES_CODE Answer(RequestObj req)
        {
            switch (req.m_nCommand)
            {
                case REQ_TYPE.CMS_REQ_GET_OBJECT:
                    if (req.m_nSubCommand == SUB_REQ_TYPE.CMS_REQ_SYSTEM)
                    {
                        req.m_lstData.Add(m_DataCenter.SysInfo);
                    }
                    else if (req.m_nSubCommand == SUB_REQ_TYPE.CMS_REQ_SHOW_INSTANT)
                    {
                        Log log = req.m_lstData.Count != 0 ? req.m_lstData[0] as Log : null;
                        EventActionTable table;
                        if (log == null)
                            return RES_CODE.RES_ERR_FAILURE_SOME;
                        if (m_dicAction.TryGetValue(log.Uuid, out table))
                            req.m_lstData.Add(table);
                    }
                    return RES_CODE.RES_SUCCESS;
                case REQ_TYPE.CMS_REQ_MEDIA_OPEN:
                    MediaReq media = req.m_lstData[0] as MediaReq;
                    return m_DataCenter.GetChannel(media.Uuid) is Camera && media.m_strPassword == m_strPassword ? RES_CODE.RES_SUCCESS : RES_CODE.RES_ERR_FAILURE_SOME;
                case REQ_TYPE.CMS_REQ_SEARCH_CALENDAR:
                    SearchCalendar calendar = (SearchCalendar)req.m_lstData[0];
                    DateTime start;
                    if (!m_dicRecordStart.TryGetValue(calendar.Uuid, out start) || calendar.m_nYear == 0)
                        return RES_CODE.RES_ERR_FAILURE_SOME;
                    // Recorded days run to the recorder's today, in its time zone as the playback time is.
                    Recorder recorder = m_DataCenter.GetChannel(m_DataCenter.GetChannel(calendar.Uuid).ParentUuid) as Recorder;
                    DateTime today = recorder.m_TimeZone == null ? DateTime.Today : TimeZoneInfo.ConvertTime(DateTime.Now, recorder.m_TimeZone.GetTimeZoneInfo()).Date;
                    for (DateTime day = new DateTime(calendar.m_nYear, calendar.m_nMonth, 1); day.Month == calendar.m_nMonth && day <= today; day = day.AddDays(1))
                    {
                        if (day >= start.Date)
                            calendar.m_lstDay.Add(day.Day);
                    }
                    return RES_CODE.RES_SUCCESS;
                case REQ_TYPE.CMS_REQ_MAKE_REPORT_XML:
                    LogQuery query = req.m_lstData.Count != 0 ? req.m_lstData[0] as LogQuery : null;
                    if (query == null || query.m_dtEnd <= query.m_dtStart)
                        return RES_CODE.RES_ERR_FAILURE_SOME;
                    query.m_xmlBuffer = MakeReportXml(query);
                    return RES_CODE.RES_SUCCESS;
                default:
                    return RES_CODE.RES_SUCCESS; // policy, media close, PTZ and the rest are granted
            }
        }

        // The query's month counted by event type, from the logs of the site file and those delivered.
        private string MakeReportXml(LogQuery query)
        {
            List<Log> logs;
            lock (m_lstLog)
                logs = m_lstLog.FindAll(l => l.m_tTime >= query.m_dtStart && l.m_tTime < query.m_dtEnd && (query.m_lstDevUuid.Count == 0 || query.m_lstDevUuid.Contains(l.m_DeviceUuid)));
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("Report");
            root.SetAttribute("year", query.m_dtStart.Year.ToString());
            root.SetAttribute("month", query.m_dtStart.Month.ToString());
            doc.AppendChild(root);
            foreach (uint nType in m_dicTypeName.Keys.Union(logs.Select(l => l.m_nType)).OrderBy(t => t))
            {
                XmlElement evt = doc.CreateElement("Event");
                evt.SetAttribute("type", nType.ToString());
                evt.SetAttribute("name", m_dicTypeName.ContainsKey(nType) ? m_dicTypeName[nType] : "");
                evt.SetAttribute("count", logs.Count(l => l.m_nType == nType).ToString());
                root.AppendChild(evt);
            }
            return doc.OuterXml;
        }

        #endregion

        #region script

        public void RunScript(string strFile)
        {
            new Thread(() =>
            {
                foreach (string line in File.ReadAllLines(strFile))
                {
                    if (line.Trim() != "" && !line.StartsWith("#"))
                        RunLine(line);
                }
                Print("script done");
            }) { IsBackground = true, Name = "SiteScript" }.Start();
        }

        // One script line: the event it names is delivered to the managers' inputs.
        public void RunLine(string strLine)
        {
            string[] arg = strLine.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            Dictionary<string, string> opt = arg.Where(a => a.Contains('=')).ToDictionary(a => a.Substring(0, a.IndexOf('=')), a => a.Substring(a.IndexOf('=') + 1));
            arg = arg.Where(a => !a.Contains('=') || arg[0] == "system").ToArray();
            EventObj evt = null;
            switch (arg[0])
            {
                case "wait":
                    Thread.Sleep((int)(double.Parse(arg[1], System.Globalization.CultureInfo.InvariantCulture) * 1000));
                    return;
                case "login":
                    if (LoginComing != null)
                        LoginComing();
                    m_strPassword = arg[2];
                    m_UserGroup.m_nPermission = Rights(arg.Skip(3));
                    evt = new EventObj(EVENT_TYPE.CMS_EVENT_LOGIN);
                    evt.m_lstData.Add(m_UserGroup);
                    evt.m_lstData.Add(new User { m_strName = arg[1], m_strPassword = arg[2] });
                    break;
                case "logout": evt = new EventObj(EVENT_TYPE.CMS_EVENT_LOGOUT); break;
                case "action":
                    EventActionInfo info = new EventActionInfo();
                    foreach (string flag in arg[2].Split('|'))
                        info.m_nActionType |= (uint)(EVENT_ACTION)Enum.Parse(typeof(EVENT_ACTION), flag);
                    info.m_MetaInfo.m_Log = MakeLog(Uid(arg[1]), LogType(arg[1], opt));
                    if (arg.Length > 3)
                        info.m_MetaInfo.m_InstantViewer.m_cameraGuid = Uid(arg[3]);
                    if (opt.ContainsKey("preset"))
                    {
                        int[] ptz = opt["preset"].Split(',').Select(int.Parse).ToArray();
                        info.m_MetaInfo.m_lstImmvPresetInfo.Add(new ImmvPresetInfo { m_nCamGUID = Uid(arg[3]), m_PresetInfo = new PresetInfo { m_nPan = ptz[0], m_nTilt = ptz[1], m_nZoom = ptz[2] } });
                    }
                    evt = new EventObj(EVENT_TYPE.CMS_EVENT_NOTIFY);
                    evt.m_Uuid = info.m_MetaInfo.m_Log.Uuid;
                    evt.m_lstData.Add(info);
                    break;
                case "open":
                    evt = new EventObj(EVENT_TYPE.CMS_EVENT_OPEN_INSTANT);
                    evt.m_Uuid = Uid(arg[1]);
                    evt.m_lstData.Add(MakeLog(evt.m_Uuid, LogType(arg[1], opt)));
                    break;
                case "activate": evt = new EventObj(EVENT_TYPE.CMS_EVENT_OPEN_INSTANT, SUB_EVENT_TYPE.CMS_EVENT_ACTIVATE_INSTANT); break;
                case "popup":
                    Log popLog = MakeLog(Uid(arg[2]), LogType(arg[2], opt));
                    EventLogTagObj tag = new EventLogTagObj { m_nUID = popLog.Uuid, m_nDevUID = popLog.m_DeviceUuid, LogUid = popLog.m_nLogID, m_nType = popLog.m_nType, Status = "New", m_DeviceTick = popLog.m_nDeviceTime, DtOccurrencePCTime = popLog.m_tTime, DtOccurrenceDeviceTime = popLog.m_tLocalTime, DeviceTime = new SYSTEM_TIME(popLog.m_tLocalTime) };
                    evt = new EventObj(EVENT_TYPE.CMS_EVENT_LOG_POPUP);
                    evt.m_nParam = arg[1] == "manual" ? 1 : 0;
                    evt.m_Uuid = popLog.Uuid;
                    evt.m_lstData.Add(tag);
                    break;
                case "confirm":
                    evt = new EventObj(EVENT_TYPE.CMS_EVENT_PLAY_VIDEO, SUB_EVENT_TYPE.CMS_EVENT_PLAY_POSVIDEO);
                    evt.m_Uuid = Uid(arg[1]);
                    evt.m_lstData.Add(LastLog(evt.m_Uuid));
                    break;
                case "system":
                    foreach (string field in arg.Skip(1))
                        SetField(m_DataCenter.SysInfo, field.Substring(0, field.IndexOf('=')), field.Substring(field.IndexOf('=') + 1));
                    evt = new EventObj(EVENT_TYPE.CMS_EVENT_UPDATE_OBJECT, SUB_EVENT_TYPE.CMS_EVENT_SYSTEM);
                    evt.m_lstData.Add(m_DataCenter.SysInfo);
                    break;
                case "group":
                    evt = new EventObj(EVENT_TYPE.CMS_EVENT_UPDATE_OBJECT, SUB_EVENT_TYPE.CMS_EVENT_USER_GROUP);
                    evt.m_lstData.Add(new UserGroup { Uuid = m_UserGroup.Uuid, m_nPermission = Rights(arg.Skip(1)) });
                    break;
                case "show":
                    evt = new EventObj(EVENT_TYPE.CMS_EVENT_SHOW_VIEWER);
                    evt.m_lstData.Add(new ShowViewer { m_bShow = arg[1] == "1" });
                    break;
                case "lock": evt = new EventObj(EVENT_TYPE.CMS_EVENT_NORECORDINGNVR_LOCKED); break;
                case "unlock": evt = new EventObj(EVENT_TYPE.CMS_EVENT_NORECORDINGNVR_UNLOCKED); break;
                case "soundstop": evt = new EventObj(EVENT_TYPE.CMS_EVENT_NORECORDINGEVENT_SOUND_STOP); break;
                case "timer": evt = new EventObj(EVENT_TYPE.CMS_EVENT_TIMER) { m_nParam = int.Parse(arg[1]) }; break;
                case "ptz":
                    evt = new EventObj(EVENT_TYPE.CMS_EVENT_PTZ_CONTROL) { m_Uuid = Uid(arg[1]) };
                    evt.m_lstData.Add(new PtzAuthority { Uuid = evt.m_Uuid });
                    break;
                case "media":
                    evt = new EventObj(arg[2] == "open" ? EVENT_TYPE.CMS_EVENT_MEDIA_OPEN : EVENT_TYPE.CMS_EVENT_MEDIA_CLOSE) { m_Uuid = Uid(arg[1]) };
                    break;
                default:
                    Print("unknown script line: " + strLine);
                    return;
            }
            SendEvent(evt);
        }

        public void SendEvent(EventObj evt)
        {
            Print(string.Format("event {0}/{1} param {2}", evt.m_nCommand, evt.m_nSubCommand, evt.m_nParam));
            foreach (IManInput input in m_dicInput.Values.ToList())
                input.OnEvent(evt);
        }

        private static USER_CAP Rights(IEnumerable<string> rights)
        {
            USER_CAP cap = USER_CAP.CAP_LIVE;
            foreach (string right in rights)
                cap |= right == "backup" ? USER_CAP.CAP_BACKUP : right == "ptz" ? USER_CAP.CAP_PTZ : USER_CAP.NONE;
            return cap;
        }

        // type=N, else by the source: camera motion 1000, sensor 2000, POS 9101, other 4000.
        private uint LogType(string strChannel, Dictionary<string, string> opt)
        {
            if (opt.ContainsKey("type"))
                return uint.Parse(opt["type"]);
            BaseUnit unit = m_DataCenter.GetChannel(Uid(strChannel));
            return unit is Camera ? 1000u : unit is Sensor ? 2000u : unit is Epos ? 9101u : 4000u;
        }

        #endregion
    }
}
