using PowerShellServer.core;

namespace App.Text
{
	internal partial class CodecException
	{
		/// <summary>An error the 004 base classes keep (ServerException) as the CodecException 003's TLS classes take.</summary>
		internal static CodecException Of(ServerException error)
		{
			if (error == null || error is CodecException)
			{
				return (CodecException)error;
			}
			return new CodecException(error, error.ErrorCode(), error.GetMessageText());
		}
	}
}
