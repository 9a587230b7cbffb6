// Stand-in for the maker's data library (CommonLib.Channels): the data center that the site
// manager fills, the channels, the system info, configurations, logs and event-action tables.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace CommonLib.Channels
{
    public enum CHANNEL_TYPE { CHN_NONE = 0, CHN_RECORDER = 0x1008, CHN_CAMERA = 0x2001, CHN_SENSOR = 0x2002, CHN_RELAY = 0x2003, CHN_HASERVER = 0x2004, CHN_EPOS = 0x2005 }
    public enum CHANNEL_SUB_TYPE { CHN_SUB_NORMAL, CHN_SUB_FISHEYE, CHN_SUB_MULTIIMAGE }
    [Flags] public enum DEVICE_CAP { NONE = 0, CAP_AUDIO = 1, CAP_PTZ = 2 }
    [Flags] public enum USER_CAP { NONE = 0, CAP_LIVE = 1, CAP_BACKUP = 2, CAP_PTZ = 4 }
    [Flags] public enum EVENT_ACTION : uint { NONE = 0, CAMERA = 1, POPUP = 2, SND_BUZZER = 4, CAMERA_NPLAYBACK = 8, IMVPRESET = 16, REPORT = 32 }
    public enum ACTION_ADDITIONAL_OPTION : uint { ACTION_NORMAL = 0, ACTION_ONLY_PLAYBACK = 1 }
    public enum CONFIGURATION_TYPE { SITE, CLIENT }
    public enum CONFIRM_STATUS { CONFIRM_NEW, CONFIRM_CONFIRMED, CONFIRM_LOG }
    public enum SOUND_LOOP_TYPE { ENUM_SND_NONE, ENUM_SND_LOOP_ONCE, ENUM_SND_LOOP_REPEAT }
    public enum LANGUAGE_TYPE { LT_ENGLISH, LT_KOREAN }
    public enum DISPLAY_OSD_TYPE { OSD_TYPE_NONE, OSD_TYPE_SHOW }
    public enum STREAM_TYPE { LIVE_STREAM, BACKUP_STREAM }

    public class DataCenter
    {
        private static DataCenter m_Instance = new DataCenter();
        private Dictionary<Guid, BaseUnit> m_dicChannel = new Dictionary<Guid, BaseUnit>();
        private Dictionary<CONFIGURATION_TYPE, List<BaseConfig>> m_dicConfig = new Dictionary<CONFIGURATION_TYPE, List<BaseConfig>>();
        private Dictionary<Guid, SiteTable> m_dicSiteTable = new Dictionary<Guid, SiteTable>();
        public SystemInfo SysInfo;
        public Dictionary<uint, Color> EvtTable = new Dictionary<uint, Color>(); // log type -> colour

        public static DataCenter GetInstance() { return m_Instance; }

        public void Clear()
        {
            lock (this)
            {
                m_dicChannel.Clear();
                m_dicConfig.Clear();
                m_dicSiteTable.Clear();
                EvtTable.Clear();
                SysInfo = null;
            }
        }

        public void AddChannel(BaseUnit unit) { lock (this) m_dicChannel[unit.Uuid] = unit; }

        public BaseUnit GetChannel(Guid uid)
        {
            lock (this)
            {
                BaseUnit unit;
                return m_dicChannel.TryGetValue(uid, out unit) ? unit : null;
            }
        }

        public IEnumerable<BaseUnit> GetChannels() { lock (this) return new List<BaseUnit>(m_dicChannel.Values); }

        public void AddConfig(CONFIGURATION_TYPE type, BaseConfig config)
        {
            lock (this)
            {
                if (!m_dicConfig.ContainsKey(type))
                    m_dicConfig[type] = new List<BaseConfig>();
                m_dicConfig[type].Add(config);
                if (config is SiteTable)
                    m_dicSiteTable[config.Uuid] = (SiteTable)config;
            }
        }

        public List<BaseConfig> GetConfigList(CONFIGURATION_TYPE type)
        {
            lock (this)
                return m_dicConfig.ContainsKey(type) ? new List<BaseConfig>(m_dicConfig[type]) : new List<BaseConfig>();
        }

        public SiteTable GetSiteTable(Guid uid)
        {
            lock (this)
            {
                SiteTable table;
                return m_dicSiteTable.TryGetValue(uid, out table) ? table : new SiteTable();
            }
        }
    }

    public class BaseUnit
    {
        public Guid Uuid;
        public Guid ParentUuid;
        public string Name = "";
        public string Name2 = "";
        public virtual CHANNEL_TYPE ChannelType { get { return CHANNEL_TYPE.CHN_NONE; } }
    }

    public class Recorder : BaseUnit
    {
        public TimeZoneInfo2 m_TimeZone;
        public override CHANNEL_TYPE ChannelType { get { return CHANNEL_TYPE.CHN_RECORDER; } }
    }

    public class Camera : BaseUnit
    {
        public DEVICE_CAP Capability;
        public CHANNEL_SUB_TYPE ChannelSubType;
        public override CHANNEL_TYPE ChannelType { get { return CHANNEL_TYPE.CHN_CAMERA; } }
    }

    public class Sensor : BaseUnit
    {
        public List<Guid> m_lstCameraGuid = new List<Guid>();
        public override CHANNEL_TYPE ChannelType { get { return CHANNEL_TYPE.CHN_SENSOR; } }
    }

    public class Relay : BaseUnit
    {
        public override CHANNEL_TYPE ChannelType { get { return CHANNEL_TYPE.CHN_RELAY; } }
    }

    public class HAServer : BaseUnit
    {
        public override CHANNEL_TYPE ChannelType { get { return CHANNEL_TYPE.CHN_HASERVER; } }
    }

    public class Epos : BaseUnit
    {
        public List<Guid> m_lstCameraGuid = new List<Guid>();
        public override CHANNEL_TYPE ChannelType { get { return CHANNEL_TYPE.CHN_EPOS; } }
    }

    // A recorder's time zone, by its System.TimeZoneInfo id.
    public class TimeZoneInfo2
    {
        private TimeZoneInfo m_TimeZoneInfo;

        public TimeZoneInfo2(string strId) { m_TimeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(strId); }
        public TimeZoneInfo GetTimeZoneInfo() { return m_TimeZoneInfo; }
        public bool IsDaylightSavingTime(DateTime time) { return m_TimeZoneInfo.IsDaylightSavingTime(time); }
    }

    public class MonitorInfo
    {
        public int m_nMonitorIndex = 1; // one-based
    }

    public class SystemInfo
    {
        public bool m_bUseInstantViewer;
        public int m_nInstantViewerCount = 4;
        public int m_nInstantDiscardDuration;   // seconds a viewer stays open, 0: no auto close
        public int m_nNewEventDiscardTime;      // seconds a repeat of an event is ignored
        public int m_nSeqPlayPreTime;
        public int m_nInstantLocation = 1;
        public int m_nInstantSize;
        public MonitorInfo[] m_Monitor = new MonitorInfo[8];
        public string m_strSoundFileName = "";
        public SOUND_LOOP_TYPE m_nSoundLoopType;
        public Dictionary<int, string> m_dicConfirmTypeItem = new Dictionary<int, string>();
        public LANGUAGE_TYPE m_nLanguage;
        public DISPLAY_OSD_TYPE m_nDisplayOSD;
        public DATE_FORMAT_TYPE m_nDateFormat;
        public TIME_FORMAT_TYPE m_nTimeFormat;
        public bool m_bViewCamName2;
        public string m_strRecordPath = "";

        public SystemInfo()
        {
            for (int i = 0; i < m_Monitor.Length; i++)
                m_Monitor[i] = new MonitorInfo();
        }
    }

    public class BaseConfig
    {
        public Guid Uuid;
    }

    public class ClientConfig : BaseConfig
    {
        public bool m_bKeepDeviceEvent;
    }

    // The channels assigned to the user's site.
    public class SiteTable : BaseConfig
    {
        public class ChannelNode
        {
            public Guid m_Uuid;
        }

        public List<ChannelNode> List = new List<ChannelNode>();
    }

    public class EventActionTable
    {
        public class CameraAction
        {
            public Guid m_Uuid;
            public uint m_bInstantViewer; // ACTION_ADDITIONAL_OPTION
        }

        public Guid m_ChannelUuid;
        public Guid m_EventUuid;
        public bool m_bEnable;
        public List<object> m_lstAction = new List<object>();

        public EventActionTable(Guid ChannelUuid, Guid EventUuid)
        {
            m_ChannelUuid = ChannelUuid;
            m_EventUuid = EventUuid;
        }
    }

    public class PresetInfo
    {
        public int m_nPan;
        public int m_nTilt;
        public int m_nZoom;
    }

    public class ImmvPresetInfo
    {
        public Guid m_nCamGUID;
        public PresetInfo m_PresetInfo = new PresetInfo();
    }

    public class InstantViewerMetaInfo
    {
        public Guid m_cameraGuid;
    }

    public class EventMetaInfo
    {
        public Log m_Log;
        public InstantViewerMetaInfo m_InstantViewer = new InstantViewerMetaInfo();
        public List<ImmvPresetInfo> m_lstImmvPresetInfo = new List<ImmvPresetInfo>();
    }

    public class EventActionInfo
    {
        public uint m_nActionType; // EVENT_ACTION flags
        public EventMetaInfo m_MetaInfo = new EventMetaInfo();
    }

    public class Log
    {
        public Guid Uuid;           // the source channel
        public Guid m_DeviceUuid;
        public long m_nLogID;
        public uint m_nType;
        public int m_nSourceType;
        public CONFIRM_STATUS m_nStatus;
        public DateTime m_tTime;        // PC time
        public DateTime m_tLocalTime;   // device local time
        public DateTime m_tConfirmTime;
        public ulong m_nDeviceTime;     // time_t on the device
        public ulong PlayTimeTick;
        public object m_evtExtraInfo;
        public string m_strDescription = "";
        public string m_strKeyword = "";
        public string m_strUser = "";
        public string m_strLogMsg = "";
    }

    public class MQ_Event
    {
        public Dictionary<string, string> Parameter = new Dictionary<string, string>();
    }

    public class UserGroup
    {
        public Guid Uuid;
        public USER_CAP m_nPermission;
    }

    public class User
    {
        public string m_strName = "";
        public string m_strPassword = "";
    }
}
