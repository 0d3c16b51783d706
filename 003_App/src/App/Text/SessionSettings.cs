namespace App.Text
{
	/// <summary>
	/// What a certificate source tells about one certificate: its encoding (Payload), subject (Secret), issuer (Label),
	/// dates, extensions (Options, NamedBuffer entries), serial, key size and algorithm, fingerprints (Note, Owner) and the other texts the certificate shows.
	/// </summary>
	internal class SessionSettings
	{
		private byte[] payload;
		private ObjectList options;
		private string secret, note, owner, sessionName, host, token, key, salt, region, label, cookie;
		private int flags;

		public byte[] GetPayload() { return payload; }
		public void SetPayload(byte[] value) { payload = value; }
		public string GetSecret() { return secret; }
		public void SetSecret(string value) { secret = value; }
		public string GetNote() { return note; }
		public void SetNote(string value) { note = value; }
		public string GetOwner() { return owner; }
		public void SetOwner(string value) { owner = value; }
		public string GetSessionName() { return sessionName; }
		public void SetSessionName(string value) { sessionName = value; }
		public string GetHost() { return host; }
		public void SetHost(string value) { host = value; }
		public ObjectList GetOptions() { return options; }
		public void SetOptions(ObjectList value) { options = value; }
		public string GetToken() { return token; }
		public void SetToken(string value) { token = value; }
		public string GetKey() { return key; }
		public void SetKey(string value) { key = value; }
		public string GetSalt() { return salt; }
		public void SetSalt(string value) { salt = value; }
		public string GetRegion() { return region; }
		public void SetRegion(string value) { region = value; }
		public string GetLabel() { return label; }
		public void SetLabel(string value) { label = value; }
		public string GetCookie() { return cookie; }
		public void SetCookie(string value) { cookie = value; }
		public int GetFlags() { return flags; }
		public void SetFlags(int value) { flags = value; }
	}
}
