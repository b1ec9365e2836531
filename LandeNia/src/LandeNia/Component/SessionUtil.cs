using System;
using System.Collections.Generic;
using IO = System.IO;
using NorneTia;
using CommonUtil;

namespace LandeNia.Component
{
    public static class SessionUtil
    {
        /// <summary>
        /// セッションファイルの名前を自動で作成する
        /// </summary>
        public static string GetNewSessionFileName()
        {
            return IO.Path.Combine(Directory.Session, Guid.NewGuid().ToString("N") + ".txt");
        }

        /// <summary>
        /// Reads the session files from disk on each call instead of using the live collection.
        /// Only the sessions of winUser are listed.
        /// </summary>
        public static List<Session> GetSessionList(string winUser)
        {
            var ret = new List<Session>();

            foreach (string f in FileUtil.FindFile(Directory.Session, "*.txt"))
            {
                var ss = new Session();
                if (ss.Open(f)) 
                {
                    if (ss.CanListup(winUser))
                    {
                        ret.Add(ss);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the first matching session on disk, or null when there is none.
        /// </summary>
        public static Session GetSession(string devKey, string appId, string winUser)
        {
            foreach (var ss in GetSessionList(winUser))
            {
                if(ss.Same(devKey, appId, winUser))
                {
                    return ss;
                }
            }

            return null;
        }
    }
}
