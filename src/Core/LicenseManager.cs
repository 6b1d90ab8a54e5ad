/*
 * Keeps one process-wide license state in a record encrypted for the current Windows user, which
 * is loaded at startup and saved after every change. The private constructor loads the record and
 * sets a provisional Status without any network access. InitializeAsync, which must run after
 * Instance is first read, then either validates a stored key or syncs the trial start date with
 * the server, and starts a 24-hour heartbeat that revalidates. ActivateAsync and DeactivateAsync
 * change the same record, save it, recompute Status and call AppState.Instance.TriggerUIUpdate.
 * LicenseData is the in-memory form and LicenseDataDto is its JSON shape on disk.
 */
using WelbeLix.VSTO;
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace WelbeLix.VSTO.Core
{
    public class LicenseManager
    {
        /// <summary>
        /// The default Lazy mode runs the constructor once, on the first read of Instance. That
        /// first read therefore does disk I/O, a registry write and the WMI queries inside
        /// GetMachineId.
        /// </summary>
        private static readonly Lazy<LicenseManager> _lazy = new Lazy<LicenseManager>(() => new LicenseManager());
        public static LicenseManager Instance => _lazy.Value;

        public LicenseStatus Status { get; private set; }

        /// <summary>
        /// True for these five states only; any other status, such as Expired, TrialExpired or
        /// OfflineLimit, makes it false.
        /// </summary>
        public bool IsLicensed => Status == LicenseStatus.Active
                               || Status == LicenseStatus.Cancelled
                               || Status == LicenseStatus.GracePeriod
                               || Status == LicenseStatus.Trial
                               || Status == LicenseStatus.NotActivated;

        public string LicenseKey       => _data?.LicenseKey;
        public DateTime? ExpiresAt     => _data?.ExpiresAt;
        public DateTime? DisplayExpiresAt
        {
            get
            {
                // Returns null when there is no stored expiry, and drops the time of day from the
                // shifted date.
                if (!(_data?.ExpiresAt is DateTime exp)) return null;
                // サーバーはライセンス終了日の翌日を期限として保存するため
                // 表示時は1日戻して、ユーザーが実際の契約終了日を確認できるようにする
                return exp.AddDays(-1).Date;
            }
        }
        public bool CancelAtPeriodEnd  => _data?.CancelAtPeriodEnd ?? false;
        public int  DaysRemainingInTrial
        {
            get
            {
                // With no first-launch date the trial shows zero days left.
                if (!(_data?.FirstLaunchDate is DateTime first)) return 0;
                // The elapsed days are truncated: 3.9 days after first launch gives 14 - 3 = 11.
                // After 20 days it gives -6, which Math.Max turns into 0.
                int days = TrialDays - (int)(DateTime.UtcNow - first).TotalDays;
                return Math.Max(0, days);
            }
        }

        /// <summary>
        /// Never null once the constructor has run; every method changes this one instance and then
        /// passes it to SaveToDisk.
        /// </summary>
        private LicenseData _data;
        /// <summary>
        /// Held in a field so the timer stays referenced; each StartHeartbeatTimer call disposes it
        /// and replaces it.
        /// </summary>
        private Timer _heartbeatTimer;
        private const int TrialDays = 14;
        /// <summary>
        /// How many days after the last successful server check a license past its expiry, and not
        /// set to cancel at period end, stays GracePeriod.
        /// </summary>
        private const int MaxOfflineDays = 30;
        private const string LicenseFileName = "license.dat";

        /// <summary>
        /// The order matters: load or create the record, write the machine id to the registry,
        /// stamp the first launch if it is missing, then set a status from local data only. If the
        /// file is missing or unreadable, a fresh record is used and the trial clock starts now.
        /// </summary>
        private LicenseManager()
        {
            _data = LoadFromDisk() ?? new LicenseData();
            MachineIdHelper.PersistToRegistry(MachineIdHelper.GetMachineId());

            if (_data.FirstLaunchDate == null)
            {
                _data.FirstLaunchDate = DateTime.UtcNow;
                SaveToDisk(_data);
            }

            // Without a key the trial is judged by elapsed days; with a key the cached expiry and
            // server status decide.
            if (string.IsNullOrEmpty(_data.LicenseKey))
                ApplyTrialStatus();
            else
                ApplyOfflineStatus();
        }

        /// <summary>
        /// Both branches catch their own failures, so with no network the status from the
        /// constructor or the offline rules stands. Calling this again disposes the earlier
        /// heartbeat timer.
        /// </summary>
        public async Task InitializeAsync()
        {
            if (!string.IsNullOrEmpty(_data.LicenseKey))
                await ValidateOnlineAsync();
            else
                await SyncTrialWithServerAsync();

            StartHeartbeatTimer();
            AppState.Instance.TriggerUIUpdate();
        }

        public async Task<(bool Success, string Message)> ActivateAsync(string licenseKey)
        {
            // " abcd-1234 " becomes "ABCD-1234". A null key stays null, and a key of only
            // whitespace becomes empty; the next line rejects both.
            licenseKey = licenseKey?.Trim().ToUpperInvariant();
            if (string.IsNullOrEmpty(licenseKey)) return (false, "ライセンスキーを入力してください。");

            try
            {
                string machineId = MachineIdHelper.GetMachineId();
                var resp = await LicenseClient.ActivateAsync(licenseKey, machineId);

                // On a response that is not valid nothing is stored, and the server's message or a
                // default text is returned.
                if (resp.Valid)
                {
                    _data.LicenseKey         = licenseKey;
                    _data.MachineId          = machineId;
                    _data.LastVerifiedAt     = DateTime.UtcNow;
                    // ParseIso yields null for a missing or unparseable date, and
                    // ApplyOfflineStatus later treats a null expiry as Expired.
                    _data.ExpiresAt          = ParseIso(resp.ExpiresAt);
                    _data.ServerStatus       = resp.Status;
                    _data.TrialEndsAt        = ParseIso(resp.TrialEndsAt);
                    _data.CancelAtPeriodEnd  = resp.CancelAtPeriodEnd;
                    SaveToDisk(_data);
                    UpdateStatusFromServer(resp.Status);
                    AppState.Instance.TriggerUIUpdate();
                    return (true, "ライセンスを認証しました。");
                }
                else
                {
                    return (false, resp.Message ?? "ライセンスキーが無効です。");
                }
            }
            catch (Exception ex)
            {
                // Builds a message from the exception's type and text, plus up to two levels of
                // inner exceptions.
                var msg = new StringBuilder();
                msg.AppendLine("サーバーに接続できませんでした。");
                msg.AppendLine($"[{ex.GetType().Name}] {ex.Message}");
                if (ex.InnerException != null)
                {
                    msg.AppendLine($"  → [{ex.InnerException.GetType().Name}] {ex.InnerException.Message}");
                    if (ex.InnerException.InnerException != null)
                        msg.AppendLine($"  → [{ex.InnerException.InnerException.GetType().Name}] {ex.InnerException.InnerException.Message}");
                }
                return (false, msg.ToString().TrimEnd());
            }
        }

        /// <summary>
        /// The server call is best effort, and the local record is cleared either way.
        /// FirstLaunchDate is kept, so the trial is judged from the original first launch and is
        /// TrialExpired once 14 days have passed.
        /// </summary>
        public async Task<(bool Success, string Message)> DeactivateAsync()
        {
            if (_data == null || string.IsNullOrEmpty(_data.LicenseKey))
                return (false, "アクティベートされていません。");

            // Errors are swallowed so that deactivation still works offline.
            try { await LicenseClient.DeactivateAsync(_data.LicenseKey, _data.MachineId); } catch { }

            _data.LicenseKey        = null;
            _data.MachineId         = null;
            _data.LastVerifiedAt    = null;
            _data.ExpiresAt         = null;
            _data.ServerStatus      = null;
            _data.TrialEndsAt       = null;
            _data.CancelAtPeriodEnd = false;
            SaveToDisk(_data);
            ApplyTrialStatus();
            AppState.Instance.TriggerUIUpdate();
            return (true, "ライセンスを解除しました。");
        }

        /// <summary>
        /// Stores the server's fields even when it reports the key invalid, and then sets Expired.
        /// An exception from the call leaves the cached data untouched and falls back to the
        /// offline rules.
        /// </summary>
        private async Task ValidateOnlineAsync()
        {
            try
            {
                string machineId = MachineIdHelper.GetMachineId();
                var resp = await LicenseClient.ValidateAsync(_data.LicenseKey, machineId);

                _data.MachineId      = machineId;
                _data.LastVerifiedAt = DateTime.UtcNow;
                _data.ExpiresAt         = ParseIso(resp.ExpiresAt);
                _data.ServerStatus      = resp.Status;
                _data.TrialEndsAt       = ParseIso(resp.TrialEndsAt);
                _data.CancelAtPeriodEnd = resp.CancelAtPeriodEnd;
                SaveToDisk(_data);

                if (resp.Valid) UpdateStatusFromServer(resp.Status);
                else Status = LicenseStatus.Expired;
            }
            catch { ApplyOfflineStatus(); }
        }

        /// <summary>
        /// Only ever moves FirstLaunchDate earlier. For example, a local date 2 days ago and a
        /// server date 10 days ago leave 4 trial days. Deleting the license file therefore does not
        /// restart a trial that the server remembers.
        /// </summary>
        private async Task SyncTrialWithServerAsync()
        {
            try
            {
                var resp = await LicenseClient.CheckTrialAsync(MachineIdHelper.GetMachineId());
                if (!string.IsNullOrEmpty(resp.TrialStartedAt))
                {
                    var serverFirst = ParseIso(resp.TrialStartedAt);
                    if (serverFirst.HasValue &&
                        (_data.FirstLaunchDate == null || serverFirst.Value < _data.FirstLaunchDate.Value))
                    {
                        _data.FirstLaunchDate = serverFirst.Value;
                        SaveToDisk(_data);
                    }
                }
            }
            catch { }
            // Runs after the try block, so the status is set from the local date even when the
            // server is unreachable.
            ApplyTrialStatus();
        }

        private void ApplyTrialStatus()
        {
            // NotActivated occurs only when there is no first-launch date.
            if (_data?.FirstLaunchDate == null) { Status = LicenseStatus.NotActivated; return; }
            double days = (DateTime.UtcNow - _data.FirstLaunchDate.Value).TotalDays;
            // Fractional days are compared: 14.0 days gives Trial, and 14.01 gives TrialExpired.
            Status = days <= TrialDays ? LicenseStatus.Trial : LicenseStatus.TrialExpired;
        }

        /// <summary>
        /// The checks run in this order: no expiry gives Expired; before the expiry, Cancelled if
        /// the cached server status is exactly "cancelled", otherwise Active; past the expiry,
        /// Expired if set to cancel at period end; otherwise offline grace based on the last check.
        /// </summary>
        private void ApplyOfflineStatus()
        {
            if (_data?.ExpiresAt == null)
            {
                Status = LicenseStatus.Expired;
                return;
            }

            var now = DateTime.UtcNow;

            if (now <= _data.ExpiresAt.Value)
            {
                // 契約期間内
                Status = _data.ServerStatus == "cancelled"
                    ? LicenseStatus.Cancelled
                    : LicenseStatus.Active;
            }
            else if (_data.CancelAtPeriodEnd)
            {
                // cancel_at_period_end=True かつ期限切れ → 完全解除
                Status = LicenseStatus.Expired;
            }
            else
            {
                // With no successful check ever made, MaxValue forces OfflineLimit. A last check
                // 12 days ago gives GracePeriod, and 31 days ago gives OfflineLimit.
                double offlineDays = _data.LastVerifiedAt.HasValue
                    ? (now - _data.LastVerifiedAt.Value).TotalDays
                    : double.MaxValue;
                Status = offlineDays <= MaxOfflineDays ? LicenseStatus.GracePeriod : LicenseStatus.OfflineLimit;
            }
        }

        // サーバーの確定情報でステータスを更新
        private void UpdateStatusFromServer(string serverStatus)
        {
            var now = DateTime.UtcNow;
            // Matching ignores case. A null status becomes "" and falls to the default branch,
            // which gives Active, as does any unrecognized string.
            switch ((serverStatus ?? "").ToLowerInvariant())
            {
                case "active":
                    Status = LicenseStatus.Active;
                    break;
                // Uses the local first-launch day count, not the server's TrialEndsAt.
                case "trial":
                    ApplyTrialStatus();
                    break;
                case "suspended":
                    // 満了日が設定されており期限内ならGracePeriod
                    if (_data?.ExpiresAt != null && now <= _data.ExpiresAt.Value)
                        Status = LicenseStatus.GracePeriod;
                    else
                        Status = LicenseStatus.Expired;
                    break;
                case "expired":
                    Status = LicenseStatus.Expired;
                    break;
                case "cancelled":
                    // 満了日が設定されており期限内ならCancelled（解約済み・期間内利用可）
                    if (_data?.ExpiresAt != null && now <= _data.ExpiresAt.Value)
                        Status = LicenseStatus.Cancelled;
                    else
                        Status = LicenseStatus.Expired;
                    break;
                default:
                    Status = LicenseStatus.Active;
                    break;
            }
        }

        /// <summary>
        /// The first tick comes 24 hours after start, then one every 24 hours, on a thread-pool
        /// thread. After deactivation the timer keeps firing but does nothing.
        /// </summary>
        private void StartHeartbeatTimer()
        {
            _heartbeatTimer?.Dispose();
            // The heartbeat is sent first, then the license is revalidated and the UI refresh is
            // requested.
            _heartbeatTimer = new Timer(async _ =>
            {
                if (!string.IsNullOrEmpty(_data?.LicenseKey))
                {
                    await LicenseClient.SendHeartbeatAsync(_data.LicenseKey, _data.MachineId);
                    await ValidateOnlineAsync();
                    AppState.Instance.TriggerUIUpdate();
                }
            }, null, TimeSpan.FromHours(24), TimeSpan.FromHours(24));
        }

        /// <summary>
        /// Creates the folder under the roaming application data folder if it is missing;
        /// CreateDirectory does nothing when the folder exists.
        /// </summary>
        private static string GetLicensePath()
        {
            string f = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WelbeLix");
            Directory.CreateDirectory(f);
            return Path.Combine(f, LicenseFileName);
        }

        /// <summary>
        /// The data is decrypted with DPAPI for CurrentUser, so only the same Windows account can
        /// read it. Any failure, whether a missing file, another account, corrupt bytes or bad
        /// JSON, returns null.
        /// </summary>
        private static LicenseData LoadFromDisk()
        {
            try
            {
                string p = GetLicensePath();
                if (!File.Exists(p)) return null;
                return DeserializeData(Encoding.UTF8.GetString(
                    ProtectedData.Unprotect(File.ReadAllBytes(p), null, DataProtectionScope.CurrentUser)));
            }
            catch { return null; }
        }

        /// <summary>
        /// Writes the encrypted bytes to a .tmp file and then swaps it in, so a crash mid-write
        /// leaves the previous file intact. Errors are swallowed, so the memory state can be ahead
        /// of what is on disk.
        /// </summary>
        private static void SaveToDisk(LicenseData data)
        {
            try
            {
                string p   = GetLicensePath();
                string tmp = p + ".tmp";
                byte[] enc = ProtectedData.Protect(Encoding.UTF8.GetBytes(SerializeData(data)), null, DataProtectionScope.CurrentUser);
                File.WriteAllBytes(tmp, enc);
                if (File.Exists(p)) File.Replace(tmp, p, null);
                else File.Move(tmp, p);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Nulls are written as "" and dates in the round-trip "O" format. DeserializeData reverses
        /// this through Nullify and ParseIso, so a null ExpiresAt comes back as null.
        /// </summary>
        private static string SerializeData(LicenseData d)
        {
            var serializer = new DataContractJsonSerializer(typeof(LicenseDataDto));
            using (var ms = new MemoryStream())
            {
                var dto = new LicenseDataDto
                {
                    k  = d.LicenseKey    ?? "",
                    m  = d.MachineId     ?? "",
                    v  = d.LastVerifiedAt?.ToString("O") ?? "",
                    e  = d.ExpiresAt?.ToString("O") ?? "",
                    ss = d.ServerStatus  ?? "",
                    t  = d.TrialEndsAt?.ToString("O") ?? "",
                    f  = d.FirstLaunchDate?.ToString("O") ?? "",
                    cp = d.CancelAtPeriodEnd
                };
                serializer.WriteObject(ms, dto);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        private static LicenseData DeserializeData(string json)
        {
            var serializer = new DataContractJsonSerializer(typeof(LicenseDataDto));
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                var dto = (LicenseDataDto)serializer.ReadObject(ms);
                return new LicenseData
                {
                    LicenseKey       = Nullify(dto.k),
                    MachineId        = Nullify(dto.m),
                    LastVerifiedAt   = ParseIso(dto.v),
                    ExpiresAt        = ParseIso(dto.e),
                    ServerStatus     = Nullify(dto.ss),
                    TrialEndsAt      = ParseIso(dto.t),
                    FirstLaunchDate  = ParseIso(dto.f),
                    CancelAtPeriodEnd = dto.cp
                };
            }
        }

        /// <summary>
        /// RoundtripKind keeps the DateTimeKind that the "O" string carries. Text that does not
        /// parse gives null instead of throwing.
        /// </summary>
        private static DateTime? ParseIso(string s)
        {
            if (string.IsNullOrEmpty(s)) return null;
            return DateTime.TryParse(s, null, System.Globalization.DateTimeStyles.RoundtripKind, out var dt) ? dt : (DateTime?)null;
        }

        private static string Nullify(string s) => string.IsNullOrEmpty(s) ? null : s;
    }

    /// <summary>
    /// The property names become the JSON keys, so renaming them changes the file format, and
    /// existing files would then load those fields as defaults.
    /// </summary>
    [DataContract]
    internal class LicenseDataDto
    {
        [DataMember] public string k  { get; set; }  // LicenseKey
        [DataMember] public string m  { get; set; }  // MachineId
        [DataMember] public string v  { get; set; }  // LastVerifiedAt
        [DataMember] public string e  { get; set; }  // ExpiresAt
        [DataMember] public string ss { get; set; }  // ServerStatus
        [DataMember] public string t  { get; set; }  // TrialEndsAt
        [DataMember] public string f  { get; set; }  // FirstLaunchDate
        [DataMember] public bool   cp { get; set; }  // CancelAtPeriodEnd
    }

    /// <summary>
    /// The in-memory license record; the private fields of LicenseManager keep a single instance of
    /// it.
    /// </summary>
    internal class LicenseData
    {
        public string    LicenseKey        { get; set; }
        public string    MachineId         { get; set; }
        public DateTime? LastVerifiedAt    { get; set; }
        public DateTime? ExpiresAt         { get; set; }
        public string    ServerStatus      { get; set; }
        public DateTime? TrialEndsAt       { get; set; }
        public DateTime? FirstLaunchDate   { get; set; }
        public bool      CancelAtPeriodEnd { get; set; }
    }
}
