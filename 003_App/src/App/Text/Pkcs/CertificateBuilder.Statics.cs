using System.Collections;

namespace App.Text
{
	/// <summary>
	/// CertificateBuilder's static initializer, which the decompiled file lost: the PEM and SSH2 block pattern (KeyWriter:
	/// group 3 the PEM label, 5 the key type, 7 the Proc-Type value or the SSH2 label, 8 the headers, 9 the body), the
	/// header-line pattern (KeyReader: 1 name, 2 value), the OpenSSH public key line (KeyFormatter: 2 the key blob) and
	/// the short names of the distinguished name attributes (ObjectTable).
	/// </summary>
	internal sealed partial class CertificateBuilder
	{
		static CertificateBuilder()
		{
			KeyWriter = new AlgorithmInfo(
				"-----BEGIN (?<3>(?<5>[A-Z0-9 ]+))-----\\r?\\n(?<8>(?:Proc-Type: *(?<7>[^\\r\\n]*)\\r?\\n)?(?:[A-Za-z-]+: *[^\\r\\n]*\\r?\\n)*)\\r?\\n?(?<9>[A-Za-z0-9+/=\\s]*?)-----END \\k<3>-----"
				+ "|---- BEGIN SSH2 (?<7>[A-Z ]+?) ----\\r?\\n(?<8>(?:[A-Za-z-]+: *(?:[^\\r\\n]*\\\\\\r?\\n)*[^\\r\\n]*\\r?\\n)*)(?<9>[A-Za-z0-9+/=\\s]*?)---- END SSH2 \\k<7> ----", 4);
			KeyReader = new AlgorithmInfo("^(?<1>[A-Za-z-]+): *(?<2>[^\\r\\n]*)", 6);
			KeyFormatter = new AlgorithmInfo("^\\s*(?<1>ssh-rsa|ssh-dss) +(?<2>[A-Za-z0-9+/=]+)(?: +(?<3>[^\\r\\n]*))?", 4);
			ObjectTable = new Hashtable();
			ObjectTable["2.5.4.3"] = "CN";
			ObjectTable["2.5.4.4"] = "SN";
			ObjectTable["2.5.4.5"] = "SERIALNUMBER";
			ObjectTable["2.5.4.6"] = "C";
			ObjectTable["2.5.4.7"] = "L";
			ObjectTable["2.5.4.8"] = "S";
			ObjectTable["2.5.4.9"] = "STREET";
			ObjectTable["2.5.4.10"] = "O";
			ObjectTable["2.5.4.11"] = "OU";
			ObjectTable["2.5.4.12"] = "T";
			ObjectTable["2.5.4.42"] = "G";
			ObjectTable["2.5.4.43"] = "I";
			ObjectTable["1.2.840.113549.1.9.1"] = "E";
			ObjectTable["0.9.2342.19200300.100.1.25"] = "DC";
			ObjectTable["0.9.2342.19200300.100.1.1"] = "UID";
		}
	}
}
