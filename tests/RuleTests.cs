/*
 * Checks InstantMan rules against the sample site through a Session. The rules covered are the
 * per-device playback authority, where viewers are placed for each layout type, and the disk limit
 * for local recordings. They also include converting device times by the recorder's time zone, how
 * far playback starts before an event, and a set of small public calls. Calls that touch forms or
 * the manager run through Ui.Run on the shared UI thread, while simple lookups are made straight
 * from the test thread.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CommonLib;
using CommonLib.Channels;
using CommonLib.IManager;
using CommonMessageForms;
using DllInstantMan;
using Xunit;

namespace Tests
{
    // The rules the tasks rest on, the local recording clean-up and the public calls.
    public class RuleTests
    {
        static Guid Uid(string strName) { return Session.Uid(strName); }

        /// <summary>
        /// Builds a playback authority policy request. bStart picks start or end, the camera is the
        /// node, and one SearchAuthority names the device with the backup stream.
        /// </summary>
        static RequestObj Authority(string strDevice, string strCamera, bool bStart)
        {
            RequestObj req = new RequestObj(REQ_TYPE.CMS_REQ_POLICY);
            req.m_nSubCommand = bStart ? SUB_REQ_TYPE.CMS_REQ_STREAM_AUTHORITY_PLAYBACK_S : SUB_REQ_TYPE.CMS_REQ_STREAM_AUTHORITY_PLAYBACK_E;
            req.m_nNodeUuid = Uid(strCamera);
            req.m_lstData.Add(new CommonLib.Control.SearchAuthority { Uuid = Uid(strDevice), m_nStreamType = STREAM_TYPE.BACKUP_STREAM });
            return req;
        }

        [Fact]
        public void PlaybackAuthorityIsTakenOncePerDeviceAndReleasedWithItsLastCamera()
        {
            using (Session s = new Session())
            {
                // Runs Request on the UI thread and returns its result; as the asserts below show,
                // 0 means the request went on to the server and -1 that the manager settled it
                // from its own count.
                Func<string, bool, int> request = (strCamera, bStart) => Ui.Run(() => { RequestObj req = Authority("NVR-NEWYORK", strCamera, bStart); return s.Man.Request(ref req); });
                Assert.Equal(0, request("CAM-GATE", true));
                Assert.True(Session.WaitFor(() => s.Site.Count("answer CMS_REQ_POLICY/CMS_REQ_STREAM_AUTHORITY_PLAYBACK_S") == 1));
                // A marker action queued behind the answer. Once it has run, the manager has taken
                // the answer, so the next calls see the device as already holding the authority.
                System.Threading.ManualResetEvent handled = new System.Threading.ManualResetEvent(false);
                s.Man.PushMessage(new Action(() => handled.Set()));
                Assert.True(handled.WaitOne(5000)); // the answer, queued before, has reached the manager
                Assert.Equal(-1, request("CAM-ATTIC", true));   // the device holds it already
                Assert.Equal(-1, request("CAM-GATE", false));   // another camera still uses it
                Assert.Equal(0, request("CAM-ATTIC", false));   // the last one: the server is asked
                Assert.True(Session.WaitFor(() => s.Site.Count("request CMS_REQ_POLICY/CMS_REQ_STREAM_AUTHORITY_PLAYBACK_E") == 1));
                // The second camera's start was settled locally, so the server saw exactly one
                // start and one end.
                Assert.Equal(1, s.Site.Count("request CMS_REQ_POLICY/CMS_REQ_STREAM_AUTHORITY_PLAYBACK_S"));
            }
        }

        [Fact]
        public void ViewersArePlacedByTheLayoutType()
        {
            using (Session s = new Session(null))
            {
                // 1920 x 1080 screen, nine viewers (a manager before login): half-cell steps of 220 px
                Dictionary<int, Point[]> expected = new Dictionary<int, Point[]>
                {
                    { 1, new[] { new Point(30, 30), new Point(250, 30), new Point(470, 30), new Point(690, 30), new Point(910, 30), new Point(1130, 30), new Point(1350, 30), new Point(30, 322) } },
                    { 0, new[] { new Point(60, 30), new Point(90, 60), new Point(120, 90), new Point(150, 120), new Point(180, 150), new Point(610, 30) } },
                    { 2, new[] { new Point(30, 30), new Point(30, 322), new Point(250, 30), new Point(250, 322) } },
                };
                // For each layout type, the type is set in the shared system info and a new
                // manager places as many viewers as there are expected points, one after another.
                // Type 1 fills a row from x 30 and the eighth viewer wraps to y 322. Type 0
                // cascades by 30 px and the sixth starts again at x 610. Type 2 fills a column
                // first.
                foreach (KeyValuePair<int, Point[]> type in expected)
                {
                    DataCenter.GetInstance().SysInfo.m_nInstantLocation = type.Key;
                    Point[] placed = Ui.Run(() =>
                    {
                        // A fresh manager for each type, so placement starts from the first
                        // position.
                        InstantMan man = new InstantMan();
                        return type.Value.Select(p =>
                        {
                            InstantViewer viewer = new InstantViewer();
                            man.SetInstantViewerLocation(ref viewer, true);
                            Point location = viewer.Location;
                            // Only the location is needed, so each viewer is disposed at once.
                            viewer.Dispose();
                            return location;
                        }).ToArray();
                    });
                    Assert.Equal(type.Value, placed);
                }
            }
        }

        [Fact]
        public void RecordingsStayBelowTheDiskLimit()
        {
            using (Session s = new Session())
            {
                string strPath = Path.Combine(Path.GetTempPath(), "instant-rec");
                Directory.CreateDirectory(strPath);
                File.WriteAllText(Path.Combine(strPath, "a.rec"), "a");
                // The record path points at a folder with one small file; after both removals it
                // must still be there, since the disk is under the limit.
                DataCenter.GetInstance().SysInfo.m_strRecordPath = strPath;
                Assert.False(s.Man.CheckRecordAmount()); // this machine's disk holds far less than 900 GiB
                Ui.Run(() => { s.Man.RemoveLocalRecData(); s.Man.RemoveRecordingData(); });
                Assert.True(File.Exists(Path.Combine(strPath, "a.rec")));
            }
        }

        [Fact]
        public void TimesFollowTheRecorderTimeZone()
        {
            using (Session s = new Session(null))
            {
                // Midnight UTC on 1 July 2026. CAM-LOBBY, under NVR-SEOUL, shows 09:00 (UTC+9).
                // CAM-GATE's recorder shows 20:00 on the day before (UTC-4) with the DST flag set.
                long t = new DateTimeOffset(2026, 7, 1, 0, 0, 0, TimeSpan.Zero).ToUnixTimeSeconds();
                Log seoul = new Log { Uuid = Uid("CAM-LOBBY"), m_nDeviceTime = (ulong)t };
                Log gate = new Log { Uuid = Uid("CAM-GATE"), m_nDeviceTime = (ulong)t, PlayTimeTick = (ulong)t + 60 };
                Log ha = new Log { Uuid = Uid("HA-1"), m_nDeviceTime = (ulong)t, m_tTime = new DateTime(2026, 5, 5, 5, 5, 5) };
                Assert.Equal(new DateTime(2026, 7, 1, 9, 0, 0), s.Man.GetTime(seoul).ToDateTime());
                SYSTEM_TIME ny = s.Man.GetTime(gate);
                Assert.Equal(new DateTime(2026, 6, 30, 20, 0, 0), ny.ToDateTime());
                Assert.Equal(1, ny.bDST);
                Assert.Equal(new DateTime(2026, 6, 30, 20, 1, 0), s.Man.GetPosTime(gate).ToDateTime()); // the play time comes first
                Assert.Equal(ha.m_tTime, s.Man.GetTime(ha).ToDateTime());                                // no recorder: the PC time
                ((Recorder)DataCenter.GetInstance().GetChannel(Uid("NVR-SEOUL"))).m_TimeZone = null;     // no time zone: local time
                // The expected value is t as this machine's local time, rebuilt field by field.
                DateTime local = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(t).ToLocalTime();
                Assert.Equal(new DateTime(local.Year, local.Month, local.Day, local.Hour, local.Minute, local.Second), s.Man.GetTime(seoul).ToDateTime());
                // Without a play time, the position time equals the event time.
                Assert.Equal(s.Man.GetTime(seoul).ToDateTime(), s.Man.GetPosTime(seoul).ToDateTime());
            }
        }

        [Fact]
        public void PlaybackStartsBeforeTheEventByThePreTime()
        {
            using (Session s = new Session(null)) // pre-time 10 s
            {
                DateTime now = DateTime.Now;
                SYSTEM_TIME old = new SYSTEM_TIME(now.AddSeconds(-120)), recent = new SYSTEM_TIME(now), play = new SYSTEM_TIME(now.AddSeconds(-5));
                // Seconds from the event time old back to the returned start. old is 120 s before
                // now, so automatic playback starts at now minus 130 s.
                Func<SYSTEM_TIME, double> back = result => (old.ToDateTime() - result.ToDateTime()).TotalSeconds;
                Assert.Equal(30, back(s.Man.GetDeviceTime(now, now, old, true)));         // manual: at least 30 s
                Assert.Equal(10, back(s.Man.GetDeviceTime(now, now, old, false)));        // automatic: the pre-time
                Assert.Equal(0, back(s.Man.GetDeviceTime(now, now, old, false, true)));   // automatic POS: none
                // With the device clock an hour ahead, the start is 10 s before the device's event
                // time; taking the hour off lets it be compared with old.
                Assert.Equal(10, back(s.Man.GetDeviceTime(now, now.AddHours(1), new SYSTEM_TIME(now.AddHours(1).AddSeconds(-120)), false).AddSeconds(-3600))); // device clock ahead
                Assert.Equal(recent.ToDateTime().AddSeconds(-30), s.Man.GetDeviceTime(now, now, recent, false).ToDateTime()); // within 30 s: 30 s
                // For an event 120 s back, the play time is returned as it is; for a current
                // event, the start is 30 s back, as in the plain case.
                Assert.Equal(play.ToDateTime(), s.Man.GetPosDeviceTime(now, now, old, play).ToDateTime());
                Assert.Equal(recent.ToDateTime().AddSeconds(-30), s.Man.GetPosDeviceTime(now, now, recent, play).ToDateTime());
            }
        }

        [Fact]
        public void PublicCalls()
        {
            using (Session s = new Session())
            {
                Assert.Equal("NVR-NEWYORK", s.Man.GetDeviceName(Uid("NVR-NEWYORK")));
                // Set to 1, the same recorder is named New York shop instead; a camera id yields
                // an empty name either way.
                s.Man.m_nViewCameraNameOfDevice = 1;
                Assert.Equal("New York shop", s.Man.GetDeviceName(Uid("NVR-NEWYORK")));
                Assert.Equal("", s.Man.GetDeviceName(Uid("CAM-GATE")));
                Assert.Equal(Uid("NVR-NEWYORK"), s.Man.Search_DeviceInfo(Uid("CAM-GATE")).Uuid);
                Assert.Null(s.Man.Search_DeviceInfo(Uid("HA-1")));
                // The card id is the fourth ^-separated field; text without separators gives an
                // empty id.
                Assert.Equal("CARD42", s.Man.GetRfCardid("RF^door^in^CARD42^x"));
                Assert.Equal("", s.Man.GetRfCardid("no fields"));
                Assert.Equal(40, s.Man.GetPopupDuration());

                List<string> shown = Ui.Run(() =>
                {
                    List<string> texts = new List<string>();
                    // DoInstantPlayerByRFID shows a modal message that would block this Ui.Run.
                    // The timer still ticks inside the modal loop, records the text of each open
                    // OneBtnForm and closes it.
                    Timer closer = new Timer { Interval = 300 };
                    closer.Tick += (o, e) => { foreach (OneBtnForm f in Application.OpenForms.OfType<OneBtnForm>().ToList()) { texts.Add(f.MessageText); f.Close(); } };
                    closer.Start();
                    s.Man.DoInstantPlayerByRFID(new EventObj(EVENT_TYPE.CMS_EVENT_LOG_POPUP) { m_lstData = { new CommonCustomControlLib.CustomControls.Event.EventLogTagObj() } }); // modal
                    closer.Stop();
                    s.Man.MessagePopUp("Gate ", "2026-12-01");
                    s.Man.ActionExistPopUp();
                    s.Man.ActionExistPopUp(); // the open message is reused
                    // Two forms remain: the date message and a single action message.
                    texts.Add(Application.OpenForms.OfType<OneBtnForm>().Count().ToString());
                    return texts;
                });
                // One text from the RFID popup, then the form count.
                Assert.Equal(2, shown.Count);
                Assert.Contains("이벤트 액션", shown[0]);
                Assert.Equal("2", shown[1]);
                // Closes the messages left open, so later tests start without them.
                Ui.Run(() => Application.OpenForms.OfType<OneBtnForm>().ToList().ForEach(f => f.Close()));
            }
        }
    }
}
