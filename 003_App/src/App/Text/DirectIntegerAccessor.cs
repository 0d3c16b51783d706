/*
 * Integer accessor that PacketBuffer installs by default; it passes each write to
 * BinaryCodec.WriteLongBigEndian and each read to BinaryCodec.ReadBigEndianLong.
 */
namespace App.Text {
	internal sealed class DirectIntegerAccessor : IntegerAccessor {

		public override void WriteValue(long value, byte[] buffer, int offset, int size)
		{
			BinaryCodec.WriteLongBigEndian(value, buffer, offset, size);
		}

		public override long ReadValue(byte[] buffer, int offset, int size)
		{
			long result;
			result = BinaryCodec.ReadBigEndianLong(buffer, offset, size);
			return result;
		}
	}
}
