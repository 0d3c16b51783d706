using System;
using System.Management.Automation;
using System.Runtime.InteropServices;

namespace App.Text
{
	// Helper class used for credential management.
	internal sealed class CredentialHandle : IDisposable
	{
		private PSCredential credential;

		// Internal BSTR instance.
		private IntPtr bstr;

		public CredentialHandle()
		{
		}

		~CredentialHandle()
		{
			if (this.bstr != IntPtr.Zero)
			{
				Marshal.ZeroFreeBSTR(this.bstr);
			}
		}

		public CredentialHandle(PSCredential credential)
		{
			this.credential = credential;
			this.bstr = Marshal.SecureStringToBSTR(credential.Password);
		}

		// Return the PSCredential's raw password without trimming.
		public string ToPlainText()
		{
			try
			{
				return Marshal.PtrToStringUni(this.bstr);
			}
			catch (Exception)
			{
				return null;
			}
		}

		public string GetDomainUser()
		{
			string userName = this.credential.UserName;
			if (nsoftware.Sys.Internal.Public.RasDialFunc.Q(userName, StringDecryptor.DecryptString(1421193843), 654, 738))
			{
				userName = userName.Substring(1);
			}
			return userName;
		}

		public void Dispose()
		{
			if (this.bstr != IntPtr.Zero)
			{
				Marshal.ZeroFreeBSTR(this.bstr);
				this.bstr = IntPtr.Zero;
			}
			GC.SuppressFinalize(this);
		}
	}
}
