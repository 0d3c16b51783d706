using System;
using System.Xml.Serialization;
using System.Management.Automation;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace PeldeLix.PowerShellServer.Commands
{
	[Serializable()]
	public class SSHOutputObject
	{
		string _property;

		public SSHOutputObject()
		{
		}

		public SSHOutputObject(string property)
		{
			_property = property;
		}

		public string Property
		{
			get { return _property; }
			set { _property = value; }
		}

		internal static AsymmetricAlgorithm GetPrivateKey(X509Certificate2 certificate, int check1, int check2)
		{
			return certificate.PrivateKey;
		}
	}
}
