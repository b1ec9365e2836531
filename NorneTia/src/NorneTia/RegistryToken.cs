/*
 * Stores token data in the registry under the same base key as DummyRegistryData. Write splits
 * session text into 1000-character chunks. It stores each chunk under a fresh GUID-derived name in
 * subkey "vss", then writes the comma-joined chunk names, encrypted, under the token's own name in
 * "vst". ReadSession and Delete follow that index back to the chunks. A separate "it" subkey
 * records tokens marked as imported, and every public method logs exceptions and returns false,
 * null or nothing.
 */
using CommonUtil;
using System;
using System.Collections.Generic;


namespace NorneTia
{
    //--------------------------------------------
    // 機能：レジストリトークンクラス
    // 説明：レジストリへトークン情報を保存します。
    //--------------------------------------------
    public static class RegistryToken
    {
        /// <summary>
        /// Same base path as in DummyRegistryData; both classes must agree on it.
        /// </summary>
        const string RegistryBase = "Software\\Pribedex2\\";

        //--------------------------------------------
        // 機能：トークン情報の存在を確認します。
        //--------------------------------------------
        public static Boolean Exist(string token)
        {
            try
            {
                // Checks only the index entry in "vst" and not the chunks in "vss", so ReadSession
                // can still return null for a token reported as present.
                return RegistryUtil.Exist(RegistryBase + "vst", RegName(token));
            }
            catch (Exception ex)
            {
                SystemLog.WriteError(ex.Message);
                return false;
            }
        }

        #region 基本操作（作成・取得・削除・リスト）

        //--------------------------------------------
        // 機能：レジストリへ保存するトークン名称を作成します。
        //--------------------------------------------
        static String RegName(string token)
        {
            // Hyphens are removed before encrypting, so "ab-cd" and "abcd" map to the same value
            // name; every method here goes through this, so a token is matched with or without
            // hyphens.
            return FileUtil.Encryption(token.Replace("-", ""));
        }

        //--------------------------------------------
        // 機能：レジストリ内のトークン名称を全て取得します。
        //--------------------------------------------
        public static string[] List()
        {
            try
            {
                string[] names = null;
                // names receives the value names found in "vst", each one an encrypted token name
                // written by Write.
                RegistryUtil.List(RegistryBase + "vst", out names);
                if (names == null)
                    return null;
                for (int i = 0; i < names.Length; i++)
                {
                    // Decrypting gives back each token without its hyphens, because RegName
                    // removed them before encrypting; the array is overwritten in place and
                    // returned.
                    names[i] = FileUtil.Decryption(names[i]);
                }

                return names;
            }
            catch (Exception ex)
            {
                SystemLog.WriteError(ex.Message);
            }

            // Reached only after an exception has been logged.
            return null;
        }

        //--------------------------------------------
        // 機能：レジストリからトークン情報を取得します。
        // パラメタ：token = トークンのハッシュ値
        //--------------------------------------------
        public static String ReadSession(string token)
        {
            try
            {
                object obj;
                // The index value is the encrypted, comma-separated list of chunk names that Write
                // stored for this token.
                RegistryUtil.Read(RegistryBase + "vst", RegName(token), out obj);
                if (obj == null)
                    return null;
                string ret = "";
                // Chunk names are GUID hex strings without separators, so a comma can only be a
                // delimiter.
                string[] list = FileUtil.Decryption(obj.ToString()).Split(new char[] { ',' });
                for (int i = 0; i < list.Length; i++)
                {
                    // Chunks are read in index order and appended, which rebuilds the original
                    // text because Write recorded the names in split order.
                    RegistryUtil.Read(RegistryBase + "vss", RegName(list[i]), out obj);
                    // One missing chunk makes the whole result null instead of partial text.
                    if (obj == null)
                        return null;
                    ret += obj.ToString();
                }

                return ret;
            }
            catch (Exception ex)
            {
                SystemLog.WriteError(ex.Message);
            }

            return null;
        }

        //--------------------------------------------
        // 機能：レジストリへトークン情報を保存します。
        // パラメタ：token = トークンのハッシュ値
        //            session = 保存するトークン情報
        //--------------------------------------------
        public static void Write(string token, string sessionStr)
        {
            try
            {
                // Example: a 2500-character session gives chunks of 1000, 1000 and 500 characters.
                List<string> list = separate(sessionStr, 1000);
                string str,rname = "";
                for (int i = 0; i < list.Count; i++)
                {
                    // Each chunk gets a new random 32-character name, so chunk names do not depend
                    // on the token or on the content.
                    str = Guid.NewGuid().ToString().Replace("-", "");
                    RegistryUtil.Write(RegistryBase + "vss", RegName(str), list[i]);
                    if (0 < i)
                        rname += ",";
                    rname += str;
                }
                // The index is written only after every chunk; if a chunk write throws, no index
                // is written and the exception is logged below.
                RegistryUtil.Write(RegistryBase + "vst", RegName(token), FileUtil.Encryption(rname));
                // Decoy values are added after each completed save; an exception there is also
                // caught and logged by this method.
                DummyRegistryData.WriteDummyData();
            }
            catch (Exception ex)
            {
                SystemLog.WriteError(ex.Message);
            }
        }

        /// <summary>
        /// Splits str into pieces of size characters, with a shorter last piece. An empty string
        /// gives an empty list. size must be positive, or the division throws.
        /// </summary>
        static List<string> separate(string str, int size)
        {
            // n full pieces and m leftover characters: length 2500 with size 1000 gives n=2 and
            // m=500.
            int n = str.Length / size;
            int m = str.Length % size;
            List<string> ret = new List<string>();
            for (int i = 0; i < n; i++)
            {
                ret.Add(str.Substring(size * i, size));
            }
            // Added only when there is a remainder, so a length that is an exact multiple of size
            // gives no empty trailing piece.
            if (0 < m)
                ret.Add(str.Substring(size * n));

            return ret;
        }

        //--------------------------------------------
        // 機能：レジストリからトークン情報を削除します。
        // パラメタ：token = トークンのハッシュ値
        //--------------------------------------------
        public static void Delete(string token)
        {
            try
            {
                object obj;
                RegistryUtil.Read(RegistryBase + "vst", RegName(token), out obj);
                // Without an index value the chunk names are unknown, so only the index delete
                // below runs.
                if (obj != null)
                {
                    string[] list = FileUtil.Decryption(obj.ToString()).Split(new char[] { ',' });
                    for (int i = 0; i < list.Length; i++)
                    {
                        RegistryUtil.Delete(RegistryBase + "vss", RegName(list[i]));
                    }
                }
                // The index is removed after its chunks and runs even when no index was found.
                RegistryUtil.Delete(RegistryBase + "vst", RegName(token));
            }
            catch (Exception ex)
            {
                SystemLog.WriteError(ex.Message);
            }
        }
        #endregion

        #region One shot token

        //--------------------------------------------
        // 機能：一回限りの有効なトークン情報の存在を確認します。
        //--------------------------------------------
        public static Boolean ExistImported(string token)
        {
            try
            {
                // The "it" subkey is separate from "vst", so imported-token flags and stored
                // sessions never share value names.
                return RegistryUtil.Exist(RegistryBase + "it", RegName(token));
            }
            catch (Exception ex)
            {
                SystemLog.WriteError(ex.Message);
                return false;
            }
        }

        //--------------------------------------------
        // 機能：レジストリへ一回限りの有効なトークン情報を保存します。
        // パラメタ：token = トークンのハッシュ値
        //--------------------------------------------
        public static void WriteImported(string token)
        {
            try
            {
                // Only the presence of the value matters to ExistImported; the random number
                // stored is not read back in this class.
                RegistryUtil.Write(RegistryBase + "it", RegName(token), new Random().Next(1000000, 2000000));
            }
            catch (Exception ex)
            {
                SystemLog.WriteError(ex.Message);
            }
        }
        #endregion

    }
}
