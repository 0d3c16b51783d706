/*
 * Contract that PacketBuffer uses for every fixed-width integer, stored as size bytes at an
 * offset.
 */
namespace App.Text {
	internal abstract class IntegerAccessor {
		public abstract void WriteValue(long value, byte[] buffer, int offset, int size);

		public abstract long ReadValue(byte[] buffer, int offset, int size);
		protected IntegerAccessor()
        {

        }
	}
}
