using System;

namespace PowerShellServer.core
{
    /// <summary>
    /// A cached SSPI credentials handle of AuthenticationClient (counterpart: 003 ContextEntry):
    /// its key (domain, user, target), use count and expiry.
    /// </summary>
    internal class NegotiatedSession
    {
        private string key;
        private CredentialHandle credentials;
        private int useCount;
        private bool valid;
        private DateTime expiry;
        private object sync = new object();

        public NegotiatedSession(string domain, string user, string target, CredentialHandle credentials)
        {
            this.key = a(domain, user, target);
            this.credentials = credentials;
        }

        public static string a(string domain, string user, string target)
        {
            return String.Format("{0}\\{1}@{2}", domain, user, target);
        }

        public string a()
        {
            return key;
        }

        public CredentialHandle c()
        {
            return credentials;
        }

        public int f()
        {
            lock (sync)
            {
                return ++useCount;
            }
        }

        public void e()
        {
            lock (sync)
            {
                useCount--;
            }
        }

        public bool b()
        {
            lock (sync)
            {
                return useCount > 0;
            }
        }

        public void a(bool active)
        {
            lock (sync)
            {
                valid = active;
                if (active)
                {
                    expiry = DateTime.Now.AddSeconds(AuthenticationClient.GetTicketLifetime());
                }
            }
        }

        public bool d()
        {
            lock (sync)
            {
                return valid && expiry > DateTime.Now;
            }
        }

        public void g()
        {
            lock (sync)
            {
                if (credentials != null)
                {
                    SspiApi.FreeCredentialsHandle(credentials);
                    credentials = null;
                    valid = false;
                }
            }
        }
    }
}
