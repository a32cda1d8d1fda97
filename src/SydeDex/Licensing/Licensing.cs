using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace SydeDex.Licensing
{
    public class ApiClient
    {
        public ApiClient(string baseUrl)
        {
            throw new NotImplementedException();
        }
        public JObject AuthenticateUser(string sessionId, string sessionToken, string hwid, out string error)
        {
            throw new NotImplementedException();
        }
        public JObject FetchStatus(out string error)
        {
            throw new NotImplementedException();
        }
        public void LogCredentials(string sessionId, string sessionToken, string hwid)
        {
            throw new NotImplementedException();
        }
        public bool TryRegister(string sessionId, string sessionToken, string hwid, out CoreBundle bundle, out string error)
        {
            throw new NotImplementedException();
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
            throw new NotImplementedException();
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
        public static string ResolveBaseUrl()
        {
            throw new NotImplementedException();
        }
    }
}
