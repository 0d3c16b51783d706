namespace App.Text
{
	/// <summary>An OBJECT IDENTIFIER field of the certificate structures; Q is its dotted text.</summary>
	internal partial class HeaderRecord : ObjectIdentifierElement
	{
		internal string Q
		{
			get { return Oid; }
			set { Oid = value; }
		}
	}
}
