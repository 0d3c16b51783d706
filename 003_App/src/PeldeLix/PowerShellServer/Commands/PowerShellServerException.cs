using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using App.Text;

namespace PeldeLix.PowerShellServer.Commands
{
	[Serializable]
	public partial class PowerShellServerException : Exception
	{
		private int code = -1;

		// Deserialization ctor.
		protected PowerShellServerException(SerializationInfo si, StreamingContext sc)
			: base(si, sc)
		{
			code = (int) si.GetValue(StringDecryptor.DecryptString(1421193842), typeof(int));
		}

		[SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue(StringDecryptor.GetText(1768585211), code);
		}

		private static Exception Unwrap(Exception e)
		{
			while (e is CodecException)
			{
				e = e.InnerException;
			}
			return e;
		}

		public PowerShellServerException()
		{
		}

		public PowerShellServerException(string msg)
			: this(msg, null)
		{
		}

		internal PowerShellServerException(CodecException ex)
			: this(ex.Js(), ex)
		{
		}

		public PowerShellServerException(string msg, Exception e)
			: base(msg, Unwrap(e))
		{
			if (e is CodecException)
			{
				this.code = ((CodecException) e).Jm();
			}
		}

		internal PowerShellServerException(int code, string message)
			: base(message)
		{
			this.code = code;
		}

		public int Code
		{
			get
			{
				return this.code;
			}
		}
	}
}
