/*
 * Exchanges JSON with a license server over HTTPS: the request and response classes map the
 * server's snake_case keys through DataMember names, and LicenseClient posts them with one shared
 * HttpClient. Validate, activate, deactivate and heartbeat all send the same key-and-machine body
 * through PostAsync and differ only in path. The trial check and the portal lookup use their own
 * request and response types. Every call that reads a response throws on a non-success status or a
 * transport failure, so callers must handle exceptions; only the heartbeat swallows them.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;

namespace WelbeLix.VSTO.Core
{
    // ===== リクエスト / レスポンス型定義 =====

    [DataContract]
    public class LicenseApiRequest
    {
        /// <summary>
        /// Serialized as "license_key", the same key name that PortalApiRequest uses.
        /// </summary>
        [DataMember(Name = "license_key")]
        public string LicenseKey { get; set; }

        [DataMember(Name = "machine_id")]
        public string MachineId { get; set; }
    }

    [DataContract]
    public class LicenseApiResponse
    {
        /// <summary>
        /// DataContractJsonSerializer leaves members missing from the response body at their
        /// defaults, so a missing "valid" reads as false and missing strings read as null.
        /// </summary>
        [DataMember(Name = "valid")]
        public bool Valid { get; set; }

        [DataMember(Name = "status")]
        public string Status { get; set; }

        [DataMember(Name = "plan")]
        public string Plan { get; set; }

        /// <summary>
        /// Kept as the raw string from the server; no date parsing happens here.
        /// </summary>
        [DataMember(Name = "expires_at")]
        public string ExpiresAt { get; set; }

        [DataMember(Name = "trial_ends_at")]
        public string TrialEndsAt { get; set; }

        [DataMember(Name = "cancel_at_period_end")]
        public bool CancelAtPeriodEnd { get; set; }

        [DataMember(Name = "message")]
        public string Message { get; set; }
    }

    [DataContract]
    public class PortalApiRequest
    {
        [DataMember(Name = "license_key")]
        public string LicenseKey { get; set; }
    }

    [DataContract]
    public class PortalApiResponse
    {
        [DataMember(Name = "url")]
        public string Url { get; set; }

        [DataMember(Name = "message")]
        public string Message { get; set; }
    }

    [DataContract]
    public class TrialCheckRequest
    {
        [DataMember(Name = "machine_id")]
        public string MachineId { get; set; }
    }

    [DataContract]
    public class TrialCheckResponse
    {
        [DataMember(Name = "trial_started_at")]
        public string TrialStartedAt { get; set; }

        /// <summary>
        /// A response without "trial_days" deserializes this as 0.
        /// </summary>
        [DataMember(Name = "trial_days")]
        public int TrialDays { get; set; }

        /// <summary>
        /// True  : 今回初回登録された（新規トライアル開始）
        /// False : すでに登録済みだった（アンインストール後の再インストール検出）
        /// </summary>
        [DataMember(Name = "is_new")]
        public bool IsNew { get; set; }

        [DataMember(Name = "message")]
        public string Message { get; set; }
    }

    // ===== API クライアント =====

    public static class LicenseClient
    {
        public const string ApiBaseUrl = "https://api.license-service.example";

        /// <summary>
        /// One client serves all calls for the life of the process and is not disposed here; its
        /// base address and timeout are fixed in the static constructor.
        /// </summary>
        private static readonly HttpClient _client;

        /// <summary>
        /// Runs once before the first use of the class. TLS 1.2 is ORed into the process-wide
        /// ServicePointManager setting, which keeps protocols already enabled and affects every
        /// connection in the process.
        /// </summary>
        static LicenseClient()
        {
            // TLS 1.2 を有効化
            System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12;
            // BaseAddress lets each call pass only a path such as "/api/license/validate"; a
            // request that runs past 30 seconds is cancelled and surfaces as an exception to the
            // awaiting caller.
            _client = new HttpClient
            {
                Timeout = TimeSpan.FromSeconds(30),
                BaseAddress = new Uri(ApiBaseUrl)
            };
        }

        // ============================
        // 公開メソッド
        // ============================

        /// <summary>ライセンスの有効性を検証する</summary>
        public static async Task<LicenseApiResponse> ValidateAsync(string licenseKey, string machineId)
            => await PostAsync("/api/license/validate", licenseKey, machineId);

        /// <summary>ライセンスのアクティベーションを登録する</summary>
        public static async Task<LicenseApiResponse> ActivateAsync(string licenseKey, string machineId)
            => await PostAsync("/api/license/activate", licenseKey, machineId);

        /// <summary>デバイスを非アクティベートにする</summary>
        public static async Task<LicenseApiResponse> DeactivateAsync(string licenseKey, string machineId)
            => await PostAsync("/api/license/deactivate", licenseKey, machineId);

        /// <summary>ライセンス利用を報告する</summary>
        public static async Task SendHeartbeatAsync(string licenseKey, string machineId)
        {
            // The response is discarded and any exception, including timeouts and non-success
            // statuses, is swallowed, so this call never throws.
            try { await PostAsync("/api/license/heartbeat", licenseKey, machineId); }
            catch { /* ハートビートの失敗はユーザーに影響させない */ }
        }

        /// <summary>
        /// デバイスのトライアル開始日時をサーバーに照会・記録する。
        /// </summary>
        public static async Task<TrialCheckResponse> CheckTrialAsync(string machineId)
        {
            var req = new TrialCheckRequest { MachineId = machineId };
            var json = SerializeTrialRequest(req);
            using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
            {
                // Unlike the heartbeat, failures propagate: EnsureSuccessStatusCode throws
                // HttpRequestException for any non-2xx status, and the body is then never parsed.
                var res = await _client.PostAsync("/api/license/trial/check", content);
                res.EnsureSuccessStatusCode();
                var body = await res.Content.ReadAsStringAsync();
                return DeserializeTrialResponse(body);
            }
        }

        /// <summary>カスタマーポータルの URL を取得する</summary>
        public static async Task<string> GetPortalUrlAsync(string licenseKey)
        {
            // Serialized inline instead of through a helper, giving a body of the form
            // {"license_key":...}.
            var req = new PortalApiRequest { LicenseKey = licenseKey };
            var serializer = new DataContractJsonSerializer(typeof(PortalApiRequest));
            string json;
            using (var ms = new MemoryStream())
            {
                serializer.WriteObject(ms, req);
                json = Encoding.UTF8.GetString(ms.ToArray());
            }

            using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
            {
                var res = await _client.PostAsync("/api/license/portal", content);
                res.EnsureSuccessStatusCode();

                var body = await res.Content.ReadAsStringAsync();
                var s = new DataContractJsonSerializer(typeof(PortalApiResponse));
                using (var rms = new MemoryStream(Encoding.UTF8.GetBytes(body)))
                {
                    var portalRes = (PortalApiResponse)s.ReadObject(rms);
                    // Returns whatever "url" the server sent; if that key is absent the result is
                    // null.
                    return portalRes.Url;
                }
            }
        }

        // ============================
        // 内部ヘルパー
        // ============================

        private static async Task<LicenseApiResponse> PostAsync(string path, string licenseKey, string machineId)
        {
            // Shared by validate, activate, deactivate and heartbeat: builds the body, posts it to
            // the relative path, throws on a non-success status, and deserializes the body into
            // LicenseApiResponse.
            var req = new LicenseApiRequest { LicenseKey = licenseKey, MachineId = machineId };
            var json = Serialize(req);
            using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
            {
                var res = await _client.PostAsync(path, content);
                res.EnsureSuccessStatusCode();
                var body = await res.Content.ReadAsStringAsync();
                return Deserialize(body);
            }
        }

        private static string Serialize(LicenseApiRequest obj)
        {
            var s = new DataContractJsonSerializer(typeof(LicenseApiRequest));
            using (var ms = new MemoryStream())
            {
                s.WriteObject(ms, obj);
                // The serializer writes UTF-8 bytes to the stream; they are decoded to a string
                // here and encoded as UTF-8 again by StringContent.
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        private static LicenseApiResponse Deserialize(string json)
        {
            var s = new DataContractJsonSerializer(typeof(LicenseApiResponse));
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (LicenseApiResponse)s.ReadObject(ms);
            }
        }

        private static string SerializeTrialRequest(TrialCheckRequest obj)
        {
            var s = new DataContractJsonSerializer(typeof(TrialCheckRequest));
            using (var ms = new MemoryStream())
            {
                s.WriteObject(ms, obj);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        private static TrialCheckResponse DeserializeTrialResponse(string json)
        {
            var s = new DataContractJsonSerializer(typeof(TrialCheckResponse));
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (TrialCheckResponse)s.ReadObject(ms);
            }
        }
    }
}
