using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SydeDex.Licensing
{
    /// <summary>
    /// The licence server's client: every call POSTs a JSON object to baseUrl/name and reads a JSON
    /// answer. An answer whose "ok" is not true is a refusal: the call gives null (or false) and the
    /// answer's "error" text, as it does when the server cannot be reached.
    /// </summary>
    public class ApiClient
    {
        private readonly string baseUrl;

        public ApiClient(string baseUrl)
        {
            this.baseUrl = (baseUrl ?? "").TrimEnd('/');
        }

        /// <summary>The heartbeat, and the free-tier recheck: the session's state as the server holds it.</summary>
        public JObject AuthenticateUser(string sessionId, string sessionToken, string hwid, out string error)
        {
            return this.Post("heartbeat", Session(sessionId, sessionToken, hwid), out error);
        }

        /// <summary>Status before login: announcement, bank info, packages and server config.</summary>
        public JObject FetchStatus(out string error)
        {
            return this.Post("status", new JObject(), out error);
        }

        /// <summary>Logout: tells the server the session ends.</summary>
        public void LogCredentials(string sessionId, string sessionToken, string hwid)
        {
            string error;
            this.Post("logout", Session(sessionId, sessionToken, hwid), out error);
        }

        /// <summary>The session's bundle: "my_base_json" holds the game data (maps and their links).</summary>
        public bool TryRegister(string sessionId, string sessionToken, string hwid, out CoreBundle bundle, out string error)
        {
            JObject response = this.Post("register", Session(sessionId, sessionToken, hwid), out error);
            bundle = response != null ? new CoreBundle { MyBaseJson = (string)response["my_base_json"] } : null;
            return bundle != null;
        }

        /// <summary>Buys units of a licence kind, a package or hours; the answer holds what the server granted.</summary>
        public JObject Purchase(string sessionId, string sessionToken, string hwid, string item, int units, out string error)
        {
            JObject request = Session(sessionId, sessionToken, hwid);
            request["item"] = item;
            request["units"] = units;
            return this.Post("purchase", request, out error);
        }

        private static JObject Session(string sessionId, string sessionToken, string hwid)
        {
            return new JObject { ["session_id"] = sessionId, ["session_token"] = sessionToken, ["hwid"] = hwid };
        }

        private JObject Post(string name, JObject request, out string error)
        {
            try
            {
                string text;
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    try
                    {
                        text = client.UploadString(this.baseUrl + "/" + name, request.ToString(Formatting.None));
                    }
                    catch (WebException ex) when (ex.Response != null)
                    {
                        using (StreamReader reader = new StreamReader(ex.Response.GetResponseStream(), Encoding.UTF8))
                        {
                            text = reader.ReadToEnd();
                        }
                    }
                }
                // Dates stay the server's own text, with their zone, for SessionManager.ParseUtc.
                JObject response = JsonConvert.DeserializeObject<JObject>(text, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
                if ((bool?)response["ok"] != true)
                {
                    error = (string)response["error"] ?? "refused";
                    return null;
                }
                error = "";
                return response;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }
    }

    public class BankInfoDto
    {
        public string BankAccount;
        public string BankBin;
        public string BankName;
        public string BankOwner;
        public double GgPer1000Vnd;
        public string QrPngB64;
        public string SuggestedNote;
        public string TransferPrefix;
        public string VietQrPayload;
    }

    public class CoreBundle
    {
        public string MyBaseJson;
    }

    public class CoreLaunchContext
    {
        public BankInfoDto BankInfo;
        public FeaturePolicy FreePolicy;
        public double GgBalance;
        public double GgPromo;
        public int HeartbeatIntervalSec;
        public string Hwid;
        public string MyBaseJson;
        public List<PackageDto> Packages = new List<PackageDto>();
        public string ProExpireUtc;
        public long ProRemainMs;
        public string ServerBaseUrl;
        public long ServerUtcTicks;
        public string SessionId;
        public string SessionToken;
        public string Username;
    }

    public class FeaturePolicy
    {
        public bool AllowCoBanExt;
        public bool AllowNgaMiBuff;
        public bool AllowTabKyNang;
        public bool AllowTabNhiemVu;
        public bool AllowTabThuongNhan;
        public bool AllowTabTienIch;
        public bool AllowTabVatPham;
        public int MaxAccounts;
        public int RecheckIntervalSec;
        public FeaturePolicy Clone()
        {
            return (FeaturePolicy)this.MemberwiseClone();
        }
    }

    public class PackageDto
    {
        public string Code;
        public string DurationUnit;
        public int DurationValue;
        public string Name;
        public double PriceGg;
    }

    public static class ServerEndpoint
    {
        /// <summary>The licence server's address: the appSettings entry LicenceServerUrl (src/App.config).</summary>
        public static string ResolveBaseUrl()
        {
#pragma warning disable 618 // ConfigurationManager lives in System.Configuration.dll, which the project does not reference.
            return ConfigurationSettings.AppSettings["LicenceServerUrl"] ?? "";
#pragma warning restore 618
        }
    }
}
