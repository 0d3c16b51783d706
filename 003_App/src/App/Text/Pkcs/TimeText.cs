namespace App.Text
{
	/// <summary>A UTCTime or GeneralizedTime of a certificate read: Q is its text.</summary>
	internal sealed class TimeText : StructuredElement
	{
		internal string Q = null;

		public TimeText() : base(true)
		{
		}

		protected internal override void Finish()
		{
			base.Finish();
			Q = BinaryCodec.ToText(Content);
		}
	}
}
