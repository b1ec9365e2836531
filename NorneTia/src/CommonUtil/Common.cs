/*
 * Static helpers shared across the program: named shared memory, thread pauses and pool limits,
 * Base64, file and directory operations, string encryption through a native library, INI file
 * editing, machine identifiers read through WMI, and a single-instance mutex. ShareMemory keeps
 * the mappings it creates in static fields until Release, so a mapping must be created before it
 * is written, read or cleared. IniFile keeps every line of one file in an instance cache. When
 * AutoRefresh is on, that cache is reloaded before each public operation, and every change
 * rewrites the whole file. Most file helpers catch their exceptions and report failure as false or
 * by doing nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Text;
using System.Management;
using System.Text.RegularExpressions;
using System.Threading;
using NorneTia;
using MemoryMappedFiles = System.IO.MemoryMappedFiles;
using Directory = System.IO.Directory;

namespace CommonUtil
{
	/// <summary>
	/// Works with memory-mapped files identified by a string name. Every method except Create opens
	/// the mapping by name and disposes its own handle before returning, so inside this process
	/// only the handles kept by Create hold the mapping open.
	/// </summary>
	public static class ShareMemory
	{
		/// <summary>
		/// Size in bytes of a mapping that Create makes when no size is given, and the number of
		/// bytes that ReadString reads back.
		/// </summary>
		private const int MemorySize = 1024;
		/// <summary>
		/// Holds the mapping from the latest Create call; each call replaces it, while _mmf keeps
		/// every one of them.
		/// </summary>
		private static MemoryMappedFiles.MemoryMappedFile _mem = null;
		
		/// <summary>
		/// Returns the name unchanged, so ClearString and ReadString, which pass the name directly,
		/// open the same object as the methods that call this.
		/// </summary>
		private static string GetName(string name)
		{
			return name;
		}

		public static bool Exist(string name)
		{
			bool result = false;
			try
			{
				// The handle is only opened and disposed again; any exception, not only a missing
				// name, leaves result false.
				using (MemoryMappedFiles.MemoryMappedFile.OpenExisting(GetName(name)))
				{
					result = true;
				}
			}
			catch
			{
				// ignored
			}
			return result;
		}

		public static bool Create(string name, int size = MemorySize)
		{
			// CreateNew throws if a mapping with this name already exists, and the exception
			// reaches the caller, so this method never returns false.
			_mem = MemoryMappedFiles.MemoryMappedFile.CreateNew(GetName(name), size);
			// Pairing the handle with its name lets Release find and dispose it later; without
			// this entry only _mem would refer to the mapping.
			_mmf.Add(new KeyValuePair<MemoryMappedFiles.MemoryMappedFile, string>(_mem, name));
			return true;
		}

		/// <summary>
		/// メモリ書き込み
		/// </summary>
		/// <param name="name"></param>
		/// <param name="str"></param>
		public static void WriteString(string name, string str)
		{
			// OpenExisting throws if no mapping with this name exists, and nothing here catches
			// it.
			MemoryMappedFiles.MemoryMappedFile shareMemory = MemoryMappedFiles.MemoryMappedFile.OpenExisting(GetName(name));
			// A view created with no arguments starts at offset 0 and covers the whole mapping.
			using (MemoryMappedFiles.MemoryMappedViewAccessor accessor = shareMemory.CreateViewAccessor())
			{
				// ReadString decodes the region with Encoding.Unicode, so a round trip needs these
				// bytes to be in that encoding.
				byte[] bytes = str.ToUTF16Array();
				accessor.Write(0, bytes.Length);
				// Bytes past the end of the array keep their old content, so a shorter string
				// written after a longer one leaves the old tail in place unless ClearString runs
				// first.
				accessor.WriteArray(0, bytes, 0, bytes.Length);
				accessor.Dispose();
			}
			shareMemory.Dispose();
		}

		/// <summary>
		/// メモリの上書を開放して、即書込みを行わない
		/// </summary>
		/// <param name="name"></param>
		public static void WriteString(string name)
		{
			MemoryMappedFiles.MemoryMappedFile shareMemory = MemoryMappedFiles.MemoryMappedFile.OpenExisting(GetName(name));
			using (MemoryMappedFiles.MemoryMappedViewAccessor accessor = shareMemory.CreateViewAccessor())
			{
				// Flush only pushes changes already made in the view to the mapping; this overload
				// writes no bytes.
				accessor.Flush();
				accessor.Dispose();
			}
			shareMemory.Dispose();
		}

		/// <summary>
		/// メモリクリア
		/// </summary>
		/// <param name="name"></param>
		public static void ClearString(string name)
		{
			MemoryMappedFiles.MemoryMappedFile shareMemory = MemoryMappedFiles.MemoryMappedFile.OpenExisting(name);
			MemoryMappedFiles.MemoryMappedViewAccessor accessor = shareMemory.CreateViewAccessor();
			byte[] bd = new byte[ShareMemory.MemorySize];
			accessor.ReadArray(0, bd, 0, bd.Length);
			// A new array is all zeros, so writing it blanks exactly the MemorySize bytes that
			// ReadString later reads, and ReadString then returns an empty string.
			byte[] bytes = new byte[bd.Length];
			accessor.WriteArray(0, bytes, 0, bytes.Length);
			accessor.Dispose();
			shareMemory.Dispose();
		}

		/// <summary>
		/// メモリ読込み
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public static string ReadString(string name)
		{
			MemoryMappedFiles.MemoryMappedFile shareMemory = MemoryMappedFiles.MemoryMappedFile.OpenExisting(name);
			MemoryMappedFiles.MemoryMappedViewAccessor accessor = shareMemory.CreateViewAccessor();
			byte[] bytes = new byte[MemorySize];
			// A fixed MemorySize bytes are always read, whatever length was written; with 1024
			// bytes that decodes to 512 UTF-16 characters.
			accessor.ReadArray(0, bytes, 0, bytes.Length);
			string stringText = Encoding.Unicode.GetString(bytes);
			// Each TrimEnd runs once, in this order. For example "abc\r\n" followed by NULs
			// becomes "abc\r\n", stays unchanged at the '\r' step because it ends in '\n', then
			// becomes "abc\r". NULs in the middle of the text are kept.
			stringText = stringText.TrimEnd('\0');
			stringText = stringText.TrimEnd('\r');
			stringText = stringText.TrimEnd('\n');
			stringText = stringText.TrimEnd('\t');
			accessor.Dispose();
			shareMemory.Dispose();
			return stringText;
		}

		public static void Release(string name)
		{
			try
			{
				// Opening by name comes first, so if no such mapping can be opened, the exception
				// is swallowed and _mmf is left as it was.
				using (MemoryMappedFiles.MemoryMappedFile shareMemory = MemoryMappedFiles.MemoryMappedFile.OpenExisting(GetName(name)))
				{
					// Only entries whose stored name matches exactly are dropped. The handle
					// created in Create is disposed before it is removed from the list.
					_mmf.Where(x => x.Value == name).ToList().ForEach(x => x.Key.Dispose());
					_mmf.RemoveAll(x => x.Value == name);
					shareMemory.Dispose();
					// A full blocking garbage collection runs on every successful Release.
					GC.Collect();
				}
			}
			catch
			{
				// ignored
			}
		}

		/// <summary>
		/// Holds a (handle, name) pair for each mapping that Create has made and Release has not
		/// yet removed. It is static, so every caller in the process shares it.
		/// </summary>
		private static List<KeyValuePair<MemoryMappedFiles.MemoryMappedFile, string>> _mmf = new List<KeyValuePair<MemoryMappedFiles.MemoryMappedFile, string>>();
	}

	public static class ThreadUtil
	{
		/// <summary>
		/// スレッドを強制的に待つ
		/// </summary>
		/// <param name="tm"></param>
		public static void Delay(int tm)
		{
			// Blocks the calling thread for tm milliseconds.
			Thread.Sleep(tm);
		}

		/// <summary>
		/// ループを行う
		/// </summary>
		/// <param name="tm"></param>
		public static void Infinity(int tm = 100)
		{
			// Never returns; the calling thread wakes every tm milliseconds and sleeps again.
			while (true)
			{
				Delay(tm);
			}
		}

		public static void SetThreadPool(int min, int max)
		{
			int workCnt, iocCnt, iocMax;
			ThreadPool.GetMinThreads(out workCnt, out iocCnt);
			ThreadPool.GetMaxThreads(out _, out iocMax);
			// Keeps the current completion-port minimum and changes only the worker minimum.
			// SetMinThreads returns false and changes nothing if min exceeds the current maximum;
			// its result is ignored here.
			ThreadPool.SetMinThreads(min, iocCnt);
			// Keeps the current completion-port maximum and changes only the worker maximum.
			ThreadPool.SetMaxThreads(max, iocMax);
		}
	}

	public class ConvertUtil
	{
		/// <summary>
		/// byte配列をBase64文字列にエンコードする
		/// </summary>
		/// <param name="bytes">エンコードするbyte配列</param>
		/// <returns>変換後の文字列</returns>
		public static string EncodeBase64(byte[] bytes)
		{
			return Convert.ToBase64String(bytes);
		}

		/// <summary>
		/// Base64文字列をbyte配列にデコードする
		/// </summary>
		/// <param name="strBase64">デコードする文字列</param>
		/// <returns>変換後のbyte配列</returns>
		public static byte[] DecodeBase64(string strBase64)
		{
			// Convert.FromBase64String throws FormatException for text that is not valid Base64,
			// and ArgumentNullException for null.
			return Convert.FromBase64String(strBase64);
		}
	}

	public class FileUtil
	{
		/// <summary>
		/// The four imports share one shape: source bytes, source length and an output buffer.
		/// Encryption and Decryption pick the 32-bit or 64-bit library by pointer size, and treat
		/// the returned value as the count of valid bytes in dst.
		/// </summary>
		[DllImport("BsUm32.dll", EntryPoint = "encrypt", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		private static extern UInt32 encrypt32(
			[In, MarshalAs(UnmanagedType.LPArray)] Byte[] src, UInt32 length,
			[Out, MarshalAs(UnmanagedType.LPArray)] Byte[] dst
		);

		[DllImport("BsUm32.dll", EntryPoint = "decrypt", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		private static extern UInt32 decrypt32(
			[In, MarshalAs(UnmanagedType.LPArray)] Byte[] src, UInt32 length,
			[Out, MarshalAs(UnmanagedType.LPArray)] Byte[] dst
		);

		[DllImport("BsUm.dll", EntryPoint = "encrypt", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		private static extern UInt32 encrypt64(
			[In, MarshalAs(UnmanagedType.LPArray)] Byte[] src, UInt32 length,
			[Out, MarshalAs(UnmanagedType.LPArray)] Byte[] dst
		);

		[DllImport("BsUm.dll", EntryPoint = "decrypt", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
		private static extern UInt32 decrypt64(
			[In, MarshalAs(UnmanagedType.LPArray)] Byte[] src, UInt32 length,
			[Out, MarshalAs(UnmanagedType.LPArray)] Byte[] dst
		);

		public static void CreateDirectory(string dir)
		{
			try
			{
				// Any failure, such as an invalid path or denied access, is swallowed, so callers
				// cannot tell whether the directory exists afterwards.
				if (!Directory.Exists(dir))
				{
					Directory.CreateDirectory(dir);
				}
			}
			catch (Exception)
			{
				// ignored
			}
		}

		public static void DeleteDirectory(string dir)
		{
			try
			{
				if (Directory.Exists(dir))
				{
					// The true argument deletes the directory with all of its contents.
					Directory.Delete(dir, true);
				}
			}
			catch (Exception)
			{
				// ignored
			}
		}

		/// <summary>
		/// 指定したファイルが存在するか確認する
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public static bool ExistsFile(string path)
		{
			bool result = false;
			try
			{
				if (path.IsEmpty())
				{
					return false;
				}
				// File.Exists returns false rather than throwing for paths it cannot check, so the
				// catch rarely runs.
				result = File.Exists(path);
			}
			catch (Exception)
			{
				// ignored
			}
			return result;
		}

		/// <summary>
		/// ファイルを新規に作成する
		/// </summary>
		/// <param name="file"></param>
		/// <returns></returns>
		public static bool CreateFile(string file)
		{
			bool result = false;
			try
			{
				if (file.IsEmpty())
				{
					return false;
				}
				//すでに存在したら終了
				if (File.Exists(file))
				{
					return false;
				}
				// Close releases the handle right away, so the new zero-length file is not left
				// locked for later opens.
				File.Create(file).Close();
				result = true;
			}
			catch (Exception)
			{
				// ignored
			}
			return result;
		}

		/// <summary>
		/// ファイルを削除する
		/// </summary>
		/// <param name="file"></param>
		/// <returns></returns>
		public static bool DeleteFile(string file)
		{
			bool result = false;

			try
			{
				if (file.IsEmpty())
				{
					return false;
				}
				//なかったら終了
				if (!File.Exists(file))
				{
					return false;
				}
				File.Delete(file);
				result = true;
			}
			catch (Exception ex)
			{
				// Only failures after the empty and existence checks reach the log; the caller
				// still gets false.
				SystemLog.WriteInfo("DeleteFile exception : " + ex.ToString());
			}

			return result;
		}

		/// <summary>
		/// 全ファイルを取得する
		/// </summary>
		/// <param name="dir"></param>
		/// <param name="searchPattern"></param>
		/// <param name="searchSubfolders">サブフォルダを含むか</param>
		/// <returns></returns>
		public static List<string> FindFile(string dir, string searchPattern = "*", bool searchSubfolders = false)
		{
			List<string> Files = new List<string>();
			Queue<string> Que = new Queue<string>();
			// Walks the tree breadth first: a directory's files are collected, then its
			// subdirectories are queued. For a root with subfolders A and B, the root's files come
			// first, then A's, then B's, then those of A's subfolders.
			Que.Enqueue(dir);
			while (Que.Count != 0)
			{
				string currentDir = Que.Dequeue();
				try
				{
					//取得したディレクトリ直下のファイルすべて取得
					string[] file = Directory.GetFiles(currentDir, searchPattern, SearchOption.TopDirectoryOnly);
					Files.AddRange(file);
				}
				catch (Exception)
				{
					//（アクセス権がないフォルダは飛ばす）
				}
				try
				{
					if (searchSubfolders)
					{
						//指定されたディレクトリ直下のディレクトリすべて取得
						foreach (string str in Directory.GetDirectories(currentDir, "*.*", SearchOption.TopDirectoryOnly))
						{
							//ディレクトリだけキューに入れる
							Que.Enqueue(str);
						}
					}
				}
				catch (Exception)
				{
					//（アクセス権がないフォルダは飛ばす）
				}
			}
			return Files;
		}

		/// <summary>
		/// 全ファイルを取得する
		/// </summary>
		/// <param name="dir"></param>
		/// <param name="searchSubfolders">サブフォルダを含むか</param>
		/// <returns></returns>
		public static List<string> GetAllFile(string dir, bool searchSubfolders = true)
		{
			List<string> Files = new List<string>();
			Queue<string> Que = new Queue<string>();
			Que.Enqueue(dir);
			while (Que.Count != 0)
			{
				string currentDir = Que.Dequeue();
				try
				{
					//取得したディレクトリ直下のファイルすべて取得
					string[] file = Directory.GetFiles(currentDir, "*", SearchOption.TopDirectoryOnly);
					Files.AddRange(file);
				}
				catch (Exception)
				{
					//（アクセス権がないフォルダは飛ばす）
				}
				try
				{
					if (searchSubfolders)
					{
						//指定されたディレクトリ直下のディレクトリすべて取得
						foreach (string str in Directory.GetDirectories(currentDir, "*.*", SearchOption.TopDirectoryOnly))
						{
							//ディレクトリだけキューに入れる
							Que.Enqueue(str);
						}
					}
				}
				catch (Exception)
				{
					//（アクセス権がないフォルダは飛ばす）
				}
			}
			return Files;
		}

		/// <summary>
		/// タイトルを元にHashの値を取得する
		/// </summary>
		/// <param name="title"></param>
		/// <returns></returns>
		public static string GetHashedString(string title)
		{
			//文字列をbyte型配列に変換する
			byte[] bytes = Encoding.UTF8.GetBytes(title);

			//SHA256CryptoServiceProviderオブジェクトを作成
			SHA256CryptoServiceProvider sha256 = new SHA256CryptoServiceProvider();

			//ハッシュ値を計算する
			byte[] bs = sha256.ComputeHash(bytes);

			//byte型配列を16進数の文字列に変換
			StringBuilder result = new StringBuilder();
			// Each byte becomes two uppercase hex digits, so a SHA-256 hash always gives a
			// 64-character string.
			for (int i = 0; i < bs.Length; i++)
			{
				result.AppendFormat("{0:X2}", bs[i]);
			}

			return result.ToString();

		}

		//----暗号化解読------//
		/// <summary>
		/// 暗号化を行う
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		public static string Encryption(string str)
		{
			// The input is read as UTF-16, so each character gives two bytes. Decryption decodes
			// its output back with Encoding.Unicode.
			Byte[] inBuf = Encoding.Unicode.GetBytes(str);

			UInt32 size = (UInt32)inBuf.Length;

			// The output buffer is 1.5 times the input size, truncated: "abc" is 6 bytes, which
			// gives a 9-byte buffer.
			Byte[] outBuf = new byte[(int)(size * 1.5)];

			UInt32 outLen;

			// IntPtr.Size is 4 in a 32-bit process, and a process can load only native libraries
			// of its own bitness, so the matching library is chosen here.
			if (IntPtr.Size == 4) //32bit
			{
				outLen = encrypt32(inBuf, size, outBuf);
			}
			else //64bit
			{
				outLen = encrypt64(inBuf, size, outBuf);
			}
			List<byte> bytes = new List<byte>();
			//暗号化したデータをリストにする
			for (int i = 0; i < outLen; i++)
			{
				// Copies the first outLen bytes; if outLen were larger than outBuf, the indexing
				// would throw IndexOutOfRangeException.
				bytes.Add(outBuf[i]);
			}

			// The ciphertext is returned as UTF-8 text; Decryption turns it back into bytes with
			// Encoding.UTF8.GetBytes before decrypting.
			return Encoding.UTF8.GetString(bytes.ToArray());
		}

		/// <summary>
		/// 複合化を行う
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		public static string Decryption(string str)
		{
			Byte[] inBuf = Encoding.UTF8.GetBytes(str);

			UInt32 size = (UInt32)inBuf.Length;

			// The output buffer is the same size as the encrypted input.
			Byte[] outBuf = new byte[size];

			UInt32 outLen;


			if (IntPtr.Size == 4)
			{
				outLen = decrypt32(inBuf, size, outBuf);
			}
			else
			{
				outLen = decrypt64(inBuf, size, outBuf);
			}

			// Logs the input size and the returned length on every call.
			SystemLog.WriteInfo(string.Format("[FileUtil] Decryption 2 : {0} {1}", size, outLen));

			List<byte> bytes = new List<byte>();
			for (int i = 0; i < outLen; i++)
			{
				bytes.Add(outBuf[i]);
			}


			return Encoding.Unicode.GetString(bytes.ToArray());
		}

		//----暗号化解読------//
		public static void AddModifyRuleToEveryone(string filePath)
		{
			//アクセスルールを作成する
			FileSystemAccessRule rule =
				new FileSystemAccessRule(new NTAccount("everyone"), //対象ユーザ名
					FileSystemRights.Modify, //与えるルールの種類
					AccessControlType.Allow); //アクセスを許可するか拒否するか

			// Throws if the file does not exist or its security cannot be read, and nothing here
			// catches it.
			FileSecurity accessControl = File.GetAccessControl(filePath);

			//アクセスルールを与える
			accessControl.AddAccessRule(rule);

			//指定したファイルに、新規に作成したセキュリティ情報を適用する
			File.SetAccessControl(filePath, accessControl);
		}
	}

	/// <summary>
	/// Iniファイルアクセス
	/// </summary>
	/// 
	/// <remarks> Ver. 1.04 </remarks>
	///
	public class IniFile
	{
		/// <summary>拡張子</summary>
		public const string FileExtension = ".ini";

		/// <summary>INIファイル名</summary>
		private string IniPath { get; set; }
		/// <summary>エンコード</summary>
		private Encoding IniEncoding { get; set; }
		/// <summary>ファイルを読み込んだ際の内部データキャッシュ</summary>
		private List<string> IniCache { get; set; }
		/// <summary>自動更新</summary>
		private bool AutoRefresh { get; set; }

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="path">INIパス</param>
		/// <param name="encoding">エンコード(省略時はShift-JIS)</param>
		public IniFile(string path, Encoding encoding = null, bool autoRefresh = true)
		{
			// The cache starts empty, so a missing file gives an empty INI until a write creates
			// it.
			this.IniCache = new List<string>();
			this.IniPath = path;
			this.IniEncoding = encoding ?? Encoding.GetEncoding("shift_jis");
			this.AutoRefresh = autoRefresh;
			// Loads the file at once, even when autoRefresh is false.
			this.Refresh();
		}

		//===========================================================================================================
		//  内部制御処理

		/// <summary>
		/// Iniファイル読み込み
		/// </summary>
		public void Refresh()
		{
			// Forces a reload from disk whatever AutoRefresh is set to.
			this.UpdateCacheInner(true);
		}

		/// <summary>
		/// Ini情報の予備処理
		/// </summary>
		private void UpdateCache()
		{
			// With AutoRefresh off, the in-memory cache is the only source, and edits made to the
			// file by others stay unseen until Refresh is called.
			this.UpdateCacheInner(this.AutoRefresh);
		}

		private void UpdateCacheInner(bool isUpdate)
		{
			if (!isUpdate)
			{
				return;
			}
			// A missing file keeps the cache as it is rather than clearing it, so the earlier
			// content stays in use.
			if (!File.Exists(this.IniPath))
			{
				return;
			}

			StreamReader reader = new StreamReader(this.IniPath, this.IniEncoding);
			this.IniCache = new List<string>();
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				// IsSection sees the untrimmed line here, so an indented header keeps its comment
				// in the cache.
				if (this.IsSection(line))
				{
					int commentPos = line.IndexOf(";", StringComparison.Ordinal);
					if (commentPos > 0) //コメントを含むセクション名は複数存在すると困る
					{
						// A header such as "[Net];note" is stored as "[Net]", and WriteCache
						// writes it back without the comment.
						line = line.Substring(0, commentPos);
					}
				}
				IniCache.Add(line);
			}
			reader.Close();
		}

		/// <summary>
		/// Iniファイルへの書き込み
		/// </summary>
		private void WriteCache()
		{
			// Creating the file first empties it or makes it, then the writer rewrites every
			// cached line, comments included, each ending with Environment.NewLine.
			File.Create(this.IniPath).Close(); //書き込み準備

			StreamWriter writer = new StreamWriter(this.IniPath, false, this.IniEncoding);
			foreach (string lines in this.IniCache)
			{
				writer.WriteLine(lines);
			}
			writer.Close();
		}

		/// <summary>
		/// コメント判断
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		private bool IsComment(string str)
		{
			// Callers pass trimmed text, so blank and whitespace-only lines also count as
			// comments.
			return str.StartsWith(";") || str.StartsWith("#") || str == "";
		}

		/// <summary>
		/// セクション判断
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		private bool IsSection(string str)
		{

			// "[A]" and "[A];x" are sections, while "[A" and "[A] ;x" are not, because the space
			// before ';' stays after the cut.
			if (str.StartsWith("["))
			{
				int commentPos = str.IndexOf(";", StringComparison.Ordinal);
				if (commentPos > 0)
				{
					str = str.Substring(0, commentPos);
				}
				return str.EndsWith("]");
			}
			return false;
		}

		/// <summary>
		/// セクション名取得
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		private string GetSectionName(string str)
		{
			int commentPos = str.IndexOf(";", StringComparison.Ordinal);
			if (commentPos > 0)
			{
				str = str.Substring(0, commentPos); //[Section]; coment pattern
			}

			// Drops the two brackets: "[Net]" has length 5, so Substring(1, 3) gives "Net". Spaces
			// inside the brackets are kept, and the method is only valid on text for which
			// IsSection is true.
			int end = str.Length - 2;
			return str.Substring(1, end);
		}


		//===========================================================================================================
		//  INIファイル制御

		/// <summary>
		/// セクション一覧取得
		/// </summary>
		/// <returns>セクション一覧リスト</returns>
		public List<string> GetSections()
		{
			this.UpdateCache();
			List<string> lsReturn = new List<string>();

			// Duplicate section names are all returned, in file order.
			foreach (string value in IniCache)
			{
				string fix = value.Trim();
				if (this.IsComment(fix) || !this.IsSection(fix))
				{
					continue;
				}
				lsReturn.Add(this.GetSectionName(fix));
			}
			return lsReturn;
		}

		/// <summary>
		/// セクション存在判断
		/// </summary>
		/// <param name="section">セクション名</param>
		/// <returns>true : 成功, false : 失敗</returns>
		public bool ExistsSection(string section)
		{
			this.UpdateCache();
			// The match is exact and case-sensitive; GetSections loads the cache again first when
			// AutoRefresh is on.
			return this.GetSections().Contains(section);
		}

		/// <summary>
		/// セクションのIndex取得
		/// </summary>
		/// <param name="section">セクション名</param>
		/// <param name="secIndex">セクション名(返却用)</param>
		/// <returns>true : 成功, false : 失敗</returns>
		private bool GetSectionIndex(string section, out int secIndex)
		{
			bool result = false;
			secIndex = 0;

			// Stops at the first header that matches, so keys under a later duplicate of the
			// section cannot be found.
			foreach (var lines in IniCache.Select((value, index) => new { value, index }))
			{
				string fix = lines.value.Trim();
				if (this.IsComment(fix) || !this.IsSection(fix))
				{
					continue;
				}
				if (this.GetSectionName(fix) != section)
				{
					continue;
				}

				//結果を格納する
				secIndex = lines.index; //セクションのindex保持
				result = true;
				break;
			}
			return result;
		}

		/// <summary>
		/// keyのIndex取得
		/// </summary>
		/// <param name="section">セクション名</param>
		/// <param name="key">キー名</param>
		/// <param name="keyIndex">キー名(返却用)</param>
		/// <returns>true : 成功, false : 失敗</returns>
		private bool GetKeyIndex(string section, string key, out int keyIndex)
		{
			bool result = false;
			keyIndex = 0;
			int secIndex;
			if (!this.GetSectionIndex(section, out secIndex))
			{
				return false;
			}

			// Scans from the line after the section header up to the next header. The first line
			// whose text before its first '=' trims to key wins; "Port = 80" matches "Port".
			foreach (var lines in IniCache.Select((value, index) => new { value, index }))
			{
				string fix = lines.value.Trim();

				//セクションより上の場合
				if (secIndex >= lines.index)
				{
					continue;
				}
				if (this.IsComment(fix))
				{
					continue;
				}
				//別セクションの場合
				if (this.IsSection(fix))
				{
					break;
				}
				// A line without '=' splits into one part, so the whole line counts as the key
				// name; for such a line GetValueInner later returns null.
				string[] keys = fix.Split('=');
				//指定したキー名の場合
				if (keys.Length >= 1 && keys[0].Trim() == key)
				{
					keyIndex = lines.index;
					result = true;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// キー一覧取得
		/// </summary>
		/// <param name="section">セクション名</param>
		/// <returns>キー一覧(セクションが見つからなかった場合も空のリスト)</returns>
		public List<string> GetKeys(string section)
		{
			this.UpdateCache();
			List<string> result = new List<string>();

			int secIndex;
			if (!this.GetSectionIndex(section, out secIndex))
			{
				return result;
			}

			// Every non-comment line in the section adds a key name, including lines without '=',
			// and duplicates are kept.
			foreach (var lines in IniCache.Select((value, index) => new { value, index }))
			{
				string fix = lines.value.Trim();
				//セクションより上の場合
				if (secIndex >= lines.index)
				{
					continue;
				}
				if (this.IsComment(fix))
				{
					continue;
				}
				//別セクションの場合
				if (this.IsSection(fix))
				{
					break;
				}

				string[] keys = fix.Split('=');
				if (keys.Length < 1)
				{
					continue;
				}
				string key = keys[0].Trim();
				result.Add(key);
			}
			return result;
		}

		/// <summary>
		/// キー存在判断
		/// </summary>
		/// <param name="section">セクション名</param>
		/// <param name="key">キー名</param>
		/// <returns>true : 成功, false : 失敗</returns>
		public bool ExistKey(string section, string key)
		{
			this.UpdateCache();

			// Goes through GetKeys, so the match is exact and case-sensitive, and a missing
			// section gives false.
			return this.GetKeys(section).Contains(key);
		}

		/// <summary>
		/// キーの値を取得
		/// </summary>
		/// <param name="section">セクション名</param>
		/// <param name="key">キー名</param>
		/// <param name="def">デフォルト文字列</param>
		/// <returns>取得した値(エラー時はdef)</returns>
		public string GetValue(string section, string key, string def = "")
		{
			// A missing key or a line without '=' gives def. The raw value keeps trailing spaces,
			// so the quotes below are removed only when they close the line.
			string getValue = (string)this.GetValueInner(section, key) ?? def;
			//Trim "" for the return statement
			if (getValue.StartsWith("\"") && getValue.EndsWith("\""))
			{
				int end = getValue.Length - 2;
				// Removes one pair of quotes: "\"abc\"" has length 5, so Substring(1, 3) gives
				// abc. A quoted def is stripped too.
				getValue = getValue.Substring(1, end);
			}
			return getValue;
		}

		/// <summary>
		/// キーの値を取得
		/// </summary>
		/// <param name="section">セクション名</param>
		/// <param name="key">キー名</param>
		/// <param name="def">デフォルト</param>
		/// <returns>取得した値(エラー時はdef)</returns>
		public decimal GetValue(string section, string key, decimal def)
		{
			decimal result;
			// Quotes are not stripped here, so `Rate = "1.5"` gives def while `Rate = 1.5` parses.
			// The decimal SetValue writes values unquoted, so they read back. Parsing uses the
			// current culture.
			return !decimal.TryParse((string)this.GetValueInner(section, key) ?? "", out result) ? def : result;
		}

		private object GetValueInner(string section, string key)
		{
			this.UpdateCache();
			int keyIndex;
			if (!this.GetKeyIndex(section, key, out keyIndex))
			{
				return null;
			}

			string value = this.IniCache[keyIndex];

			// Splits at the first '=', so "a = b=c" gives "b=c".
			int eqCharPos = value.IndexOf("=", StringComparison.Ordinal);
			if (eqCharPos < 0)
			{
				return null;
			}

			return value.Substring(eqCharPos + 1).TrimStart();
		}

		/// <summary>
		/// セクション追加
		/// </summary>
		/// <param name="section">セクション名</param>
		/// <returns>true : 成功, false : 失敗</returns>
		public bool AddSection(string section)
		{
			this.UpdateCache();

			if (this.ExistsSection(section))
			{
				return false;
			}
			// A new section is always appended at the end of the file, and the file is written at
			// once.
			IniCache.Add("[" + section + "]");
			this.WriteCache();
			return true;
		}

		/// <summary>
		/// セクション削除
		/// </summary>
		/// <param name="section">セクション名</param>
		/// <returns>true : 成功, false : 失敗</returns>
		public bool EraseSection(string section)
		{
			this.UpdateCache();
			if (!this.ExistsSection(section))
			{
				return false;
			}

			//削除対象格納用
			List<int> targetLines = new List<int>();
			int secIndex;

			// ExistsSection has just succeeded on the same cache, so this lookup finds the header.
			if (this.GetSectionIndex(section, out secIndex))
			{
				targetLines.Add(secIndex);
			}

			// Collects the header and the first line for each key name. Comment and blank lines
			// inside the section are not collected, so they stay behind and follow whatever
			// section comes before.
			foreach (string key in this.GetKeys(section))
			{
				int keyIndex;
				if (this.GetKeyIndex(section, key, out keyIndex))
				{
					targetLines.Add(keyIndex);
				}
			}

			//削除
			foreach (int line in targetLines.OrderByDescending(x => x))
			{
				// The lines found are removed by index, from the last to the first, so that the
				// indexes not yet used stay valid and the same text in another section stays.
				IniCache.RemoveAt(line);
			}
			this.WriteCache();
			return true;
		}

		/// <summary>
		/// キー削除
		/// </summary>
		/// <param name="section">セクション名</param>
		/// <param name="key">キー名</param>
		/// <returns>true : 成功, false : 失敗</returns>
		public bool EraseKey(string section, string key)
		{
			this.UpdateCache();

			int keyIndex;
			if (!this.GetKeyIndex(section, key, out keyIndex))
			{
				return false;
			}

			// Removes only the first line that matches; a duplicate key further down the same
			// section stays.
			IniCache.RemoveAt(keyIndex);
			this.WriteCache();
			return true;
		}

		/// <summary>
		/// 文字列設定
		/// </summary>
		/// <param name="section">セクション名</param>
		/// <param name="key">キー名</param>
		/// <param name="value">値</param>
		/// <param name="isNewKey">キーが存在しない場合でも、キーを追加する</param>
		/// <returns>true : 成功, false : 失敗</returns>
		public bool SetValue(string section, string key, string value, bool isNewKey = true)
		{
			return this.SetValueInner(section, key, value, isNewKey);
		}

		/// <summary>
		/// 数値設定
		/// </summary>
		/// <param name="section">セクション名</param>
		/// <param name="key">キー名</param>
		/// <param name="value">値</param>
		/// <param name="isNewKey">キーが存在しない場合でも、キーを追加する</param>
		/// <returns>true : 成功, false : 失敗</returns>
		public bool SetValue(string section, string key, decimal value, bool isNewKey = true)
		{
			return this.SetValueInner(section, key, value, isNewKey);
		}

		/// <summary>
		/// 値設定
		/// </summary>
		/// <param name="section">セクション名</param>
		/// <param name="key">キー名</param>
		/// <param name="value">値</param>
		/// <param name="isNewKey">キーが存在しない場合でも、キーを追加する</param>
		/// <returns>true : 成功, false : 失敗</returns>
		private bool SetValueInner(string section, string key, object value, bool isNewKey = true)
		{
			this.UpdateCache();

			int keyIndex, targetIndex = 0;
			//キーが存在しない場合の追加
			if (isNewKey && !this.ExistKey(section, key))
			{
				if (!this.GetSectionIndex(section, out targetIndex))
				{
					//セクションとキーを追加
					IniCache.Add("[" + section + "]");
					// A missing section is appended at the end with a bare key line, which the
					// assignment below then fills in.
					IniCache.Add(key);
				}
				else
				{
					//キーを追加
					IniCache.Insert(targetIndex + 1, key);
				}
			}

			if (!this.GetKeyIndex(section, key, out keyIndex))
			{
				return false;
			}

			//キーの直下にイコールがあると想定
			if (value is decimal)
			{
				// Numbers are written unquoted in the default decimal format for the current
				// culture, which the decimal GetValue parses back.
				IniCache[keyIndex] = string.Format("{0} = {1}", key, value);
			}
			else
			{
				// The whole line is rebuilt as key = "value", so any spacing or comment that was
				// on it is lost. Strings are quoted, and the string GetValue strips those quotes.
				IniCache[keyIndex] = string.Format("{0} = \"{1}\"", key, value);
			}

			this.WriteCache();

			return true;
		}
	}

	public class Machin
	{
		/// <summary>
		/// Queries WMI for the computer system and returns its name property, or an empty string if
		/// reading the results throws.
		/// </summary>
		public static string GetComputerName()
		{
			//WMIのクエリ文字列
			string q =
				"SELECT * FROM Win32_ComputerSystem";

			//クエリの準備
			ManagementObjectSearcher search = new ManagementObjectSearcher();
			search.Query.QueryString = q;

			//クエリ結果の読み込み
			ManagementObjectCollection results = search.Get();

			string s = "";

			//クエリ結果の表示
			try
			{
				// When there are several results, the name from the last one is kept.
				foreach (ManagementObject invoke in results)
				{
					s = (string)invoke["name"];
				}
			}
			catch (System.Exception)
			{
				s = "";
			}

			return s;
		}

		public static string getDeviceUserId(string winUser)
		{
			string udid = "";
			try
			{

				// Builds an identifier from the baseboard serial number, then the product's
				// identifying number and UUID, in that order. If any step throws, whatever udid
				// holds at that point is returned, possibly unfiltered.
				ManagementObjectSearcher board_searcher = new ManagementObjectSearcher("root\\CIMV2",
					"SELECT * FROM Win32_BaseBoard");
				foreach (ManagementObject boardObj in board_searcher.Get())
				{
					// Casting a missing property gives null, and adding null to a string appends
					// nothing.
					udid += (string)boardObj["SerialNumber"];
				}

				//WMIのクエリ文字列
				string q =
					"SELECT * FROM Win32_ComputerSystemProduct";

				//クエリの準備
				ManagementObjectSearcher search = new ManagementObjectSearcher();
				search.Query.QueryString = q;

				//クエリ結果の読み込み
				ManagementObjectCollection results = search.Get();

				//クエリ結果の表示
				foreach (ManagementObject invoke in results)
				{
					udid += (string)invoke["identifyingnumber"];
					udid += (string)invoke["uuid"];
				}
				// After filtering, the hardware part is at most 250 characters, and the user
				// suffix adds at most 20, so the result is at most 270.
				udid = makeEnableUdidString(udid);
				if (udid.Length > 250)
				{
					udid = udid.Substring(0, 250);
				}

				udid = AddWinUserInfoToUdid(udid, winUser);
			}
			catch (System.Exception)
			{
			}

			return udid;
		}

		private static string AddWinUserInfoToUdid(string udid, string winUser)
		{
			// ユーザIDをBase64化（ライブラリ）
			string base64udid = System.Convert.ToBase64String(Encoding.Unicode.GetBytes(winUser));

			// 最大20文字にする（ユーザー情報の頭の部分は余計なので使わない）
			int strlen = 20 < base64udid.Length ? 20 : base64udid.Length;

			return udid + makeEnableUdidString(base64udid.Substring(base64udid.Length - strlen));
		}

		private static string makeEnableUdidString(string inStr)
		{
			// 半角英数字記号以外は@に置換して250文字に収める
			string tmpstr = Regex.Replace(inStr, "[^0-9A-Za-z!@#\\$%\\^&\\*\\(\\)_\\+\\-=\\[\\]\\{\\}\\|'\\.]", "@", RegexOptions.None);
			if (tmpstr.Length > 250)
			{
				tmpstr = tmpstr.Substring(0, 250);
			}
			return tmpstr;
		}
	}

	public static class MutexUtil
	{
		/// <summary>
		/// Mutexを取得して、既に起動してたらfalseを返す
		/// </summary>
		/// <param name="mutex"></param>
		/// <param name="id"></param>
		/// <returns></returns>
		public static bool CanStartup(ref Mutex mutex, string id)
		{
			bool createdNew;
			// The calling thread owns the mutex only when this call created it. The caller must
			// keep the Mutex referenced and call Release from that same thread, because
			// ReleaseMutex needs the owning thread.
			mutex = new Mutex(true, id, out createdNew);

			if (!createdNew)
			{
				// This handle is closed without ever being owned, and the caller gets false. The
				// ref parameter still refers to the closed object.
				mutex.Close();
				return false;
			}
			return true;
		}

		/// <summary>
		/// Mutexを開放する
		/// </summary>
		/// <param name="mutex"></param>
		public static void Release(Mutex mutex)
		{
			try
			{
				// ReleaseMutex throws when the thread does not own the mutex or the handle is
				// already closed. Both calls share one try, so if it throws, Close is skipped as
				// well.
				mutex?.ReleaseMutex();
				mutex?.Close();
			}
			catch
			{
			}
		}
	}

}
