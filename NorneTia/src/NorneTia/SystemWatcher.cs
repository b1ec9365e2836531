/*
 * Keeps one timestamp in an encrypted XML file named NorneTia in the Directory.Console folder.
 * Create writes the current time only when the file is missing. Open decrypts the file and copies
 * the parsed time into this instance, and Overwrite rewrites the file from SystemTime only when it
 * already exists. Writing runs through CreateXmlDom, CreateXmlString and FileUtil.Encryption;
 * reading runs through FileUtil.Decryption and ParseXmlString, so both sides depend on the same
 * tag names. Failures are logged and reported as false, except OpenSystemWatcherStr, which throws
 * when parsing fails.
 */
using CommonUtil;
using System;
using System.Xml;
using System.Xml.Linq;


namespace NorneTia
{
    //-------------------------------------------
    // 機能：利用システムユティリティのシステム情報クラスです
    // 説明：利用したシステムに関する情報をファイルへ保存します。
    //-------------------------------------------

    public class SystemWatcher
    {
        /// <summary>
        /// Shared by writing and parsing; renaming either tag makes existing files unreadable,
        /// because ParseXmlString then finds no root node.
        /// </summary>
        private const string Tag_Root = "システム情報";
        private const string Tag_SystemTime = "システム時間";

        #region メンバ

        //システム時間
        public DateTime SystemTime { get; set; }
        #endregion

        #region ファイル操作

        //ファイル名称
        public string Filename
        {
            // Combines the folder from Directory.Console with the fixed name "NorneTia"; the file
            // has no extension.
            get { return System.IO.Path.Combine(Directory.Console, "NorneTia"); }
        }
        //ファイルをオープンします。
        public Boolean Open()
        {
            Boolean ret = false;
            try
            {
                // Creates the folder only; FileMode.Open still throws when the file is missing,
                // and that is caught below so Open returns false.
                Util.CreateAppDirectory();
                string filestr;
                // FileShare.ReadWrite lets the file be read while another handle has it open for
                // writing.
                using (System.IO.FileStream fs = new System.IO.FileStream(Filename, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(fs))
                        filestr = sr.ReadToEnd();

                // A parse failure throws inside OpenSystemWatcherStr and is caught below, leaving
                // SystemTime unchanged and Open returning false.
                ret = OpenSystemWatcherStr(Filename, filestr);
            }
            catch (Exception ex)
            {
                SystemLog.Write("Failed:SystemWatcher.Open=" + ex.Message);
            }

            return ret;
        }


        //ファイル文字列からファイルをオープンします。
        public Boolean OpenSystemWatcherStr(string SystemWatcherFile, string SystemWatcherStr)
        {
            // Parses into a temporary instance, and only its SystemTime is copied into this one.
            SystemWatcher watcherBase = ParseXmlString(FileUtil.Decryption(SystemWatcherStr));

            if (watcherBase == null)
                throw new Exception("SystemWatcher Xml Error");

            this.SystemTime = watcherBase.SystemTime;
            return true;
        }

        //ファイルの存在確認
        public Boolean Exists()
        {
            return FileUtil.ExistsFile(this.Filename);
        }
        //初期値を与えてまだ無いなら保存します。
        public Boolean Create()
        {
            Boolean ret = false;
            try
            {
                // When the file exists it is left untouched and SystemTime is not set, so the
                // instance holds the current time only when this call wrote the file.
                if (FileUtil.ExistsFile(this.Filename))
                    return true;

                Util.CreateAppDirectory();
                // Must be set before serializing, since SystemWatcherStr reads SystemTime.
                this.SystemTime = DateTime.Now;

                string str = SystemWatcherStr();
                // StreamWriter with a path creates the file or truncates an existing one.
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(Filename))
                {
                    sw.Write(str);
                }
                SystemLog.Write("Create a new system file.");
                ret = true;
            }
            catch (Exception ex)
            {
                SystemLog.Write("Failed:SystemWatcher.Save=" + ex.Message);
            }

            return ret;
        }

        //システムウォッチャファイルの文字列
        public string SystemWatcherStr()
        {
            return FileUtil.Encryption(CreateXmlString());
        }

        public Boolean Overwrite()
        {
            Boolean ret = false;
            try
            {
                // Returning true without writing when there is no file means Overwrite never
                // creates one; Create has to run first.
                if (StringExtensions.IsEmpty(Filename))
                    return true;
                if (!FileUtil.ExistsFile(Filename))
                    return true;
                Util.CreateAppDirectory();
                string xmlstr = CreateXmlString();
                xmlstr = FileUtil.Encryption(xmlstr);
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(Filename))
                {
                    sw.Write(xmlstr);
                }
                ret = true;
            }
            catch (Exception ex)
            {
                SystemLog.Write("Failed:SystemWatcher.Overwrite=" + ex.Message);
            }
            return ret;
        }

        #endregion


        #region xmlの入出力

        //--------------------------------
        // 機能： Xml文字列をパースします。
        // 返値： Xmlをパースして生成したSystemWatcherを返します。
        //--------------------------------
        public static SystemWatcher ParseXmlString(string xmlString)
        {
            // Empty input gives null, which OpenSystemWatcherStr turns into an exception.
            if (StringExtensions.IsEmpty(xmlString))  //空の物は出力しない
                return null;
            try
            {
                XmlDocument doc = new XmlDocument();
                // With XmlResolver set to null, LoadXml resolves no external DTDs or entities.
                doc.XmlResolver = null;
                doc.LoadXml(xmlString);
                // Selects a child of the document by name, so the root is found only when the
                // document element is named Tag_Root.
                XmlNode root = doc.SelectSingleNode(Tag_Root);
                if (root != null)
                {
                    return ParseXmlDom(root);
                }
            }
            catch (Exception ex)
            {
                SystemLog.Write("Failed:SystemWatcher.OpenXml=" + ex.Message);
            }
            return null;
        }

        //--------------------------------
        // 機能：Dom文字列をパースします。
        // 返値：Domをパースして生成したSystemWatcherを返します。
        //--------------------------------
        public static SystemWatcher ParseXmlDom(XmlNode node)
        {
            return new SystemWatcher
            {
                SystemTime = (ParseUtil.StrToDateTime(node.SelectSingleNode(Tag_SystemTime)?.InnerText ?? string.Empty))
            };
        }


        //--------------------------------
        // 機能：Xml文字列を生成します。
        //--------------------------------
        public string CreateXmlString()
        {
            string ret = "";
            try
            {
                // XElement.ToString writes indented XML with no declaration; on failure this
                // method returns "".
                ret = CreateXmlDom().ToString();
            }
            catch (Exception ex)
            {
                SystemLog.Write("Failed:SystemWatcher.CreateXmlString=" + ex.Message);
            }
            return ret;
        }

        //--------------------------------
        // 機能：Dom文字列を生成します。
        //--------------------------------
        public XElement CreateXmlDom()
        {
            // A DateTime given as element content is written in XML Schema dateTime form, which
            // ParseXmlDom must read back through ParseUtil.StrToDateTime.
            return new XElement(Tag_Root
                         , new XElement(Tag_SystemTime, this.SystemTime)
                           );
        }

        #endregion
    }

}
