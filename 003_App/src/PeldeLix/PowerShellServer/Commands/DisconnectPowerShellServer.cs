using System.Management.Automation;
using App.Text;

namespace PeldeLix.PowerShellServer.Commands
{
	[Cmdlet(VerbsCommunications.Disconnect, "PowerShellServer")]
	public class DisconnectPowerShellServer : CmdletBase
	{
		[Parameter(Position = 0, Mandatory = true, ValueFromPipeline = true)]
		public PowerShellServerConnection Connection { get; set; }

		[Parameter(HelpMessage = "The location of a file to which debug information is written.", Mandatory = false, ParameterSetName = "default")]
		public string LogFile
		{
			get { return Connection.LogFile; }
			set { Connection.LogFile = value; }
		}

		protected internal override void DoLicenseCheck()
		{
		}

		protected override object DoGetProperties()
		{
			return Connection.GetSession();
		}

		protected internal override void OnProcessRecord()
		{
			ServerSession sshObj = Connection.GetSession();
			sshObj.Attach(AsHost(), sshObj);
			try
			{
				sshObj.Close();
			}
			finally
			{
				sshObj.Disconnect();
			}
		}

		protected override string GetCmdletName()
		{
			return StringDecryptor.DecryptString2(2062723198);
		}

		internal override System.Exception CreateException(int errorCode, string errorString)
		{
			return new PowerShellServerException(errorCode, errorString);
		}

		internal override System.Exception ResolveTarget(CodecException ex)
		{
			return new PowerShellServerException(ex);
		}

		internal override System.Exception ResolveTarget(System.Exception ex)
		{
			return new PowerShellServerException(9543, ex.Message);
		}

		internal override object ResolveTarget(string base64Cert)
		{
			return new global::PowerShellServer.core.Certificate(7, base64Cert, StringDecryptor.GetText(1768584998), StringDecryptor.DecodeString4(748154497));
		}

		internal override object ResolveTarget(byte[] byteCert)
		{
			return new global::PowerShellServer.core.Certificate(10, byteCert, StringDecryptor.DecryptText(226261343), StringDecryptor.DecryptString(1421193917));
		}

		internal override void SetPath(string message)
		{
			AppendToLog(LogFile, message);
		}
	}
}
