/*
 * Tests the instant-viewer manager end to end. Each test opens a Session and writes text command
 * lines with Line, such as action, open, popup, system, confirm, show, lock and logout. It then
 * waits for the viewer list with WaitViewers, or polls a condition with WaitFor, and checks viewer
 * popup info, tile status and the counts of requests that Site records. Tile status is read
 * through Ui.Run. Several tests change shared state (system info and client config in DataCenter,
 * the INI file, static fields of Win32API), and each Session is disposed at the end of its test.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CommonLib;
using CommonLib.Channels;
using CommonCustomControlLib.CustomControls.Tile;
using DllInstantMan;
using Xunit;

namespace Tests
{
    // The manager's tasks, each through InstantMan joined to the site stand-in as the example joins them.
    public class ManagerTests
    {
        /// <summary>
        /// Camera and source names become Guids only through Session.Uid, so expected values match
        /// the uuids the viewers hold.
        /// </summary>
        static Guid Uid(string strName) { return Session.Uid(strName); }
        /// <summary>
        /// The screen control belongs to the UI thread, so its selected tile is read inside Ui.Run
        /// rather than from the test thread.
        /// </summary>
        static TileStatus Tile(InstantViewer v) { return Ui.Run(() => v.m_InsXScreen.GetSelectedTileStatus()); }
        /// <summary>
        /// Live means open media without playback on the named camera; IsPlayBack differs only in
        /// requiring m_bPlayBack, so a playback viewer never passes IsLive.
        /// </summary>
        static bool IsLive(InstantViewer v, string strCam) { TileStatus t = Tile(v); return t.m_bMediaOpen && !t.m_bPlayBack && t.m_CamUuid == Uid(strCam); }
        static bool IsPlayBack(InstantViewer v, string strCam) { TileStatus t = Tile(v); return t.m_bMediaOpen && t.m_bPlayBack && t.m_CamUuid == Uid(strCam); }

        [Fact]
        public void LoginTakesSystemInfoAndStartsThePopupWorker()
        {
            using (Session s = new Session())
            {
                // Login must fetch the system info exactly once; LogoutClosesTheViewers expects
                // the count to reach 2 only after a second login.
                Assert.Equal(1, s.Site.Count("answer CMS_REQ_GET_OBJECT/CMS_REQ_SYSTEM"));
                Assert.Equal("Instant Viewer", s.Man.InstantLanguage.strTitle);
                // The site's confirm types give these two keywords, whereas the next test clears
                // them and expects three default keywords.
                Assert.Equal(new[] { "False alarm", "Checked on site" }, s.Man.InstantLanguage.KeyWordList);
                s.Line("action DOOR-1 CAMERA CAM-LOBBY");
                InstantViewer v = s.WaitViewers(1)[0];
                // the media request carries the login's password, which the site checks
                Assert.True(Session.WaitFor(() => IsLive(v, "CAM-LOBBY")));
            }
        }

        [Fact]
        public void LoginWithoutConfirmTypesTakesTheDefaultKeywords()
        {
            // Building the session with null and calling Login afterwards lets the confirm types
            // be cleared before login reads them.
            using (Session s = new Session(null))
            {
                DataCenter.GetInstance().SysInfo.m_dicConfirmTypeItem = null;
                s.Login("login admin 1234");
                Assert.Equal(3, s.Man.InstantLanguage.KeyWordList.Count);
                s.Line("action DOOR-1 CAMERA CAM-LOBBY");
                s.WaitViewers(1);
            }
        }

        [Fact]
        public void ActionPopsLiveViewerAndPresetReaimsIt()
        {
            using (Session s = new Session())
            {
                s.Line("action DOOR-1 CAMERA CAM-LOBBY");
                InstantViewer v = s.WaitViewers(1)[0];
                Assert.True(Session.WaitFor(() => IsLive(v, "CAM-LOBBY")));
                // The first popped viewer is expected at (30, 30).
                Assert.Equal(new Point(30, 30), Ui.Run(() => v.Location));
                Assert.Equal(new[] { Uid("CAM-LOBBY"), Uid("CAM-GATE") }, v.m_CurInsPopUpInfo.ActionCamList); // keep device event
                Assert.Equal(Color.FromArgb(0xD0, 0xA0, 0x40), Ui.Run(() => v.Controls.OfType<Panel>().First(p => p.Dock == DockStyle.Top).BackColor));

                // The combined CAMERA|IMVPRESET flags pop a second viewer whose popup info carries
                // the preset. The later IMVPRESET-only action for the same source must update that
                // viewer's pan to 5 without popping a third, so the count stays 2.
                s.Line("action CAM-PANO CAMERA|IMVPRESET CAM-PANO preset=30,10,2");
                InstantViewer pano = s.WaitViewers(2)[1];
                Assert.True(pano.m_CurInsPopUpInfo.imvPreset.bImmerVison);
                s.Line("action CAM-PANO IMVPRESET CAM-PANO preset=5,6,7");
                Assert.True(Session.WaitFor(() => pano.m_CurInsPopUpInfo.imvPreset.fPan == 5));
                Assert.Equal(2, s.Viewers.Count);
            }
        }

        [Fact]
        public void PlaybackNeedsTheBackupRight()
        {
            // The default login has the backup right, so a CAMERA_NPLAYBACK action plays back and
            // searches the calendar once.
            using (Session s = new Session())
            {
                s.Line("action CAM-GATE CAMERA_NPLAYBACK CAM-GATE");
                InstantViewer v = s.WaitViewers(1)[0];
                Assert.True(Session.WaitFor(() => IsPlayBack(v, "CAM-GATE")));
                Assert.Equal(1, s.Site.Count("request CMS_REQ_SEARCH_CALENDAR"));
            }
            // The viewer login lacks the backup right, so the same action falls back to live and
            // never asks for policy authority.
            using (Session s = new Session("login viewer 1234"))
            {
                s.Line("action CAM-GATE CAMERA_NPLAYBACK CAM-GATE");
                InstantViewer v = s.WaitViewers(1)[0];
                Assert.True(Session.WaitFor(() => IsLive(v, "CAM-GATE")));
                Assert.False(v.m_CurInsPopUpInfo.bPlayBack);
                Assert.Equal(0, s.Site.Count("request CMS_REQ_POLICY"));
            }
        }

        [Fact]
        public void ActionsArrivingWhileViewersPopLeaveTheUiFree()
        {
            using (Session s = new Session())
            {
                string[] sources = { "DOOR-1", "CAM-PANO", "CAM-GATE", "RELAY-1", "HA-1", "CAM-STORE" };
                // 24 actions cycle through six sources, four each, 40 ms apart, so new actions
                // keep arriving while earlier viewers are still popping.
                for (int i = 0; i < 24; i++)
                {
                    s.Line("action " + sources[i % sources.Length] + " CAMERA CAM-LOBBY");
                    Thread.Sleep(40);
                }
                // An empty action posted to the UI thread must run within 5 s; this holds only if
                // the UI loop is not blocked by the worker.
                Assert.True(s.Man.BeginInvoke(new Action(() => { })).AsyncWaitHandle.WaitOne(5000)); // no deadlock with the worker
                // Only four viewers are expected after 24 actions; the oldest-reuse test below
                // also stays at four.
                s.WaitViewers(4);
            }
        }

        [Fact]
        public void TheOldestLiveViewerKeepsTheAuthorityItTakesForPlayback()
        {
            using (Session s = new Session())
            {
                // One viewer slot and a 1 s discard time, together with the 1200 ms sleep, let the
                // later playback action reuse the same live viewer instead of being discarded.
                s.Line("system m_nInstantViewerCount=1 m_nNewEventDiscardTime=1");
                s.Line("action CAM-LOBBY CAMERA CAM-GATE");
                InstantViewer v = s.WaitViewers(1)[0];
                Assert.True(Session.WaitFor(() => IsLive(v, "CAM-GATE")));
                Thread.Sleep(1200);
                s.Line("action CAM-GATE CAMERA_NPLAYBACK CAM-GATE");
                Assert.True(Session.WaitFor(() => IsPlayBack(v, "CAM-GATE")));
                // Authority is requested once for playback and, with the viewer still open, never
                // released.
                Assert.Equal(1, s.Site.Count("request CMS_REQ_POLICY/CMS_REQ_STREAM_AUTHORITY_PLAYBACK_S"));
                Assert.Equal(0, s.Site.Count("request CMS_REQ_POLICY/CMS_REQ_STREAM_AUTHORITY_PLAYBACK_E"));
            }
        }

        [Fact]
        public void BeyondTheCountTheOldestIsReusedAndARepeatIsIgnored()
        {
            using (Session s = new Session())
            {
                // With an 8 s discard time, the repeated DOOR-1 action below is ignored, so the
                // first viewer keeps its log id.
                s.Line("system m_nNewEventDiscardTime=8");
                s.Line("action DOOR-1 CAMERA CAM-LOBBY");
                InstantViewer first = s.WaitViewers(1)[0];
                long nFirstLog = first.CurrentLog.m_nLogID;
                s.Line("action CAM-PANO CAMERA CAM-PANO");
                s.WaitViewers(2);
                s.Line("action CAM-GATE CAMERA CAM-GATE");
                s.WaitViewers(3);
                s.Line("action RELAY-1 CAMERA CAM-FISHEYE");
                s.WaitViewers(4);
                s.Line("action DOOR-1 CAMERA CAM-LOBBY"); // within the discard time
                Thread.Sleep(1200);
                Assert.Equal(nFirstLog, first.CurrentLog.m_nLogID);
                // The wait is 10000 ms because the viewer must age past 8 s (8.3 for margin)
                // before it can be reused.
                Assert.True(Session.WaitFor(() => DateTime.Now > first.StartTime.AddSeconds(8.3), 10000));
                // A fifth source with all four slots full goes to the oldest viewer, first. That
                // viewer becomes order 4 and the other three shift to 1, 2 and 3.
                s.Line("action HA-1 CAMERA CAM-STORE");
                Assert.True(Session.WaitFor(() => first.CurrentLog.Uuid == Uid("HA-1")));
                Assert.Equal(4, s.Viewers.Count);
                Assert.Equal(4, first.Order);
                Assert.Equal(new[] { 1, 2, 3, 4 }, s.Viewers.Select(v => v.Order));
                Assert.True(Session.WaitFor(() => IsLive(first, "CAM-STORE")));
            }
        }

        [Fact]
        public void AlarmSoundPlaysOnceOrLoopsAndStops()
        {
            using (Session s = new Session())
            {
                // SND_BUZZER alone plays alarm.wav once: the file name is set and m_bLoop stays
                // false.
                s.Line("action DOOR-1 SND_BUZZER");
                Assert.True(Session.WaitFor(() => Win32API.m_strPlayingFile == "alarm.wav"));
                Assert.False(Win32API.m_bLoop);
                s.Line("soundstop");
                Assert.True(Session.WaitFor(() => Win32API.m_strPlayingFile == null));
                // After switching to ENUM_SND_LOOP_REPEAT, an action without SND_BUZZER still
                // plays nothing; only the action with the buzzer flag starts the looping sound.
                s.Line("system m_nSoundLoopType=ENUM_SND_LOOP_REPEAT");
                s.Line("action DOOR-1 CAMERA CAM-LOBBY"); // no buzzer: no sound
                s.WaitViewers(1);
                Assert.Null(Win32API.m_strPlayingFile);
                s.Line("action DOOR-1 CAMERA|SND_BUZZER CAM-LOBBY");
                Assert.True(Session.WaitFor(() => Win32API.m_bLoop && Win32API.m_strPlayingFile == "alarm.wav"));
            }
        }

        [Fact]
        public void OpenLinksTheCamerasOfEachSource()
        {
            using (Session s = new Session())
            {
                // Each source must yield exactly these cameras in this order, and its first camera
                // must be the one shown live.
                Dictionary<string, string[]> expected = new Dictionary<string, string[]>
                {
                    { "CAM-LOBBY", new[] { "CAM-LOBBY", "CAM-FISHEYE" } }, // the playback-only action is left out
                    { "DOOR-1", new[] { "CAM-LOBBY", "CAM-GATE" } },
                    { "NVR-SEOUL", new[] { "CAM-LOBBY" } },
                    { "RELAY-1", new[] { "CAM-GATE" } },
                    { "HA-1", new[] { "CAM-PANO" } },
                    { "POS-1", new[] { "CAM-GATE" } },                  // the audio camera is left out
                };
                foreach (KeyValuePair<string, string[]> source in expected)
                {
                    s.Line("open " + source.Key);
                    InstantViewer v = s.WaitViewers(1)[0];
                    Assert.Equal(source.Value.Select(Uid), v.m_CurInsPopUpInfo.ActionCamList);
                    Assert.True(Session.WaitFor(() => IsLive(v, source.Value[0])), source.Key);
                    // Each viewer is closed and the list emptied before the next open, so
                    // WaitViewers(1)[0] is always the new viewer.
                    Ui.Run(() => v.Close());
                    s.WaitViewers(0);
                }
                // Six opens give six show-instant requests, each with param 2.
                Assert.Equal(6, s.Site.Count("request CMS_REQ_GET_OBJECT/CMS_REQ_SHOW_INSTANT param 2"));
            }
        }

        [Fact]
        public void SensorKeepsItsOwnCamerasOnlyWithKeepDeviceEvent()
        {
            using (Session s = new Session())
            {
                ((ClientConfig)DataCenter.GetInstance().GetConfigList(CONFIGURATION_TYPE.CLIENT)[0]).m_bKeepDeviceEvent = false;
                s.Line("open DOOR-1");
                Assert.Equal(new[] { Uid("CAM-LOBBY") }, s.WaitViewers(1)[0].m_CurInsPopUpInfo.ActionCamList);
            }
        }

        [Fact]
        public void InstantPlayerPlaysBackManualAndListLogs()
        {
            using (Session s = new Session())
            {
                s.Line("popup manual CAM-FISHEYE");
                InstantViewer v = s.WaitViewers(1)[0];
                Assert.True(Session.WaitFor(() => IsPlayBack(v, "CAM-FISHEYE")));
                InstantViewerPopupInfo info = v.m_CurInsPopUpInfo;
                // a manual play starts the pre-time (at least 30 s) before the device time
                Assert.Equal(info.EventOccurTime.ToDateTime().AddSeconds(-30), info.PlaybackTimestamp.ToDateTime());
                // A manual popup makes no show-instant request, whereas the list popup below makes
                // exactly one, with param 0.
                Assert.Equal(0, s.Site.Count("CMS_REQ_SHOW_INSTANT"));

                s.Line("popup list DOOR-1");
                InstantViewer list = s.WaitViewers(2)[1];
                Assert.Equal(1, s.Site.Count("request CMS_REQ_GET_OBJECT/CMS_REQ_SHOW_INSTANT param 0"));
                Assert.True(Session.WaitFor(() => IsPlayBack(list, "CAM-LOBBY")));
            }
        }

        [Fact]
        public void ActivateRestoresMinimisedViewers()
        {
            using (Session s = new Session())
            {
                s.Line("open CAM-GATE");
                InstantViewer v = s.WaitViewers(1)[0];
                Ui.Run(() => v.WindowState = FormWindowState.Minimized);
                s.Line("activate");
                Assert.True(Session.WaitFor(() => Ui.Run(() => v.WindowState) == FormWindowState.Normal));
            }
        }

        [Fact]
        public void CloseFreesTheSlotCompactsOrdersAndSavesTheSize()
        {
            using (Session s = new Session())
            {
                // The saved size "x" cannot be parsed, so the first viewer must get the default
                // 430×570.
                UI_INI_CONFIG.SetIniValue("InstantViewer", "InstantViewerSize", "x");
                s.Line("open CAM-LOBBY");
                InstantViewer first = s.WaitViewers(1)[0];
                Assert.Equal(new Size(430, 570), Ui.Run(() => first.Size)); // bad saved text: the default size
                s.Line("open CAM-GATE");
                s.WaitViewers(2);
                s.Line("open CAM-PANO");
                s.WaitViewers(3);
                // The resize and close run together on the UI thread, so the size saved on close
                // is 400×500. It is written as "400, 500", and the two remaining viewers renumber
                // to orders 1 and 2.
                Ui.Run(() => { first.Size = new Size(400, 500); first.Close(); });
                List<InstantViewer> left = s.WaitViewers(2);
                Assert.Equal(new[] { 1, 2 }, left.Select(v => v.Order));
                Assert.Equal("400, 500", UI_INI_CONFIG.GetInitValue("InstantViewer", "InstantViewerSize"));

                s.Line("open CAM-FISHEYE"); // takes the freed screen id 11 and the saved size
                InstantViewer next = s.WaitViewers(3)[2];
                Assert.Equal(new Size(400, 500), Ui.Run(() => next.Size));
                // Screen id 11 is opened twice: once for the closed first viewer and once for the
                // new one.
                Assert.True(Session.WaitFor(() => s.Site.Count("request CMS_REQ_MEDIA_OPEN/CMS_REQ_NONE param 11") == 2));
            }
        }

        [Fact]
        public void TimerAndConfirmCloseViewersAndTheLastReleasesAuthority()
        {
            using (Session s = new Session())
            {
                s.Line("action CAM-GATE CAMERA_NPLAYBACK CAM-GATE");
                InstantViewer gate = s.WaitViewers(1)[0];
                Assert.True(Session.WaitFor(() => IsPlayBack(gate, "CAM-GATE")));
                s.Line("action CAM-LOBBY CAMERA CAM-LOBBY");
                s.WaitViewers(2);
                // Confirming CAM-GATE closes its playback viewer, leaving the lobby viewer. Since
                // no playback viewer is left on that recorder, the authority end is requested
                // exactly once.
                s.Line("confirm CAM-GATE");
                s.WaitViewers(1);
                // the New York recorder's last playback viewer closed: its authority is released
                Assert.True(Session.WaitFor(() => s.Site.Count("request CMS_REQ_POLICY/CMS_REQ_STREAM_AUTHORITY_PLAYBACK_E") == 1));

                s.Line("action DOOR-1 CAMERA CAM-LOBBY");
                s.WaitViewers(2);
                // A 1 s discard duration must close both auto-popped viewers; the 4000 ms wait
                // leaves room for the timers.
                s.Line("system m_nInstantDiscardDuration=1");
                Assert.True(Session.WaitFor(() => s.Viewers.Count == 0, 4000)); // both auto viewers close after 1 s
            }
        }

        [Fact]
        public void SettingChangesReachTheViewers()
        {
            using (Session s = new Session())
            {
                s.Line("action CAM-LOBBY CAMERA CAM-LOBBY");
                InstantViewer v = s.WaitViewers(1)[0];
                s.Line("system m_nLanguage=LT_KOREAN");
                Assert.True(Session.WaitFor(() => Ui.Run(() => v.Text) == "인스턴트 뷰어"));
                s.Line("system m_bViewCamName2=True");
                Assert.True(Session.WaitFor(() => v.m_InsXScreen.m_nViewCameraNameOfDevice == 1));
                Assert.Equal("Seoul office", s.Man.GetDeviceName(Uid("NVR-SEOUL")));
                s.Line("system m_nInstantDiscardDuration=1"); // the open viewer's timer follows
                s.WaitViewers(0);

                // A count of 10 lets ten viewers open together, so screen ids run from 11 to 20,
                // and id 20 is opened exactly once.
                s.Line("system m_nInstantViewerCount=10");   // ten viewers get ten screen ids, 11 to 20
                for (int i = 0; i < 10; i++)
                    s.Line("open CAM-LOBBY type=" + (1000 + i));
                s.WaitViewers(10);
                Assert.True(Session.WaitFor(() => s.Site.Count("request CMS_REQ_MEDIA_OPEN/CMS_REQ_NONE param 20") == 1));
                Assert.Equal(2, s.Site.Count("request CMS_REQ_MEDIA_OPEN/CMS_REQ_NONE param 11")); // once before, once now
                Ui.Run(() => s.Viewers.ForEach(x => x.Close()));

                // With the backup right taken away, the playback action must yield one viewer that
                // is live, not playing back.
                s.Line("group");                              // the backup right is taken away
                s.Line("action CAM-GATE CAMERA_NPLAYBACK CAM-GATE");
                Assert.True(Session.WaitFor(() => s.Viewers.Count == 1 && !s.Viewers[0].m_CurInsPopUpInfo.bPlayBack));
            }
        }

        [Fact]
        public void EventsReachTheViewersOfTheirCamera()
        {
            using (Session s = new Session())
            {
                s.Line("action CAM-LOBBY CAMERA CAM-LOBBY");
                InstantViewer lobby = s.WaitViewers(1)[0];
                s.Line("action CAM-GATE CAMERA CAM-GATE");
                InstantViewer gate = s.WaitViewers(2)[1];
                Assert.True(Session.WaitFor(() => IsLive(lobby, "CAM-LOBBY") && IsLive(gate, "CAM-GATE")));
                // A PTZ event for CAM-GATE must change only the gate tile's message.
                s.Line("ptz CAM-GATE");
                Assert.True(Session.WaitFor(() => Tile(gate).m_strMessage == "PTZ CONTROL"));
                // Closing the lobby camera's media must leave the gate tile's media open.
                s.Line("media CAM-LOBBY close");
                Assert.True(Session.WaitFor(() => !Tile(lobby).m_bMediaOpen));
                Assert.Equal("Media closed", Tile(lobby).m_strMessage);
                Assert.True(Tile(gate).m_bMediaOpen);
            }
        }

        [Fact]
        public void ShowFlagAndUiLock()
        {
            using (Session s = new Session())
            {
                // With show at 0, no viewer may appear, and the 1500 ms sleep gives a popup time
                // to show if it were going to.
                s.Line("show 0");
                s.Line("action CAM-LOBBY CAMERA CAM-LOBBY");
                Thread.Sleep(1500);
                Assert.Empty(s.Viewers);
                s.Line("show 1");
                s.Line("action CAM-LOBBY CAMERA CAM-LOBBY");
                InstantViewer v = s.WaitViewers(1)[0];
                // Locking disables open viewers, and a viewer that pops while locked must also
                // start disabled; unlocking re-enables them all.
                s.Line("lock");
                Assert.True(Session.WaitFor(() => !Ui.Run(() => v.Enabled)));
                s.Line("action CAM-GATE CAMERA CAM-GATE");
                InstantViewer locked = s.WaitViewers(2)[1];
                Assert.False(Ui.Run(() => locked.Enabled)); // a viewer opened while locked
                s.Line("unlock");
                Assert.True(Session.WaitFor(() => s.Viewers.All(x => Ui.Run(() => x.Enabled))));
            }
        }

        [Fact]
        public void LogoutClosesTheViewersAndStopsTheServiceUntilTheNextLogin()
        {
            using (Session s = new Session())
            {
                s.Line("action CAM-LOBBY CAMERA CAM-LOBBY");
                s.WaitViewers(1);
                s.Line("open CAM-GATE");
                s.WaitViewers(2);
                // Logout must close both viewers and stop the service.
                s.Line("logout");
                s.WaitViewers(0);
                Assert.Equal(SERVICE_STATUS.SRV_STATUS_STOP, s.Man.m_nStatus);
                // An open sent while stopped adds no request, so the show-instant count stays at 1
                // from the earlier open.
                s.Line("open CAM-GATE");
                Thread.Sleep(1000);
                Assert.Equal(1, s.Site.Count("request CMS_REQ_GET_OBJECT/CMS_REQ_SHOW_INSTANT"));
                // After logging in again, the system info is fetched a second time and actions pop
                // viewers once more.
                s.Line("login admin 1234 backup");
                Assert.True(Session.WaitFor(() => s.Site.Count("request CMS_REQ_GET_OBJECT/CMS_REQ_SYSTEM") == 2));
                s.Line("action CAM-LOBBY CAMERA CAM-LOBBY");
                s.WaitViewers(1);
            }
        }
    }
}
