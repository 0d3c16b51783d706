using System.Collections;

namespace PowerShellServer.core
{
    /// <summary>
    /// Holds the sessions shared by all clients. Every access locks on the cache instance.
    /// </summary>
    internal class SessionCache
    {
        private ArrayList sessions = new ArrayList();

        public void AddSession(NegotiatedSession session)
        {
            lock (this)
            {
                sessions.Add(session);
            }
        }

        public NegotiatedSession FindSession(string domain, string user, string target)
        {
            string key = NegotiatedSession.a(
                domain, user, target);
            
            lock (this)
            {
                foreach (NegotiatedSession session in sessions)
                {
                    // Returns the first session whose key matches and whose d() is true, or null
                    // if there is none.
                    if (key == session.a() && session.d())
                        return session;
                }
            }
            
            return null; 
        }

        public void RemoveExpired()
        {
            lock (this)
            {
                // Walks backwards so that RemoveAt does not shift entries that have not been
                // visited yet.
                for(int index = sessions.Count-1; index>=0; index--)
                {
                    NegotiatedSession session = (NegotiatedSession)sessions[index];
                    if (!session.d() || !session.b())
                    {
                        sessions.RemoveAt(index);
                        // The session is taken out of the list before g() is called on it.
                        session.g();
                    }
                }
            }
        }

    }
}
