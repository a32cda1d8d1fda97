/*
 * Runs the licensing session flow against two local HTTP servers. One is the licence_server.py
 * script, started once per test class through xUnit's class fixture. The other is an in-process
 * HttpListener that returns JSON answers each test sets and records every request body. Each test
 * points SessionManager's client at one of them with a handoff carrying only ServerBaseUrl, then
 * drives status, login, handoff, heartbeat, register, logout, revocation and purchase. It checks
 * the global program state these change. Notices are measured by counting matching
 * GameHelper.LogLines before and after a step, so a test sees exactly how many notices that step
 * added.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using App;
using App.Core;
using Automation;
using Newtonsoft.Json.Linq;
using SydeDex.Licensing;
using Xunit;

namespace SydeDex.Tests
{
    /// <summary>The licence server's stand-in, stubs/licence_server.py, on a free loopback port.</summary>
    public sealed class LicenceStandIn : IDisposable
    {
        public readonly string Url;
        private readonly Process process;

        /// <summary>
        /// Finds the script by walking up from the test binary's directory, starts it with python3
        /// on a free port, and returns once the port accepts a TCP connection.
        /// </summary>
        public LicenceStandIn()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Each pass moves one directory up. TrimEnd('/') matters because GetDirectoryName of
            // "/a/b/bin/" is "/a/b/bin" itself; trimmed to "/a/b/bin" it gives "/a/b".
            while (!File.Exists(Path.Combine(dir, "stubs", "licence_server.py")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            }
            int port = LicenceSessionTests.FreePort();
            // The script path is quoted so a directory containing spaces stays one argument; the
            // port is the second argument. UseShellExecute false starts python3 directly, as a
            // child process that Dispose can kill.
            process = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(dir, "stubs", "licence_server.py") + "\" " + port) { UseShellExecute = false });
            Url = "http://127.0.0.1:" + port;
            // Polls up to 250 times with 20 ms pauses, about 5 seconds in all, and returns at the
            // first successful connection.
            for (int i = 0; i < 250; i++)
            {
                // A connection that opens proves the script is listening, and the client is closed
                // at once; a SocketException means the script is not up yet, so the loop waits and
                // tries again.
                try { using (new TcpClient("127.0.0.1", port)) return; }
                catch (SocketException) { Thread.Sleep(20); }
            }
        }

        /// <summary>
        /// Kills the script and waits until it has exited, so no python process outlives the test
        /// class that started it.
        /// </summary>
        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }

    /// <summary>A licence server served on 127.0.0.1: call name -> the test's JSON answer; requests kept.</summary>
    public sealed class Served : IDisposable
    {
        public readonly string Url;
        /// <summary>
        /// Keyed by the request path without slashes, so "/heartbeat" is looked up as "heartbeat".
        /// Each request reads this when it arrives, so a test may change an answer between calls.
        /// </summary>
        public readonly Dictionary<string, JObject> Answers = new Dictionary<string, JObject>();
        /// <summary>
        /// Every request body, with its path name added under "name", in arrival order; reads and
        /// writes lock on this list.
        /// </summary>
        public readonly List<JObject> Requests = new List<JObject>();
        private readonly HttpListener listener = new HttpListener();

        /// <summary>
        /// Takes a free loopback port, registers the prefix with the trailing slash HttpListener
        /// needs, starts listening and begins the first asynchronous accept.
        /// </summary>
        public Served()
        {
            Url = "http://127.0.0.1:" + LicenceSessionTests.FreePort();
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            listener.BeginGetContext(OnRequest, null);
        }

        /// <summary>
        /// Handles one request on a listener thread: answers with the test's JSON for that path and
        /// records the body for Calls.
        /// </summary>
        private void OnRequest(IAsyncResult result)
        {
            HttpListenerContext context;
            // The next accept is begun before this request is handled, so requests keep being
            // taken. Once Dispose closes the listener, EndGetContext throws and the catch ends the
            // chain.
            try { context = listener.EndGetContext(result); listener.BeginGetContext(OnRequest, null); }
            catch { return; }
            // The body is read as one JSON object, and the path name is written into it so Calls
            // can filter requests by it.
            JObject request = JObject.Parse(new StreamReader(context.Request.InputStream).ReadToEnd());
            string name = context.Request.Url.AbsolutePath.Trim('/');
            request["name"] = name;
            JObject answer;
            lock (Requests)
            {
                Requests.Add(request);
                // A path with no answer set gets ok false with error "not served", so any
                // unexpected call still gets a reply.
                if (!Answers.TryGetValue(name, out answer)) answer = new JObject { ["ok"] = false, ["error"] = "not served" };
            }
            // The answer goes out as UTF-8 JSON; Close sends the body and ends the response.
            byte[] body = Encoding.UTF8.GetBytes(answer.ToString());
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        /// <summary>
        /// Returns a new list of the matching requests taken under the lock, so requests arriving
        /// later do not change it. For example, Calls("heartbeat").Single() asserts that exactly
        /// one heartbeat came in.
        /// </summary>
        public List<JObject> Calls(string name)
        {
            lock (Requests) return Requests.Where(r => (string)r["name"] == name).ToList();
        }

        /// <summary>
        /// Closing the listener makes the pending EndGetContext in OnRequest throw, and OnRequest
        /// swallows that.
        /// </summary>
        public void Dispose()
        {
            listener.Close();
        }
    }

    public class LicenceSessionTests : IClassFixture<LicenceStandIn>, IDisposable
    {
        /// <summary>
        /// Log lines count as notices only when they contain this text followed by a colon; see
        /// Notices.
        /// </summary>
        private const string Notice = "Thông báo tài khoản";
        private readonly LicenceStandIn standIn;

        /// <summary>
        /// xUnit makes a new instance for each test, so this runs before every test. Calling
        /// Dispose after StartProgramState clears what an earlier test left, and ExitAuto starts at
        /// 0 so the blocked-account check can see it become 1.
        /// </summary>
        public LicenceSessionTests(LicenceStandIn standIn)
        {
            this.standIn = standIn;
            TestSetup.StartProgramState();
            Dispose();
            frmThongBao_FW.ExitAuto = 0;
        }

        /// <summary>
        /// Resets the static state the tests touch: the main window instance, the session, the exit
        /// flag and the loaded bases. xUnit calls it after each test, and the constructor calls it
        /// as well.
        /// </summary>
        public void Dispose()
        {
            frmMain.frmMainInstance = null;
            SessionManager.ClearSession();
            MemoryReader.Exiting = false;
            frmLogin.MyBases.Clear();
        }

        /// <summary>
        /// Binding to port 0 lets the OS pick an unused port. It is read from LocalEndpoint after
        /// Start, and Stop releases it for the caller to bind. Both servers use it.
        /// </summary>
        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>Points SessionManager's client at a server through a handoff's ServerBaseUrl, then ends it.</summary>
        private static void UseServer(string url)
        {
            // Activating and at once clearing a session leaves the client aimed at url. Every
            // later status, login, heartbeat and purchase call in the tests goes to that server.
            SessionManager.ActivateSession(new JObject { ["ServerBaseUrl"] = url }.ToString(), null);
            SessionManager.ClearSession();
        }

        private static string Iso(DateTime utc)
        {
            // The "o" round-trip format keeps the UTC kind as a trailing Z and seven fraction
            // digits, so the code under test can read the date back exactly.
            return utc.ToString("o");
        }

        private static JObject J(string json)
        {
            // Json.NET's parser accepts unquoted property names and single-quoted strings, which
            // the tests' JSON literals use.
            return JObject.Parse(json);
        }

        private static JObject Policy(int maxAccounts, bool ngaMiBuff)
        {
            // Serialising a FeaturePolicy gives the JSON its property names, such as MaxAccounts
            // and AllowNgaMiBuff. The 3600 s recheck interval is long enough that the throttled
            // recheck test sees no heartbeat without forcing.
            return JObject.FromObject(new FeaturePolicy { MaxAccounts = maxAccounts, AllowNgaMiBuff = ngaMiBuff, RecheckIntervalSec = 3600 });
        }

        /// <summary>A login that the licence server granted; PRO while proLeft is given.</summary>
        private static JObject Login(TimeSpan? proLeft = null)
        {
            // heartbeat_sec 20 is expected back as 20000 ms. heartbeat_grace_sec 150 is the window
            // the grace test checks at 149 and 151 seconds. The free policy allows 2 accounts and
            // the buff.
            JObject response = new JObject
            {
                ["ok"] = true, ["username"] = "u1", ["session_id"] = "s1", ["session_token"] = "t1",
                ["gg_balance"] = 12.5, ["gg_promo"] = 2, ["heartbeat_sec"] = 20, ["heartbeat_grace_sec"] = 150,
                ["server_utc"] = Iso(DateTime.UtcNow), ["free_policy"] = Policy(2, true)
            };
            // Without proLeft no expiry is sent and the login is free. A negative span gives a PRO
            // that has already ended, as the heartbeat test uses.
            if (proLeft != null) response["pro_expire_date"] = Iso(DateTime.UtcNow + proLeft.Value);
            return response;
        }

        private static int Notices()
        {
            // Counts under the lock on LogLines, because the code under test appends to that list.
            lock (GameHelper.LogLines) return GameHelper.LogLines.Count(l => l.Contains(Notice + ":"));
        }

        private static QuestBot Running()
        {
            // AI on and the while-loop set make the bot count as running, and adding it to
            // AllAutoAccounts puts it under the free limits and revocation.
            QuestBot bot = new QuestBot { IsAIEnabled = true };
            bot.Settings.AIWhileLoop = true;
            frmLogin.GAuto.AllAutoAccounts.Add(bot);
            return bot;
        }

        private static void SetLastHeartbeat(DateTime utc)
        {
            // Written through reflection on the static property, so a test can set the last good
            // heartbeat to a chosen moment relative to the grace window.
            typeof(SessionManager).GetProperty("LastHeartbeatOkUtc").SetValue(null, utc);
        }

        [Fact]
        public void StatusBeforeLoginAppliesWhatTheServerSendsAndNothingOnRefusal()
        {
            using Served served = new Served();
            UseServer(served.Url);
            // The answer holds values outside range: an empty package code, a 5 s heartbeat, a 10
            // s grace, MaxAccounts -3 and a 1 s recheck. The asserts below show how each one is
            // taken.
            served.Answers["status"] = J(@"{ ok: true, announcement: 'A1', bank_info: { BankName: 'B1' },
                packages: [ { Code: '', DurationUnit: 'Tháng', DurationValue: 1 },
                            { Code: 'K7', DurationUnit: 'tháng', DurationValue: 7 } ],
                heartbeat_sec: 5, heartbeat_grace_sec: 10, free_policy: { MaxAccounts: -3, RecheckIntervalSec: 1 } }");
            // The server clock is 60 s ahead, so the offset should come out near 60 s.
            served.Answers["status"]["server_utc"] = Iso(DateTime.UtcNow.AddSeconds(60));
            string error;
            Assert.True(SessionManager.TryBootstrap(out error));
            Assert.Equal("A1", SessionManager.BootstrapAnnouncement);
            Assert.Equal("B1", SessionManager.BootstrapBankInfo.BankName);
            List<PackageEntry> prices = frmLogin.GAuto.Settings.Account.BangGia;
            // The empty package code becomes "MuaKey30Ngay" and "K7" is kept. The two units differ
            // only in letter case, yet they get different short forms.
            Assert.Equal(new[] { "MuaKey30Ngay", "K7" }, prices.Select(p => p.Key));
            Assert.Equal(new[] { "1 m", "7 dd" }, prices.Select(p => p.TimeUnitShort));
            // Worked floors: a 5 s heartbeat becomes 15000 ms, a 10 s grace becomes 30 s, a 1 s
            // recheck becomes 2 s, and MaxAccounts -3 is raised to 0.
            Assert.Equal(15000, SessionManager.HeartbeatIntervalMs);
            Assert.Equal(30, SessionManager.HeartbeatGraceSec);
            Assert.Equal(2, SessionManager.FreeRecheckIntervalSec);
            Assert.Equal(0, SessionManager.CurrentFreePolicy().MaxAccounts);
            // The 55 to 65 second range allows for the time between building the answer and
            // reading it.
            Assert.InRange(SessionManager.ServerClockOffset.TotalSeconds, 55, 65);

            // The values are captured before the LicenceStandIn server refuses, to show a refusal
            // keeps them: the same announcement, the same packages object and the same interval.
            UseServer(standIn.Url);
            int interval = SessionManager.HeartbeatIntervalMs;
            List<PackageDto> packages = SessionManager.BootstrapPackages;
            string refusal;
            Assert.False(SessionManager.TryBootstrap(out refusal));
            Assert.Contains("refused", refusal);
            Assert.Equal("A1", SessionManager.BootstrapAnnouncement);
            Assert.Same(packages, SessionManager.BootstrapPackages);
            Assert.Equal(interval, SessionManager.HeartbeatIntervalMs);
        }

        [Fact]
        public void SessionComesFromALoginOrAHandoffAndItsBasesFromTheRegistration()
        {
            UseServer(standIn.Url);
            // A one-hour PRO with the server 30 s ahead, so the offset lands between 25 and 35 s.
            JObject login = Login(TimeSpan.FromHours(1));
            login["server_utc"] = Iso(DateTime.UtcNow.AddSeconds(30));
            SessionManager.ApplyLoginResponse(login, "hw1");
            Automation2 account = frmLogin.GAuto.Settings.Account;
            // Coming from a login, the session counts as authenticated and not as launched from a
            // handoff.
            Assert.True(SessionManager.IsAuthenticated && !SessionManager.LaunchedFromStub);
            Assert.Equal("u1", account.Username);
            Assert.Equal(12.5, account.RemainGGoldBalance);
            Assert.Equal("hw1", SessionManager.Context.Hwid);
            Assert.True(frmLogin.GAuto.Settings.WasPro);
            Assert.Equal(BotBase.AppMode3.Pro, frmLogin.GAuto.Settings.AppMode);
            Assert.Equal(20000, SessionManager.HeartbeatIntervalMs);
            Assert.InRange(SessionManager.ServerClockOffset.TotalSeconds, 25, 35);
            // A login loads no bases; they arrive only through the register call below.
            Assert.Empty(frmLogin.MyBases);

            SessionManager.ClearSession();
            using Served served = new Served();
            // my_base_json is a string that itself holds a JSON array, so it is parsed a second
            // time into MapBase objects.
            served.Answers["register"] = J("{ ok: true, my_base_json: \"[{ MapID: 1, Name: 'M1', Links: [ { MapID: 2 } ] }]\" }");
            // A handoff uses its own field names. ServerUtcTicks 20 s in the past gives an offset
            // near -20 s, HeartbeatIntervalSec 10 is raised to 15000 ms, and an empty ProExpireUtc
            // means no PRO.
            SessionManager.ActivateSession(new JObject
            {
                ["ServerBaseUrl"] = served.Url, ["Username"] = "u2", ["SessionId"] = "s2", ["HeartbeatIntervalSec"] = 10,
                ["ServerUtcTicks"] = DateTime.UtcNow.AddSeconds(-20).Ticks, ["ProExpireUtc"] = ""
            }.ToString(), null);
            Assert.True(SessionManager.LaunchedFromStub && SessionManager.HasActiveSession);
            Assert.Equal(15000, SessionManager.HeartbeatIntervalMs);
            Assert.InRange(SessionManager.ServerClockOffset.TotalSeconds, -25, -15);
            Assert.False(SessionManager.HasValidPro());
            // Loading bases sends one register call that carries the handoff's session id s2, and
            // fills MyBases from the answer.
            Assert.True(SessionManager.EnsureBasesLoaded());
            Assert.Equal("s2", (string)served.Calls("register").Single()["session_id"]);
            MapBase map = frmLogin.MyBases.Single();
            Assert.Equal("M1", map.Name);
            Assert.Equal(2, map.Links.Single().MapID);

            // A later login without pro_expire_date clears WasPro and moves the mode from Pro to
            // Lite.
            SessionManager.ApplyLoginResponse(Login(), "hw1");
            Assert.False(frmLogin.GAuto.Settings.WasPro);
            Assert.Equal(BotBase.AppMode3.Lite, frmLogin.GAuto.Settings.AppMode);
        }

        [Fact]
        public void HeartbeatRenewsDropsToFreeReArmsTheNoticeAndEnforcesOtherChangesSilently()
        {
            using Served served = new Served();
            UseServer(served.Url);
            // OnSessionTimerTick is an instance handler, so a window must exist for it to be
            // invoked.
            frmMain.frmMainInstance = new frmMain();
            QuestBot bot = Running();
            // The PRO ended a minute ago, so the session starts out free.
            SessionManager.ApplyLoginResponse(Login(TimeSpan.FromMinutes(-1)), "hw1");
            Assert.False(SessionManager.HasValidPro());

            // The main window's session timer sends the heartbeat into ApplyHeartbeat.
            int notices = Notices();
            served.Answers["heartbeat"] = new JObject { ["ok"] = true, ["pro_expire_date"] = Iso(DateTime.UtcNow.AddHours(1)) };
            // The handler is not public, so it is invoked through reflection, with a null sender
            // as a timer tick would give.
            typeof(frmMain).GetMethod("OnSessionTimerTick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(frmMain.frmMainInstance, new object[] { null, EventArgs.Empty });
            Assert.Equal("s1", (string)served.Calls("heartbeat").Single()["session_id"]);
            Assert.True(SessionManager.HasValidPro());
            Assert.True(frmLogin.GAuto.Settings.WasPro);
            // Gaining PRO back adds no notice; only the changes below are announced.
            Assert.Equal(notices, Notices());

            // has_pro false drops the session to free: WasPro is cleared, the mode goes to Lite
            // and one notice is added.
            SessionManager.ApplyHeartbeat(J("{ ok: true, has_pro: false }"));
            Assert.False(SessionManager.HasValidPro());
            Assert.False(frmLogin.GAuto.Settings.WasPro);
            Assert.Equal(BotBase.AppMode3.Lite, frmLogin.GAuto.Settings.AppMode);
            Assert.Equal(notices + 1, Notices());

            bot.Settings.cboxNMBuff = true;
            // A policy that forbids the buff switches the running bot's box off and adds one
            // notice.
            SessionManager.ApplyHeartbeat(new JObject { ["ok"] = true, ["free_policy"] = Policy(2, false) });
            Assert.False(bot.Settings.cboxNMBuff);
            Assert.Equal(notices + 2, Notices());

            bot.Settings.cboxNMBuff = true;
            // A second policy that still forbids the buff switches the box off again and takes the
            // new account limit of 3, but adds no further notice.
            SessionManager.ApplyHeartbeat(new JObject { ["ok"] = true, ["free_policy"] = Policy(3, false) });
            Assert.False(bot.Settings.cboxNMBuff);
            Assert.Equal(3, SessionManager.GetMaxAccountsAllowed());
            Assert.Equal(notices + 2, Notices());
            frmMain.frmMainInstance.Dispose();
        }

        [Fact]
        public void FreeRecheckIsThrottledAndExitCodesKickOrBlock()
        {
            using Served served = new Served();
            UseServer(served.Url);
            // The same plain ok answer serves both status and heartbeat.
            served.Answers["status"] = served.Answers["heartbeat"] = J("{ ok: true }");
            SessionManager.ApplyLoginResponse(Login(), "hw1");
            // Without force, the 3600 s interval from the login's policy has not passed, so no
            // heartbeat is sent and the call returns false.
            Assert.False(SessionManager.RecheckFreeStatus());
            Assert.Empty(served.Calls("heartbeat"));
            // Forcing sends one heartbeat carrying the session token t1, together with one status
            // call.
            Assert.True(SessionManager.RecheckFreeStatus(true));
            Assert.Equal("t1", (string)served.Calls("heartbeat").Single()["session_token"]);
            Assert.Single(served.Calls("status"));

            // exit_code 400 revokes the session as CONCURRENT_LOGIN and sets the kicked flag,
            // while ExitAuto stays 0.
            served.Answers["heartbeat"] = J("{ ok: true, exit_code: 400 }");
            Assert.False(SessionManager.RecheckFreeStatus(true));
            Assert.True(SessionManager.IsRevoked && frmLogin.flagIsKicked);
            Assert.Equal("CONCURRENT_LOGIN", SessionManager.RevokedCode);
            Assert.Equal(0, frmThongBao_FW.ExitAuto);

            // The session and the exit flag are reset before logging in again, so the 401 case
            // starts from a live session.
            SessionManager.ClearSession();
            MemoryReader.Exiting = false;
            // exit_code 401 revokes the session as ACCOUNT_BLOCKED and sets ExitAuto to 1.
            served.Answers["heartbeat"] = J("{ ok: true, exit_code: 401 }");
            SessionManager.ApplyLoginResponse(Login(), "hw1");
            Assert.False(SessionManager.RecheckFreeStatus(true));
            Assert.Equal("ACCOUNT_BLOCKED", SessionManager.RevokedCode);
            Assert.Equal(1, frmThongBao_FW.ExitAuto);
        }

        [Fact]
        public void FreeLimitsStopExtraAccountsSwitchOffOptionsAndModesAndTellItOnce()
        {
            UseServer(standIn.Url);
            JObject login = Login();
            // This policy allows one account and keeps the buff allowed.
            login["free_policy"] = Policy(1, true);
            SessionManager.ApplyLoginResponse(login, "hw1");
            QuestBot first = Running(), second = Running(), third = Running();
            first.Settings.cboxNMBuff = first.Settings.cboxAutoChat = true;
            first.Settings.AIMode = BotBase.AIMode2.NHIEMVU;
            second.Settings.AIMode = BotBase.AIMode2.THUONGNHAN;

            int notices = Notices();
            // With one account allowed, first keeps running while second and third are stopped and
            // dropped from AllAutoAccounts. first keeps the allowed buff but loses auto chat, and
            // its NHIEMVU mode falls back to DANHQUANHDIEM. One notice is added.
            SessionManager.EnforceFreeLimits("limits", true);
            Assert.True(first.IsAIEnabled && first.Settings.AIWhileLoop);
            Assert.False(second.IsAIEnabled || second.Settings.AIWhileLoop || third.IsAIEnabled || third.Settings.AIWhileLoop);
            Assert.True(first.Settings.cboxNMBuff);
            Assert.False(first.Settings.cboxAutoChat);
            Assert.Equal(BotBase.AIMode2.DANHQUANHDIEM, first.Settings.AIMode);
            Assert.Equal(new[] { first }, frmLogin.GAuto.AllAutoAccounts);
            Assert.Equal(notices + 1, Notices());

            // Enforcing again when nothing has changed adds no notice.
            SessionManager.EnforceFreeLimits("limits", true);
            Assert.Equal(notices + 1, Notices());
            // An extra running account makes the default-argument call enforce and tell again, for
            // two notices in all.
            Running();
            SessionManager.EnforceFreeLimits();
            Assert.Equal(notices + 2, Notices());
        }

        [Fact]
        public void ProCountdownKeepsSmallDriftAndEndsOutsideTheGraceWindow()
        {
            UseServer(standIn.Url);
            JObject ahead = Login(TimeSpan.FromHours(1));
            // PRO ends an hour after local now, but the server clock is two hours ahead, so by
            // server time it has already ended: no PRO and 0 ms left.
            ahead["server_utc"] = Iso(DateTime.UtcNow.AddHours(2));
            SessionManager.ApplyLoginResponse(ahead, "hw1");
            Assert.False(SessionManager.HasValidPro());
            Assert.Equal(0, SessionManager.GetRemainingProMs());

            SessionManager.ApplyLoginResponse(Login(TimeSpan.FromHours(1)), "hw1");
            Automation2 account = frmLogin.GAuto.Settings.Account;
            // A local countdown 500 ms below the server figure is left as it is. Once it is 5500
            // ms behind, syncing brings it back to within 0 to 999 ms of the server figure.
            double near = SessionManager.GetRemainingProMs() - 500;
            account.RemainMSeconds = near;
            SessionManager.SyncRemainingTime();
            Assert.Equal(near, account.RemainMSeconds);
            account.RemainMSeconds -= 5000;
            SessionManager.SyncRemainingTime();
            Assert.InRange(SessionManager.GetRemainingProMs() - account.RemainMSeconds, 0, 999);

            frmMain form = new frmMain();
            bool clamped;
            // With about 3600 s of PRO left, the asserts expect the clamped result to be the
            // remaining time, between 3590 and 3600 s. Unclamped, with the last argument false, it
            // is 7200, that is 2 times 3600.
            Assert.InRange(form.ClampToRemainingTime(2, out clamped, "", 3600, true), 3590, 3600);
            Assert.True(clamped);
            Assert.Equal(7200, form.ClampToRemainingTime(2, out clamped, "", 3600, false));
            int price = 3;
            TimeSpan span = TimeSpan.FromMinutes(90);
            // The asserts expect a price of 3 to become 6 for a 90-minute span.
            form.CalculateQuestCost(ref price, ref span, "");
            Assert.Equal(6, price);
            form.Dispose();

            // 149 s since the last good heartbeat is inside the 150 s grace from Login. At 151 s
            // XemThoiHan fails and the remaining PRO time reads 0.
            SetLastHeartbeat(DateTime.UtcNow.AddSeconds(-149));
            Assert.True(GameHelper.XemThoiHan());
            SetLastHeartbeat(DateTime.UtcNow.AddSeconds(-151));
            Assert.False(GameHelper.XemThoiHan());
            Assert.Equal(0, SessionManager.GetRemainingProMs());
            int notices = Notices();
            // Syncing after the grace window zeroes the account's countdown, clears WasPro, moves
            // the mode to Lite and adds one notice.
            SessionManager.SyncRemainingTime();
            Assert.Equal(0, account.RemainMSeconds);
            Assert.False(frmLogin.GAuto.Settings.WasPro);
            Assert.Equal(BotBase.AppMode3.Lite, frmLogin.GAuto.Settings.AppMode);
            Assert.Equal(notices + 1, Notices());
        }

        [Fact]
        public void LogoutTellsTheServerOnlyForALiveSessionAndRevocationEndsOnce()
        {
            using Served served = new Served();
            UseServer(served.Url);
            // The baseline is taken after UseServer, so only this test's logouts are counted.
            int logouts = served.Calls("logout").Count;
            SessionManager.ApplyLoginResponse(Login(), "hw1");
            // Clearing a live session sends one logout with its id s1; clearing again sends
            // nothing.
            SessionManager.ClearSession();
            JObject logout = served.Calls("logout").Last();
            Assert.Equal(logouts + 1, served.Calls("logout").Count);
            Assert.Equal("s1", (string)logout["session_id"]);
            SessionManager.ClearSession();
            Assert.Equal(logouts + 1, served.Calls("logout").Count);

            SessionManager.ApplyLoginResponse(Login(), "hw1");
            QuestBot bot = Running();
            // Only the first revocation is kept, so the code stays C1, and the running bot is
            // stopped.
            SessionManager.RevokeSession("C1", "M1");
            SessionManager.RevokeSession("C2", "M2");
            Assert.Equal("C1", SessionManager.RevokedCode);
            Assert.False(bot.IsAIEnabled || bot.Settings.AIWhileLoop);
            // Clearing a revoked session sends no logout.
            SessionManager.ClearSession();
            Assert.Equal(logouts + 1, served.Calls("logout").Count);

            List<string> ended = new List<string>();
            MemoryReader.Exiting = false;
            frmMain.frmMainInstance = new frmMain();
            // A handoff session with an ended callback. A revocation with no code reports
            // SERVER_REVOKED once; the later revocation and RaiseSessionEnded add nothing, and the
            // program is marked to exit.
            SessionManager.ActivateSession(new JObject { ["ServerBaseUrl"] = served.Url, ["SessionId"] = "s3" }.ToString(), (code, message) => ended.Add(code));
            SessionManager.RevokeSession(null, null);
            SessionManager.RevokeSession("C2", "M2");
            SessionManager.RaiseSessionEnded("C3", "M3");
            Assert.Equal(new[] { "SERVER_REVOKED" }, ended);
            Assert.True(frmLogin.ForcefullyExit);
            frmMain.frmMainInstance.Dispose();
        }

        [Fact]
        public void PurchaseIsAskedFirstAndRefusedByTheStandInLeavesTheLicenceLimitAsItWas()
        {
            UseServer(standIn.Url);
            SessionManager.ApplyLoginResponse(Login(), "hw1");
            Automation2 account = frmLogin.GAuto.Settings.Account;
            // The account already holds two slots of Q1, so a refused purchase must leave both its
            // limit and its count at 2.
            account.MyLicense.ListTinhNang.Add(new LicenseFeature { Key = "Q1", Slots = 2 });
            frmMain form = new frmMain();
            int lines = GameHelper.LogLines.Count;
            Action buyAll = () =>
            {
                // Three purchase prompts are asked: a licence dialog for 3 of Q1, a licence
                // purchase and an hour purchase.
                form.ShowBuyLicenseDialog(3, 0, "Q1", false, false);
                form.ShowBuyLicense(true);
                form.ShowBuyHourPrompt();
            };
            // No asks the server nothing: the stand-in would log every request as refused.
            List<string> asked = TestSetup.Answering(DialogResult.No, buyAll);
            // TestSetup.Answering returns the prompt texts; the first names the feature and
            // quantity as "Q1 x 3".
            Assert.Equal(3, asked.Count);
            Assert.Contains("Q1 x 3", asked[0]);
            Assert.Equal(0, GameHelper.LogLines.Skip(lines).Count(l => l.Contains("purchase refused")));
            // Answering Yes sends each purchase to the LicenceStandIn server, which refuses all
            // three. That logs three refusal lines and leaves the limit, slot count and balance of
            // 12.5 unchanged.
            TestSetup.Answering(DialogResult.Yes, buyAll);
            Assert.Equal(2, account.MyLicense.GetLimit("Q1"));
            Assert.Equal(2, account.MyLicense.CountSlots("Q1"));
            Assert.Equal(12.5, account.RemainGGoldBalance);
            Assert.Equal(3, GameHelper.LogLines.Skip(lines).Count(l => l.Contains("purchase refused")));
            form.Dispose();
        }

        [Fact]
        public void ServerDatesKeepTheirZoneOnAMachineOutsideUtc()
        {
            using Served served = new Served();
            UseServer(served.Url);
            SessionManager.ApplyLoginResponse(Login(), "hw1");
            // The +07:00 wall-clock time is UTC plus seven hours, written with an explicit offset,
            // so a correct reading gives a clock offset near 0 and an expiry one hour away.
            DateTime vietnam = DateTime.UtcNow.AddHours(7);
            served.Answers["heartbeat"] = new JObject
            {
                ["ok"] = true,
                ["pro_expire_date"] = vietnam.AddHours(1).ToString("yyyy-MM-ddTHH:mm:ss") + "+07:00",
                ["server_utc"] = vietnam.ToString("yyyy-MM-ddTHH:mm:ss") + "+07:00"
            };
            string error;
            // On Linux, .NET takes the local zone from TZ. ClearCachedData makes
            // TimeZoneInfo.Local read it again, and the finally block restores the zone even if
            // the call throws.
            Environment.SetEnvironmentVariable("TZ", "Asia/Ho_Chi_Minh");
            TimeZoneInfo.ClearCachedData();
            try
            {
                // A real heartbeat goes through the API client to the Served server, and its
                // answer is applied as the session timer would apply it.
                SessionManager.ApplyHeartbeat(SessionManager.GetOrCreateApiClient().AuthenticateUser("s1", "t1", "hw1", out error));
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", null);
                TimeZoneInfo.ClearCachedData();
            }
            Assert.InRange(SessionManager.ServerClockOffset.TotalSeconds, -5, 5);
            // About 3600000 ms left shows the expiry was read with its own offset, not shifted by
            // the machine's zone.
            Assert.InRange(SessionManager.GetRemainingProMs(), 3590000, 3600000);
        }

        [Fact]
        public void BankInfoIsACopyWithTheSuggestedNoteKeptOrRebuilt()
        {
            using Served served = new Served();
            UseServer(served.Url);
            string error;
            // With no bank info in the status answer, there is nothing to copy and the getter
            // returns null.
            served.Answers["status"] = J("{ ok: true, bank_info: null }");
            Assert.True(SessionManager.TryBootstrap(out error));
            Assert.Null(SessionManager.GetBankInfoWithNote("u1"));

            // The transfer prefix is trimmed of its spaces, and a SuggestedNote that is not blank
            // is kept.
            served.Answers["status"] = J("{ ok: true, bank_info: { BankName: 'B1', TransferPrefix: ' NAP {vnd} ', SuggestedNote: 'KEEP' } }");
            Assert.True(SessionManager.TryBootstrap(out error));
            BankInfoDto bank = SessionManager.GetBankInfoWithNote("u1");
            Assert.Equal("KEEP", bank.SuggestedNote);
            Assert.Equal("NAP {vnd}", bank.TransferPrefix);
            // Changing the returned object does not change the next result, so each call returns a
            // separate copy.
            bank.SuggestedNote = "changed";
            Assert.Equal("KEEP", SessionManager.GetBankInfoWithNote("u1").SuggestedNote);
            // Given an amount, the note is rebuilt: {vnd} in the prefix becomes 50000 and the
            // username follows, giving "NAP 50000 u1".
            Assert.Equal("NAP 50000 u1", SessionManager.GetBankInfoWithNote("u1", 50000).SuggestedNote);

            JObject login = Login();
            // A blank note from a login is rebuilt with BuildTransferNote, using an empty prefix
            // and the logged-in user u1.
            login["bank_info"] = J("{ BankName: 'B2', TransferPrefix: '', SuggestedNote: ' ' }");
            SessionManager.ApplyLoginResponse(login, "hw1");
            Assert.Equal(SessionManager.BuildTransferNote("", "u1"), SessionManager.GetBankInfoWithNote().SuggestedNote);
        }
    }
}
