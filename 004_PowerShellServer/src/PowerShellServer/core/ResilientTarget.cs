/*
 * Keeps an owner that is a z and calls n(0) during construction, ignoring any ServerException it
 * throws.
 */
using System.Net.Sockets;

namespace PowerShellServer.core
{
	internal class ResilientTarget : SshSessionBase, og
	{
		public ResilientTarget(object owner, object settings) : base(owner, settings)
		{
			if (owner is z)
			{
				this.target = (z)owner;
				try
				{
					this.n(0);
				}
				catch (ServerException)
				{
				}
			}
		}

		private z target;
	}
}
