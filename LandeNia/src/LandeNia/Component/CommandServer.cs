/*
 * Parses a single text command line, dispatches it to a license or session handler, and returns
 * that handler's reply as a space-separated string that starts with a numeric CommandStatus code.
 * Execute splits the line into tokens, matches the first token case-insensitively against Command
 * names, and pads optional arguments with defaults so each handler can read its list by fixed
 * index. Most handlers call CommandFunction or SessionService. A stored Session keeps ProcNameList
 * and TheEndOfProcList index-paired: Login and RestoreSession append to both, and Logout removes
 * from both at the same index. Handlers log and rethrow exceptions, so failures reach Execute's
 * caller rather than becoming a Failed reply.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using CommonUtil;
using NorneTia;
using IxriTro;

#endregion using

namespace LandeNia.Component
{
	#region CommandServerクラス	
	/// <summary>
	/// CommandServer
	/// </summary>
	public static class CommandServer
	{	  
		/// <summary>
		/// Default Windows-user value used when a command omits its optional winUser argument;
		/// RestoreSession, Login, SwitchApplication, the session commands and ClearFiles fall back
		/// to it.
		/// </summary>
		private static string NoWinUser = "NoWinUser";
		/// <summary>
		/// Suffix appended to a server URL that lacks it before Ping, Login and SeedFile use the
		/// URL.
		/// </summary>
		private static string RestPath = "/pribedex/api";

      	#region 極太境界線 ※メソッド: Execute
		/// <summary>
		/// Execute
		/// </summary>
		/// <param name="cmd"></param>
		/// <param name="response"></param>
		/// <returns></returns>
		public static bool Execute ( string cmd , out string response )
		{
			// Set first so that each early return of false, and a command name that matches no
			// branch, leaves an empty response; an unmatched command still returns true.
			response = string.Empty;
			///[2014.04.24]引数にダブルクォーテーションがあった場合、その間の半角スペースを除外する
			System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(" (?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)");

			// The regex matches a space only when an even number of double quotes follows it up to
			// the end of the line, so spaces inside a quoted section do not split. Example: Echo
			// "a b" c gives three tokens: Echo, "a b" and c.
			string[] args = regex.Split(cmd);
            
			for ( int i=0; i < args.Length; i++ )
			{
				// Quotes are stripped only after splitting, so "a b" becomes a b. Trim removes
				// quotes only at the ends of a token and keeps any in the middle.
				args[i] = args[i].Trim('"');
			}

			///引数の数
			int ArgCount = args.Length - 1;
            
			///最初の引数がコマンド
			string command = args[0];
            
			///コマンドに渡すパラメータ
			List<string> prms = new List<string>();

			// The first matching branch builds prms and calls its handler, which writes the
			// response. Only branches with an exact argument-count check can return false; the
			// other branches throw IndexOutOfRangeException when a required token is missing.
			if (command.CompareNoCase(Command.GetVersion.Name))
			{
				if (ArgCount != Command.GetVersion.ArgCount)
					return false;

				// prms stays empty here because GetVersion reads nothing from its list.
				GetVersion(prms, out response);
			}
			else if (command.CompareNoCase(Command.Echo.Name))
			{
				string text = "";
				for (int i=1; i < args.Length; i++)
				{
					text += args[i];
					if (i != args.Length - 1)
					{
						text += "　";
					}
				}
				prms.Add(text);

				Echo(prms, out response);
			}
			///--------------------------------------------
			/// 既に ライセンスを取得済 の場合、セッションを再度取得するだけ
			///
			else if (command.CompareNoCase(Command.RestoreSession.Name))
			{
				// devKey and appId are required. Example with four tokens (ArgCount 3): prms
				// becomes devKey, appId, user, NoWinUser, "", "True", which matches the six
				// indices RestoreSession reads.
				prms.Add(args[1]);
				prms.Add(args[2]);
				if (3 <= ArgCount)
				    prms.Add(args[3]);
				else
					prms.Add("");
				if (4 <= ArgCount)
				    prms.Add(args[4]);
				else
					prms.Add(NoWinUser);
				if (5 <= ArgCount)
				    prms.Add(args[5]);
				else
					prms.Add("");
				// The theEnd default is the text of true, which RestoreSession reads back with
				// bool.TryParse.
				if (6 <= ArgCount)
				    prms.Add(args[6]);
				else
					prms.Add(true.ToString());

				RestoreSession(prms, out response);
			}
			///--------------------------------------------
			/// ライセンスに問い合わせる
			///
			else if (command.CompareNoCase(Command.Ping.Name))
			{
				// Ping reads the URL from the second entry, so without two arguments the URL is
				// empty. The count check below runs after this padding.
				if( 2 <= ArgCount ){
				    prms.Add(args[1]);
				    prms.Add(args[2]);
				}else{
					prms.Add("true");
				    prms.Add("");
				}
				if (ArgCount != Command.Ping.ArgCount)
					return false;

				Ping(prms, out response);
			}
			else if (command.CompareNoCase(Command.PingSession.Name))
			{
			    // The log line reads args[1] itself, so a missing argument throws here before
			    // PingSession runs.
			    NorneTia.SystemLog.Write("CS: "+args[0] + " : " + args[1]);
				prms.Add(args[1]);
				PingSession(prms, out response);
			}
			///--------------------------------------------
			/// ライセンスを要求する
			///
			else if (command.CompareNoCase(Command.Login.Name))
			{
				// Login reads ten entries by index: devKey, appId, user, password, theEnd, proc,
				// license type, winUser, expire and url. The defaults are "True" and "" for theEnd
				// and proc, "1" for the type, NoWinUser, an empty expiry and an empty URL.
				prms.Add(args[1]);
				prms.Add(args[2]);
				prms.Add(args[3]);
				prms.Add(args[4]);
				if( 7 <= ArgCount ){
				    prms.Add(args[6]);
				    prms.Add(args[7]);
				}else{
					prms.Add(true.ToString());
					prms.Add("");
				}
				if( 8 <= ArgCount ){
				    prms.Add(args[8]);
				}else{
					// Login parses this license type with int.Parse and compares it with
					// LicenseType.Standalone.
					prms.Add("1");
				}
				if (9 <= ArgCount){
				    prms.Add(args[9]);
				}else{
					prms.Add(NoWinUser);
				}
				if (10 <= ArgCount){
				    prms.Add(args[10]);
				}else{
					prms.Add("");
				}
				if (11 <= ArgCount){
				    prms.Add(args[11]);
				}else{
					prms.Add("");
				}

				Login(prms, out response);
			}
			///--------------------------------------------
			/// ライセンスを手放す
			///
			else if (command.CompareNoCase(Command.Logout.Name))
			{
				// The token is required; the process name defaults to empty, which Logout then
				// compares against the session's process list.
				prms.Add(args[1]);
				if( 2 <= ArgCount ){
				    prms.Add(args[2]);
				}else{
					prms.Add("");
				}

				Logout(prms, out response);
			}
			///--------------------------------------------
			/// ライセンスの有効性を確認する
			///
			else if (command.CompareNoCase(Command.LicenseValid.Name))
			{
				// The exact count check comes before args[1] is read, so a short command returns
				// false instead of throwing.
				if (ArgCount != Command.LicenseValid.ArgCount)
					return false;

				prms.Add(args[1]);

				IsLicenseValid(prms, out response);
			}
			///--------------------------------------------
			/// ライセンスの有効性を確認する
			///
			else if (command.CompareNoCase(Command.LicenseValidSession.Name))
			{
				if (ArgCount != Command.LicenseValid.ArgCount)
					return false;

				prms.Add(args[1]);

				IsLicenseValidFromSession(prms, out response);
			}
			///--------------------------------------------
			/// ネットワークライセンスからスタンドアロンに
			///
			else if (command.CompareNoCase(Command.CanStandalone.Name))
			{
				if (ArgCount != Command.CanStandalone.ArgCount)
					return false;

				prms.Add(args[1]);

				// CanStandalone answers Failed for any argument.
				CanStandalone(prms, out response);
			}
			///--------------------------------------------
			/// ネットワークライセンスからスタンドアロンに切り替える	
			///
			else if (command.CompareNoCase(Command.SwitchStandalone.Name))
			{
				// SwitchStandalone takes a token and an expiry date string, in that order.
				if (ArgCount != Command.SwitchStandalone.ArgCount)
					return false;

				prms.Add(args[1]);
				prms.Add(args[2]);

				SwitchStandalone(prms, out response);
			}
			///--------------------------------------------
			/// ネットワークライセンスに切り替える
			///
			else if (command.CompareNoCase(Command.SwitchNetwork.Name))
			{
				if (ArgCount != Command.SwitchNetwork.ArgCount)
					return false;

				prms.Add(args[1]);

				SwitchNetwork(prms, out response);
			}
			///--------------------------------------------
			/// 所持ライセンスタイプを取得する
			///
			else if (command.CompareNoCase(Command.LicenseType.Name))
			{
				if (ArgCount != Command.LicenseType.ArgCount)
					return false;

				prms.Add(args[1]);

				GetLicenseType(prms, out response);
			}
			else if (command.CompareNoCase(Command.SwitchApplication.Name))
			{
				// Four required tokens (devKey, appId, user, password), then winUser defaulting to
				// NoWinUser and a server URL defaulting to empty, matching SwitchApplication's
				// indices 0 to 5.
				prms.Add(args[1]);
				prms.Add(args[2]);
				prms.Add(args[3]);
				prms.Add(args[4]);
				if (5 <= ArgCount)
					prms.Add(args[5]);
				else
					prms.Add(NoWinUser);
				if (6 <= ArgCount)
				    prms.Add(args[6]);
				else
					prms.Add("");

				SwitchApplication(prms, out response);
			}
			///--------------------------------------------
			/// セッションドキュメント削除
			///
			else if ( command.CompareNoCase(Command.DeleteSession.Name) )
			{
				// DeleteSession, GetSession and ExportSession share the shape devKey, appId and an
				// optional winUser.
				prms.Add(args[1]);
				prms.Add(args[2]);
				if( 3 <= ArgCount){
					prms.Add(args[3]);
				}else{
					prms.Add(NoWinUser);
				}
	
				DeleteSession(prms, out response);
			}
			///--------------------------------------------
			/// セッションドキュメントを常駐プロセスから取得する
			///
			else if ( command.CompareNoCase(Command.GetSession.Name) )
			{
				prms.Add(args[1]);
				prms.Add(args[2]);
				if( 3 <= ArgCount){
					prms.Add(args[3]);
				}else{
					prms.Add(NoWinUser);
				}

				GetSession(prms, out response);
			}
			///--------------------------------------------
			/// セッションドキュメント一覧を常駐プロセスから取得する
			///
			else if ( command.CompareNoCase(Command.ListSessions.Name) )
			{
				// A bare ListSessions command lists the sessions stored under NoWinUser.
				if( 1 <= ArgCount){
				    prms.Add(args[1]);
				}else{
					prms.Add(NoWinUser);
				}

				ListSessions(prms, out response);
			}
			///--------------------------------------------
			/// セッションが存在するか確認する
			///
			else if ( command.CompareNoCase(Command.HasSessions.Name) )
			{
				// The first entry is the flag that HasSessions parses as an integer; the second is
				// winUser.
				prms.Add(args[1]);
				if( 2 <= ArgCount){
					prms.Add(args[2]);
				}else{
					prms.Add(NoWinUser);
				}

				HasSessions(prms, out response);
			}
			///--------------------------------------------
			/// ファイルファイルをアップロードする
			///
			else if ( command.CompareNoCase(Command.PutFile.Name) )
			{
				// PutFile needs exactly its argument count: encrypted data, encrypted directory,
				// encrypted file name and an overwrite flag.
				if (ArgCount != Command.PutFile.ArgCount)
					return false;

				prms.Add(args[1]);
				prms.Add(args[2]);
				prms.Add(args[3]);
				prms.Add(args[4]);

				PutFile(prms, out response);
			}
			///--------------------------------------------
			///　nscriptフォルダ配下全てのファイルを削除する
			///
			else if ( command.CompareNoCase(Command.ClearFiles.Name) )
			{
				// The first entry is the encrypted folder path that ClearFiles decrypts and
				// range-checks.
				prms.Add(args[1]);
				if( 2 <= ArgCount){
				    prms.Add(args[2]);
				}else{
					prms.Add(NoWinUser);
				}

				ClearFiles(prms, out response);
			}
			///--------------------------------------------
			///　セッションを常駐プロセスにインポートする
			///
			else if (command.CompareNoCase(Command.ImportSession.Name))
			{
				// devKey and user are taken only when at least six arguments are present. With
				// exactly five, the fifth is ignored and both default to empty.
				prms.Add(args[1]);
				prms.Add(args[2]);
				prms.Add(args[3]);
				prms.Add(args[4]);
				if (6 <= ArgCount)
				{
				    prms.Add(args[5]);
				    prms.Add(args[6]);
			    }
				else
			    {
				    prms.Add("");
				    prms.Add("");
			    }

			    ImportSession(prms, out response);
			}
			///--------------------------------------------
			///　セッションを常駐プロセスからエクスポートする
			///
			else if (command.CompareNoCase(Command.ExportSession.Name))
			{
				prms.Add(args[1]);
				prms.Add(args[2]);
				if (3 <= ArgCount)
				    prms.Add(args[3]);
				else
					prms.Add(NoWinUser);

				ExportSession(prms, out response);
			}
			///--------------------------------------------
			///　セッションファイルを取得する
			///
		    else if (command.CompareNoCase(Command.SeedFile.Name))
			{
				// All eight arguments are required. SeedFile reads the license type from the fifth
				// entry and winUser from the sixth, an order unlike Login's.
				prms.Add(args[1]);
				prms.Add(args[2]);
				prms.Add(args[3]);
				prms.Add(args[4]);
				prms.Add(args[5]);
				prms.Add(args[6]);
				prms.Add(args[7]);
				prms.Add(args[8]);

				SeedFile(prms, out response);
			}

			// Reached after any matched handler and also when no command matched.
			return true;
		}
		#endregion 極太境界線 ※メソッド: Execute

      	#region 極太境界線 ※メソッド: GetVersion
		/// <summary>
		/// GetVersion
		/// </summary>
		/// <param name="args"></param>
		/// <param name="response"></param>
		public static void GetVersion (List<string> args, out string response)
		{
			try
			{
				SystemLog.WriteInfo("[CommandServer] GetVersion 1 :");

				// Spaces become underscores so the version stays one token in the space-separated
				// reply. For example, a version text 1.2 beta goes out after the status code as
				// License_System:1.2_beta.
				string ver = "License System:" + Const.SystemVersion;
				ver = ver.Replace(" ", "_");

				SystemLog.WriteInfo("[CommandServer] GetVersion 2 : "+ver);

				response = string.Format("{0} {1}", (int)CommandStatus.Succeed, ver);
			}
			catch (Exception ex)
			{
				// This log-and-rethrow pattern repeats in every handler, so an exception leaves
				// Execute instead of producing a Failed reply.
				SystemLog.WriteError("[CommandServer] GetVersion :" + ex.ToString());
				throw ex;
			}
		}
		#endregion 極太境界線 ※メソッド: GetVersion

      	#region 極太境界線 ※メソッド: Echo
		/// <summary>
		/// Echo
		/// </summary>
		/// <param name="args"></param>
		/// <param name="response"></param>
		public static void Echo (List<string> args, out string response)
		{
			try
			{
				// The reply is Succeed as soon as the start call returns; the started window's own
				// result is not read.
				ProcessUtil.Start(ModuleName.EchoWindow, args.ToArray(), false);

				response = string.Format("{0}", (int)CommandStatus.Succeed);
			}
			catch (Exception ex)
			{
				SystemLog.WriteError("[CommandServer] Echo :" + ex.ToString());
				throw ex;
			}
		}
		#endregion 極太境界線 ※メソッド: Echo
      	
      	#region 極太境界線 ※メソッド: RestoreSession
		/// <summary>
		/// RestoreSession
		/// </summary>
		/// <param name="args"></param>
		/// <param name="response"></param>
		public static void RestoreSession (List<string> args, out string response)
		{
			try
			{
				// Indices match the six-entry list Execute builds: devKey, appId, user, winUser,
				// process name and theEnd flag.
				string devKey  = args[0];
				string appId = args[1];
				string user = args[2];
				string winUser = args[3];
				string proc = args[4];
				string theEnd = args[5];
				
				// The device/user id must equal the stored session's DeviceInfo, so a session
				// created under another device or Windows user is not restored.
				string uId = Machin.getDeviceUserId(winUser);
				
				SystemLog.WriteInfo("[CommandServer] RestoreSession 1 : "+devKey+","+appId+","+user+","+winUser+","+proc+","+theEnd+","+uId);

				// The lookup includes the user. When no session is found the reply is Failed and
				// nothing is created.
				Session prevSs = SessionService.GetSession(devKey, appId, user, winUser);
				
				if( prevSs == null ) {
					SystemLog.WriteInfo("[CommandServer] RestoreSession 2 : prevSs == null");
					response = string.Format("{0}", (int)CommandStatus.Failed);
					return;
				}

				if (!uId.Equals(prevSs.DeviceInfo)) {
					SystemLog.WriteInfo("[CommandServer] RestoreSession 3 : !deviceInfo.Equals(prevSs.DeviceInfo), " + uId +", " + prevSs.DeviceInfo);
					response = string.Format("{0}", (int)CommandStatus.Failed);
					return;
				}
				SystemLog.WriteInfo("[CommandServer] RestoreSession 4 :");
				
				string prevUser = prevSs.User;
				string passWord = prevSs.Password;
				string serverURL = prevSs.ServerUrl;
				
				bool bTheEnd = false;
				// Text that does not parse as a boolean counts as true; "True" and "false" parse
				// normally.
				if(!bool.TryParse(theEnd,out bTheEnd))
					bTheEnd = true;

				// A session that already holds a valid license is reused. Network licenses are
				// first rechecked with the server through GetLoginStatus; standalone ones skip
				// that check.
				if(prevSs.IsLicenseValid) {
					SystemLog.WriteInfo("[CommandServer] RestoreSession 5 : prevSs.IsLicenseValid==true");
					if (prevSs.LicenseType == LicenseType.Network) {
						if (new CommandFunction(GetLicenseType(prevSs.Token)).GetLoginStatus(prevSs.Token).Status != ApiStatus.Succeed)
						{
							response = string.Format("{0}", (int)CommandStatus.Failed);
							return;
						}
					}
					SystemLog.WriteInfo("[CommandServer] RestoreSession 5-1 : success.");
					// The process is registered only once. The name and its theEnd flag are
					// appended together so both lists keep matching indices, which Logout relies
					// on when it removes by index.
					if(!prevSs.ProcNameList.Contains(proc)) {
						SystemLog.WriteInfo("[CommandServer] RestoreSession 5-2 : add proc name.");
						prevSs.ProcNameList.Add(proc);
						prevSs.TheEndOfProcList.Add(bTheEnd);
						SessionService.Update(prevSs);
					}
					// The success reply is the status code, the session token and the stored user,
					// separated by spaces.
					response = string.Format("{0} {1} {2}", (int)CommandStatus.Succeed, prevSs.Token, prevSs.User);
					return;
				}else if (prevSs.LicenseType == LicenseType.Standalone)
				{
					SystemLog.WriteInfo("[CommandServer] RestoreSession 5-2 : failed. prevSs.IsLicenseValid==false, prevSs.LicenseType == LicenseType.Standalone");
					response = string.Format("{0}", (int)CommandStatus.Failed);
					return;
				}

				SystemLog.WriteInfo("[CommandServer] RestoreSession 6 :");
				// Rebuilds Login's ten-entry list from the stored user, password and server URL,
				// with license type "1" and an empty expiry. Login then writes the response.
				string[] param = {devKey, appId, prevUser, passWord, bTheEnd.ToString(), proc, 1.ToString(), winUser, "", serverURL };
				Login(new List<string>(param), out response);
				SystemLog.WriteInfo("[CommandServer] RestoreSession 7 : end.");
			}
			catch (Exception ex)
			{
				SystemLog.WriteError("[CommandServer] RestoreSession :" + ex.ToString());
				throw ex;
			}
		}
		#endregion 極太境界線 ※メソッド: RestoreSession

      	#region 極太境界線 ※メソッド: Ping
		/// <summary>
		/// Ping
		/// </summary>
		/// <param name="args"></param>
		/// <param name="response"></param>
		public static void Ping (List<string> args, out string response)
		{
			try
			{
				CommandFunction exec = new CommandFunction(LicenseType.Network);
				string url = args[1];
				// An empty URL stays empty. A URL already ending in /pribedex/api passes
				// unchanged, and one ending in /x becomes /x/pribedex/api.
				if (!url.IsEmpty() && !url.EndsWith(RestPath))
				{
					url += RestPath;
				}
				bool docheck = exec.Ping(url);
				if (docheck)
				{
					response = string.Format("{0}", (int)CommandStatus.Succeed);
				}else{
					response = string.Format("{0}", (int)CommandStatus.Failed);
				}
			}
			catch (Exception ex)
			{
				SystemLog.WriteError("[CommandServer] Ping :" + ex.ToString());
				throw ex;
			}
		}
		#endregion 極太境界線 ※メソッド: Ping
      	
      	#region 極太境界線 ※メソッド: PingSession
		/// <summary>
		/// PingSession
		/// </summary>
		/// <param name="args"></param>
		/// <param name="response"></param>
		public static void PingSession (List<string> args, out string response)
		{
			try
			{
				CommandFunction exec = new CommandFunction(LicenseType.Network);
				string url = args[0];
				// Unlike Ping, the argument goes to PingSession unchanged, with no RestPath
				// appended.
				if (exec.PingSession(url))
				{
					response = string.Format("{0}", (int)CommandStatus.Succeed);
				}else{
					response = string.Format("{0}", (int)CommandStatus.Failed);
				}
			}
			catch (Exception ex)
			{
				SystemLog.WriteError("[CommandServer] PingSession :" + ex.ToString());
				throw ex;
			}
		}
		#endregion 極太境界線 ※メソッド: PingSession

  		#region 極太境界線 ※メソッド: Login
		/// <summary>
		/// Login
		/// </summary>
		/// <param name="args"></param>
		/// <param name="response"></param>
		public static void Login (List<string> args, out string response)
		{
			try
			{
				// Indices follow the ten-entry list that both Execute and RestoreSession build.
				string devKey = args[0];
				string appId = args[1];
				string user = args[2];
				string password = args[3];
				string theEnd = args[4];
				string proc = args[5];
				string lType = args[6];
				string sWinUser = args[7];
				string expire = args[8];
				string url = args[9];
				if (!url.IsEmpty() && !url.EndsWith(RestPath))
				{
					url += RestPath;
				}

				//-----
				SystemLog.WriteInfo("[Command Server] Login() 1: "+args[0]+","+args[1]+","+args[2]+","+args[4]+","+args[5]+","+args[6]+","+args[7]+","+args[8]+","+args[9]);

				CommandFunction exec = new CommandFunction(LicenseType.Network);
				var uId = Machin.getDeviceUserId(sWinUser);

				SystemLog.WriteInfo("[Command Server] Login() 2: "+uId+" "+devKey+" "+appId+" "+sWinUser);

				Session prevSs = null;
				try {
     				// Passing null as the user finds any session for this devKey, appId and
     				// Windows user. A lookup that throws is logged as a warning and treated as no
     				// session.
     				prevSs = SessionService.GetSession(devKey, appId, null, sWinUser);
                }catch(Exception error) {
	   				SystemLog.WriteWarning("[Command Server] Login() 2-1: "+ error.Message);
	            }
				SystemLog.WriteInfo(string.Format("[Command Server] Login() 2-2: {0}",prevSs != null));

				// When a valid licensed session exists, the calling process joins it instead of
				// taking another license.
				if(prevSs!=null && prevSs.IsLicenseValid) {
					SystemLog.WriteInfo("[Command Server] Login() 3:");
					if (prevSs.LicenseType == LicenseType.Network) {
						ResultLoginStatus status = exec.GetLoginStatus(prevSs.Token);
						SystemLog.WriteInfo(string.Format("[Command Server] Login() 3-1 : {0}",status.Status));
						if (status.Status != ApiStatus.Succeed)
						{
							response = string.Format("{0}", (int)CommandStatus.Failed);
							return;
						}
					}
					// A process already listed gets Failed, so one process cannot register twice
					// in the same session.
					if (prevSs.ProcNameList.Contains(proc)) {
						SystemLog.WriteInfo("[Command Server] Login() 4: Failed");
						response = string.Format("{0}", (int)CommandStatus.Failed);
						return;
					}
					SystemLog.WriteInfo("[Command Server] Login() 5: Succeed. prevSs.IsLicenseValid==true");
					prevSs.ProcNameList.Add(proc);
					// bool.Parse accepts only true or false (case-insensitive); any other theEnd
					// text throws into the outer catch.
					prevSs.TheEndOfProcList.Add(bool.Parse(theEnd));
					SessionService.Update(prevSs);
					response = string.Format("{0} {1} {2}", (int)CommandStatus.Succeed, prevSs.Token, prevSs.User);
					return;
				}
				//-----
				if ( ApiConfig.FileAuth == FileAuthType.File || !exec.Ping(url))
				{
					SystemLog.WriteInfo("[Command Server] Login() 6: FileAuth");
					var sd = new SessionSeed();
					sd.DevKey = devKey;
					sd.AppId = appId;
					sd.User = user;
					sd.Password = password;
					sd.Uuid = uId;
					sd.DeviceInfo = uId;
					sd.StandaloneType = lType;
					sd.ExpireDate = ParseUtil.ParseDateTimeStr(expire);

					sd.WinUser = sWinUser;

					response = string.Format("{0} {1}", (int)CommandStatus.FileAuth, sd.GetSeedStr());
					return;
				}
				//-----
				bool isStandalone = (int.Parse(lType) == (int)LicenseType.Standalone) ? true : false;

				SystemLog.WriteInfo(string.Format("[Command Server] Login() 7: {0},{1},{2},{3},{4},{5},{6},{7}", devKey, appId, user, proc, theEnd, lType, isStandalone, url));
				// A new login starts the paired process lists with one entry each, for this
				// process.
				var theEndOfProcList = new List<bool>(){bool.Parse(theEnd)};
				var procName = new List<string>(){proc};
				ResultLogin login = exec.Login(devKey, appId, uId, user, password, theEndOfProcList, procName, isStandalone, sWinUser, url);
				//--- account not found
				if ( login.Status == ApiStatus.AccountNotFound )
				{
					// AccountNotFound and LicenseNotFound get their own status codes. Every other
					// non-success status becomes a plain Failed.
					SystemLog.WriteWarning("[Command Server] Login() 8: LoginAccountNotFound");
					response = string.Format("{0}", (int)CommandStatus.LoginAccountNotFound);
					return;
				}
				//--- license not found
				if ( login.Status == ApiStatus.LicenseNotFound )
				{
					SystemLog.WriteWarning("[Command Server] Login() 9: LoginLicenseNotFound");
					response = string.Format("{0}", (int)CommandStatus.LoginLicenseNotFound);
					return;
				}

				//---
				if (login.Status != ApiStatus.Succeed)
				{
					SystemLog.WriteWarning("[Command Server] Login() 10: Failed");
					response = string.Format("{0}", (int)CommandStatus.Failed);
					return;
				}
				//---
				var token = login.Token;

				// The reply carries the requested user name, not a user read back from a session.
				response = string.Format("{0} {1} {2}", (int)CommandStatus.Succeed, token, user);

				SystemLog.WriteInfo("[Command Server] Login() 11: Succeed.");
			}
			catch (Exception ex)
			{
				SystemLog.WriteError("[CommandServer] Login :" + ex.ToString());
				throw ex;
			}
		}
		#endregion 極太境界線 ※メソッド: Login


      	#region 極太境界線 ※メソッド: Logout
		/// <summary>
		/// Logout
		/// </summary>
		/// <param name="args"></param>
		/// <param name="response"></param>
		public static void Logout (List<string> args, out string response)
		{
			try
			{
				string token = args[0];
				string proc = args[1];

				// The session is found by token alone. The branch below depends on whether
				// authentication is by API or by file.
				Session ss = SessionService.GetSession(token);
				if ( ApiConfig.FileAuth == FileAuthType.Api )
				{
					SystemLog.WriteInfo(string.Format("[Command Server] Logout() 1: {0} {1}", proc, ss.ProcNameList.Contains(proc)));
					//条件: ProcNameListに2個以上ある時 【かつ】ProcNameListにprocが存在する時
					if( 1<ss.ProcNameList.Count && ss.ProcNameList.Contains(proc) ){
						// With two or more processes in the session, the caller's first entry is
						// removed from both paired lists and the license is kept. Example: [A, B]
						// logging out B leaves [A], and no server logout is made.
						int index = -1;
						for(int i=0;i<ss.ProcNameList.Count;i++){
							if(ss.ProcNameList[i].Equals(proc)){
								index = i;
								break;
							}
						}
			
						if(0<=index)
						{
							SystemLog.WriteInfo(string.Format("[Command Server] Logout() 2-1: {0} {1}",index,proc));
						ss.ProcNameList.RemoveAt(index);
						ss.TheEndOfProcList.RemoveAt(index);
						SessionService.Update(ss);
						}
			
						SystemLog.WriteInfo("[Command Server] Logout() 2-2:Succeed");
						response = string.Format("{0}", (int)CommandStatus.Succeed);
						return;
					}
			        ///条件: ProcName==GallaLor 【または】 ProcName==PribedexConsole2
			            if(    ("GallaLor".Equals(proc)) || ("PribedexConsole2".Equals(proc))    ){
							SystemLog.WriteInfo("[Command Server] Logout() 2-3:");
					    //条件: ProcNameListにprocが存在しない時
			            } else if( !ss.ProcNameList.Contains(proc) ){
							// Any other process that is not registered in the session fails
							// without contacting the server.
							SystemLog.WriteInfo("[Command Server] Logout() 2-4:");
						response = string.Format("{0}", (int)CommandStatus.Failed);
						return;
			            }
			        //---
					CommandFunction exec = new CommandFunction(LicenseType.Network);
					bool docheck = exec.Logout(token);

					//---
					if (!docheck)
					{
						SystemLog.WriteInfo("[Command Server] Logout() 3:Failed");
						response = string.Format("{0}", (int)CommandStatus.Failed);
					}else{
						response = string.Format("{0}", (int)CommandStatus.Succeed);
						SystemLog.WriteInfo("[Command Server] Logout() 4:Succeed");
					}
				}else{
					// In file-auth mode the session's string form is put in the reply before the
					// local copy is deleted, so the caller receives its content. No server call is
					// made.
					if (ss != null)
					{
						response = string.Format("{0} {1}", (int)CommandStatus.FileAuth, ss.SessionStr());
						SessionService.Delete(ss);
					}
					else
					{
						response = string.Format("{0}", (int)CommandStatus.Failed);
					}
				}
			}
			catch (Exception ex)
			{
				SystemLog.WriteError("[CommandServer] Logout :" + ex.ToString());
				throw ex;
			}
		}
		#endregion 極太境界線 ※メソッド: Logout

      	#region 極太境界線 ※メソッド: IsLicenseValid
		/// <summary>
		/// IsLicenseValid
		/// </summary>
		/// <param name="args"></param>
		/// <param name="response"></param>
		public static void IsLicenseValid (List<string> args, out string response)
		{
			try
			{
				// Outside API mode, validity is judged only from the stored session.
				if (ApiConfig.FileAuth != FileAuthType.Api)
				{
					IsLicenseValidFromSession(args, out response);
					return;
				}

				string token = args[0];
				// The token's stored license type selects the CommandFunction mode; an empty token
				// selects Network.
				var exec = new CommandFunction(GetLicenseType(token));
				if (exec.GetLoginStatus(token).Status != ApiStatus.Succeed)
				{
					response = string.Format("{0}", (int)CommandStatus.Failed);
					return;
				}
				response = string.Format("{0}", (int)CommandStatus.Succeed);
			}
			catch (Exception ex)
			{
				SystemLog.WriteError("[CommandServer] IsLicenseValid :" + ex.ToString());
				throw ex;
			}
		}
		#endregion 極太境界線 ※メソッド: IsLicenseValid
		
      	#region 極太境界線 ※メソッド: IsLicenseValid2
		/// <summary>
		/// IsLicenseValidFromSession
		/// </summary>
		/// <param name="args"></param>
		/// <param name="response"></param>
		public static void IsLicenseValidFromSession (List<string> args, out string response)
		{
			try
			{
				string token = args[0];
				var exec = new CommandFunction(GetLicenseType(token));
				// Same as IsLicenseValid, but the status comes from the locally stored session
				// rather than a server query.
				if (exec.GetLoginStatusFromSession(token).Status != ApiStatus.Succeed)
				{
					response = string.Format("{0}", (int)CommandStatus.Failed);
					return;
				}
				response = string.Format("{0}", (int)CommandStatus.Succeed);
			}
			catch (Exception ex)
			{
				SystemLog.WriteError("[CommandServer] IsLicenseValidFromSession :" + ex.ToString());
				throw ex;
			}
		}
		#endregion 極太境界線 ※メソッド: IsLicenseValid2

      	#region 極太境界線 ※メソッド: CanStandalone
		/// <summary>
		/// CanStandalone (スタンドアロン 強制的に落とす)
		/// </summary>
		/// <param name="args"></param>
		/// <param name="response"></param>
		public static void CanStandalone (List<string> args, out string response)
		{
			// The argument list is not read; the reply is always Failed.
			response = string.Format("{0}", (int)CommandStatus.Failed);
		}
		#endregion 極太境界線 ※メソッド: CanStandalone

      	#region 極太境界線 ※メソッド: SwitchStandalone
		/// <summary>
		/// SwitchStandalone
		/// </summary>
		/// <param name="args"></param>
		/// <param name="response"></param>
		public static void SwitchStandalone (List<string> args, out string response)
		{
			try
			{
				//--- Api認証でない場合、NGとする
				if (ApiConfig.FileAuth != FileAuthType.Api)
				{
					response = string.Format("{0}", (int)CommandStatus.Failed);
					return;
				}
				//---
				var token = args[0];
				// The expiry text is parsed with ParseUtil and sent with the switch to standalone
				// mode.
				DateTime expDate = ParseUtil.ParseDateTimeStr(args[1]);
				//---
				var exec = new CommandFunction(LicenseType.Network);
				var status = exec.SwitchLicenseMode(token, LicenseType.Standalone, expDate);
				if (status.Status != ApiStatus.Succeed)
				{
					response = string.Format("{0}", (int)CommandStatus.Failed);
					return;
				}
				response = string.Format("{0}", (int)CommandStatus.Succeed);
			}
			catch (Exception ex)
			{
				SystemLog.WriteError("[CommandServer] SwitchStandalone :" + ex.ToString());
				throw ex;
			}
		}
		#endregion 極太境界線 ※メソッド: SwitchStandalone

      	#region 極太境界線 ※メソッド: SwitchNetwork
		/// <summary>
		/// SwitchNetwork
		/// </summary>
		/// <param name="args"></param>
		/// <param name="response"></param>
		public static void SwitchNetwork (List<string> args, out string response)
		{
			try
			{
				//--- Api認証でない場合、NGとする
				if ( ApiConfig.FileAuth != FileAuthType.Api )
				{
					response = string.Format("{0}", (int)CommandStatus.Failed);
					return;
				}
				//---
				var token = args[0];
				//---
				var exec = new CommandFunction(LicenseType.Network);
				// No expiry date is passed when switching back to a network license.
				var status = exec.SwitchLicenseMode(token, LicenseType.Network, null);
				if (status.Status != ApiStatus.Succeed)
				{
					response = string.Format("{0}", (int)CommandStatus.Failed);
					return;
				}
				response = string.Format("{0}", (int)CommandStatus.Succeed);
			}
			catch (Exception ex)
			{
				SystemLog.WriteError("[CommandServer] SwitchNetwork :" + ex.ToString());
				throw ex;
			}
		}
		#endregion 極太境界線 ※メソッド: SwitchNetwork

      	#region 極太境界線 ※メソッド: GetLicenseType
		/// <summary>
		/// GetLicenseType
		/// </summary>
		/// <param name="args"></param>
		/// <param name="response"></param>
		public static void GetLicenseType (List<string> args, out string response)
		{
			try
			{
				string token = args[0];

				var exec = new CommandFunction(GetLicenseType(token));
				ResultLoginStatus status = exec.GetLoginStatus(token);
				if (status.Status != ApiStatus.Succeed)
				{
					response = string.Format("{0}", (int)CommandStatus.Failed);
					return;
				}
				//---
				string lt = (status.LicenseMode==LicenseType.Network)? "NL" : "SA";
				response = string.Format("{0} {1}", (int)CommandStatus.Succeed, lt);
			}
			catch (Exception ex)
			{
				SystemLog.WriteError("[CommandServer] GetLicenseType :" + ex.ToString());
				throw ex;
			}
		}
		#endregion 極太境界線 ※メソッド: GetLicenseType

      	#region 極太境界線 ※メソッド: DeleteSession
		/// <summary>
		/// DeleteSession
		/// </summary>
		/// <param name="args"></param>
		/// <param name="response"></param>
		public static void DeleteSession (List<string> args, out string response)
		{
			try
			{
				string devKey = args[0];
				string appId = args[1];
				string winUser = args[2];
				
				// The session is found through SessionUtil, and the boolean from
				// SessionService.Remove alone decides the status code.
				var session = SessionUtil.GetSession(devKey, appId, winUser);
 				if (SessionService.Remove(session))
				{
					response = string.Format("{0}", (int)CommandStatus.Succeed);
					return;
				}
 				response = string.Format("{0}", (int)CommandStatus.Failed);
			}
			catch (Exception ex)
			{
				SystemLog.WriteError("[CommandServer] DeleteSession :" + ex.ToString());
				throw ex;
			}
		}
		#endregion 極太境界線 ※メソッド: DeleteSession

      	#region 極太境界線 ※メソッド: GetSession
		/// <summary>
		/// GetSession
		/// </summary>
		/// <param name="args"></param>
		/// <param name="response"></param>
		public static void GetSession ( List<string> args, out string response )
		{
			try
			{
				string devKey = args[0];
				string appId = args[1];
				string winUser = args[2];
				
				// An empty user string is passed, so only devKey, appId and the Windows user
				// select the session.
				Session session = SessionService.GetSession( devKey , appId, "", winUser );
				if ( session == null )
				{
					response = string.Format("{0}", (int)CommandStatus.Failed);
					return;
				}
				// The session's XML form is encrypted with FileUtil and placed after the status
				// code.
				string enc = FileUtil.Encryption(session.CreateXmlString());
				response = string.Format("{0} {1}", (int)CommandStatus.Succeed, enc);
				return;
			}
			catch (Exception ex)
			{
				SystemLog.WriteError("[CommandServer] GetSession :" + ex.ToString());
				throw ex;
			}
		}
		#endregion 極太境界線 ※メソッド: GetSession

      	#region 極太境界線 ※メソッド: ListSessions
		/// <summary>
		/// ListSessions
		/// </summary>
		/// <param name="args"></param>
		/// <param name="response"></param>
		public static void ListSessions ( List<string> args, out string response )
		{
			try
			{
				SessionCollection sessionList = SessionService.GetSessionList(args[0]);
				// A null list means Failed. An empty list still succeeds, with an encrypted empty
				// SessionList.
				if ( sessionList == null )
				{
					response = string.Format("{0}", (int)CommandStatus.Failed);
					return;
				}
				SessionList sl = new SessionList();

				// Copies the collection into a SessionList so its ToString form can be encrypted
				// as one payload.
				for( int i=0;i<sessionList.Count;i++ )
				{
				    sl.Items.Add(sessionList[i]);
				}
				string enc = FileUtil.Encryption(sl.ToString());
				response = string.Format("{0} {1}", (int)CommandStatus.Succeed, enc);
			}
			catch (Exception ex)
			{
				SystemLog.WriteError("[CommandServer] ListSessions :" + ex.ToString());
				throw ex;
			}
		}
		#endregion 極太境界線 ※メソッド: ListSessions
		

      	#region 極太境界線 ※メソッド: HasAnyValidLicense
		/// <summary>
		/// HasSessions
		/// </summary>
		/// <param name="args"></param>
		/// <param name="response"></param>
		public static void HasSessions ( List<string> args, out string response )
		{
			try
			{
				int isLicense;
				// A flag that is not an integer gives Failed before any session lookup.
				if ( !int.TryParse(args[0], out isLicense) )
				{
					response = string.Format("{0}", (int)CommandStatus.Failed);
					return;
				}

				var sessionList = SessionUtil.GetSessionList(args[1]);
				bool found = false;
				// Flag 1 asks whether any session holds a valid license; any other integer asks
				// only whether a session exists. Example: two sessions, neither valid, give 0 with
				// flag 1 and 1 with flag 0.
				if ( isLicense == 1 )
				{
					found = sessionList.Any(ss => ss.IsLicenseValid);
				}
				else
				{
					found = ( sessionList.Count > 0 ) ? true : false;
				}
				int ok = ( found==true ) ? 1 : 0;
				response = string.Format("{0} {1}", (int)CommandStatus.Succeed, ok );
			}
			catch (Exception ex)
			{
				SystemLog.WriteError("[CommandServer] HasSessions :" + ex.ToString());
				throw ex;
			}
		}
		#endregion 極太境界線 ※メソッド: HasAnyValidLicense

      	#region 極太境界線 ※メソッド: PutFile
		/// <summary>
		/// PutFile
		/// </summary>
		/// <param name="args"></param>
		/// <param name="response"></param>
		public static void PutFile(List<string> args, out string response)
		{
			try
			{
				// Data, directory and file name all arrive encrypted and are decrypted before use.
				// A decryption error reaches the outer catch and is rethrown.
				string fileData = FileUtil.Decryption(args[0]);
				string path = FileUtil.Decryption(args[1]);
				string fileName = FileUtil.Decryption(args[2]);
				string fullPath = System.IO.Path.Combine(path, fileName);
				int force;
				if (!int.TryParse(args[3], out force))
				{
					response = string.Format("{0} 上書きフラグが不正です。", (int)CommandStatus.Failed);
					return;
				}

				// Flag 0 refuses to replace an existing file; any other integer overwrites.
				if (force == 0 && System.IO.File.Exists(fullPath))
				{
					response = string.Format("{0} 対象ファイルはすでに存在します。", (int)CommandStatus.Failed);
					return;
				}

				// Errors while creating the directory or writing the file become a Failed reply
				// with the exception message instead of an exception.
				try
				{
					// The directory is created first, because StreamWriter cannot create missing
					// folders. The false argument truncates any existing file instead of
					// appending.
					FileUtil.CreateDirectory(path);
					using (System.IO.StreamWriter outputFile = new System.IO.StreamWriter(fullPath, false))
					{
						outputFile.Write(fileData);
					}
					response = string.Format("{0}", (int)CommandStatus.Succeed);
				}
				catch (Exception ex)
				{
					response = string.Format("{0} {1}", (int)CommandStatus.Failed, ex.Message);
				}
			}
			catch (Exception ex)
			{
				SystemLog.WriteError("[CommandServer] PutFile :" + ex.ToString());
				throw ex;
			}
		}
		#endregion 極太境界線 ※メソッド: PutFile

      	#region 極太境界線 ※メソッド: ClearFiles
		/// <summary>
		/// ClearFiles
		/// </summary>
		/// <param name="args"></param>
		/// <param name="response"></param>
		public static void ClearFiles(List<string> args, out string response)
		{
			try
			{
				string path = FileUtil.Decryption(args[0]);
				// Removes a trailing backslash so the existence check and the later prefix
				// comparisons see the folder path without it.
				path = path.TrimEnd('\\');

				if (!System.IO.Directory.Exists(path))
				{
					response = string.Format("{0} フォルダがありません。", (int)CommandStatus.Failed);
					return;
				}
				// ".." などを解決してから、許可されたフォルダーの中にあるか判定する
				path = System.IO.Path.GetFullPath(path).TrimEnd(System.IO.Path.DirectorySeparatorChar);
				// The path must lie strictly below ApplicationData and not under the Agent or
				// Session folders (compared case-insensitively). Example: ApplicationData\X\..
				// resolves to ApplicationData itself and is refused by the second test.
				if (!path.StartsWith(NorneTia.Directory.ApplicationData + System.IO.Path.DirectorySeparatorChar)
					|| path.CompareNoCase(NorneTia.Directory.ApplicationData)
					|| path.StartsWith(NorneTia.Directory.Agent, true, null)
					|| path.StartsWith(NorneTia.Directory.Session, true, null)
					)
				{
					response = string.Format("{0} 許可されていません。", (int)CommandStatus.Failed);
					return;
				}

				try
				{
					// Only the folder's contents are deleted: its files, then each subfolder
					// recursively. The folder itself remains.
					System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(path);

					foreach (var file in dir.GetFiles())
					{
						file.Delete();
					}
					foreach (var d in dir.GetDirectories())
					{
						d.Delete(true);
					}
					response = string.Format("{0}", (int)CommandStatus.Succeed);
				}
				catch (Exception ex)
				{
					response = string.Format("{0} {1}", (int)CommandStatus.Failed, ex.Message);
				}
			}
			catch (Exception ex)
			{
				SystemLog.WriteError("[CommandServer] ClearFiles :" + ex.ToString());
				throw ex;
			}
		}
		#endregion 極太境界線 ※メソッド: ClearFiles

      	#region 極太境界線 ※メソッド: SwitchApplication
		/// <summary>
		/// SwitchApplication
		/// </summary>
		/// <param name="args"></param>
		/// <param name="response"></param>
		public static void SwitchApplication(List<string> args, out string response)
		{
			try
			{
				// Api認証でない場合、NGとする
				if (ApiConfig.FileAuth != FileAuthType.Api)
				{
					// Only API authentication supports switching applications.
					response = string.Format("{0}", (int)CommandStatus.Failed);
					return;
				}

				string devKey = args[0];
				string appId = args[1];
				string user = args[2];
				string password = args[3];
				string winUser = args[4];
				string serverUrl = args[5];

				// A session that already holds a valid license for this devKey, appId and Windows
				// user blocks the switch.
				var session = SessionService.GetSession(devKey, appId, null, winUser);
				if ((session != null) && (session.IsLicenseValid))
				{
					response = string.Format("{0}", (int)CommandStatus.Failed);
					return;
				}

				var exec = new CommandFunction(LicenseType.Network);

				ResultSwitchApplication result = exec.SwitchApplication(devKey, appId, user, password, winUser, serverUrl);
				if (result.Status != ApiStatus.Succeed)
				{
					// On failure, the ApiStatus name follows the code so the caller can tell why.
					response = string.Format("{0} {1}", (int)CommandStatus.Failed, result.Status.ToString());
					return;
				}

				// On success the reply carries the application id returned by the server.
				response = string.Format("{0} {1}", (int)CommandStatus.Succeed, result.ApplicationID);
			}
			catch (Exception ex)
			{
				SystemLog.WriteError("[CommandServer] SwitchApplication :" + ex.ToString());
				throw ex;
			}
		}
		#endregion 極太境界線 ※メソッド: SwitchApplication

      	#region 極太境界線 ※メソッド: GetLicenseType
		/// <summary>
		/// ライセンスタイプを返す(トークンが空の場合はネットワーク)
		/// </summary>
		/// <param name="token"></param>
		/// <returns></returns>
		public static LicenseType GetLicenseType(string token)
		{
			// An empty token gives Network without a session lookup; otherwise the stored
			// session's type is returned.
			if (token.IsEmpty())
			{
				return LicenseType.Network;
			}
			return SessionService.GetLicenseType(token);
        }
		#endregion 極太境界線 ※メソッド: GetLicenseType

      	#region 極太境界線 ※メソッド: ImportSession
		/// <summary>
		/// ImportSession
		/// </summary>
		/// <param name="args"></param>
		/// <param name="response"></param>
		public static void ImportSession(List<string> args, out string response)
		{
			try
			{
				string data = args[0];
				// bool.Parse throws on anything but true or false, which ends in the outer catch.
				bool useEncryption = bool.Parse(args[1]);
				string name = args[2];
				string proc = args[3];
				string devKey = args[4];
				string user = args[5];

				var exec = new CommandFunction(LicenseType.Network);
				// The import result maps directly to Succeed or Failed; nothing is added to the
				// reply.
				if (!exec.ImportSession(data, useEncryption, name, proc, devKey, user))
				{
					response = string.Format("{0}", (int)CommandStatus.Failed);
					return;
				}
				response = string.Format("{0}", (int)CommandStatus.Succeed);
			}
			catch (Exception ex)
			{
				SystemLog.WriteError("[CommandServer] ImportSession :" + ex.ToString());
				throw ex;
			}
		}
		#endregion 極太境界線 ※メソッド: ImportSession

      	#region 極太境界線 ※メソッド: ExportSession
		/// <summary>
		/// ExportSession
		/// </summary>
		/// <param name="args"></param>
		/// <param name="response"></param>
		public static void ExportSession(List<string> args, out string response)
		{
			try
			{
				string devKey = args[0];
				string appId = args[1];

				string winUser = args[2];

				var exec = new CommandFunction(LicenseType.Network);
				string data = exec.ExportSession(devKey, appId, winUser);
				// An empty string from ExportSession is the only failure signal checked; any other
				// data follows the Succeed code.
				if (data == string.Empty)
				{
					response = string.Format("{0}", (int)CommandStatus.Failed);
					return;
				}
				response = string.Format("{0} {1}", (int)CommandStatus.Succeed, data);
			}
			catch (Exception ex)
			{
				SystemLog.WriteError("[CommandServer] ExportSession :" + ex.ToString());
				throw ex;
			}
		}

		#endregion 極太境界線 ※メソッド: ExportSession

      	#region 極太境界線 ※メソッド: SeedFile
		/// <summary>
		/// SeedFile
		/// </summary>
		/// <param name="args"></param>
		/// <param name="response"></param>
		public static void SeedFile (List<string> args, out string response)
		{
			try
			{
				string devKey = args[0];
				string appId = args[1];
				string user = args[2];
				string password = args[3];
				// Indices differ from Login's: license type is the fifth entry, winUser the sixth,
				// expiry the seventh and URL the eighth.
				string sWinUser = args[5];
				string expire = args[6];
				string lType = args[4];
				string url = args[7];
				if (!url.IsEmpty() && !url.EndsWith(RestPath))
				{
					url += RestPath;
				}
				
				SystemLog.WriteInfo("[Command Server] SeedFile() 1: "+args[0]+","+args[1]+","+args[2]+","+args[4]+","+args[5]+","+args[6]+","+args[7]);

				CommandFunction exec = new CommandFunction(LicenseType.Network);
				var uId = Machin.getDeviceUserId(sWinUser);

				// Fills the same seed fields as Login's file-auth path, with the device/user id as
				// both Uuid and DeviceInfo.
				var sd = new SessionSeed();
				sd.DevKey = devKey;
				sd.AppId = appId;
				sd.User = user;
				sd.Password = password;
				sd.Uuid = uId;
				sd.DeviceInfo = uId;
				sd.StandaloneType = lType;
				sd.ExpireDate = ParseUtil.ParseDateTimeStr(expire);
				sd.WinUser = sWinUser;

				SystemLog.WriteInfo("[Command Server] SeedFile() 2:");
				// The reply is always the FileAuth code and a seed string; no ping or login call
				// is made.
				response = string.Format("{0} {1}", (int)CommandStatus.FileAuth, sd.GetSeedStr());
			}
			catch (Exception ex)
			{
				SystemLog.WriteError("[CommandServer] Login :" + ex.ToString());
				throw ex;
			}
		}
		#endregion 極太境界線 ※メソッド: SeedFile


    } // class
	#endregion
}
