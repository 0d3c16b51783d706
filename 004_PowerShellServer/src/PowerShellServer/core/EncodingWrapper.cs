/*
 * Wraps another Encoding and forwards every conversion and size query to it, changing only the
 * preamble. The inner encoding's preamble, such as a byte order mark, is reported only when
 * emitPreamble is true, so writers that put GetPreamble() at the start of a stream can be kept
 * from writing one.
 */
using System.Text;

namespace PowerShellServer.core
{
	internal class EncodingWrapper : Encoding
	{
		private Encoding inner = null;
		private bool emitPreamble = false;

		public EncodingWrapper(Encoding inner, bool emitPreamble)
		{
			this.inner = inner;
			this.emitPreamble = emitPreamble;
		}

		/// <summary>
		/// Defaults to suppressing the preamble.
		/// </summary>
		internal EncodingWrapper(Encoding inner) : this(inner, false)
		{
		}

		public override byte[] GetPreamble()
		{
			if(this.emitPreamble){
				return this.inner.GetPreamble();
			}
			// An empty preamble means writers such as StreamWriter add no leading bytes.
			return EnvironmentInfo.EmptyByteArray;
		}

		public override int GetByteCount(char[] chars, int index, int count)
		{
			return this.inner.GetByteCount(chars, index, count);
		}

		public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex)
		{
			return this.inner.GetBytes(chars, charIndex, charCount, bytes, byteIndex);
		}

		public override int GetCharCount(byte[] bytes, int index, int count)
		{
			return this.inner.GetCharCount(bytes, index, count);
		}

		public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex)
		{
			return this.inner.GetChars(bytes, byteIndex, byteCount, chars, charIndex);
		}

		public override int GetMaxByteCount(int charCount)
		{
			return this.inner.GetMaxByteCount(charCount);
		}

		public override int GetMaxCharCount(int byteCount)
		{
			return this.inner.GetMaxCharCount(byteCount);
		}
	}
}
