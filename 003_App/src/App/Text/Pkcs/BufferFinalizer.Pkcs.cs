namespace App.Text
{
	/// <summary>A DSA private value: an INTEGER kept as its content.</summary>
	partial class BufferFinalizer : Asn1Element
	{
		public BufferFinalizer()
		{
			Tag = 2;
		}
	}
}
