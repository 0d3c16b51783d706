/*
 * Holds the settings for one connection as fields behind properties, with the port defaulting to
 * 22, the timeout to 10 and the authentication mode to code 5. Three settings (authentication
 * mode, certificate store type and firewall type) are stored as integer codes. For each of these,
 * a Set method stores the code unchecked, a string getter maps the code to a text through a
 * switch, and a string setter normalizes the incoming text and matches it to a code. These setters
 * keep the previous code when normalization yields null or nothing matches, so an unrecognized
 * value is silently ignored. Every other property stores whatever it is given.
 */
using System;
using System.Management.Automation;

namespace App.Text
{
    internal sealed class ConnectionSettings2
    {
        #region authmode

        /// <summary>
        /// Code read by the AuthMode getter; only 2, 3 and 5 have their own cases, and the default
        /// of 5 is one of them.
        /// </summary>
        private int authMode = 5;

        /// <summary>
        /// Stores the code without any range check, so for example SetAuthMode(9) makes the
        /// AuthMode getter fall into its default branch.
        /// </summary>
        public void SetAuthMode(int mode)
        {
            authMode = mode;
        }

        public string AuthMode
        {
            get
            {
                string J;
                // Maps the stored code back to a text; this is the only way the code is exposed as
                // a string.
                switch (authMode)
                {
                    case 2:
                        J = StringDecryptor.DecryptString3(1537393682);
                        break;
                    case 3:
                        J = StringDecryptor.DecodeString2(838501654);
                        break;
                    case 5:
                        J = StringDecryptor.DecodeString3(1452862083);
                        break;
                    default:
                        J = StringDecryptor.DecryptString(1421193919);
                        break;
                }
                return J;
            }
            set
            {
                // A null assignment is replaced by a fixed text before normalizing, the same call
                // that supplies the certSubject default, and the two numbers are passed through
                // unchanged.
                string mode = StringHelper.Normalize(value ?? StringDecryptor.Decode(1153487716), 856, 875);
                // A null result drops the assignment and keeps the current code.
                if (mode == null)
                    return;
                // The checks run in order and the first match wins; they go through
                // CertificateHelper.MatchesName rather than the plain equality used by the
                // CertStoreType setter.
                if (CertificateHelper.MatchesName(mode, StringDecryptor.DecodeString2(838501655), 846, 895))
                    SetAuthMode(2);
                else if (CertificateHelper.MatchesName(mode, StringDecryptor.DecryptString2(2062723191), 905, 952))
                    SetAuthMode(3);
                else if (CertificateHelper.MatchesName(mode, StringDecryptor.DecryptString(1421193839), 172, 157))
                    SetAuthMode(5);
            }
        }

        #endregion
        #region certpassword

        /// <summary>
        /// Instance field initializers run each time an object is created, so every string default
        /// below is fetched once per instance, in declaration order.
        /// </summary>
        private string certPassword = StringDecryptor.DecryptString(1421193919);

        public string CertPassword
        {
            get { return certPassword; }
            set { certPassword = value; }
        }

        #endregion
        #region certstore

        private string certStore = StringDecryptor.DecodeString(1698793334);

        public string CertStore
        {
            get { return certStore; }
            set { certStore = value; }
        }

        #endregion
        #region certstoreType

        /// <summary>
        /// Recognized codes are 0, 1, 2, 3, 6, 7 and 11; the gaps (4, 5, 8 to 10) and anything else
        /// reach the getter's default branch.
        /// </summary>
        private int certStoreType = 0;

        /// <summary>
        /// No check against the recognized codes; SetCertStoreType(6) makes the getter take case 6.
        /// </summary>
        public void SetCertStoreType(int type)
        {
            certStoreType = type;
        }

        public string CertStoreType
        {
            get
            {
                string J;
                switch (certStoreType)
                {
                    case 0:
                        J = StringDecryptor.GetText(1768585155);
                        break;
                    case 1:
                        J = StringDecryptor.DecodeString(1698793317);
                        break;
                    case 2:
                        J = StringDecryptor.Decode(1153487792);
                        break;
                    case 3:
                        J = StringDecryptor.DecryptString2(2062723190);
                        break;
                    case 6:
                        J = StringDecryptor.DecryptText(226261385);
                        break;
                    case 7:
                        J = StringDecryptor.GetText(1768585164);
                        break;
                    case 11:
                        J = StringDecryptor.DecodeString(1698793316);
                        break;
                    default:
                        J = StringDecryptor.Decode(1153487716);
                        break;
                }
                return J;
            }
            set
            {
                // As with AuthMode, a null value is swapped for a fixed text before normalizing,
                // and a null result leaves certStoreType unchanged.
                string type = StringHelper.Normalize(value ?? StringDecryptor.DecryptString3(1537393799), 174, 157);
                if (type == null)
                    return;
                // The plain == here is an exact, case-sensitive ordinal comparison, so the
                // normalized text must equal one of the seven texts exactly; otherwise the code
                // stays as it was.
                if (type == StringDecryptor.Decode(1153487793))
                    SetCertStoreType(0);
                else if (type == StringDecryptor.DecodeString(1698793319))
                    SetCertStoreType(1);
                else if (type == StringDecryptor.GetText(1768585165))
                    SetCertStoreType(2);
                else if (type == StringDecryptor.DecryptText(226261382))
                    SetCertStoreType(3);
                else if (type == StringDecryptor.DecryptString2(2062723189))
                    SetCertStoreType(6);
                else if (type == StringDecryptor.Decode(1153487806))
                    SetCertStoreType(7);
                else if (type == StringDecryptor.DecodeString(1698793318))
                    SetCertStoreType(11);
            }
        }

        #endregion
        #region certsubject

        /// <summary>
        /// Starts with the same text that the CertStoreType getter returns for an unknown code.
        /// </summary>
        private string certSubject = StringDecryptor.Decode(1153487716);

        public string CertSubject
        {
            get { return certSubject; }
            set { certSubject = value; }
        }

        #endregion
        #region command

        private string command = StringDecryptor.DecryptString(1421193919);

        public string Command
        {
            get { return command; }
            set { command = value; }
        }

        #endregion
        #region compressionalgorithms

        private string compressionAlgorithms = StringDecryptor.DecodeString(1698793320);

        public string CompressionAlgorithms
        {
            get { return compressionAlgorithms; }
            set { compressionAlgorithms = value; }
        }

        #endregion
        #region config

        /// <summary>
        /// Defaults to null rather than an empty array; the getter hands out the stored array
        /// itself, so changing its elements changes these settings.
        /// </summary>
        private string[] config = null;

        public string[] Config
        {
            get { return config; }
            set { config = value; }
        }

        #endregion
        #region credential

        /// <summary>
        /// Null by default, with no fallback built here.
        /// </summary>
        private PSCredential credential = null;

        public PSCredential Credential
        {
            get { return credential; }
            set { credential = value; }
        }

        #endregion
        #region encryptionalgorithms

        private string encryptionAlgorithms = StringDecryptor.DecryptString3(1537393692);

        public string EncryptionAlgorithms
        {
            get { return encryptionAlgorithms; }
            set { encryptionAlgorithms = value; }
        }

        #endregion
        #region firewall

        /// <summary>
        /// The same call also supplies the value the FirewallType setter substitutes for a null
        /// assignment.
        /// </summary>
        private string firewallHost = StringDecryptor.DecryptString2(2062723258);

        public string FirewallHost
        {
            get { return firewallHost; }
            set { firewallHost = value; }
        }

        private string firewallPassword = StringDecryptor.DecodeString4(748154502);

        public string FirewallPassword
        {
            get { return firewallPassword; }
            set { firewallPassword = value; }
        }

        /// <summary>
        /// Zero by default and stored without a range check, as with Port.
        /// </summary>
        private int firewallPort = 0;

        public int FirewallPort
        {
            get { return firewallPort; }
            set { firewallPort = value; }
        }

        /// <summary>
        /// Default 0, the first case of the FirewallType getter; any value outside 0 to 3 reaches
        /// its default branch.
        /// </summary>
        private int firewallType = 0;

        public void SetFirewallType(int type)
        {
            firewallType = type;
        }

        public string FirewallType
        {
            get
            {
                string J;
                switch (firewallType)
                {
                    case 0:
                        J = StringDecryptor.DecodeString3(1452862084);
                        break;
                    case 1:
                        J = StringDecryptor.DecryptString(1421193838);
                        break;
                    case 2:
                        J = StringDecryptor.DecodeString4(748154442);
                        break;
                    case 3:
                        J = StringDecryptor.DecryptString3(1537393693);
                        break;
                    default:
                        J = StringDecryptor.DecodeString2(838501840);
                        break;
                }
                return J;
            }
            set
            {
                // A null assignment becomes the firewallHost default text before normalizing; a
                // null result leaves firewallType unchanged.
                string type = StringHelper.Normalize(value ?? StringDecryptor.DecryptString2(2062723258), 600, 619);
                if (type == null)
                    return;
                // The checks run in order and the first MatchesName hit wins; with no hit, the
                // previous firewall type remains.
                if (CertificateHelper.MatchesName(type, StringDecryptor.DecodeString3(1452862085), 203, 250))
                    SetFirewallType(0);
                else if (CertificateHelper.MatchesName(type, StringDecryptor.DecryptText(226261383), 660, 677))
                    SetFirewallType(1);
                else if (CertificateHelper.MatchesName(type, StringDecryptor.DecodeString4(748154443), 821, 772))
                    SetFirewallType(2);
                else if (CertificateHelper.MatchesName(type, StringDecryptor.DecodeString(1698793321), 107, 90))
                    SetFirewallType(3);
            }
        }

        /// <summary>
        /// Shares its default call with password and sshAccept.
        /// </summary>
        private string firewallUser = StringDecryptor.GetText(1768584998);

        public string FirewallUser
        {
            get { return firewallUser; }
            set { firewallUser = value; }
        }

        #endregion
        #region force

        private bool force = false;

        public bool Force
        {
            get { return force; }
            set { force = value; }
        }

        #endregion
        #region localip

        /// <summary>
        /// Plain stored text; nothing here parses or checks it as an address.
        /// </summary>
        private string localIP = StringDecryptor.DecodeString(1698793354);

        public string LocalIP
        {
            get { return localIP; }
            set { localIP = value; }
        }

        #endregion
        #region logfile

        private string logFile = StringDecryptor.DecodeString3(1452862082);

        public string LogFile
        {
            get { return logFile; }
            set { logFile = value; }
        }

        #endregion
        #region password

        private string password = StringDecryptor.GetText(1768584998);

        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        #endregion
        #region port

        /// <summary>
        /// Defaults to 22 and accepts any int, including zero or negative values.
        /// </summary>
        private int port = 22;

        public int Port
        {
            get { return port; }
            set { port = value; }
        }

        #endregion
        #region server

        /// <summary>
        /// Shares its default call with user.
        /// </summary>
        private string server = StringDecryptor.DecodeString3(1452862072);

        public string Server
        {
            get { return server; }
            set { server = value; }
        }

        #endregion
        #region sshaccept

        private string sshAccept = StringDecryptor.GetText(1768584998);

        public string SSHAccept
        {
            get { return sshAccept; }
            set { sshAccept = value; }
        }

        #endregion
        #region timeout

        /// <summary>
        /// Defaults to 10 and is stored as given, with no range check.
        /// </summary>
        private int timeout = 10;

        public int Timeout
        {
            get { return timeout; }
            set { timeout = value; }
        }

        #endregion
        #region user

        private string user = StringDecryptor.DecodeString3(1452862072);

        public string User
        {
            get { return user; }
            set { user = value; }
        }

        #endregion
    }
}
