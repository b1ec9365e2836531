/*
 * Static HTTP client for a license server, with login, logout, license-mode switching, status
 * queries and monitored-application calls. Setup stores the base URL, timeout and connection limit
 * once, and every public method calls it with the current properties first. Each operation checks
 * its inputs, Pings the target, sends an HttpWebRequest, reads the JSON reply into an internal
 * DataContract class and copies it into a public Result type. Any exception is logged and turned
 * into Failed or false, so callers never see it. The shared loginTokens set links Login and
 * Logout, so the balloon appears once per token.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Web;
using CommonUtil;
using NorneTia;

namespace IxriTro
{
	public static class WebApi
	{

		/// <summary>
		/// Initialize() の再試行回数
		/// </summary>
		public static int ConnectionCheckTrials { get; set; } = 10;
		
		/// <summary>
		/// 接続先のURLを返します。
		/// </summary>
		public static string DefaultServerUrl { get; set; }
		
		/// <summary>
		/// Milliseconds, used as HttpWebRequest.Timeout by every call; SwitchLicenseMode uses twice
		/// this value.
		/// </summary>
		public static int ServerTimeout { get; set; } = 5000;
		
		/// <summary>
		/// コネクション数の上限 (デフォルト：2)
		/// </summary>
		public static int ConnectionLimit { get; set; } = 2;
		
		/// <summary>
		/// 再試行までの間隔 (millisec) (デフォルト:5秒)
		/// </summary>
		public static int ConnectionCheckInterval { get; set; } = 5000;
		
		/// <summary>
		/// Trueの場合、Setup()されています。
		/// </summary>
		private static bool _setup = false;
		
		/// <summary>
		/// Tokens for which the balloon has already been shown. Login adds a token and a successful
		/// Logout removes it, and the set lives for the whole process.
		/// </summary>
		private static System.Collections.Generic.HashSet<string> loginTokens = new System.Collections.Generic.HashSet<string>();
		
		/// <summary>
		/// サーバーと接続を確認する
		/// </summary>
		public static void Initialize()
		{
			// Makes up to ConnectionCheckTrials attempts against DefaultServerUrl and sleeps after
			// each failure. With the defaults, 10 failures cost 10 × 5000 ms of sleep plus the
			// ping timeouts. It returns quietly even if no attempt succeeds.
			for (int c = 0; c < ConnectionCheckTrials; c++) {
				if (Ping("")) {
					break;
				} else {
					System.Threading.Thread.Sleep(ConnectionCheckInterval);
				}
			}
		}
		
		/// <summary>
		/// 接続先のサーバと各URLは接続するために必要な各パラメータを設定し、パラメータが接続可能かを調べます。
		/// </summary>
		/// <param name="url">接続先のURL</param>
		/// <param name="timeout">タイムアウト</param>
		/// <param name="connectionLimit">接続上限</param>
		public static void Setup(string url, int timeout, int connectionLimit)
		{
			// After the first call the flag is set, so later arguments change nothing. Because
			// every public method calls Setup with the current properties, whichever call comes
			// first fixes ServicePointManager.DefaultConnectionLimit.
			if (_setup) return;
			
			DefaultServerUrl = url;
			ServerTimeout = timeout;
			ConnectionLimit = connectionLimit;
			// A process-wide default applied to ServicePoints created after this point, not only
			// those used by this class.
			ServicePointManager.DefaultConnectionLimit = ConnectionLimit;
			
			_setup = true;
			
			SystemLog.WriteInfo(string.Format("[Bs WebApi] Setup() : {0},{1},{2}",
	                                       DefaultServerUrl, ServerTimeout, ConnectionLimit));
			
			return;
		}
		
		/// <summary>
		/// サーバへのアクセスのをチェックする
		/// </summary>
		/// <param name="serverUrl"></param>
		/// <returns></returns>
		public static bool Ping(string serverUrl)
		{
			Setup(DefaultServerUrl, ServerTimeout, ConnectionLimit);
			
			bool ret;
			try {
				string targetUrl = DefaultServerUrl;
				// A non-empty serverUrl overrides DefaultServerUrl. Every method here uses the
				// same rule, so the Ping and the real request reach the same host.
				if (!serverUrl.IsEmpty()) {
					targetUrl = serverUrl;
				}
				
				var request =
					(HttpWebRequest)WebRequest.Create(targetUrl + "/common/ping");
				request.Timeout = ServerTimeout;
				request.Method = "GET";
				// GetResponse throws on timeouts and on 4xx/5xx statuses, which lands in the
				// catch. The non-OK branch below only sees replies that didn't throw but weren't
				// 200, such as 204.
				var response =
					(HttpWebResponse)request.GetResponse ();
				ret = (response.StatusCode == HttpStatusCode.OK);
				
				if (!ret) SystemLog.WriteError("[Bs WebApi] Ping() : PingError");
				
				response.Close();
				
			} catch (Exception e) {
				SystemLog.WriteError("[Bs WebApi] Ping() : Exception " + e.ToString());
				ret = false;
			}
			
			return ret;
		}

		/// <summary>
		/// ライセンスログイン
		/// </summary>
		/// <param name="devKey">開発者キー</param>
		/// <param name="appId">アプリケーションID</param>
		/// <param name="udid">ユニークキー</param>
		/// <param name="user">ユーザー名</param>
		/// <param name="password">パスワード</param>
		/// <returns></returns>
		public static ResultLogin Login(string devKey,
		                                string appId,
		                                string udid,
		                                string user,
		                                string password,
		                                string serverUrl,
		                                bool showBalloon = true,
		                                bool isNetwork = true)
		{
			Setup(DefaultServerUrl, ServerTimeout, ConnectionLimit);
			
			SystemLog.WriteInfo(string.Format("[Bs WebApi] Login() 1: {0},{1},{2},{3},{4}",
			                                  devKey, appId, udid, user, isNetwork));
			
			ResultLogin ret = new ResultLogin();
			
			// All five values must be non-empty. Otherwise Failed is returned without any network
			// traffic.
			if (devKey.IsEmpty() ||
			    appId.IsEmpty() ||
			    udid.IsEmpty() ||
			    user.IsEmpty() ||
			    password.IsEmpty())
			{
				SystemLog.WriteInfo("[Bs WebApi] Login() 2:");
				ret.Status = ApiStatus.Failed;
				return ret;
			}
			
			// The Ping goes to the same target the login requests will use.
			if (!Ping(serverUrl))
			{
				SystemLog.WriteInfo("[Bs WebApi] Login() 3:");
				ret.Status = ApiStatus.Failed;
				return ret;
			}
			
			try
			{
				string targetUrl = DefaultServerUrl;
				if (!serverUrl.IsEmpty()) {
					targetUrl = serverUrl;
				}
				
				// Authentication
				var url0 = targetUrl + "/auth/token";
				
				// Login is a two-request handshake. Form credentials go to /auth/token, and the
				// "authorization" header of that reply then authorizes the JSON POST to /token.
				// Only user and password are encoded here, e.g. "a b@x" becomes "ab%40x".
				user = ToPercentEncoding(user);
				password = ToPercentEncoding(password);
				
				var content0 = "email=" + user + "&password=" + password;
				var postContent0 = Encoding.UTF8.GetBytes(content0);
				
				var req0 = (HttpWebRequest)WebRequest.Create(url0);
				req0.Timeout = ServerTimeout;
				req0.Method = "POST";
				req0.ContentType = "application/x-www-form-urlencoded";
				req0.ContentLength = postContent0.Length;
				
				var st0 = req0.GetRequestStream();
				st0.Write(postContent0, 0, postContent0.Length);
				st0.Close();
				
				var res0 = (HttpWebResponse)req0.GetResponse();
				// If the header is absent, Get returns null and ToString throws. The catch then
				// reports Failed.
				var authToken = res0.Headers.Get("authorization").ToString();
				res0.Close();
				
				// Terminal Authorize
				var url1 = targetUrl + "/token";
				
                // isNetwork picks "network" or "standalone". licenseStatus is always sent as
                // "multi".
                var licenseType = "";
				if (isNetwork) {
					licenseType = "network";
				} else {
					licenseType = "standalone";
				}
                var loadType = "multi";
				// The JSON keys are applicationId, developerKey, deviceKey, licenseStatus and
				// licenseType, each value wrapped in quotes as given.
				var content1 = "{\"applicationId\" : \"" + appId + "\", \"developerKey\" : \"" + devKey + "\", \"deviceKey\" : \"" + udid + "\", \"licenseStatus\" : \"" + loadType + "\", \"licenseType\" : \"" + licenseType + "\"}";
				var postContent1 = Encoding.UTF8.GetBytes(content1);
				
				var req1 = (HttpWebRequest)WebRequest.Create(url1);
				req1.Timeout = ServerTimeout;
				req1.Method = "POST";
				req1.ContentType = "application/json";
				req1.Headers.Add("Authorization", authToken);
				
				var st1 = req1.GetRequestStream();
				st1.Write(postContent1, 0, postContent1.Length);
				st1.Close();
				
				var res1 = (HttpWebResponse)req1.GetResponse();
				var st3 = res1.GetResponseStream();
				// The reply is read into ResultL201, whose licenseToken becomes the Token the
				// other calls send as a header.
				var json = new DataContractJsonSerializer(typeof(ResultL201));
				var resultjsn = (ResultL201)json.ReadObject(st3);
				
				ret.Status = ApiStatus.Succeed;
				SystemLog.WriteInfo("[Bs WebApi] Login() 7:");
				
				// The balloon is shown only for a token not yet in loginTokens. Repeat logins that
				// return the same token stay silent until Logout removes it.
				if (showBalloon) {
					if (!loginTokens.Contains(resultjsn.licenseToken)) {
						//初回のみバルーンを表示する。
						loginTokens.Add(resultjsn.licenseToken);
						Balloon.SetBalloonInfo(devKey, appId);
					}
				}
				ret.Token = resultjsn.licenseToken;
				// This is set to true on every successful login, whatever the reply contains.
				ret.CanStandalone = true;
				ret.ApplicationName = resultjsn.applicationName;
				ret.TrialFlag = resultjsn.isTrial;
			}
			catch (Exception e)
			{
				SystemLog.WriteError("[Bs WebApi] Login() : Exception " + e.ToString());
				ret.Status = ApiStatus.Failed;
			}
			
			return ret;
		}
		
		/// <summary>
		/// ライセンス取消
		/// </summary>
		/// <param name="token">サインイン成功時に発行されたtoken</param>
		/// <returns></returns>
		public static bool Logout(string token,
		                          string serverUrl)
		{
			// Returns true only when the DELETE to /token completes without an exception. An empty
			// token or a failed Ping gives false with no request sent.
			Setup(DefaultServerUrl, ServerTimeout, ConnectionLimit);
			
			SystemLog.WriteInfo("[Bs WebApi] Logout() 1:");
			bool ret = false;
			
			if (token.IsEmpty()) {
				SystemLog.WriteInfo("[Bs WebApi] Logout() 2:");
				return false;
			}
			
			if (!Ping(serverUrl)) {
				SystemLog.WriteInfo("[Bs WebApi] Logout() 3:");
				return false;
			}
			
			try
			{
				SystemLog.WriteInfo("[Bs WebApi] Logout() 4:");
				string targetUrl = DefaultServerUrl;
				if (!serverUrl.IsEmpty()) {
					targetUrl = serverUrl;
				}
				var url = targetUrl + "/token";
				
				var req = (HttpWebRequest)WebRequest.Create(url);
				req.Timeout = ServerTimeout;
				req.Method = "DELETE";
				req.Headers.Add("licenseToken", token);
				// An empty request body is opened and closed before the response is read.
				req.GetRequestStream ().Close ();
				SystemLog.WriteInfo("[Bs WebApi] Logout() 5:");
				var res = (HttpWebResponse)req.GetResponse();
				res.Close();
				SystemLog.WriteInfo("[Bs WebApi] Logout() 6:");
				// The token leaves loginTokens only after the server accepted the DELETE. If the
				// request throws, the token stays and its next login shows no balloon.
				if (loginTokens.Contains(token)) {
					loginTokens.Remove(token);
					SystemLog.WriteInfo("[Bs WebApi] Logout() 6-1: loginTokens.Remove()");
				}
				ret = true;
			}
			catch (Exception e)
			{
				SystemLog.WriteError("[Bs WebApi] Logout() : Exception " + e.ToString());
				ret = false;
			}
			
			return ret;
		}

		/// <summary>
		/// ライセンスモードの切り替え
		/// </summary>
		/// <param name="token">サインイン成功時に発行されたtoken</param>
		/// <param name="mode">使用するライセンスの種類 (network/standalone)</param>
		/// <param name="requestTermTimestamp">期限(ネットワークの場合は有効期限 / スタンドアロンの場合は使用期限)</param>
		/// <returns></returns>
		public static ResultLicenseMode SwitchLicenseMode(string token,
		                                                  LicenseType mode,
		                                                  DateTime? requestTermTimestamp,
		                                                  string serverUrl)
		{
			Setup(DefaultServerUrl, ServerTimeout, ConnectionLimit);
			
			SystemLog.WriteInfo(string.Format("[Bs WebApi] SwitchLicenseMode() 1: {0}", mode));
			ResultLicenseMode ret = new ResultLicenseMode();

			if (token.IsEmpty()) {
				SystemLog.WriteInfo("[Bs WebApi] SwitchLicenseMode() 2:");
				ret.Status = ApiStatus.Failed;
				return ret;
			}
			
			if (!Ping(serverUrl)) {
				SystemLog.WriteInfo("[Bs WebApi] SwitchLicenseMode() 3:");
				ret.Status = ApiStatus.Failed;
				return ret;
			}
			
			try
			{
				SystemLog.WriteInfo("[Bs WebApi] SwitchLicenseMode() 4:");
				string targetUrl = DefaultServerUrl;
				if (!serverUrl.IsEmpty()) {
					targetUrl = serverUrl;
				}
				var url = targetUrl + "/token";
				
                // A null requestTermTimestamp sends the current time as borrowEndAt.
                // LicenseType.Network maps to "network", and every other mode maps to "borrow".
                var term = ParseUtil.DateTimeToStr(requestTermTimestamp ?? DateTime.Now);
                var licenseType = mode == LicenseType.Network ? "network" : "borrow";
				var content = "{\"borrowEndAt\" : \"" + term + "\", \"switchLicenseType\" : \"" + licenseType + "\"}";
				var postContent = Encoding.UTF8.GetBytes(content);

				SystemLog.WriteInfo("[Bs WebApi] SwitchLicenseMode() 5:");
				var req = (HttpWebRequest)WebRequest.Create(url);
				// The timeout is doubled for this call, e.g. 5000 becomes 10000 ms.
				req.Timeout = ServerTimeout * 2;
				req.Method = "PUT";
				req.ContentType = "application/json";
				req.Headers.Add("licenseToken", token);
				req.ContentLength = postContent.Length;
				var st = req.GetRequestStream();
				st.Write(postContent, 0, postContent.Length);
				st.Close();
				
				SystemLog.WriteInfo("[Bs WebApi] SwitchLicenseMode() 6:");
				var res = (HttpWebResponse)req.GetResponse();
				
				var st0 = res.GetResponseStream();
				var json0 = new DataContractJsonSerializer(typeof(ResultL204));
				var resultJson0 = (ResultL204)json0.ReadObject(st0);
				
				ret.Status = ApiStatus.Succeed;
				// The returned term follows the requested mode: licenseEndAt for Network,
				// borrowEndAt otherwise. The change time is always taken from licenseChangeDate.
				if (mode == LicenseType.Network) {
					ret.TermTimestamp = ParseUtil.ParseDateTimeStr(resultJson0.licenseEndAt);
				} else {
					ret.TermTimestamp = ParseUtil.ParseDateTimeStr(resultJson0.borrowEndAt);
				}
				ret.LicenseChangeTimestamp = ParseUtil.ParseDateTimeStr(resultJson0.licenseChangeDate);
			}
			catch (Exception e)
			{
				SystemLog.WriteError("[Bs WebApi] SwitchLicenseMode() : Exception " + e.ToString());
				ret.Status = ApiStatus.Failed;
			}
			return ret;
		}

		/// <summary>
		/// Standaloneへ切替可能かどうかを取得
		/// </summary>
		/// <param name="token">サインイン成功時に発行されたtoken</param>
		/// <returns></returns>
		public static bool CanStandalone(string token, string serverUrl)
		{
			// Returns isSwitchLicenseType from GET /token/type. An empty token, a failed Ping or
			// any exception gives false.
			Setup(DefaultServerUrl, ServerTimeout, ConnectionLimit);
			
			SystemLog.WriteInfo("[Bs WebApi] CanStandalone() 1:");

			bool ret = false;
			
			if (token.IsEmpty()) {
				return false;
			}
			
			if (!Ping(serverUrl)) {
				return false;
			}

			try
			{
				SystemLog.WriteInfo("[Bs WebApi] CanStandalone() 2:");
				string targetUrl = DefaultServerUrl;
				if (!serverUrl.IsEmpty()) {
					targetUrl = serverUrl;
				}
				var url = targetUrl + "/token/type";
				
				var req = (HttpWebRequest)WebRequest.Create(url);
				req.Timeout = ServerTimeout;
				req.Method = "GET";
				req.Headers.Add("licenseToken", token);
				
				SystemLog.WriteInfo("[Bs WebApi] CanStandalone() 3:");
				var res = (HttpWebResponse)req.GetResponse();
				var st = res.GetResponseStream();
				var json = new DataContractJsonSerializer(typeof(ResultL205));
				var resultjsn = (ResultL205)json.ReadObject(st);
				
				ret = resultjsn.isSwitchLicenseType;
				SystemLog.WriteInfo("[Bs WebApi] CanStandalone() 4:");
			}
			catch (Exception e)
			{
				SystemLog.WriteError("[Bs WebApi] CanStandalone() : Exception " + e.ToString());
				ret = false;
			}
			return ret;
		}
		
		/// <summary>
		/// ログイン中のライセンスの種類を取得
		/// </summary>
		/// <param name="token">サインイン成功時に発行されたtoken</param>
		/// <returns></returns>
		public static ResultLoginStatus GetLoginStatus(string token, string serverUrl)
		{
			Setup(DefaultServerUrl, ServerTimeout, ConnectionLimit);
			
			SystemLog.WriteInfo("[Bs WebApi] GetLoginStatus() 1:");

			ResultLoginStatus ret = new ResultLoginStatus();
			
			if (token.IsEmpty()) {
				ret.Status = ApiStatus.Failed;
				return ret;
			}
			
			if (!Ping(serverUrl)) {
				ret.Status = ApiStatus.Failed;
				return ret;
			}
			
			try
			{
				SystemLog.WriteInfo("[Bs WebApi] GetLoginStatus() 2:");
				string targetUrl = DefaultServerUrl;
				if (!serverUrl.IsEmpty()) {
					targetUrl = serverUrl;
				}
				var url = targetUrl + "/token";
				
				var req = (HttpWebRequest)WebRequest.Create(url);
				req.Timeout = ServerTimeout;
				req.Method = "GET";
				req.Headers.Add("licenseToken", token);
				
				SystemLog.WriteInfo("[Bs WebApi] GetLoginStatus() 3:");
				var res = (HttpWebResponse)req.GetResponse();
				var st = res.GetResponseStream();
				var json = new DataContractJsonSerializer(typeof(ResultL206));
				var resultjsn = (ResultL206)json.ReadObject(st);

				ret.Status = ApiStatus.Succeed;
				
				// Only the exact, case-sensitive string "network" means Network. Anything else,
				// including an empty or missing value, is treated as Standalone.
				if (resultjsn.loginStatus == "network") {
					SystemLog.WriteInfo("[Bs WebApi] GetLoginStatus() 4:");
					ret.LicenseMode = LicenseType.Network;
				} else {
					SystemLog.WriteInfo("[Bs WebApi] GetLoginStatus() 5:");
					ret.LicenseMode = LicenseType.Standalone;
				}
				// Both dates are parsed whatever the mode, so callers pick ExpireDate or TermDate
				// by LicenseMode.
				ret.ExpireDate = ParseUtil.ParseDateTimeStr(resultjsn.borrowEndAt);
				ret.TermDate = ParseUtil.ParseDateTimeStr(resultjsn.licenseEndAt);
			}
			catch (Exception e)
			{
				SystemLog.WriteError("[Bs WebApi] GetLoginStatus() : Exception " + e.ToString());
				ret.Status = ApiStatus.Failed;
			}
			return ret;
		}

		/// <summary>
		/// 監視対象のアプリケーションリストを取得
		/// </summary>
		/// <param name="token">サインイン成功時に発行されたtoken</param>
		/// <returns></returns>
		public static ResultGetMonitoredApplicationList GetMonitoredApplication(string token, string serverUrl)
		{
			Setup(DefaultServerUrl, ServerTimeout, ConnectionLimit);

			SystemLog.WriteInfo("[Bs WebApi] GetMonitoredApplication() 1:");
			
			ResultGetMonitoredApplicationList ret = new ResultGetMonitoredApplicationList();
			
			if (token.IsEmpty()) {
				ret.Status = ApiStatus.Failed;
				return ret;
			}
			
			if (!Ping(serverUrl)) {
				ret.Status = ApiStatus.Failed;
				return ret;
			}
			
			try
			{
				SystemLog.WriteInfo("[Bs WebApi] GetMonitoredApplication() 2:");
				string targetUrl = DefaultServerUrl;
				if (!serverUrl.IsEmpty()) {
					targetUrl = serverUrl;
				}
				var url = targetUrl + "/applications";
				
				var req = (HttpWebRequest)WebRequest.Create(url);
				req.Timeout = ServerTimeout;
				req.Method = "GET";
				// This call sends the token under "X-IxriTro-Key", not the "licenseToken" header
				// the other token calls use.
				req.Headers.Add("X-IxriTro-Key", token);

				SystemLog.WriteInfo("[Bs WebApi] GetMonitoredApplication() 3:");
				var res = (HttpWebResponse)req.GetResponse();
				var st = res.GetResponseStream();
				var json = new DataContractJsonSerializer(typeof(ResultL301));
				var resultJson = (ResultL301)json.ReadObject(st);

				// HTTP success is not enough here; the body's resultCode must be "200". Any other
				// code gives Failed with an empty MonitoredApplications list.
				if (resultJson.resultCode == ResultCode.Succeed) {
					SystemLog.WriteInfo("[Bs WebApi] GetMonitoredApplication() 4:");
					ret.Status = ApiStatus.Succeed;
					
					foreach (AppL301 app in resultJson.monitoredApplications) {
						ResultMonitoredApplication application = new ResultMonitoredApplication();
						// The server sends the ID as a number, and it is turned into a string for
						// ResultMonitoredApplication.
						application.ApplicationID = app.applicationId.ToString();
						application.ApplicationName = app.applicationName;
						application.Subscription = app.subscription;
						application.DeveloperKey = app.developerKey;
						application.ProcessName = app.processName;
						application.ExecPath = app.execPath;
						ret.MonitoredApplications.Add(application);
					}
				} else {
					SystemLog.WriteInfo("[Bs WebApi] GetMonitoredApplication() 5:");
					ret.Status = ApiStatus.Failed;
				}
			}
			catch (Exception e)
			{
				SystemLog.WriteError("[Bs WebApi] GetMonitoredApplication() : Exception " + e.ToString());
				ret.Status = ApiStatus.Failed;
			}
			return ret;
		}

		/// <summary>
		/// 監視対象のアプリケーション切替
		/// </summary>
		/// <param name="devKey">開発者キー</param>
		/// <param name="appId">アプリケーションID</param>
		/// <param name="user">ユーザー名</param>
		/// <param name="password">パスワード</param>
		/// <returns></returns>
		public static ResultSwitchApplication SwitchApplication(string devKey,
		                                                        string appId,
		                                                        string user,
		                                                        string password,
		                                                        string serverUrl)
		{
			Setup(DefaultServerUrl, ServerTimeout, ConnectionLimit);

			SystemLog.WriteInfo("[Bs WebApi] SwitchApplication() 1: " + devKey + "," + appId + "," + user);
			
			ResultSwitchApplication ret = new ResultSwitchApplication();
			
			if (devKey.IsEmpty() ||
			    appId.IsEmpty() ||
			    user.IsEmpty() ||
			    password.IsEmpty())
			{
				ret.Status = ApiStatus.Failed;
				return ret;
			}
			
			if (!Ping(serverUrl))
			{
				ret.Status = ApiStatus.Failed;
				return ret;
			}
			
			try
			{
				SystemLog.WriteInfo("[Bs WebApi] SwitchApplication() 2:");
				
				// Unlike Login, all four form fields are encoded here, devKey and appId included.
				devKey = ToPercentEncoding(devKey);
				appId = ToPercentEncoding(appId);
				user = ToPercentEncoding(user);
				password = ToPercentEncoding(password);
				
				string targetUrl = DefaultServerUrl;
				if (!serverUrl.IsEmpty()) {
					targetUrl = serverUrl;
				}
				var url = targetUrl + "/applications/monitoring";
				
				var content = "developerKey=" + devKey
					+ "&applicationId=" + appId
					+ "&accountId=" + user
					+ "&password=" + password;
				var postContent = Encoding.UTF8.GetBytes(content);
				
				var req = (HttpWebRequest)WebRequest.Create(url);
				req.Timeout = ServerTimeout;
				req.Method = "POST";
				req.ContentType = "application/x-www-form-urlencoded";
				req.ContentLength = postContent.Length;
				var st = req.GetRequestStream();
				st.Write(postContent, 0, postContent.Length);
				st.Close();

				SystemLog.WriteInfo("[Bs WebApi] SwitchApplication() 3:");
				var res = (HttpWebResponse)req.GetResponse();
				var st0 = res.GetResponseStream();
				var json0 = new DataContractJsonSerializer(typeof(ResultL303));
				var resultJson0 = (ResultL303)json0.ReadObject(st0);

				// The reply's fields are copied even when resultCode is not "200". A Failed result
				// can therefore still carry the server's values.
				if (resultJson0.resultCode == ResultCode.Succeed) {
					SystemLog.WriteInfo("[Bs WebApi] SwitchApplication() 4:");
					ret.Status = ApiStatus.Succeed;
				} else {
					SystemLog.WriteInfo("[Bs WebApi] SwitchApplication() 5:");
					ret.Status = ApiStatus.Failed;
				}
				ret.DeveloperKey = resultJson0.developerKey;
				ret.ApplicationID = resultJson0.applicationId;
				ret.ApplicationName = resultJson0.applicationName;
				ret.Subscription = resultJson0.subscription;
			}
			catch (Exception e)
			{
				SystemLog.WriteError("[Bs WebApi] SwitchApplication() : Exception " + e.ToString());
				ret.Status = ApiStatus.Failed;
			}
			return ret;
		}

		/// <summary>
		/// Spaces are removed, not encoded, before HttpUtility.UrlEncode runs. So "my pass" is sent
		/// as "mypass", and '@' becomes "%40".
		/// </summary>
		private static string ToPercentEncoding(string src)
		{
			src = src.Replace(" ", "");
			return System.Web.HttpUtility.UrlEncode(src);
		}
	}

	/// <summary>
	/// The API result code
	/// </summary>
	class ResultCode
	{
		/// <summary>
		/// These are strings because the JSON resultCode fields are read as strings and compared
		/// with ==.
		/// </summary>
		public const string Succeed = "200";
		public const string Failed = "400";
		public const string AccountNotFound = "410";
		public const string LicenseNotFound = "420";
		public const string TokenNotFound = "430";
		public const string NotNetworkLicense = "450";
		public const string ServerError = "500";
	}

	#region WebApi 認証のJson
	/// <summary>
	/// DataContractJsonSerializer creates objects without running constructors or field
	/// initializers. A key missing from the reply leaves its field at null or false, not "". Member
	/// names must match the JSON keys exactly.
	/// </summary>
	[DataContract]
	class ResultL201
	{
		[DataMember]public bool isTrial = false;
		/// <summary>
		/// 新規に発行したトークンの情報
		/// </summary>
		[DataMember]public string licenseToken = "";
		/// <summary>
		/// アプリケーションの名前
		/// </summary>
		[DataMember]public string applicationName = "";
	}
	
	[DataContract]
	class ResultL203
	{
		[DataMember]public string resultCode = "";
	}
	
	/// <summary>
	/// Read by SwitchLicenseMode; the dates stay strings until ParseUtil.ParseDateTimeStr converts
	/// them.
	/// </summary>
	[DataContract]
	class ResultL204
	{
		/// <summary>
		/// 期限(ライセンスの場合：有効期限)
		/// </summary>
		[DataMember]public string licenseEndAt = "";
		/// <summary>
		/// 期限(スタンドアロンの場合：使用期限)
		/// </summary>
		[DataMember]public string borrowEndAt = "";
		/// <summary>
		/// ライセンスの切替(更新)日時
		/// </summary>
		[DataMember]public string licenseChangeDate = "";
	}
	
	/// <summary>
	/// Read by CanStandalone, whose return value is this flag.
	/// </summary>
	[DataContract]
	class ResultL205
	{
		/// <summary>
		/// Standaloneへ切替可能かどうか(true:切替可/ false：切替不可)
		/// </summary>
		[DataMember]public bool isSwitchLicenseType = false;
	}
	
	/// <summary>
	/// Read by GetLoginStatus; loginStatus decides the mode, and both end dates are parsed.
	/// </summary>
	[DataContract]
	class ResultL206
	{
		/// <summary>
		/// 認証方法(network/standalone)
		/// </summary>
		[DataMember]public string loginStatus = "";
		/// <summary>
		/// 期限(ライセンスの場合：有効期限)
		/// </summary>
		[DataMember]public string licenseEndAt = "";
		/// <summary>
		/// 期限(スタンドアロンの場合：使用期限)
		/// </summary>
		[DataMember]public string borrowEndAt = "";
	}
	
	/// <summary>
	/// Read by GetMonitoredApplication, which copies each AppL301 into a ResultMonitoredApplication
	/// only when resultCode is "200".
	/// </summary>
	[DataContract]
	class ResultL301
	{
		/// <summary>
		/// Api結果コード(200:成功,400:失敗)
		/// </summary>
		[DataMember]public string resultCode = "";
		/// <summary>
		/// 監視対象アプリケーション
		/// </summary>
		[DataMember]public System.Collections.Generic.List<AppL301> monitoredApplications = new System.Collections.Generic.List<AppL301>();
	}
	
	/// <summary>
	/// applicationId is a JSON number here, unlike the string applicationId in ResultL303.
	/// </summary>
	[DataContract]
	class AppL301
	{
		/// <summary> アプリケーションID </summary>
		[DataMember]public int applicationId = 0;
		/// <summary> アプリケーションの名前 </summary>
		[DataMember]public string applicationName = "";
		/// <summary> アプリケーションの有効期限 </summary>
		[DataMember]public string subscription = "";
		/// <summary> アプリケーションの対象開発者キー </summary>
		[DataMember]public string developerKey = "";
		/// <summary> アプリケーションの対象プロセス名 </summary>
		[DataMember]public string processName = "";
		/// <summary> アプリケーションの実行ファイルパス情報 </summary>
		[DataMember]public string execPath = "";
	}
	
	/// <summary>
	/// Read by SwitchApplication. Its four data fields are copied into ResultSwitchApplication
	/// whatever resultCode is.
	/// </summary>
	[DataContract]
	class ResultL303
	{
		/// <summary>
		/// Api結果コード(200:成功,400:失敗)
		/// </summary>
		[DataMember]public string resultCode = "";
		/// <summary>
		/// アプリケーションの対象開発者キー
		/// </summary>
		[DataMember]public string developerKey = "";
		/// <summary>
		/// アプリケーションID
		/// </summary>
		[DataMember]public string applicationId = "";
		/// <summary>
		/// アプリケーションの名前
		/// </summary>
		[DataMember]public string applicationName = "";
		/// <summary>
		/// アプリケーションの有効期限
		/// </summary>
		[DataMember]public string subscription = "";
	}
	#endregion
}
