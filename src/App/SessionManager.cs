/*
 * Holds the process-wide licensing session. Its context comes either from handoff JSON
 * (ActivateSession) or from a login response (ApplyLoginResponse), and the server adds config such
 * as heartbeat timing, the free-tier feature policy and PRO expiry, which is measured against an
 * estimated server clock. Each heartbeat response goes through ApplyHeartbeat, which refreshes
 * expiry, balances, bank info and packages. It then compares the free policy before and after, and
 * uses EnforceFreeLimits to switch off features on running bot accounts. Feature checks grant
 * everything while PRO is valid and otherwise defer to the current free policy. StateLock guards
 * most state, MyBaseLock serializes base downloads and NonProReloadLock lets only one free recheck
 * run at a time. On revocation the code stops the automated accounts and ends the session through
 * the main form or the one-shot ended callback.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using App.Core;
using Localization;
using Native;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SydeDex;
using SydeDex.Licensing;

namespace App
{
    /// <summary>
    /// Host session state for AutoLauncher handoff: reuse CoreLaunchContext without duplicate login.
    /// </summary>
    public static class SessionManager
    {
        /// <summary>
        /// Guards the session properties. A C# lock is reentrant on the same thread, and this
        /// matters: ApplyHeartbeat and ApplyLoginResponse call CurrentFreePolicy,
        /// GetOrCreateApiClient and ApplyServerConfig while they already hold this lock.
        /// </summary>
        private static readonly object StateLock = new object();
        /// <summary>
        /// Serializes the base download in EnforceBasesLoaded's slow path so that concurrent
        /// callers trigger at most one TryRegister at a time. It is always taken before StateLock,
        /// never inside it.
        /// </summary>
        private static readonly object MyBaseLock = new object();
        /// <summary>
        /// Taken with Monitor.TryEnter rather than lock, so a second concurrent RecheckFreeStatus
        /// returns false at once instead of queuing another server round.
        /// </summary>
        private static readonly object NonProReloadLock = new object();
        /// <summary>
        /// Callback supplied by ActivateSession. RaiseSessionEnded invokes it at most once per
        /// session.
        /// </summary>
        private static Action<string, string> _onSessionEnded;
        /// <summary>
        /// Set to 1 by the first RaiseSessionEnded. ActivateSession, ApplyLoginResponse and
        /// ClearSession reset it to 0. It is an int so that Interlocked.Exchange can flip it
        /// atomically.
        /// </summary>
        private static int _endedNotified;

        /// <summary>True when Core was spawned by AutoLauncher with a handoff context.</summary>
        public static bool LaunchedFromStub { get; private set; }
        /// <summary>True when the host has completed login (stub or direct).</summary>
        public static bool IsAuthenticated { get; private set; }
        /// <summary>True when main UI may start heartbeats and show licensed content.</summary>
        public static bool HasActiveSession => LaunchedFromStub || IsAuthenticated;
        /// <summary>
        /// Null before any activation and after ClearSession. Most methods treat a null Context as
        /// having no usable session.
        /// </summary>
        public static CoreLaunchContext Context { get; private set; }
        /// <summary>
        /// Replaced by ActivateSession. GetOrCreateApiClient creates it lazily otherwise.
        /// </summary>
        public static ApiClient ApiClient { get; private set; }
        /// <summary>Newest package catalog (login/register response or Core handoff).</summary>
        public static List<PackageDto> BootstrapPackages { get; private set; } = new List<PackageDto>();
        /// <summary>
        /// Free policy from the most recent server config. CurrentFreePolicy falls back to it when
        /// the context has no policy, and it seeds the context built at login.
        /// </summary>
        public static FeaturePolicy BootstrapFreePolicy { get; private set; } = new FeaturePolicy();
        /// <summary>
        /// Empty string when the status response carries no announcement.
        /// </summary>
        public static string BootstrapAnnouncement { get; private set; } = "";
        // Offset added to the local UTC clock to get the server time.
        public static TimeSpan ServerClockOffset { get; private set; }
        /// <summary>
        /// DateTime.MinValue means no recheck has been stamped yet. In that case RecheckFreeStatus
        /// skips its interval throttle.
        /// </summary>
        public static DateTime LastFreeRecheckUtc { get; private set; } = DateTime.MinValue;
        /// <summary>
        /// Set once the free-mode notice has been announced. This limits a repeated announce to one
        /// notice until a new session starts, PRO becomes valid again, or a more restrictive policy
        /// arrives.
        /// </summary>
        private static bool _nonProAlertShown;
        /// <summary>
        /// Once true, feature checks deny, HasValidPro is false, and later RevokeSession calls
        /// return early. Only ActivateSession, ApplyLoginResponse and ClearSession reset it.
        /// </summary>
        public static bool IsRevoked { get; private set; }
        /// <summary>
        /// Default 45000 ms (45 s). Every later assignment floors it at 15000 ms.
        /// </summary>
        public static int HeartbeatIntervalMs { get; private set; } = 45000;
        /// <summary>
        /// If no heartbeat has been accepted for longer than this many seconds, HasValidPro and
        /// GetRemainingProMs report no PRO. Server values are floored at 30.
        /// </summary>
        public static int HeartbeatGraceSec { get; private set; } = 150;
        /// <summary>
        /// Bank details from the latest status, login or heartbeat. GetBankInfoWithNote uses it
        /// when the context has no bank info.
        /// </summary>
        public static SydeDex.Licensing.BankInfoDto BootstrapBankInfo { get; internal set; }
        /// <summary>Fee in GG for opening a new session.</summary>
        public static double NewSessionFeeGg { get; internal set; }
        /// <summary>How often (seconds) non-PRO runtime limits are re-validated against the server-saved config.</summary>
        public static int FreeRecheckIntervalSec { get; private set; } = 3600;
        /// <summary>
        /// Set only by RevokeSession, which uses a default code when it is given null.
        /// </summary>
        public static string RevokedCode { get; private set; } = "";
        public static string RevokedMessage { get; private set; } = "";
        /// <summary>
        /// DateTime.MinValue when the expiry is unknown, cleared or unparsable. Because MinValue is
        /// never later than the server clock, that case means no PRO.
        /// </summary>
        public static DateTime ProExpireUtc { get; private set; }
        /// <summary>
        /// Local UTC time of the last activation, login or accepted heartbeat. It is compared with
        /// DateTime.UtcNow, not server time, for the grace check.
        /// </summary>
        public static DateTime LastHeartbeatOkUtc { get; private set; }
        /// <summary>Server clock estimate: local UTC wall clock plus the server offset.</summary>
        public static DateTime ServerNowUtc => DateTime.UtcNow + ServerClockOffset;

        /// <summary>Shared API client for the session.</summary>
        public static ApiClient GetOrCreateApiClient()
        {
            // The lock keeps two threads that find ApiClient null from each creating their own
            // client.
            lock (StateLock)
            {
                if (ApiClient == null)
                {
                    // Built from the resolved endpoint. ActivateSession instead builds its client
                    // from the handoff context's ServerBaseUrl.
                    ApiClient = new ApiClient(ServerEndpoint.ResolveBaseUrl());
                }
                return ApiClient;
            }
        }

        /// <summary>
        /// Merges optional server config keys. A missing key leaves the current value alone. Every
        /// caller in this class already holds StateLock, so the property writes here happen under
        /// that lock.
        /// </summary>
        private static void ApplyServerConfig(JObject response)
        {
            if (response == null) return;

            // Sync server_now to client clock (launch / login / heartbeat).
            if (response["server_utc"] != null)
            {
                // ParseUtc returns DateTime.MinValue for missing or unparsable text. The check
                // below ignores that value, which would otherwise yield a huge negative offset.
                DateTime serverUtc = ParseUtc((string)response["server_utc"]);
                if (serverUtc > DateTime.MinValue)
                {
                    // Example: server reports 12:00:05 and the local clock reads 12:00:00, so the
                    // offset is +5 s and ServerNowUtc adds those 5 s back to every later reading.
                    ServerClockOffset = serverUtc - DateTime.UtcNow;
                }
            }
            if (response["heartbeat_sec"] != null)
            {
                // Example: heartbeat_sec 10 gives 10000, which is raised to 15000; heartbeat_sec
                // 60 gives 60000.
                HeartbeatIntervalMs = Math.Max(15000, (int)response["heartbeat_sec"] * 1000);
            }
            if (response["heartbeat_grace_sec"] != null)
            {
                // Example: a server value of 10 becomes 30; 200 stays 200.
                HeartbeatGraceSec = Math.Max(30, (int)response["heartbeat_grace_sec"]);
            }
            if (response["new_session_fee"] != null)
            {
                // Stored as sent, with no clamping.
                NewSessionFeeGg = (double)response["new_session_fee"];
            }
            if (response["free_policy"] != null)
            {
                FeaturePolicy policy = response["free_policy"].ToObject<FeaturePolicy>();
                if (policy != null)
                {
                    // A negative account limit becomes 0, so GetMaxAccountsAllowed and the kick
                    // loop in EnforceFreeLimits never see a negative bound.
                    policy.MaxAccounts = Math.Max(0, policy.MaxAccounts);
                    // Floors the recheck interval at 2 s. A server value of 0 becomes 2, which
                    // keeps RecheckFreeStatus from running on every call.
                    policy.RecheckIntervalSec = Math.Max(2, policy.RecheckIntervalSec);
                    // Drives the throttle in RecheckFreeStatus and the interval shown in its log
                    // line.
                    FreeRecheckIntervalSec = policy.RecheckIntervalSec;
                    // Both the bootstrap policy and the live context receive the new policy, so
                    // CurrentFreePolicy sees it whichever source it reads.
                    BootstrapFreePolicy = policy.Clone();
                    if (Context != null)
                    {
                        Context.FreePolicy = policy.Clone();
                    }
                }
            }
        }

        /// <summary>Current authorized feature limits (from Context or bootstrap).</summary>
        public static FeaturePolicy CurrentFreePolicy()
        {
            // The context's policy wins over the bootstrap one. Callers get the result of Clone
            // rather than the stored object, and a default FeaturePolicy when neither source
            // exists.
            lock (StateLock)
            {
                FeaturePolicy policy = null;
                if (Context != null && Context.FreePolicy != null)
                {
                    policy = Context.FreePolicy;
                }
                else if (BootstrapFreePolicy != null)
                {
                    policy = BootstrapFreePolicy;
                }
                return policy != null ? policy.Clone() : new FeaturePolicy();
            }
        }

        /// <summary>
        /// The order matters. A valid PRO grants every feature first. No session or a revoked
        /// session then denies. Only a live free session reaches the policy predicate.
        /// </summary>
        private static bool IsFeatureAllowed(Func<FeaturePolicy, bool> predicate)
        {
            if (HasValidPro())
            {
                return true;
            }
            if (!HasActiveSession || IsRevoked)
            {
                return false;
            }
            return predicate(CurrentFreePolicy());
        }

        /// <summary>
        /// This and the following CanUse methods each route a single FeaturePolicy flag through
        /// IsFeatureAllowed.
        /// </summary>
        public static bool CanUseNgaMiBuff()
        {
            return IsFeatureAllowed((FeaturePolicy policy) => policy.AllowNgaMiBuff);
        }

        public static bool CanUseKyNangTab()
        {
            return IsFeatureAllowed((FeaturePolicy policy) => policy.AllowTabKyNang);
        }

        public static bool CanUseVatPhamTab()
        {
            return IsFeatureAllowed((FeaturePolicy policy) => policy.AllowTabVatPham);
        }

        public static bool CanUseThuongNhanTab()
        {
            return IsFeatureAllowed((FeaturePolicy policy) => policy.AllowTabThuongNhan);
        }

        public static bool CanUseNhiemVuTab()
        {
            return IsFeatureAllowed((FeaturePolicy policy) => policy.AllowTabNhiemVu);
        }

        public static bool CanUseTienIchTab()
        {
            return IsFeatureAllowed((FeaturePolicy policy) => policy.AllowTabTienIch);
        }

        public static bool CanUseCoBanExt()
        {
            return IsFeatureAllowed((FeaturePolicy policy) => policy.AllowCoBanExt);
        }

        public static bool CanUseAnyFeature()
        {
            // True when PRO is valid or when the free policy grants at least one of the five
            // permissions checked here.
            return HasValidPro() || CanUseCoBanExt() || CanUseVatPhamTab() || CanUseThuongNhanTab() || CanUseNhiemVuTab() || CanUseTienIchTab();
        }

        /// <summary>
        /// int.MaxValue under PRO, so the account-count comparison in EnforceFreeLimits never
        /// trips. 0 with no session or a revoked session. Otherwise the policy's MaxAccounts
        /// floored at 0.
        /// </summary>
        public static int GetMaxAccountsAllowed()
        {
            if (HasValidPro())
            {
                return int.MaxValue;
            }
            if (!HasActiveSession || IsRevoked)
            {
                return 0;
            }
            return Math.Max(0, CurrentFreePolicy().MaxAccounts);
        }

        /// <summary>
        /// Canonical text of the account limit plus all seven flags, used to detect any policy
        /// change, including loosening. Example: MaxAccounts 2 with only the buff flag allowed
        /// gives "2,1,0,0,0,0,0,0". RecheckIntervalSec is not part of it, and null gives an empty
        /// string.
        /// </summary>
        private static string PolicySignature(FeaturePolicy policy)
        {
            if (policy == null)
            {
                return "";
            }
            return string.Format(CultureInfo.InvariantCulture,
                "{0},{1},{2},{3},{4},{5},{6},{7}",
                policy.MaxAccounts,
                policy.AllowNgaMiBuff ? 1 : 0,
                policy.AllowTabKyNang ? 1 : 0,
                policy.AllowTabVatPham ? 1 : 0,
                policy.AllowTabThuongNhan ? 1 : 0,
                policy.AllowTabNhiemVu ? 1 : 0,
                policy.AllowTabTienIch ? 1 : 0,
                policy.AllowCoBanExt ? 1 : 0);
        }

        /// <summary>
        /// Only losses count: fewer accounts or any flag going from allowed to denied. Example:
        /// current 3 accounts, updated 2 gives true; updated 5 with one tab removed also gives
        /// true. Gains alone give false, and so does a null policy.
        /// </summary>
        private static bool IsMoreRestrictive(FeaturePolicy current, FeaturePolicy updated)
        {
            if (current == null || updated == null)
            {
                return false;
            }
            // Return true when the updated (server-saved) policy is more restrictive than the current limits.
            if (updated.MaxAccounts < current.MaxAccounts) return true;
            if (current.AllowNgaMiBuff && !updated.AllowNgaMiBuff) return true;
            if (current.AllowTabKyNang && !updated.AllowTabKyNang) return true;
            if (current.AllowTabVatPham && !updated.AllowTabVatPham) return true;
            if (current.AllowTabThuongNhan && !updated.AllowTabThuongNhan) return true;
            if (current.AllowTabNhiemVu && !updated.AllowTabNhiemVu) return true;
            if (current.AllowTabTienIch && !updated.AllowTabTienIch) return true;
            if (current.AllowCoBanExt && !updated.AllowCoBanExt) return true;
            return false;
        }

        /// <summary>Fetches server status, config, bank info and packages before login.</summary>
        public static bool TryBootstrap(out string error)
        {
            // False when the request fails or the response's ok is missing or false. error holds
            // whatever FetchStatus set.
            JObject response = GetOrCreateApiClient().FetchStatus(out error);
            if (response == null || response["ok"] == null || !(bool)response["ok"])
            {
                return false;
            }
            // Config, announcement, bank info and package catalog are merged under the same lock
            // that readers of these properties use.
            lock (StateLock)
            {
                ApplyServerConfig(response);
                BootstrapAnnouncement = (string)response["announcement"] ?? "";
                if (response["bank_info"] != null)
                {
                    BootstrapBankInfo = response["bank_info"].ToObject<BankInfoDto>();
                }
                if (response["packages"] != null)
                {
                    List<PackageDto> list = response["packages"].ToObject<List<PackageDto>>();
                    // A missing or empty package list leaves the previous catalog and price table
                    // in place.
                    if (list != null && list.Count > 0)
                    {
                        BootstrapPackages = list;
                        // Pushes the new catalog into the account's price table. That method
                        // returns early if app settings are not ready yet.
                        SyncPackagePrices(list);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Transfer content: prefix followed by the key; amount macros are filled in when an amount is given.
        /// </summary>
        public static string BuildTransferNote(string prefix, string key, int amountVnd = 0)
        {
            // A blank prefix falls back to the built-in default template.
            string template = string.IsNullOrWhiteSpace(prefix) ? "Buy_GalvoLio" : prefix.Trim();
            string keyText = (key ?? "").Trim();
            string amountK = "";
            string amountVndText = "";
            // Amounts below 1000 are treated as no amount, so the macros are stripped as in the
            // else branch below.
            if (amountVnd >= 1000)
            {
                // Example: 50000 gives a thousands text of "50", and 12500 gives "12.5". The raw
                // amount text is "50000" or "12500".
                if (amountVnd % 1000 == 0)
                    amountK = (amountVnd / 1000).ToString(CultureInfo.InvariantCulture);
                else
                    amountK = (amountVnd / 1000.0).ToString("0.##", CultureInfo.InvariantCulture);
                amountVndText = amountVnd.ToString(CultureInfo.InvariantCulture);
            }

            // Checked on the untouched template, so that the key macro stays recognizable after
            // the amount macros are rewritten. The match ignores case and allows spaces inside the
            // braces, for example "{ Key }".
            bool hasKeyMacro = Regex.IsMatch(template, "(?i)\\{\\s*key\\s*\\}");

            string text;
            if (!string.IsNullOrEmpty(amountK))
            {
                // Fills the {k} macro with the amount in thousands and {vnd} with the raw amount.
                text = Regex.Replace(template, "(?i)\\{\\s*k\\s*\\}", amountK);
                text = Regex.Replace(text, "(?i)\\{\\s*vnd\\s*\\}", amountVndText);
            }
            else
            {
                // Without an amount, both macros are deleted, a standalone VND word becomes "_"
                // and a standalone k or K becomes "-". Example: "Buy {k}K {key}" becomes "Buy K
                // {key}" and then "Buy - {key}". The key is inserted afterwards, so its letters
                // are never rewritten here.
                text = Regex.Replace(template, "(?i)\\{\\s*k\\s*\\}", "");
                text = Regex.Replace(text, "(?i)\\{\\s*vnd\\s*\\}", "");
                text = Regex.Replace(text, "(?i)\\bVND\\b", "_");
                text = Regex.Replace(text, "\\b[Kk]\\b", "-");
            }

            string note;
            if (hasKeyMacro)
            {
                // An empty key simply removes the macro. Trim then drops any edge spaces left
                // behind.
                note = Regex.Replace(text, "(?i)\\{\\s*key\\s*\\}", keyText).Trim();
            }
            else if (!string.IsNullOrEmpty(keyText))
            {
                // Skips the space when the text already ends in _, -, space, dot or colon. The
                // check runs before Trim. Example: "PAY_" and key "abc" give "PAY_abc"; "PAY"
                // gives "PAY abc".
                string separator = (text.EndsWith("_") || text.EndsWith("-") || text.EndsWith(" ") || text.EndsWith(".") || text.EndsWith(":")) ? "" : " ";
                note = (text + separator + keyText).Trim();
            }
            else
            {
                // With no key macro and no key, the note is just the trimmed template.
                note = text.Trim();
            }
            return note;
        }

        /// <summary>
        /// Returns a new DTO built from the context's bank info, or from the bootstrap copy, with
        /// null strings replaced by empty ones. Callers can edit it without touching stored state.
        /// It returns null when neither source exists.
        /// </summary>
        public static BankInfoDto GetBankInfoWithNote(string username = "", int amountVnd = 0)
        {
            lock (StateLock)
            {
                BankInfoDto source = (Context != null && Context.BankInfo != null) ? Context.BankInfo : BootstrapBankInfo;
                if (source == null)
                {
                    return null;
                }
                BankInfoDto bankInfo = new BankInfoDto
                {
                    BankBin = source.BankBin ?? "",
                    BankName = source.BankName ?? "",
                    BankAccount = source.BankAccount ?? "",
                    BankOwner = source.BankOwner ?? "",
                    TransferPrefix = string.IsNullOrWhiteSpace(source.TransferPrefix) ? "Buy_GalvoLio" : source.TransferPrefix.Trim(),
                    SuggestedNote = source.SuggestedNote ?? "",
                    GgPer1000Vnd = source.GgPer1000Vnd,
                    VietQrPayload = source.VietQrPayload ?? "",
                    QrPngB64 = source.QrPngB64 ?? ""
                };
                // An explicit username wins, then the context's username, then an empty key.
                string noteKey = !string.IsNullOrWhiteSpace(username)
                    ? username.Trim()
                    : (Context != null ? (Context.Username ?? "").Trim() : "");
                // The server's suggested note is kept unless it is empty, or unless an amount of
                // at least 1000 is given and the prefix contains {vnd}. Example: note "X", amount
                // 20000 and a prefix without {vnd} keeps "X".
                bool hasAmountMacro = Regex.IsMatch(bankInfo.TransferPrefix, "(?i)\\{\\s*vnd\\s*\\}");
                if (string.IsNullOrWhiteSpace(bankInfo.SuggestedNote) || (amountVnd >= 1000 && hasAmountMacro))
                {
                    bankInfo.SuggestedNote = BuildTransferNote(bankInfo.TransferPrefix, noteKey, amountVnd);
                }
                return bankInfo;
            }
        }

        /// <summary>
        /// Handoff path. It deserializes the launch JSON into Context and resets every revocation,
        /// notice and ended flag so that the new session starts clean.
        /// </summary>
        public static void ActivateSession(string launchJson, Action<string, string> onSessionEnded)
        {
            lock (StateLock)
            {
            Context = JsonConvert.DeserializeObject<CoreLaunchContext>(launchJson);
            // The client targets the handoff context's server URL, replacing any client created
            // earlier.
            ApiClient = new ApiClient(Context.ServerBaseUrl);
            _onSessionEnded = onSessionEnded;
            LaunchedFromStub = true;
            IsAuthenticated = true;
            IsRevoked = false;
            _nonProAlertShown = false;
            RevokedCode = "";
            RevokedMessage = "";
            _endedNotified = 0;
            // A non-positive HeartbeatIntervalSec falls back to 45 s. Example: 10 becomes 10000,
            // raised to the 15000 ms floor.
            HeartbeatIntervalMs = Math.Max(15000, (Context.HeartbeatIntervalSec > 0 ? Context.HeartbeatIntervalSec : 45) * 1000);
            if (Context.ServerUtcTicks > 0)
            {
                // ServerUtcTicks is read as a UTC tick count. When it is absent or 0, the local
                // clock is taken as the server clock.
                ServerClockOffset = new DateTime(Context.ServerUtcTicks, DateTimeKind.Utc) - DateTime.UtcNow;
            }
            else
            {
                ServerClockOffset = TimeSpan.Zero;
            }
            // An unparsable or empty expiry becomes DateTime.MinValue, meaning no PRO.
            ProExpireUtc = ParseUtc(Context.ProExpireUtc);
            // Starting the grace window now makes HasValidPro usable before the first heartbeat
            // arrives.
            LastHeartbeatOkUtc = DateTime.UtcNow;
            LastFreeRecheckUtc = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Direct-login path. It builds a fresh Context from the response, falling back to the
        /// bootstrap packages, bank info and free policy for any key the response lacks.
        /// </summary>
        public static void ApplyLoginResponse(JObject response, string hwid)
        {
            if (response == null)
            {
                return;
            }
            lock (StateLock)
            {
            // A missing packages key reuses the bootstrap catalog. A present but null token can
            // yield null, which is replaced with an empty list in the context below.
            List<PackageDto> packages = (response["packages"] != null) ? response["packages"].ToObject<List<PackageDto>>() : BootstrapPackages;
            BankInfoDto bankInfo = response["bank_info"] != null ? response["bank_info"].ToObject<SydeDex.Licensing.BankInfoDto>() : BootstrapBankInfo;
            // 45 s when the response has no heartbeat_sec.
            int heartbeatSec = response["heartbeat_sec"] != null ? (int)response["heartbeat_sec"] : 45;
            Context = new CoreLaunchContext
            {
                ServerBaseUrl = ServerEndpoint.ResolveBaseUrl(),
                Username = (string)response["username"] ?? "",
                SessionId = (string)response["session_id"] ?? "",
                SessionToken = (string)response["session_token"] ?? "",
                Hwid = hwid ?? frmLogin.HWID,
                GgBalance = response["gg_balance"] != null ? (double)response["gg_balance"] : 0,
                GgPromo = response["gg_promo"] != null ? (double)response["gg_promo"] : 0,
                ProExpireUtc = (string)response["pro_expire_date"] ?? "",
                ProRemainMs = response["pro_remain_ms"] != null ? (long)response["pro_remain_ms"] : 0,
                ServerUtcTicks = ServerNowUtc.Ticks,
                HeartbeatIntervalSec = heartbeatSec,
                Packages = packages ?? new List<PackageDto>(),
                BankInfo = bankInfo,
                FreePolicy = BootstrapFreePolicy != null ? BootstrapFreePolicy.Clone() : new FeaturePolicy()
            };

            // Runs after Context is assigned, so a free_policy in the response lands in this new
            // context and server_utc updates the offset used to re-stamp ServerUtcTicks just
            // below.
            ApplyServerConfig(response);
            // Re-stamp the reference time after merging the server clock.
            Context.ServerUtcTicks = ServerNowUtc.Ticks;

            // Reuses the client from bootstrap when one exists. The nested StateLock acquisition
            // is reentrant.
            ApiClient = GetOrCreateApiClient();
            LaunchedFromStub = false;
            IsAuthenticated = true;
            IsRevoked = false;
            RevokedCode = "";
            RevokedMessage = "";
            _endedNotified = 0;
            _nonProAlertShown = false;
            // Same 15000 ms floor as ApplyServerConfig, recomputed from this response's heartbeat
            // value or the 45 s default.
            HeartbeatIntervalMs = Math.Max(15000, heartbeatSec * 1000);
            ProExpireUtc = ParseUtc(Context.ProExpireUtc);
            LastHeartbeatOkUtc = DateTime.UtcNow;
            LastFreeRecheckUtc = DateTime.UtcNow;
            // Bootstrap caches follow the login result so later fallbacks see current data.
            if (bankInfo != null)
            {
                BootstrapBankInfo = bankInfo;
            }
            if (Context.Packages != null && Context.Packages.Count > 0)
            {
                BootstrapPackages = Context.Packages;
            }
            }

            // These run after the lock is released. EnsureBasesLoaded can make a network request
            // and takes MyBaseLock before StateLock, so it must not run while StateLock is held.
            SyncAccountFromContext();
            SyncPackagePrices(Context.Packages);
            // Downloads map bases only if none are loaded yet.
            EnsureBasesLoaded();
        }

        /// <summary>
        /// Copies context values into the app's account settings and picks Pro or Lite mode from
        /// the remaining PRO time. It returns silently when the app settings object graph is not
        /// ready.
        /// </summary>
        private static void SyncAccountFromContext()
        {
            if (Context == null || frmLogin.GAuto == null || frmLogin.GAuto.Settings == null || frmLogin.GAuto.Settings.Account == null)
            {
                return;
            }
            // Computed once so that WasPro and AppMode below agree with RemainMSeconds.
            long remainingMs = GetRemainingProMs();
            Automation2 account = frmLogin.GAuto.Settings.Account;
            account.Username = Context.Username;
            account.UniqueSessionID = Context.SessionId;
            account.IsLoginGGold = true;
            account.RemainGGoldBalance = Context.GgBalance;
            account.RemainGGoldPromo = Context.GgPromo;
            account.RemainMSeconds = remainingMs;
            // Expiry in local time. It uses the current time when the expiry is unknown.
            account.ExpireDate = ((ProExpireUtc > DateTime.MinValue) ? ProExpireUtc.ToLocalTime() : DateTime.Now);
            // Both stamps use the shared GlobalTimer's elapsed milliseconds, not wall-clock time.
            account.LastLogin = frmLogin.GlobalTimer.ElapsedMilliseconds;
            account.LastValidTimeStamp = frmLogin.GlobalTimer.ElapsedMilliseconds;
            frmLogin.GAuto.Settings.IsLoggedIn = true;
            frmLogin.GAuto.Settings.WasPro = (remainingMs > 0);
            frmLogin.GAuto.Settings.AppMode = (remainingMs > 0) ? BotBase.AppMode3.Pro : BotBase.AppMode3.Lite;
            frmLogin.GAuto.Settings.AppMode2 = frmLogin.GAuto.Settings.AppMode;
            frmLogin.AutoInfoOK = true;
            frmLogin.FinishDownloadingBases = true;
        }

        /// <summary>
        /// PRO counts only if three things hold: a live, unrevoked session with a context, a
        /// heartbeat accepted within the grace window, and an expiry after the estimated server
        /// time. Example: grace 150 s and last heartbeat 200 s ago gives false even with a future
        /// expiry.
        /// </summary>
        public static bool HasValidPro()
        {
            lock (StateLock)
            {
                if (!HasActiveSession || IsRevoked || Context == null)
                {
                    return false;
                }
                if ((DateTime.UtcNow - LastHeartbeatOkUtc).TotalSeconds > HeartbeatGraceSec)
                {
                    return false;
                }
                // Compared against the estimated server clock, so a skewed local clock does not
                // extend or cut PRO.
                if (ProExpireUtc <= ServerNowUtc)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>Remaining ms for PRO countdown; 0 when expired / not logged in / revoked.</summary>
        public static long GetRemainingProMs()
        {
            // Uses the same gates as HasValidPro, then returns the milliseconds to expiry by
            // server clock. Example: expiry 90 s after server now gives 90000. A past expiry gives
            // 0.
            lock (StateLock)
            {
                if (!HasActiveSession || IsRevoked || Context == null)
                {
                    return 0;
                }
                if ((DateTime.UtcNow - LastHeartbeatOkUtc).TotalSeconds > HeartbeatGraceSec)
                {
                    return 0;
                }
                double num = (ProExpireUtc - ServerNowUtc).TotalMilliseconds;
                return (num > 0.0) ? ((long)num) : 0;
            }
        }

        /// <summary>
        /// Double-checked loading: a cheap check and an early return when bases exist, then
        /// MyBaseLock and a re-check. Threads that waited find the bases already loaded and skip a
        /// second registration.
        /// </summary>
        public static bool EnsureBasesLoaded()
        {
            lock (StateLock) { if (!HasActiveSession || IsRevoked || Context == null) return false; }
            if (frmLogin.MyBases.Count > 0)
            {
                return true;
            }
            lock (MyBaseLock)
            {
                // Lock order here is MyBaseLock then StateLock. Any path that waits for MyBaseLock
                // while holding StateLock could deadlock against this one.
                lock (StateLock) { if (!HasActiveSession || IsRevoked) return false; }
                if (frmLogin.MyBases.Count > 0) return true;
                if (Context == null || ApiClient == null)
                {
                    return false;
                }
                CoreBundle bundle; string error;
                // Registers with the session id, token and hwid to obtain the base bundle. On
                // failure or a null bundle nothing is stored and the result is false.
                if (!ApiClient.TryRegister(Context.SessionId, Context.SessionToken, Context.Hwid, out bundle, out error) || bundle == null)
                {
                    return false;
                }
                // Keeps the raw JSON on the context. LoadMapBases populates frmLogin.MyBases,
                // whose count decides the result.
                Context.MyBaseJson = bundle.MyBaseJson;
                GameHelper.LoadMapBases(bundle.MyBaseJson);
                return frmLogin.MyBases.Count > 0;
            }
        }

        /// <summary>
        /// Applies a heartbeat or auth response. It refreshes expiry, balances, bank info and
        /// packages under the lock, then decides outside the lock whether to switch features off,
        /// announce, or just refresh the UI.
        /// </summary>
        public static void ApplyHeartbeat(JObject response)
        {
            FeaturePolicy oldPolicy;
            FeaturePolicy newPolicy;
            bool fullyExpired;
            lock (StateLock)
            {
            if (response == null || Context == null)
            {
                return;
            }
            // Captured before this response is applied: true means PRO was already over
            // beforehand. Later, a valid PRO with this flag set is a renewal, and an invalid PRO
            // without it is a PRO-to-free transition.
            fullyExpired = (ProExpireUtc <= ServerNowUtc);
            // Snapshot taken before ApplyServerConfig so the free policy can be compared before
            // and after.
            oldPolicy = CurrentFreePolicy();
            // Reset before HasValidPro is consulted below, so an accepted heartbeat always
            // restarts the grace window.
            LastHeartbeatOkUtc = DateTime.UtcNow;
            ApplyServerConfig(response);
                if (response["pro_expire_date"] != null)
                {
                    // A present expiry replaces the old one. has_pro false with no expiry clears
                    // it to DateTime.MinValue. With neither key present, expiry is left unchanged.
                    ProExpireUtc = ParseUtc((string)response["pro_expire_date"]);
                    Context.ProExpireUtc = (string)response["pro_expire_date"] ?? "";
                }
                else if (response["has_pro"] != null && !(bool)response["has_pro"])
                {
                    ProExpireUtc = DateTime.MinValue;
                    Context.ProExpireUtc = "";
                }
                if (response["gg_balance"] != null)
                {
                    Context.GgBalance = (double)response["gg_balance"];
                }
                if (response["gg_promo"] != null)
                {
                    Context.GgPromo = (double)response["gg_promo"];
                }
                // Bank info and packages update both the context and the bootstrap copies so that
                // both fallbacks stay in step.
                if (response["bank_info"] != null)
                {
                    BankInfoDto bankInfoDto = response["bank_info"].ToObject<BankInfoDto>();
                    if (bankInfoDto != null)
                    {
                        Context.BankInfo = bankInfoDto;
                        BootstrapBankInfo = bankInfoDto;
                    }
                }
                if (response["packages"] != null)
                {
                    List<PackageDto> list = response["packages"].ToObject<List<PackageDto>>();
                    if (list != null && list.Count > 0)
                    {
                        Context.Packages = list;
                        BootstrapPackages = list;
                        SyncPackagePrices(list);
                    }
                }
                // Read after all merging, so it reflects any free_policy carried by this response.
                newPolicy = CurrentFreePolicy();
            }

            // Account sync and base loading happen after the lock is released; see the lock order
            // noted in EnsureBasesLoaded.
            SyncAccountFromContext();
            if (frmLogin.MyBases.Count == 0)
            {
                EnsureBasesLoaded();
            }

            // policyChanged catches any difference, including loosening. restricted catches only
            // losses.
            bool policyChanged = PolicySignature(oldPolicy) != PolicySignature(newPolicy);
            bool restricted = IsMoreRestrictive(oldPolicy, newPolicy);
            // Still PRO: the free-mode notice can show again after a later expiry, and the UI
            // refreshes only when this heartbeat renewed an already expired PRO.
            if (HasValidPro())
            {
                _nonProAlertShown = false;
                if (fullyExpired)
                {
                    frmMain frmMainInstance = frmMain.frmMainInstance;
                    if (frmMainInstance != null)
                    {
                        frmMainInstance.RefreshUISafe();
                    }
                }
                return;
            }
            // PRO was running before this response and is no longer valid, so features are
            // enforced and announced as a switch to free mode.
            if (!fullyExpired)
            {
                // Just transitioned PRO -> Free: show popup, reload runtime limits.
                EnforceFreeLimits("PRO đã kết thúc. Đang chuyển sang chế độ miễn phí.", true);
                frmMain frmMainInstance2 = frmMain.frmMainInstance;
                if (frmMainInstance2 != null)
                {
                    frmMainInstance2.RefreshUISafe();
                }
                return;
            }
            // Already free and the policy lost permissions. The alert flag is cleared so the
            // reduction notice shows even if a free-mode notice was shown before.
            if (restricted)
            {
                lock (StateLock) { _nonProAlertShown = false; }
                EnforceFreeLimits("Tài khoản free vừa bị giảm chức năng.", true);
                frmMain frmMainInstance3 = frmMain.frmMainInstance;
                if (frmMainInstance3 != null)
                {
                    frmMainInstance3.RefreshUISafe();
                }
                return;
            }
            // Any other policy change is enforced without an announce. EnforceFreeLimits still
            // shows a notice if excess accounts had to be stopped.
            if (policyChanged)
            {
                EnforceFreeLimits(null, false);
                frmMain frmMainInstance4 = frmMain.frmMainInstance;
                if (frmMainInstance4 == null)
                {
                    return;
                }
                frmMainInstance4.RefreshUISafe();
            }
        }

        /// <summary>
        /// Free sessions only. It re-fetches status and re-authenticates at most once per
        /// FreeRecheckIntervalSec unless forced, and returns true only when a full round completed.
        /// </summary>
        public static bool RecheckFreeStatus(bool force = false)
        {
            if (!HasActiveSession || IsRevoked || Context == null || HasValidPro())
            {
                return false;
            }
            // Example: interval 3600 s and last recheck 1200 s ago returns false without touching
            // the network.
            if (!force && LastFreeRecheckUtc > DateTime.MinValue)
            {
                double elapsedSec = (DateTime.UtcNow - LastFreeRecheckUtc).TotalSeconds;
                if (elapsedSec < FreeRecheckIntervalSec)
                {
                    return false;
                }
            }
            // Non-blocking, so a concurrent caller returns false rather than waiting.
            if (!Monitor.TryEnter(NonProReloadLock))
            {
                return false;
            }
            try
            {
                // Local copies keep the rest of the round on one context and client even if the
                // session is replaced meanwhile.
                CoreLaunchContext context = Context;
                ApiClient apiClient = ApiClient ?? GetOrCreateApiClient();
                if (context == null || apiClient == null)
                {
                    return false;
                }
                // Stamped before the network calls, so a failing round still waits a full interval
                // before the next one.
                LastFreeRecheckUtc = DateTime.UtcNow;
                FeaturePolicy before = CurrentFreePolicy();
                string bootstrapError;
                // Refreshes bootstrap config, packages and free policy. The result is ignored and
                // authentication proceeds regardless.
                TryBootstrap(out bootstrapError);
                string error;
                // The auth response has the same shape ApplyHeartbeat consumes. A null response
                // skips straight to enforcement.
                JObject response = apiClient.AuthenticateUser(context.SessionId, context.SessionToken, context.Hwid, out error);
                if (response != null)
                {
                    // A missing exit_code counts as 0. Codes 400 and 401 revoke the session with
                    // their own code and message, and the method returns false.
                    int exitCode = (response["exit_code"] != null) ? ((int)response["exit_code"]) : 0;
                    // flagIsKicked is set before RevokeSession, so ReleaseServerSession later
                    // skips notifying the server.
                    if (exitCode == 400)  { frmLogin.flagIsKicked = true; RevokeSession("CONCURRENT_LOGIN", "Phiên đăng nhập trên tài khoản này vừa bị đăng nhập trong phiên đăng nhập khác. Bạn sẽ tự động thoát sau vài giây."); return false; }
                    if (exitCode == 401)  { frmThongBao_FW.ExitAuto = 1; RevokeSession("ACCOUNT_BLOCKED", "Tài khoản ĐÃ BỊ KHÓA( rất có thể vi phạm chính sách sử dụng của nhà cung cấp). Bạn sẽ tự động thoát."); return false; }
                    ApplyHeartbeat(response);
                }
                // Refreshes the keep-alive stamp only while it is non-negative. A negative stamp
                // is left alone.
                if (frmLogin.KeepAliveStamp >= 0L)
                {
                    frmLogin.KeepAliveStamp = frmLogin.GlobalTimer.ElapsedMilliseconds;
                }
                if (!HasValidPro())
                {
                    // Compares against the snapshot taken before bootstrap and auth, so the notice
                    // appears only when this round removed permissions.
                    bool changedAfter = IsMoreRestrictive(before, CurrentFreePolicy());
                    EnforceFreeLimits(changedAfter ? "Tài khoản free vừa bị giảm chức năng." : null, changedAfter);
                }
                frmMain frmMainInstance = frmMain.frmMainInstance;
                if (frmMainInstance != null)
                {
                    frmMainInstance.RefreshUISafe();
                }
                // Logging failures are swallowed so they cannot turn a completed round into a
                // false result.
                try
                {
                    // Minutes when the interval is at least 60 s, seconds otherwise. Integer
                    // division truncates: 150 s shows as 2 minutes, and 3600 s as 60.
                    string intervalLabel = (FreeRecheckIntervalSec >= 60)
                        ? ((FreeRecheckIntervalSec / 60) + " phút")
                        : (FreeRecheckIntervalSec + " giây");
                    GameHelper.Log("[FREE/500rule] Đã refresh trạng thái từ máy chủ.। Tự động recheck mỗi " + intervalLabel + ".", null);
                }
                catch
                {
                }
                return true;
            }
            catch
            {
                // Any exception in the round gives false. The finally block always releases
                // NonProReloadLock.
                return false;
            }
            finally
            {
                Monitor.Exit(NonProReloadLock);
            }
        }

        /// <summary>
        /// Rebuilds the account price table from the package list, replacing it wholesale. An empty
        /// input list yields an empty table.
        /// </summary>
        public static void SyncPackagePrices(List<PackageDto> packages)
        {
            if (packages == null || frmLogin.GAuto == null || frmLogin.GAuto.Settings == null)
            {
                return;
            }
            List<PackageEntry> list = new List<PackageEntry>();
            foreach (PackageDto packageDto in packages)
            {
                // An empty code falls back to a fixed default key. SlotCount and SlotCountUnit are
                // fixed values, not taken from the package.
                list.Add(new PackageEntry
                {
                    Key = (string.IsNullOrEmpty(packageDto.Code) ? "MuaKey30Ngay" : packageDto.Code),
                    Slot = packageDto.DurationValue,
                    SlotUnit = packageDto.DurationUnit,
                    SlotCount = 99,
                    SlotCountUnit = "Key",
                    Price = packageDto.PriceGg,
                    Desc = packageDto.Name,
                    TimeUnitShort = packageDto.DurationValue + " " + ((packageDto.DurationUnit == "Tháng") ? "m" : "dd")
                });
            }
            frmLogin.GAuto.Settings.Account.BangGia = list;
        }

        /// <param name="message">Server-provided message; escaped line breaks are flattened for the log.</param>
        public static void EnforceFreeLimits(string message = null, bool announce = false)
        {
            // Every permission is read once up front through HasValidPro and the free policy, so
            // the whole pass applies one consistent set of limits.
            int maxAccounts = GetMaxAccountsAllowed();
            bool restrictedNow = false;
            bool allowNgaMiBuff = CanUseNgaMiBuff();
            bool allowVatPham = CanUseVatPhamTab();
            bool allowKyNang = CanUseKyNangTab();
            bool allowTienIch = CanUseTienIchTab();
            bool allowCoBanExt = CanUseCoBanExt();
            bool allowNhiemVu = CanUseNhiemVuTab();
            bool allowThuongNhan = CanUseThuongNhanTab();
            try
            {
                if (frmLogin.GAuto != null)
                {
                    // Too many running accounts: the excess is reset from the end, and
                    // restrictedNow forces a notice below.
                    if (frmLogin.GAuto.AllAutoAccounts.Count > maxAccounts)
                    {
                        restrictedNow = true;
                        Action kickExcess = delegate
                        {
                            // Walks from the highest index down to maxAccounts, so the first
                            // maxAccounts stay. Example: 5 accounts with a limit of 2 resets
                            // indices 4, 3 and 2. A per-account try keeps one failure from
                            // stopping the rest.
                            for (int i = frmLogin.GAuto.AllAutoAccounts.Count - 1; i >= maxAccounts; i--)
                            {
                                try
                                {
                                    var bot = frmLogin.GAuto.AllAutoAccounts[i];
                                    if (bot != null)
                                    {
                                        bot.IsAIEnabled = false;
                                        if (bot.Settings != null)
                                            bot.Settings.AIWhileLoop = false;
                                    }
                                    MemoryReader.ResetAccount(i, true, false);
                                }
                                catch
                                {
                                }
                            }
                        };
                        frmMain frmMainInstance = frmMain.frmMainInstance;
                        // Marshals the reset to the UI thread when called from another thread, and
                        // runs it inline otherwise. BeginInvoke returns at once, so the settings
                        // loop below may run before the reset.
                        if (frmMainInstance != null && !frmMainInstance.IsDisposed && frmMainInstance.IsHandleCreated && frmMainInstance.InvokeRequired)
                        {
                            frmMainInstance.BeginInvoke(kickExcess);
                        }
                        else
                        {
                            kickExcess();
                        }
                    }

                    // Switches off the settings of every denied feature on each account, leaving
                    // allowed ones as they are.
                    for (int i = 0; i < frmLogin.GAuto.AllAutoAccounts.Count; i++)
                    {
                        var bot = frmLogin.GAuto.AllAutoAccounts[i];
                        if (bot == null || bot.Settings == null) continue;
                        if (!allowNgaMiBuff) bot.Settings.cboxNMBuff = false;
                        if (!allowVatPham)
                        {
                            bot.Settings.cboxTuNhatVatPham = false;
                            bot.Settings.cboItemTuHuy = false;
                            bot.Settings.cboxTuMuaBan = false;
                            bot.Settings.cboxVutDoKhiFull = false;
                        }
                        if (!allowCoBanExt) bot.Settings.cboxTheoSau = false;
                        if (!allowKyNang)
                        {
                            bot.Settings.cboxBuffHoTroOnOff = false;
                            bot.Settings.cboxSkillOnOff = false;
                        }
                        if (!allowTienIch)
                        {
                            bot.Settings.cboxAutoChat = false;
                            bot.Settings.cboxHelpChat = false;
                            bot.Settings.cboxTuUpLevel = false;
                            bot.Settings.cboxCanX2 = false;
                            bot.Settings.cboxCanX4 = false;
                        }
                        // Both of these AI modes depend on the quest permission. When it is denied
                        // they fall back to DANHQUANHDIEM.
                        if (!allowNhiemVu &&
                            (bot.Settings.AIMode == BotBase.AIMode2.NHIEMVU || bot.Settings.AIMode == BotBase.AIMode2.KHAIKHOANG_HAIDUOC))
                        {
                            bot.Settings.AIMode = BotBase.AIMode2.DANHQUANHDIEM;
                        }
                        if (!allowThuongNhan &&
                            bot.Settings.AIMode == BotBase.AIMode2.THUONGNHAN)
                        {
                            bot.Settings.AIMode = BotBase.AIMode2.DANHQUANHDIEM;
                        }
                        // Denied trader permission also clears the runtime trader flag, not only
                        // the AI mode.
                        if (!allowThuongNhan && bot.Myself != null)
                        {
                            bot.Myself.IsTrader = false;
                        }
                    }
                    // Account-level state is set to Lite with no remaining time. This also clears
                    // WasPro, so SyncRemainingTime does not re-trigger this switch.
                    if (frmLogin.GAuto.Settings != null)
                    {
                        frmLogin.GAuto.Settings.Account.RemainMSeconds = 0;
                        frmLogin.GAuto.Settings.WasPro = false;
                        frmLogin.GAuto.Settings.AppMode = BotBase.AppMode3.Lite;
                        frmLogin.GAuto.Settings.AppMode2 = BotBase.AppMode3.Lite;
                        if (!allowCoBanExt)
                            frmLogin.GAuto.Settings.cboxNoKS = false;
                    }
                }
            }
            catch
            {
            }

            // Announce once per session, or whenever accounts had to be stopped.
            bool shouldAnnounce = false;
            // Decided under StateLock: a requested announce shows once until _nonProAlertShown is
            // cleared, while stopped accounts always force a notice.
            lock (StateLock)
            {
                if ((announce && !_nonProAlertShown) || restrictedNow)
                {
                    _nonProAlertShown = true;
                    shouldAnnounce = true;
                }
            }
            if (shouldAnnounce)
            {
                // Without a message, the default text names the account limit in force.
                string detail = string.IsNullOrEmpty(message)
                    ? string.Format("Đang áp dụng chính sách tài khoản miễn phí. Tối đa {0} acc auto.", maxAccounts)
                    : message;
                try
                {
                    // Two-character backslash-n sequences from server text become spaces, so the
                    // log entry stays on one line.
                    GameHelper.Log(detail.Replace("\\n", " "), null);
                }
                catch
                {
                }
                if (restrictedNow || announce)
                {
                    ShowAccountNotice(detail);
                }
            }
        }

        /// <summary>
        /// Shows the text in the app's account message box. Any exception is swallowed so that
        /// enforcement paths cannot fail here.
        /// </summary>
        private static void ShowAccountNotice(string text)
        {
            try
            {
                GameHelper.ShowAccountMessage("Trạng thái tài khoản", "Thông báo tài khoản", null, 8000, new object[]
                {
                    text
                });
            }
            catch
            {
            }
        }

        /// <summary>
        /// Periodic sync of the PRO countdown into account settings. It writes only when the drift
        /// reaches 1 s or the countdown has just hit zero. Example: account 60500 ms, actual 60000
        /// ms is a drift of 500 ms, so nothing is written.
        /// </summary>
        public static void SyncRemainingTime()
        {
            if (!HasActiveSession || IsRevoked || Context == null || frmLogin.GAuto == null || frmLogin.GAuto.Settings == null || frmLogin.GAuto.Settings.Account == null)
            {
                return;
            }
            long remainingMs = GetRemainingProMs();
            Automation2 account = frmLogin.GAuto.Settings.Account;
            if (Math.Abs(account.RemainMSeconds - (double)remainingMs) >= 1000.0 || (remainingMs == 0L && account.RemainMSeconds > 0))
            {
                account.RemainMSeconds = remainingMs;
            }
            bool wasPro = frmLogin.GAuto.Settings.WasPro;
            // Expired while the settings still say PRO: switch to free once. EnforceFreeLimits
            // clears WasPro, so later calls do not repeat it.
            if (remainingMs <= 0L && wasPro)
            {
                EnforceFreeLimits("PRO đã kết thúc. Đang chuyển sang chế độ miễn phí.", true);
                frmMain frmMainInstance = frmMain.frmMainInstance;
                if (frmMainInstance != null)
                {
                    frmMainInstance.RefreshUISafe();
                }
            }
        }

        /// <summary>
        /// Decides under the lock whether to tell the server the session ended, then makes the call
        /// outside the lock. Revoked or kicked sessions are not reported. The auth flags are
        /// cleared in every case.
        /// </summary>
        public static void ReleaseServerSession()
        {
            CoreLaunchContext context = null;
            ApiClient apiClient = null;
            bool hasSessionToNotify = false;
            lock (StateLock)
            {
                if (HasActiveSession && Context != null && !IsRevoked && !frmLogin.flagIsKicked)
                {
                    context = Context;
                    apiClient = (ApiClient ?? GetOrCreateApiClient());
                    hasSessionToNotify = true;
                }
                IsAuthenticated = false;
                LaunchedFromStub = false;
            }
            if (hasSessionToNotify && context != null && apiClient != null)
            {
                try
                {
                    // Uses the captured context, so a concurrent ClearSession nulling Context does
                    // not affect the call. Failures are ignored.
                    apiClient.LogCredentials(context.SessionId, context.SessionToken, context.Hwid);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Disables AI on every account and resets them from the last index down, then drops to
        /// Lite. With exiting true it also sets MemoryReader.Exiting and clears the loaded bases.
        /// </summary>
        public static void StopAllAutoAccounts(bool exiting = true)
        {
            try
            {
                if (exiting)
                {
                    MemoryReader.Exiting = true;
                }
                if (frmLogin.GAuto != null)
                {
                    for (int i = frmLogin.GAuto.AllAutoAccounts.Count - 1; i >= 0; i--)
                    {
                        try
                        {
                            var account = frmLogin.GAuto.AllAutoAccounts[i];
                            if (account != null)
                            {
                                account.IsAIEnabled = false;
                                account.Settings.AIWhileLoop = false;
                            }
                            MemoryReader.ResetAccount(i, true, false);
                        }
                        catch
                        {
                        }
                    }
                    if (frmLogin.GAuto.Settings != null)
                    {
                        frmLogin.GAuto.Settings.Account.RemainMSeconds = 0;
                        frmLogin.GAuto.Settings.WasPro = false;
                        frmLogin.GAuto.Settings.AppMode = BotBase.AppMode3.Lite;
                        frmLogin.GAuto.Settings.AppMode2 = BotBase.AppMode3.Lite;
                        frmLogin.GAuto.Settings.ProcessList.Clear();
                    }
                }
                if (exiting)
                {
                    frmLogin.MyBases.Clear();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// ReleaseServerSession runs first, while Context and the kicked flag still hold their old
        /// values, so the server can be notified. Only after that is all session and account state
        /// reset.
        /// </summary>
        public static void ClearSession()
        {
            ReleaseServerSession();
            lock (StateLock)
            {
            Context = null;
            IsAuthenticated = false;
            LaunchedFromStub = false;
            IsRevoked = false;
            RevokedCode = "";
            RevokedMessage = "";
            ProExpireUtc = DateTime.MinValue;
            LastHeartbeatOkUtc = DateTime.MinValue;
            LastFreeRecheckUtc = DateTime.MinValue;
            _endedNotified = 0;
            _nonProAlertShown = false;
            }
            if (frmLogin.GAuto != null)
            {
                frmLogin.GAuto.UIAvailable = false;
                frmLogin.GAuto.CurrentAuto = null;
                if (frmLogin.GAuto.Settings != null)
                {
                frmLogin.GAuto.Settings.IsLoggedIn = false;
                frmLogin.GAuto.Settings.WasPro = false;
                frmLogin.GAuto.Settings.AppMode = BotBase.AppMode3.Lite;
                frmLogin.GAuto.Settings.AppMode2 = BotBase.AppMode3.Lite;
                frmLogin.GAuto.Settings.AliveFailedCounts = 0;
                if (frmLogin.GAuto.Settings.Account != null)
                {
                    Automation2 account = frmLogin.GAuto.Settings.Account;
                    account.Username = "";
                    // The session id on the account is replaced rather than left holding the old
                    // session's value.
                    account.UniqueSessionID = StringTable.K();
                    account.RemainGGoldBalance = 0;
                    account.RemainGGoldPromo = 0;
                    account.RemainMSeconds = 0;
                    account.IsLoginGGold = false;
                    if (account.MyLicense != null && account.MyLicense.ListTinhNang != null)
                    {
                        account.MyLicense.ListTinhNang.Clear();
                    }
                }
            }
            }
            // The frmLogin flags are reset last, after ReleaseServerSession has already read
            // flagIsKicked.
            frmLogin.flagIsKicked = false;
            frmLogin.ForcefullyExit = false;
            frmLogin.AlreadyExit = false;
            frmLogin.KeepAliveStamp = 0L;
        }

        /// <summary>
        /// Runs once per session: later calls return as soon as IsRevoked is already set. A null
        /// code or message gets a default.
        /// </summary>
        public static void RevokeSession(string code, string message)
        {
            lock (StateLock)
            {
                if (IsRevoked)
                {
                    return;
                }
                IsRevoked = true;
                RevokedCode = code ?? "SERVER_REVOKED";
                RevokedMessage = message ?? "Phiên đăng nhập đã bị thu hồi.";
            }
            try
            {
                // AI loops on every account are switched off immediately on the calling thread,
                // before any UI marshaling below.
                MemoryReader.Exiting = true;
                if (frmLogin.GAuto != null)
                {
                    for (int j = frmLogin.GAuto.AllAutoAccounts.Count - 1; j >= 0; j--)
                    {
                        var bot = frmLogin.GAuto.AllAutoAccounts[j];
                        if (bot != null)
                        {
                            bot.IsAIEnabled = false;
                            bot.Settings.AIWhileLoop = false;
                        }
                    }
                }
            }
            catch
            {
            }
            // Direct-login session: the stop, message box and exit are queued on the main form's
            // thread, and the method returns. If there is no usable form or queuing throws, it
            // stops accounts and exits the program right away.
            if (!LaunchedFromStub)
            {
                try
                {
                    frmMain mainForm = frmMain.frmMainInstance;
                    if (mainForm != null && !mainForm.IsDisposed && mainForm.IsHandleCreated)
                    {
                        mainForm.BeginInvoke(new MethodInvoker(delegate
                        {
                            StopAllAutoAccounts(true);
                            try
                            {
                                MessageBox.Show(mainForm, RevokedMessage, "GalvoLio", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            }
                            catch
                            {
                            }
                            // These flags are set before ExitSilentlyFromStub so the exit path can
                            // see the session was forced out.
                            frmLogin.flagIsKicked = true;
                            frmLogin.ForcefullyExit = true;
                            mainForm.ExitSilentlyFromStub();
                        }));
                        return;
                    }
                }
                catch
                {
                }
                StopAllAutoAccounts();
                frmLogin.flagIsKicked = true;
                frmLogin.ForcefullyExit = true;
                GameHelper.ExitProgram(false);
                return;
            }
            // Handoff session: it stops accounts and exits the main form on its UI thread. With no
            // form it stops accounts and raises the ended callback directly.
            try
            {
                if (frmMain.frmMainInstance != null && !frmMain.frmMainInstance.IsDisposed)
                {
                    if (frmMain.frmMainInstance.InvokeRequired)
                    {
                        frmMain.frmMainInstance.BeginInvoke(new MethodInvoker(delegate
                        {
                            StopAllAutoAccounts(true);
                            ExitMainForm();
                        }));
                    }
                    else
                    {
                        StopAllAutoAccounts(true);
                        ExitMainForm();
                    }
                }
                else
                {
                    StopAllAutoAccounts(true);
                    RaiseSessionEnded(RevokedCode, RevokedMessage);
                }
            }
            catch
            {
                // If stopping or exiting throws, the ended callback still fires.
                RaiseSessionEnded(RevokedCode, RevokedMessage);
            }
        }

        /// <summary>
        /// Exits the main form if it is still alive, then raises the ended callback with the stored
        /// revocation code and message.
        /// </summary>
        private static void ExitMainForm()
        {
            try
            {
                frmLogin.ForcefullyExit = true;
                if (frmMain.frmMainInstance != null && !frmMain.frmMainInstance.IsDisposed)
                {
                    frmMain.frmMainInstance.ExitSilentlyFromStub();
                }
            }
            catch
            {
            }
            RaiseSessionEnded(RevokedCode, RevokedMessage);
        }

        public static void RaiseSessionEnded(string code, string msg)
        {
            // Only the first caller sees the old value 0 and invokes the callback; later callers
            // see 1. A null callback does nothing, and callback exceptions are swallowed.
            if (Interlocked.Exchange(ref _endedNotified, 1) == 0)
            {
                try
                {
                    _onSessionEnded?.Invoke(code, msg);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Turns text into a UTC DateTime. Empty, whitespace or unparsable input gives
        /// DateTime.MinValue, which the rest of the class treats as unknown. Text without an offset
        /// is taken as UTC; text with one is converted. Example: 10:00:00+07:00 becomes 03:00:00
        /// UTC.
        /// </summary>
        public static DateTime ParseUtc(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return DateTime.MinValue;
            }
            DateTime parsed;
            if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out parsed))
            {
                return parsed.ToUniversalTime();
            }
            return DateTime.MinValue;
        }
    }
}
