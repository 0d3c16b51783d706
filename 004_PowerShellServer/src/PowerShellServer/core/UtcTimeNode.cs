/*
 * Time element that writes its TimeStamp string as UTCTime (tag 23) or GeneralizedTime (tag 24).
 * Tag checking is switched off, and FinishContent keeps whichever tag was decoded, so a value that
 * was read is written back under the same tag.
 */
using System;
using System.Globalization;
namespace PowerShellServer.core
{
	internal class UtcTimeNode : Asn1Element
	{
		internal string TimeStamp = "";
		public UtcTimeNode()
		{
			this.ExpectedTag = 23;
			this.SetCheckTag(false);
		}
		public UtcTimeNode(string timeStamp)
		{
			this.ExpectedTag = 23;
			this.TimeStamp = timeStamp;
			this.SetCheckTag(false);
		}
		public void RefreshTimeStamp()
		{
			this.TimeStamp = UtcTimeNode.FormatUtcNow();
			// A 13-character value such as 491231235959Z has a two-digit year and uses tag 23,
			// while the 15-character four-digit form uses tag 24.
			if (this.TimeStamp.Length == 13)
			{
				this.ExpectedTag = 23;
			}
			else
			{
				this.ExpectedTag = 24;
			}
		}
		private static string FormatUtcNow()
		{
			string text = DateTime.UtcNow.ToString("yyMMddHHmmss", DateTimeFormatInfo.InvariantInfo) + "Z";
			string text2 = DateTime.UtcNow.ToString("yyyyMMddHHmmss", DateTimeFormatInfo.InvariantInfo) + "Z";
			// Years before 2050 use the two-digit form, and from 2050 on the four-digit form is
			// returned.
			if (DateTime.UtcNow.Year < 2050)
			{
				return text;
			}
			return text2;
		}
		public override void WriteTo(BerStream stream)
		{
			stream.WriteTaggedBytes(ByteUtilities.f(this.TimeStamp), this.ExpectedTag);
		}
		protected internal override void FinishContent()
		{
			this.TimeStamp = ByteUtilities.f(this.Content);
			this.ExpectedTag = this.DecodedTag;
		}
	}
}
