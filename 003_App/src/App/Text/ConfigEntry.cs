/*
 * Holds a name and value pair whose defaults depend on a mode, joins them into one string, splits
 * a string back into them and turns input text into bytes according to the value. The constructor
 * can pick the mode from the code page of the default encoding. SetMode resets the name, the value
 * and the item list, so calling it discards any earlier split.
 */
using nsoftware.Sys.Internal.Public;

namespace App.Text
{
	internal sealed class ConfigEntry: BinaryCodec
	{
		private static ObjectList DefaultItems;

		private int mode;
		private string name;
		private string value;

		static ConfigEntry()
		{
			DefaultItems=new ObjectList();
			DefaultItems.AppendItem(BinaryCodec.EmptyValue);
			DefaultItems.AppendItem(BinaryCodec.PrimaryKey);
		}

		private ObjectList items=new ObjectList();
		public ConfigEntry(bool detect)
		{
			if(detect)
			{
				// Mode 1 is chosen only when GetCodePage returns 932; every other result gives
				// mode 0.
				if(((RecordStore.GetCodePage(BinaryCodec.DefaultEncoding(),36,125)==932)))
				{	SetMode(1);}
				else
				{	SetMode(0);}
			}
		}

		public ConfigEntry():this(true)
		{		}

		internal void SetMode(int newMode)
		{
			// Out-of-range modes, such as 5 or -1, fall back to 0.
			mode=((newMode<0)||(newMode>=2))?0:newMode;
			this.items=new ObjectList();
			switch(mode)
			{
				case 0:
					value=null;
					name=null;
					this.items.AppendItem(BinaryCodec.EmptyValue);
					this.items.AppendItem(BinaryCodec.PrimaryKey);
					break;
				case 1:
					value=BinaryCodec.TertiaryKey;
					name=BinaryCodec.FallbackValue;
					this.items.AppendItem(BinaryCodec.EmptyValue);
					this.items.AppendItem(BinaryCodec.PrimaryKey);
					this.items.AppendItem(BinaryCodec.TertiaryKey);
					break;
				
			}
			
		}

		internal int DefaultEncoding()
		{
			return mode;
		}

		internal string Compose()
		{
		string c=null;
			if(((name)!=(null)))
			{	c=name;}
			else
			{	c=RuntimeInfo.Prefix;}
			// The value is appended only when it is non-empty and c does not already end with it;
			// the separator goes in first only if c is non-empty.
			if(((value)!=(null)))
			{	if(((StringLengthHelper.GetLength(value,384,389))>(0)))
			{	if(((!nsoftware.Sys.Internal.Public.SSLSockFilter.EndsWithText(c,value,479,404))))
			{	if(((StringLengthHelper.GetLength(c,196,193))>(0)))
			{	c=FramedStage.Concat(c,StringDecryptor.DecodeString4(748154614),310,307);}
			c+=value;}
			}
			}
			
			return c;
		}

		internal void SplitNameValue(string text)
		{
			if(((text)==(null)))
			{	text=RuntimeInfo.Prefix;}
			int c=nsoftware.Sys.Internal.Public.SMIMECryptProv.IndexOfText(text,StringDecryptor.Decode(1153487642),21,28);
			// With no separator, both name and value get the whole text; otherwise the one
			// character at the match is dropped from both.
			name=(c==-1)?text:BinaryCodec.SubstringRange(text,0,c);
			value=(c==-1)?text:BinaryCodec.SubstringFrom(text,c+1);
		}

		internal string GetName()
		{
		string c=null;
			if(((name)!=(null)))
			{	c=name;}
			else
			{	c=RuntimeInfo.Prefix;}
			return c;
		}

		internal byte[] GetValueBytes(string data)
		{
		byte[] c=null;
			// A null or empty value gives plain UTF-8 bytes; any other value is passed with data
			// to ReadProtectedFile.
			if(((value)==(null)))
			{	c=BinaryCodec.EncodeUtf8(data);}
			else
			{	if(((StringLengthHelper.GetLength(value,301,296))>(0)))
			{	c=BinaryCodec.ReadProtectedFile(data,value);}
			else
			{	c=BinaryCodec.EncodeUtf8(data);}
			}
			return c;
		}

	}
}
