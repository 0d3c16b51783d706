/*
 * Base for BER constructed elements that parse their children a piece at a time. ReadContent makes
 * each child through the subclass's CreateChild and feeds it data, and CheckEndOfContents decides
 * when the whole element is complete. Subclasses supply WriteTo and the child type, and the
 * default tag is 49.
 */
namespace PowerShellServer.core
{
	internal abstract class ConstructedNode : Asn1Element
	{
		internal ObjectList children = new ObjectList();
		/// <summary>
		/// Running total of child header plus content bytes, compared against ContentLength for
		/// definite-length elements.
		/// </summary>
		private int consumedLength = 0;
		public abstract override void WriteTo(BerStream stream);
		protected internal abstract Asn1Element CreateChild();
		public ConstructedNode()
		{
			this.ExpectedTag = 49;
		}
		public void AddChild(Asn1Element child)
		{
			this.children.Add(child);
		}
		public int GetChildCount()
		{
			return this.children.CountItems();
		}
		public Asn1Element GetChild(int index)
		{
			return (Asn1Element)this.children.ItemAt(index);
		}
		protected internal override int ReadContent(byte[] data, int offset)
		{
			while (!this.Finished)
			{
				int num = this.children.CountItems();
				Asn1Element child;
				// An unfinished last child means an earlier call ran out of data partway through
				// it, so reading resumes that child instead of starting a new one.
				if (num > 0 && !this.GetChild(num - 1).Finished)
				{
					child = this.GetChild(num - 1);
				}
				else
				{
					child = this.CreateChild();
					this.children.Add(child);
				}
				child.SetCheckTag(false);
				offset = child.ReadFrom(data, offset);
				if (!child.Finished)
				{
					// The child still needs more bytes, so return and let the caller supply them
					// and call again.
					return offset;
				}
				child.CaptureTag();
				offset = this.CheckEndOfContents(child.HeaderLength + child.ContentLength, data, offset);
			}
			return offset;
		}
		protected internal int CheckEndOfContents(int length, byte[] data, int offset)
		{
			this.consumedLength += length;
			if (this.Indefinite)
			{
				// An indefinite length ends at two zero bytes, and this consumes them.
				if (data.Length > offset + 1 && this.ReadByte(data, offset) == 0 && this.ReadByte(data, offset + 1) == 0)
				{
					this.Finished = true;
					offset += 2;
				}
			}
			else
			{
				// For example, ContentLength 10 with children of 4 and 6 bytes gives totals of 4
				// and then 10, so the element finishes on the second child.
				if (this.consumedLength >= this.ContentLength)
				{
					this.Finished = true;
				}
			}
			return offset;
		}
	}
}
