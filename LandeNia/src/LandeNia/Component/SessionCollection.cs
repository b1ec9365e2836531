/*
 * Holds sessions in a list and looks them up by session file name or by token. It takes no lock of
 * its own; SessionService locks its shared instance when it uses it.
 */
using System.Collections.Generic;
using IO = System.IO;
using NorneTia;
using CommonUtil;

namespace LandeNia.Component
{
    public class SessionCollection
    {
        /// <summary>
        /// Insertion order is kept, and every lookup stops at the first match in that order.
        /// </summary>
        private List<Session> Items;

        public int Count
        {
            get => Items.Count;
        }

        public Session this[int index]
        {
            get => Items[index];
        }

        public SessionCollection()
        {
            Items = new List<Session>();
        }

        public void Add(Session ss)
        {
            Items.Add(ss);
        }

        public void Clear()
        {
            Items.Clear();
        }

        /// <summary>
        /// Both names are cut to the file name without folder or extension before CompareNoCase, so
        /// "C:\s\abc.txt" matches an entry whose Filename ends in "abc.txt". Only the first match
        /// is flagged Removed and dropped. With no match, null is passed to List.Remove, which
        /// leaves the list unchanged unless a null entry was added.
        /// </summary>
        public void Remove(string name)
        {
            Session removeSession = null;
            name = IO.Path.GetFileNameWithoutExtension(name);
            foreach (Session session in Items)
            {
                var fn = IO.Path.GetFileNameWithoutExtension(session.Filename);
                if (fn.CompareNoCase(name))
                {
                    session.Removed = true;
                    removeSession = session;
                    break;
                }
            }
            Items.Remove(removeSession);
        }

        public bool Exist(string name)
        {
            name = IO.Path.GetFileNameWithoutExtension(name);
            foreach (Session session in Items)
            {
                var fn = IO.Path.GetFileNameWithoutExtension(session.Filename);
                if (fn.CompareNoCase(name))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first session whose token matches, or null when none does.
        /// </summary>
        public Session GetSession(string token)
        {
            foreach (Session ss in Items)
            {
                if (ss.Token.CompareNoCase(token))
                {
                    return ss;
                }
            }
            return null;
        }
    }
}
