
namespace App.Text
{
	/// <summary>
	/// Base of the client library's Triple-DES (TripleDesCipher): 004's BlockCipherBase under the names 003 uses
	/// (SetKey for ApplyKey, Q for the DES parity fix-up).
	/// </summary>
	internal abstract class DesAlgorithm : PowerShellServer.core.BlockCipherBase
	{
		public override void ApplyKey(byte[] key)
		{
			SetKey(key);
		}

		public virtual void SetKey(byte[] key)
		{
			base.ApplyKey(key);
		}

		internal static void Q(byte[] key, int offset)
		{
			PowerShellServer.core.BlockCipherBase.c(key, offset);
		}
	}
}
