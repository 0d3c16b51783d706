namespace App.Text
{
	/// <summary>A GeneralName; Q is its text for an rfc822Name, dNSName or URI, else null.</summary>
	partial class ErrorHelper : StructuredElement
	{
		internal string Q = null;

		public ErrorHelper() : base(true)
		{
		}

		protected internal override void Finish()
		{
			base.Finish();
			int choice = Tag & 31;
			if (choice == 1 || choice == 2 || choice == 6)
			{
				Q = BinaryCodec.ToText(Content);
			}
		}
	}
}
