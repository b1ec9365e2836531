/*
 * Keeps license session state as XML that is encrypted with FileUtil and stored in files.
 * SessionSeed carries the login inputs, Session carries the full license state, and SessionList
 * groups Session elements under one root so they travel as a single XML string. Reading goes file,
 * then decrypt, ParseXmlString, ParseXmlDom, and a field copy into the current object. Writing
 * runs the reverse path: CreateXmlDom, CreateXmlString, encrypt, file. Overwrite writes only to
 * the path stored in Filename, so it does nothing until Save or Session.Open has set that path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;

namespace NorneTia
{
	/// <summary>
	/// セッションのシード情報
	/// </summary>
	public class SessionSeed
	{
		/// <summary>
		/// セッションのシード情報 XML タグ要素
		/// </summary>
		const string Tag_Root			  = "セッション";
		/// <summary>
		/// Element names used by both CreateXmlDom and ParseXmlDom, so renaming one breaks reading
		/// of files already written. The root name is the same as Session's root.
		/// </summary>
		const string Tag_DevKey			  = "開発キー";
		const string Tag_AppId			  = "アプリケーションID";
		const string Tag_User			  = "ユーザー";
		const string Tag_Password		  = "パスワード";
		const string Tag_Uuid			  = "Uuid";
		const string Tag_DeviceInfo		  = "端末識別情報";
		const string Tag_StandaloneType	  = "スタンドアロンタイプ";
		const string Tag_ExpireDate		  = "貸出期限";
		const string Tag_WinUser		  = "WindowsUser";

		/// <summary>
		/// 開発キー
		/// </summary>
		public string DevKey { get; set; } = string.Empty;
		
		/// <summary>
		/// アプリケーションID
		/// </summary>
		public string AppId { get; set; } = string.Empty;

		/// <summary>
		/// ユーザー
		/// </summary>
		public string User { get; set; } = string.Empty;

		/// <summary>
		/// パスワード
		/// </summary>
		public string Password { get; set; } = string.Empty;

		/// <summary>
		/// UUID
		/// </summary>
		public string Uuid { get; set; } = string.Empty;
		
		/// <summary>
		/// 端末識別情報
		/// </summary>
		public string DeviceInfo { get; set; } = string.Empty;

		/// <summary>
		/// ファイル名
		/// </summary>
		public string Filename { get; set; } = string.Empty;
		
		/// <summary>
		/// スタンドアロンタイプ
		/// </summary>
		public string StandaloneType { get; set; } = string.Empty;
		
		/// <summary>
		/// 貸出期限
		/// </summary>
		public DateTime ExpireDate { get; set; }

		/// <summary>
		/// WindowsUser
		/// </summary>
		public string WinUser { get; set; } = string.Empty;

		/// <summary>
		/// セッションのシード情報のファイルから読み込む
		/// </summary>
		public bool Open(string sessionSeedFile)
		{
			// Returns false instead of throwing. A missing file, a read error or content that
			// doesn't parse is logged and gives false.
			bool success = false;
			
			try
			{
				// Creates the application directories before the file is touched.
				Util.CreateAppDirectory();

				string seedStr = "";
				// FileShare.ReadWrite lets the read succeed while another handle has the file open
				// for writing.
				using (FileStream file = new FileStream(sessionSeedFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				using (StreamReader reader = new StreamReader(file))
				{
					seedStr = reader.ReadToEnd();
				}
				
				// OpenSeedStr throws on unparsable content; the catch below turns that into a
				// false result.
				success = OpenSeedStr(seedStr);	
			}
			catch (Exception ex)
			{
				SystemLog.Write("Failed:Session.Open=" + ex.Message);
			}
			return success;
		}

		/// <summary>
		/// セッションのシード情報の文字列から読み込む
		/// </summary>
		public bool OpenSeedStr(string seedStr)
		{			
			// Expects the form GetSeedStr produces, encrypted XML. ParseXmlString returns null for
			// empty text, malformed XML or a missing root element.
			SessionSeed seed = ParseXmlString(CommonUtil.FileUtil.Decryption(seedStr));
			if (seed == null)
			{
				// Unlike Open, this method reports bad content by throwing, so direct callers must
				// catch.
				throw new Exception("Session Xml Error");
			}
			// Copies every parsed field into this instance. Filename is not set here, so a seed
			// loaded this way can't be rewritten by Overwrite.
			DevKey			= seed.DevKey;
			AppId			= seed.AppId;
			User			= seed.User;
			Password		= seed.Password;
			Uuid			= seed.Uuid;
			DeviceInfo		= seed.DeviceInfo;
			StandaloneType	= seed.StandaloneType;
			ExpireDate		= seed.ExpireDate;
			WinUser			= seed.WinUser;
			
			return true;
		}

		/// <summary>
		/// セッションのシード情報をファイルに保存する
		/// </summary>
		public bool Save(string sessionSeedFile)
		{
			// An empty path counts as success with nothing written. If the file already exists,
			// writing is passed to Overwrite, which targets the Filename property rather than the
			// argument.
			bool success = false;
			
			try
			{
				if (CommonUtil.StringExtensions.IsEmpty(sessionSeedFile))
				{
					return true;
				}
				if (CommonUtil.FileUtil.ExistsFile(sessionSeedFile))
				{
					return Overwrite();
				}
				Util.CreateAppDirectory();

				string seedStr = GetSeedStr();
				
				// write
				using (StreamWriter writer = new StreamWriter(sessionSeedFile))
				{
					writer.Write(seedStr);
				}

				// Recorded only after the write has finished without an exception, so later
				// Overwrite calls target this file.
				Filename = sessionSeedFile;

				success = true;
			}
			catch (Exception ex)
			{
				SystemLog.Write("Failed:Session.Save=" + ex.Message);
			}

			return success;
		}
		
		/// <summary>
		/// セッションのシード情報の文字列を得る
		/// </summary>
		public string GetSeedStr()
		{
			// Plain XML from CreateXmlString is encrypted; if building the XML failed, an empty
			// string is encrypted.
			return CommonUtil.FileUtil.Encryption(CreateXmlString());
		}

		/// <summary>
		/// セッションのシード情報を古いファイルに保存して、上書きする
		/// </summary>
		public bool Overwrite()
		{
			bool success = false;
			
			try
			{
				// Both an unset Filename and a file that no longer exists return true without
				// writing, so the result doesn't show whether anything was stored.
				if (CommonUtil.StringExtensions.IsEmpty(Filename))
				{
					return true;
				}
				if (!CommonUtil.FileUtil.ExistsFile(Filename))
				{
					return true;
				}
				Util.CreateAppDirectory();

				// Same encrypted content as GetSeedStr produces.
				string str = CreateXmlString();
				str = CommonUtil.FileUtil.Encryption(str);

				using (StreamWriter writer = new StreamWriter(Filename))
				{
					writer.Write(str);
				}

				success = true;
			}
			catch (Exception ex)
			{
				SystemLog.Write("Failed:Session.Overwrite=" + ex.Message);
			}

			return success;
		}

		/// <summary>
		/// セッションのシード情報のXML文字列をパースする
		/// </summary>
		public static SessionSeed ParseXmlString(string xmlString)
		{
			// Returns null for empty input, malformed XML, or a document whose root element isn't
			// Tag_Root. Parse errors are logged, not thrown.
			if (CommonUtil.StringExtensions.IsEmpty(xmlString))
			{
				return null;
			}
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(xmlString);
				// On the document node this name only matches the top-level element, so a seed
				// nested deeper is not found.
				XmlNode node = doc.SelectSingleNode(Tag_Root);
				if (node != null)
				{
					return ParseXmlDom(node);
				}
				else
				{
					return null;
				}
			}
			catch (Exception ex)
			{
				SystemLog.Write("Failed:Session.OpenXml=" + ex.Message);
				return null;
			}
		}

		/// <summary>
		/// セッションのシード情報のXMLノードから読み込む
		/// </summary>
		public static SessionSeed ParseXmlDom(XmlNode node)
		{
			// Each missing child element becomes an empty string. A missing or unparsable expiry
			// date becomes the minimum date from StrToDateTime.
			return new SessionSeed()
			{
				DevKey			= node.SelectSingleNode(Tag_DevKey			)?.InnerText??string.Empty,
				AppId			= node.SelectSingleNode(Tag_AppId			)?.InnerText??string.Empty,
				User			= node.SelectSingleNode(Tag_User			)?.InnerText??string.Empty,
				Password		= node.SelectSingleNode(Tag_Password		)?.InnerText??string.Empty,
				Uuid			= node.SelectSingleNode(Tag_Uuid			)?.InnerText??string.Empty,
				DeviceInfo		= node.SelectSingleNode(Tag_DeviceInfo		)?.InnerText??string.Empty,
				StandaloneType	= node.SelectSingleNode(Tag_StandaloneType	)?.InnerText??string.Empty,
				ExpireDate		= CommonUtil.ParseUtil.StrToDateTime(node.SelectSingleNode(Tag_ExpireDate)?.InnerText??string.Empty),
				WinUser			= node.SelectSingleNode(Tag_WinUser			)?.InnerText??string.Empty
			};
		}
		
		/// <summary>
		/// セッションのシード情報からXML文字列を作る
		/// </summary>
		public string CreateXmlString()
		{
			// Returns an empty string when building or serializing the element throws; the error
			// is logged.
			string str = "";
			
			try
			{
				str = CreateXmlDom().ToString(); // write
			}
			catch (Exception ex)
			{
				SystemLog.Write("Failed:Session.CreateXmlString=" + ex.Message);
			}
			
			return str;
		}

		/// <summary>
		/// セッションのシード情報からXMLノードを作る
		/// </summary>
		public System.Xml.Linq.XElement CreateXmlDom()
		{
			// XElement writes ExpireDate in the XmlConvert round-trip format, which StrToDateTime
			// reads back with DateTime.Parse.
			return new System.Xml.Linq.XElement(Tag_Root
				, new System.Xml.Linq.XElement(Tag_DevKey			, DevKey					)
				, new System.Xml.Linq.XElement(Tag_AppId			, AppId						)
				, new System.Xml.Linq.XElement(Tag_User				, User						)
				, new System.Xml.Linq.XElement(Tag_Password			, Password					)
				, new System.Xml.Linq.XElement(Tag_Uuid				, Uuid						)
				, new System.Xml.Linq.XElement(Tag_DeviceInfo		, DeviceInfo				)
				, new System.Xml.Linq.XElement(Tag_StandaloneType	, StandaloneType			)
				, new System.Xml.Linq.XElement(Tag_ExpireDate		, ExpireDate				)
				, new System.Xml.Linq.XElement(Tag_WinUser			, WinUser					)
			);
		}
	}

	/// <summary>
	/// セッション
	/// </summary>
	public class Session
	{
		/// セッション XML タグ要素
		const string Tag_Root				 = "セッション";
		/// <summary>
		/// Child element names shared by CreateXmlDom and ParseXmlDom. The proc-name and
		/// end-of-process tags may appear many times, and the others once each.
		/// </summary>
		const string Tag_LicenseType		 = "モード";
		const string Tag_Token				 = "トークン";
		const string Tag_DevKey				 = "開発キー";
		const string Tag_AppId				 = "アプリケーションID";
		const string Tag_AppName			 = "アプリケーション名";
		const string Tag_User				 = "ユーザー";
		const string Tag_Password			 = "パスワード";
		const string Tag_CompanyId			 = "会社ID";
		const string Tag_CanStandalone		 = "スタンドアロン";
		const string Tag_IsLicenseValid		 = "認証ステータス";
		const string Tag_ApplyDate			 = "ライセンス開始日";
		const string Tag_TermDate			 = "ライセンス有効期限";
		const string Tag_ExpireDate			 = "貸出期限";
		const string Tag_UpdateDate			 = "更新日時";
		const string Tag_Trial				 = "試用";
		const string Tag_TrialLimit			 = "試用期限";
		const string Tag_AloSDKLogoutCalled	 = "SDKログアウト呼出済フラグ";
		const string Tag_DeviceInfo			 = "端末識別情報";
		const string Tag_AuthFileType		 = "認証ファイルタイプ";
		const string Tag_IsNetwork			 = "ネットワークライセンスフラグ";
		const string Tag_WinUser			 = "WindowsUser";
		const string Tag_DeleteReservation	 = "削除予約フラグ";
		const string Tag_ProcName			 = "プロセス名";
		const string Tag_TheEndOfProc		 = "プロセス終了時フラグ";
		const string Tag_ServerUrl			 = "B-riteサーバーURL";
		const string Tag_Ping				 = "B-riteサーバー通信状況";

		/// <summary>
		/// 登録解除フラグ
		/// </summary>
		public bool Removed { get; set; } = false;

		/// <summary>
		/// ライセンスのタイプ
		/// </summary>
		public LicenseType LicenseType { get; set; }

		/// <summary>
		/// トークン
		/// </summary>
		public string Token { get; set; } = string.Empty;

		/// <summary>
		/// 開発キー
		/// </summary>
		public string DevKey { get; set; } = string.Empty;
		
		/// <summary>
		/// アプリケーションID
		/// </summary>
		public string AppId { get; set; } = string.Empty;

		/// <summary>
		/// アプリケーション名
		/// </summary>
		public string AppName { get; set; } = string.Empty;

		/// <summary>
		/// ユーザー
		/// </summary>
		public string User { get; set; } = string.Empty;

		/// <summary>
		/// パスワード
		/// </summary>
		public string Password { get; set; } = string.Empty;

		/// <summary>
		/// 会社ID
		/// </summary>
		public int CompanyId { get; set; } = 0;

		/// <summary>
		/// ファイル名
		/// </summary>
		public string Filename { get; set; } = string.Empty;

		/// <summary>
		/// スタンドアロン許可
		/// </summary>
		public bool CanStandalone { get; set; } = false;

		/// <summary>
		/// セッションが有効かどうかのフラグ
		/// </summary>
		public bool IsLicenseValid { get; set; } = false;

		/// <summary>
		/// ライセンス有効開始日
		/// </summary>
		public DateTime ApplyDate { get; set; }
		
		/// <summary>
		/// ライセンス有効期限
		/// </summary>
		public DateTime TermDate { get; set; }

		/// <summary>
		/// 貸出期限
		/// </summary>
		public DateTime ExpireDate { get; set; }

		/// <summary>
		/// 更新日時
		/// </summary>
		public DateTime UpdateDate { get; set; }

		/// <summary>
		/// 試用
		/// </summary>
		public bool Trial { get; set; } = false;

		/// <summary>
		/// 試用期限
		/// </summary>
		public DateTime TrialLimit { get; set; }

		/// <summary>
		/// 端末識別情報
		/// </summary>
		public string DeviceInfo { get; set; } = string.Empty;

		/// <summary>
		/// AloSDKでログアウトを呼んだかどうか
		/// </summary>
		public bool AloSDKLogoutCalled { get; set; } = false;

		/// <summary>
		/// 認証ファイルのタイプ
		/// </summary>
		public int AuthFileType { get; set; }

		/// <summary>
		/// ネットワークライセンスかどうか
		/// </summary>
		public bool IsNetwork { get; set; } = true;
		
		/// <summary>
		/// WindowsUser
		/// </summary>
		public string WinUser { get; set; } = string.Empty;

		/// <summary>
		/// 削除予約フラグ
		/// </summary>
		public bool DeleteReservation { get; set; } = false;

		/// <summary>
		/// プロセス名
		/// </summary>
		public List<string> ProcNameList { get; set; } = new List<string>();
		/// <summary>
		/// プロセス終了時
		/// </summary>
		public List<bool> TheEndOfProcList { get; set; } = new List<bool>();

		/// <summary>
		/// B-riteサーバーURL
		/// </summary>
		public string ServerUrl { get; set; } = string.Empty;

		/// <summary>
		/// B-riteサーバーと通信できない場合はfalse
		/// </summary>
		public bool Ping { get; set; } = true;

		/// <summary>
		/// セッション情報をファイルから読み込む
		/// </summary>
		public bool Open(string sessionFile)
		{
			// Loads, decrypts and parses the file, then copies it into this instance. Every
			// failure is logged and returns false.
			bool success = false;
			
			try
			{
				Util.CreateAppDirectory();

				string sessionStr = "";
				// Shared read access, so the file can be read while another handle holds it open
				// for writing.
				using (FileStream file = new FileStream(sessionFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				using (StreamReader reader = new StreamReader(file))
				{
					sessionStr = reader.ReadToEnd();
				}
				
				// The file path is passed along so that OpenSessionStr can store it in Filename,
				// which enables Overwrite later.
				success = OpenSessionStr(sessionFile, sessionStr);	
			}
			catch (Exception ex)
			{
				SystemLog.Write("Failed:Session.Open=" + ex.Message);
			}
			return success;
		}

		/// <summary>
		/// sessionStrからセッションを開く
		/// </summary>
		/// <param name="sessionFile"></param>
		/// <param name="sessionStr"></param>
		/// <returns></returns>
		public bool OpenSessionStr(string sessionFile, string sessionStr)
		{
			// Throws when the decrypted text can't be parsed into a Session; Open catches this,
			// and direct callers must.
			Session ss = ParseXmlString(CommonUtil.FileUtil.Decryption(sessionStr));
			
			if (ss == null)
			{
				throw new Exception("Session Xml Error");
			}
			LicenseType				= ss.LicenseType;
			Token					= ss.Token;
			DevKey					= ss.DevKey;
			AppId					= ss.AppId;
			AppName					= ss.AppName;
			User					= ss.User;
			Password				= ss.Password;
			CompanyId				= ss.CompanyId;
			CanStandalone			= ss.CanStandalone;
			IsLicenseValid			= ss.IsLicenseValid;
			ApplyDate				= ss.ApplyDate;
			TermDate				= ss.TermDate;
			ExpireDate				= ss.ExpireDate;
			UpdateDate				= ss.UpdateDate;
			Trial					= ss.Trial;
			TrialLimit				= ss.TrialLimit;
			// Filename comes from the argument, not from the XML, because the path is not
			// serialized.
			Filename				= sessionFile;
			AloSDKLogoutCalled		= ss.AloSDKLogoutCalled;
			DeviceInfo				= ss.DeviceInfo;
			AuthFileType			= ss.AuthFileType;
			IsNetwork				= ss.IsNetwork;
			WinUser					= ss.WinUser;
			DeleteReservation		= ss.DeleteReservation;
			// Both lists are taken over by reference from the parsed object rather than merged
			// with the current entries.
			ProcNameList			= ss.ProcNameList;
			TheEndOfProcList		= ss.TheEndOfProcList;
			ServerUrl				= ss.ServerUrl;
			Ping					= ss.Ping;

			// Logs the copied and parsed expiry dates, which are the same value at this point, and
			// the license-valid flag.
			SystemLog.WriteInfo(string.Format("[Session] Open <ExpireDate>: {0}, {1}", ExpireDate, ss.ExpireDate));
			SystemLog.WriteInfo(string.Format("[Session] Open : OpenSessionStr={0}", IsLicenseValid));

			return true;
		}

		/// <summary>
		/// セッション情報をファイルに保存する
		/// </summary>
		public bool Save(string sessionFile)
		{
			// Writes only a new file. An empty path, or a file that already exists, returns true
			// without writing and without setting Filename; existing files are rewritten through
			// Overwrite instead.
			bool success = false;
			
			try
			{
				if (CommonUtil.StringExtensions.IsEmpty(sessionFile))
				{
					return true;
				}
				if (CommonUtil.FileUtil.ExistsFile(sessionFile))
				{
					return true;
				}
				Util.CreateAppDirectory();

				// Serializing also stamps UpdateDate with the current time through CreateXmlDom.
				string seedStr = SessionStr();
				
				// write
				using (StreamWriter writer = new StreamWriter(sessionFile))
				{
					writer.Write(seedStr);
				}

				// Set only after a successful write, so Overwrite later targets this file.
				Filename = sessionFile;

				success = true;
			}
			catch (Exception ex)
			{
				SystemLog.Write("Failed:Session.Save=" + ex.Message);
			}

			return success;
		}

		/// <summary>
		/// セッション情報の文字列を得る
		/// </summary>
		public string SessionStr()
		{
			// Encrypts the XML from CreateXmlString; if that failed, an empty string is encrypted.
			return CommonUtil.FileUtil.Encryption(CreateXmlString());
		}

		/// <summary>
		/// セッション情報を古いファイルに保存して、上書きする
		/// </summary>
		public bool Overwrite()
		{
			bool success = false;

			try
			{
				// Returns true without writing when Filename is unset or the file is gone, so the
				// result alone doesn't prove the file was updated.
				if (CommonUtil.StringExtensions.IsEmpty(Filename))
				{
					return true;
				}
				if (!CommonUtil.FileUtil.ExistsFile(Filename))
				{
					return true;
				}
				Util.CreateAppDirectory();

				// Builds the XML fresh, which also refreshes UpdateDate.
				string str = CreateXmlString();
				str = CommonUtil.FileUtil.Encryption(str);

				using (StreamWriter writer = new StreamWriter(Filename))
				{
					writer.Write(str);
				}

				success = true;
			}
			catch (Exception ex)
			{
				SystemLog.Write("Failed:Session.Overwrite=" + ex.Message);
			}

			return success;
		}

		/// <summary>
		/// セッション情報のXML文字列をパースする
		/// </summary>
		public static Session ParseXmlString(string xmlString)
		{
			// Returns null for empty input, malformed XML, or a root element that isn't Tag_Root.
			// Errors are logged rather than thrown.
			if (CommonUtil.StringExtensions.IsEmpty(xmlString))
			{
				return null;
			}
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(xmlString);
				
				// Matches only when the document's top-level element is Tag_Root.
				XmlNode node = doc.SelectSingleNode(Tag_Root);
				
				if (node != null)
				{
					return ParseXmlDom(node);
				}
				else
				{
					return null;
				}
			}
			catch (Exception ex)
			{
				SystemLog.Write("Failed:Session.OpenXml=" + ex.Message);
				return null;
			}
		}

		/// <summary>
		/// セッション情報のXMLノードから読み込む
		/// </summary>
		public static Session ParseXmlDom(XmlNode node)
		{
			// Builds a Session from one element's direct children. Missing elements fall back to
			// empty strings, 0, false or the minimum date, depending on the converter used below.
			Session s = new Session();

			// Reads back the enum name that CreateXmlDom wrote; any other text becomes
			// LicenseType.None.
			s.LicenseType				= StrToLicenseType(node.SelectSingleNode(Tag_LicenseType			)?.InnerText??string.Empty);
			s.Token						= node.SelectSingleNode(Tag_Token						)?.InnerText??string.Empty;
			s.DevKey					= node.SelectSingleNode(Tag_DevKey						)?.InnerText??string.Empty;
			s.AppId						= node.SelectSingleNode(Tag_AppId						)?.InnerText??string.Empty;
			s.AppName					= node.SelectSingleNode(Tag_AppName						)?.InnerText??string.Empty;
			s.User						= node.SelectSingleNode(Tag_User							)?.InnerText??string.Empty;
			s.Password					= node.SelectSingleNode(Tag_Password						)?.InnerText??string.Empty;
			// A missing or non-numeric company ID becomes 0 through StrToInt.
			s.CompanyId					= CommonUtil.ParseUtil.StrToInt(node.SelectSingleNode(Tag_CompanyId				)?.InnerText??string.Empty);
			s.CanStandalone				= CommonUtil.ParseUtil.StrToBool(node.SelectSingleNode(Tag_CanStandalone			)?.InnerText??string.Empty);
			s.IsLicenseValid			= CommonUtil.ParseUtil.StrToBool(node.SelectSingleNode(Tag_IsLicenseValid)?.InnerText??string.Empty);
			// A missing or unparsable date becomes the minimum date rather than failing the parse.
			s.ApplyDate					= CommonUtil.ParseUtil.StrToDateTime(node.SelectSingleNode(Tag_ApplyDate)?.InnerText??string.Empty);
			s.TermDate					= CommonUtil.ParseUtil.StrToDateTime(node.SelectSingleNode(Tag_TermDate)?.InnerText??string.Empty);
			s.ExpireDate				= CommonUtil.ParseUtil.StrToDateTime(node.SelectSingleNode(Tag_ExpireDate)?.InnerText??string.Empty);
			s.UpdateDate				= CommonUtil.ParseUtil.StrToDateTime(node.SelectSingleNode(Tag_UpdateDate)?.InnerText??string.Empty);
			s.Trial						= CommonUtil.ParseUtil.StrToBool(node.SelectSingleNode(Tag_Trial					)?.InnerText??string.Empty);
			s.TrialLimit				= CommonUtil.ParseUtil.StrToDateTime(node.SelectSingleNode(Tag_TrialLimit)?.InnerText??string.Empty);
			s.AloSDKLogoutCalled		= CommonUtil.ParseUtil.StrToBool(node.SelectSingleNode(Tag_AloSDKLogoutCalled	)?.InnerText??string.Empty);
			s.DeviceInfo				= node.SelectSingleNode(Tag_DeviceInfo					)?.InnerText??string.Empty;
			s.AuthFileType				= CommonUtil.ParseUtil.StrToInt(node.SelectSingleNode(Tag_AuthFileType				)?.InnerText??string.Empty);
			// A missing element feeds the text of true into StrToBool, matching the property
			// default; most other flags get an empty string instead.
			s.IsNetwork					= CommonUtil.ParseUtil.StrToBool(node.SelectSingleNode(Tag_IsNetwork				)?.InnerText??true.ToString());
			s.WinUser					= node.SelectSingleNode(Tag_WinUser						)?.InnerText??string.Empty;
			// A missing element feeds the text of false, matching the property default.
			s.DeleteReservation			= CommonUtil.ParseUtil.StrToBool(node.SelectSingleNode(Tag_DeleteReservation		)?.InnerText??false.ToString());
			// SelectNodes returns every direct child with these names in document order. The two
			// lists are paired by position in the loop below.
			XmlNodeList ProcNames		= node.SelectNodes(Tag_ProcName);
			XmlNodeList TheEndOfProcs	= node.SelectNodes(Tag_TheEndOfProc);
			s.ServerUrl					= node.SelectSingleNode(Tag_ServerUrl)?.InnerText??string.Empty;
			// A missing Ping element falls back to the text of true, like IsNetwork.
			s.Ping						= CommonUtil.ParseUtil.StrToBool(node.SelectSingleNode(Tag_Ping)?.InnerText??true.ToString());

			// Adds each non-empty proc name once. Its flag is taken from the end-of-process
			// element at the same index, and text that bool.TryParse rejects becomes true. Given
			// the names A, A, B, B is kept together with the third flag.
			for (int i = 0; i < ProcNames.Count; i++)
			{
				if (ProcNames[i].InnerText.Length > 0
					&& !s.ProcNameList.Contains(ProcNames[i].InnerText))
				{
						s.ProcNameList.Add(ProcNames[i].InnerText);
					bool tmpBool;
					if (!bool.TryParse(TheEndOfProcs[i].InnerText, out tmpBool))
					{
						tmpBool = true;
					}
					s.TheEndOfProcList.Add(tmpBool);
				}
			}

			// Diagnostic logging of the parsed license flag and of the raw and parsed expiry date.
			SystemLog.WriteInfo(string.Format("[Session] ParseXmlDom 1: ss.IsLicenseValid={0}", s.IsLicenseValid));
			SystemLog.WriteInfo(string.Format("[Session] ParseXmlDom 2: {0} {1} {2}", Tag_ExpireDate, node.SelectSingleNode(Tag_ExpireDate)?.InnerText, s.ExpireDate));

			return s;
		}

		/// <summary>
		/// セッション文字列を作る
		/// </summary>
		public string CreateXmlString()
		{
			// Returns an empty string when building or serializing fails; the exception is logged.
			string str = "";
			
			try
			{
				str = CreateXmlDom().ToString();
			}
			catch (Exception ex)
			{
				SystemLog.Write("Failed:Session.CreateXmlString=" + ex.Message);
			}
			return str;
		}

		/// <summary>
		/// セッション情報からXMLノードを作る
		/// </summary>
		public System.Xml.Linq.XElement CreateXmlDom()
		{
			// Side effect: every serialization stamps UpdateDate with the local time, including
			// Save, Overwrite, SessionStr and SessionList.ToString.
			UpdateDate = DateTime.Now;

			//プロセス名、プロセス終了フラグ以外
			return new System.Xml.Linq.XElement(Tag_Root
				, new System.Xml.Linq.XElement(Tag_LicenseType			, LicenseType				)
				, new System.Xml.Linq.XElement(Tag_Token				, Token						)
				, new System.Xml.Linq.XElement(Tag_DevKey				, DevKey					)
				, new System.Xml.Linq.XElement(Tag_AppId				, AppId						)
				, new System.Xml.Linq.XElement(Tag_AppName				, AppName					)
				, new System.Xml.Linq.XElement(Tag_User					, User						)
				, new System.Xml.Linq.XElement(Tag_Password				, Password					)
				, new System.Xml.Linq.XElement(Tag_CompanyId			, CompanyId					)
				, new System.Xml.Linq.XElement(Tag_CanStandalone		, CanStandalone				)
				, new System.Xml.Linq.XElement(Tag_IsLicenseValid		, IsLicenseValid			)
				, new System.Xml.Linq.XElement(Tag_ApplyDate			, ApplyDate					)
				, new System.Xml.Linq.XElement(Tag_TermDate				, TermDate					)
				, new System.Xml.Linq.XElement(Tag_ExpireDate			, ExpireDate				)
				, new System.Xml.Linq.XElement(Tag_UpdateDate			, UpdateDate				)
				, new System.Xml.Linq.XElement(Tag_Trial				, Trial						)
				, new System.Xml.Linq.XElement(Tag_TrialLimit			, TrialLimit				)
				, new System.Xml.Linq.XElement(Tag_AloSDKLogoutCalled	, AloSDKLogoutCalled		)
				, new System.Xml.Linq.XElement(Tag_DeviceInfo			, DeviceInfo				)
				, new System.Xml.Linq.XElement(Tag_AuthFileType			, AuthFileType				)
				, new System.Xml.Linq.XElement(Tag_IsNetwork			, IsNetwork					)
				, new System.Xml.Linq.XElement(Tag_WinUser				, WinUser					)
				, new System.Xml.Linq.XElement(Tag_DeleteReservation	, DeleteReservation			)
				
				// プロセス名、プロセス終了フラグ
				, from x in Enumerable.Range(0, ProcNameList.Count)
					  select new System.Xml.Linq.XElement(Tag_ProcName			, ProcNameList[x]	)
				, from x in Enumerable.Range(0, TheEndOfProcList.Count)
					  select new System.Xml.Linq.XElement(Tag_TheEndOfProc		, TheEndOfProcList[x])
				
				, new System.Xml.Linq.XElement(Tag_ServerUrl			, ServerUrl					)
				, new System.Xml.Linq.XElement(Tag_Ping					, Ping						)
			);
		}

		/// <summary>
		/// Exact, case-sensitive match on the names that enum ToString writes in CreateXmlDom; any
		/// other text, including empty, gives None.
		/// </summary>
		internal static LicenseType StrToLicenseType(string str)
		{
			if
			(str == "Network")	 return LicenseType.Network;
			else if
			(str == "Standalone") return LicenseType.Standalone;
			else if
			(str == "Permanent")  return LicenseType.Permanent;
			else
			return LicenseType.None;
		}

		/// <summary>
		/// same devkey & appId
		/// </summary>
		public bool Same(Session other)
		{
			// Identity is DevKey, AppId and WinUser; the token, license type and dates play no
			// part.
			return Same(other.DevKey, other.AppId, other.WinUser);
		}

		/// <summary>
		/// same devkey & appId
		/// </summary>
		public bool Same(string devKey, string appId, string winUser)
		{
			// All three fields must match under CompareNoCase.
			return CommonUtil.StringExtensions.CompareNoCase(DevKey, devKey)
				&& CommonUtil.StringExtensions.CompareNoCase(AppId, appId)
				&& CommonUtil.StringExtensions.CompareNoCase(WinUser, winUser)
				;
		}

		/// <summary>
		/// 表示可能か判定
		/// </summary>
		public bool CanListup(string winUser)
		{
			// Visibility depends only on the Windows user, compared with CompareNoCase.
			return CommonUtil.StringExtensions.CompareNoCase(WinUser, winUser);
		}

        public bool isNetworkLicense()
        {
			// Depends only on LicenseType; IsNetwork is not checked here.
			return (this.LicenseType == LicenseType.Network);
		}

		public bool isBorrowLicense()
		{
			// Standalone license type with IsNetwork true is treated as borrowed.
			return (this.LicenseType == LicenseType.Standalone && this.IsNetwork == true);
		}

		public bool isStandaloneLicense()
		{
			// Standalone license type with IsNetwork false; together with isBorrowLicense this
			// splits Standalone by IsNetwork.
			return (this.LicenseType == LicenseType.Standalone && this.IsNetwork == false);
		}

		public bool isTrialLicense()
		{
			// Reads only the Trial flag; TrialLimit is not compared with the current date.
			return this.Trial;
		}
	}

	/// <summary>
	/// セッション一覧
	/// </summary>
	public class SessionList
	{
		/// <summary>
		/// セッション一覧 XML タグ要素
		/// </summary>
		const string Tag_Root = "セッション一覧";
		
		/// <summary>
		/// リスト
		/// </summary>
		public List<Session> Items { get; set; } = new List<Session>();

		/// <summary>
		/// XML文字列を解析してセッション一覧を作る
		/// </summary>
		public static SessionList Parse(string xmlString)
		{
			// Empty input gives an empty list rather than null.
			SessionList sessionList = new SessionList();

			if (CommonUtil.StringExtensions.IsEmpty(xmlString))
			{
				return sessionList;
			}

			try
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(xmlString);

				// Null when the root element isn't Tag_Root, which leaves the list empty. Each
				// child is parsed as one Session.
				XmlNodeList nodes = doc.SelectSingleNode(Tag_Root)?.ChildNodes;

				if (nodes != null)
				{
					foreach (XmlNode node in nodes)
					{
						// ParseXmlDom is given each child node whatever its name, so a non-session
						// child yields a Session with default values.
						Session session = Session.ParseXmlDom(node);
						
						if (session != null)
						{
							sessionList.Items.Add(session);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// The input XML is logged along with the error. The list is cleared so that a
				// failed parse never returns a partial set.
				SystemLog.Write("Failed:Session.Parse=" + ex.Message + "\r\n" + xmlString);
				sessionList.Items.Clear();
			}

			return sessionList;
		}
		
		/// <summary>
		/// アプリ一覧を表示する
		/// </summary>
		public override string ToString()
		{
			// Builds the same root that Parse expects, with one element per item in list order.
			System.Xml.Linq.XElement xml = new System.Xml.Linq.XElement(Tag_Root);

			foreach (Session item in Items)
			{
				// CreateXmlDom updates each item's UpdateDate as it serializes.
				xml.Add(item.CreateXmlDom()) ;
			}

			return xml.ToString();
		}
	}
}
