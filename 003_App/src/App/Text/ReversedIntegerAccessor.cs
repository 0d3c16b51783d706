/*
 * Integer accessor that NativePacketBuffer installs; it passes writes to
 * BinaryCodec.WriteLongLittleEndian and reads to BinaryCodec.ReadTrailingLong.
 */
namespace App.Text {
	internal sealed class ReversedIntegerAccessor : IntegerAccessor {
		public override void WriteValue(long value, byte[] buffer, int offset, int size)
		{
			BinaryCodec.WriteLongLittleEndian(value, buffer, offset, size);
		}

		public override long ReadValue(byte[] buffer, int offset, int size)
		{
			long result;
			result = BinaryCodec.ReadTrailingLong(buffer, offset, size);
			return result;
		}
	}
}
