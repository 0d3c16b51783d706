/*
 * Encodes and decodes a constructed element that holds two null elements in a fixed order. Write
 * buffers both children in a scratch codec, then emits them as one block under this tag.
 * ReadContent reads them in the same order and stops early if either is incomplete.
 */
namespace App.Text {
	internal sealed class FrameCodec2 : Asn1Element {
		internal NullElement HeaderStage = new NullElement();
		internal NullElement BodyStage = new NullElement();
		public FrameCodec2() : base() {
			this.Tag = 48;
		}
		public override void Write(BerCodec output) {
			BerCodec codec = new BerCodec();
			this.HeaderStage.Write(codec);
			this.BodyStage.Write(codec);
			codec.SetMode(this.Tag);
			output.WriteBlock(codec.ReadBlock());
		}
		protected internal override int ReadContent(byte[] data, int offset) {
			offset = this.HeaderStage.ReadElement(data, offset);
			if (!this.HeaderStage.Completed)
			{
				return offset;
			}
			offset = this.BodyStage.ReadElement(data, offset);
			if (!this.BodyStage.Completed)
			{
				return offset;
			}
			// This is reached only once both children have completed.
			offset = this.SkipEocMarker(data, offset);
			return offset;
		}
	}
}
