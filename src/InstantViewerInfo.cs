/*
 * Plain data classes used by the instant viewer. InstantViewerPopupInfo carries one event's log,
 * linked cameras, times and preset into a viewer. CloseInfo is the sender of CloseEvent, reporting
 * the viewer's screen, order, size and playback state. InstantViewerLanguage holds the screen
 * strings that SetComponentText and the info label read.
 */
using System;
using System.Collections.Generic;
using CommonLib;
using CommonLib.Channels;

namespace DllInstantMan
{
    /// <summary>
    /// 인스턴트 뷰어 팝업 정보: 이벤트 로그, 연동 카메라, 재생 시간
    /// </summary>
    public class InstantViewerPopupInfo
    {
        /// <summary>
        /// A null log makes SetEventInformation do nothing.
        /// </summary>
        public Log log;
        /// <summary>
        /// The viewer uses only the first entry, as the linked camera.
        /// </summary>
        public List<Guid> ActionCamList = new List<Guid>();
        /// <summary>
        /// This camera is opened for playback, matched against authority answers and copied to
        /// CloseInfo.nUID.
        /// </summary>
        public Guid m_nPlayBackUID;
        public Guid nVideoExportUID;
        public Guid nPosID;
        public bool bAuto;
        public bool bPlayBack;
        public bool bContext;
        public bool bVideoExport;
        /// <summary>
        /// Its year and month build the calendar request and its day is checked against the
        /// recorded days. It is also the time at which playback opens.
        /// </summary>
        public SYSTEM_TIME PlaybackTimestamp;
        /// <summary>
        /// A year of 0 leaves the device time blank.
        /// </summary>
        public SYSTEM_TIME EventOccurTime;
        public ImvPreset imvPreset = new ImvPreset();
    }

    /// <summary>
    /// 멀티 이미지(IMV) 또는 어안 카메라 프리셋
    /// </summary>
    public class ImvPreset
    {
        public Guid nCamUID;
        public float fPan;
        public float fTilt;
        public float fZoom;
        /// <summary>
        /// Each flag chooses whether its preset method draws the pan, tilt and zoom text.
        /// </summary>
        public bool bImmerVison;
        public bool bFishEye;
    }

    /// <summary>
    /// 뷰어가 닫힐 때 CloseEvent 의 sender
    /// </summary>
    public class CloseInfo
    {
        /// <summary>
        /// It is copied from the viewer's screen id.
        /// </summary>
        public uint xscreenid;
        public int order;
        public int Width;
        public int Height;
        public Guid nUID;       // 플레이백 카메라
        public bool bPlayBack;
    }

    /// <summary>
    /// 인스턴트 뷰어 화면 문자열
    /// </summary>
    public class InstantViewerLanguage
    {
        /// <summary>
        /// The viewer copies these into its keyword list.
        /// </summary>
        public List<string> KeyWordList = new List<string>();
        /// <summary>
        /// Every string starts empty, so labels show only their values until a language is set.
        /// </summary>
        public string strTitle = "", strlbTime = "", strlbStatus = "", strlbUserName = "", strlbEvtType = "", strlbType = "";
        public string strlbConfirm = "", strbtConfirm = "", strlbDescription = "", strlbDeviceTime = "", strbtnGoto = "", strRepeatPlayback = "";
        public string strNowPercent = "", strZoomIn = "", strZoomOut = "", strOriginalSize = "";
        public string strDevice = "", strOccurTime = "", strConfirmTime = "", strLinkedCam = "";
        public string strMotion = "", strSensor = "", strPassing = "", strEntering = "", strExiting = "", strAppearing = "", strDisAppearing = "";
        public string strSceneChange = "", strTracking = "", strFaceDetect = "", strIllegalParking = "", strCrowding = "", strWrongWay = "";
        public string strVaMd = "", strVaMdZone = "", strVideoLoss = "", strSystem = "", strIvDetect = "", strAudioDetection = "", strDeviceDisConnect = "";
        public string strScreenCapture = "", strWrongPath = "", strNotEnoughStorage = "", strScreenCaptureCompleted = "", strScreenCaptureSucceed = "", strPrintInfoFromText = "";
        public string strConfirmed = "", strLog = "", strNew = "";
    }
}
