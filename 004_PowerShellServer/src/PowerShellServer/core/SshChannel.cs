using System;
using System.Timers;
using System.Net.Sockets;
using PowerShellServer.core;

namespace PowerShellServer.core
{
	/// <summary>
	/// Summary description for SSHChannel.
	/// </summary>
	internal class SshChannel : System.ICloneable
	{
		private SshTransport transport = null;
		private string channelType=null;
		private string description="";
		private int localId;
		private int localWindow;
		private int localMaxPacket;
		private int remoteId=0;
		private long remoteWindow=0;
		private int remoteMaxPacket=0;
		private bool eofSent=false; 
		private bool closeSent=false;
		private byte[] pendingData=ConnectionBase.EmptyBytes;
		
		/// <summary>
		/// Constructor
		/// </summary>
		internal SshChannel(SshTransport session, string type, string channel_greeting)
		{
			this.transport=session;
			this.channelType=type;
			this.description=channel_greeting;
		}

		public void SetLocalLimits(int local_id, int window_size, int max_packet_size)
		{
			this.localId=local_id;
			this.localWindow=window_size;
			this.localMaxPacket=max_packet_size;
		}

		public void SetRemoteLimits(int id, long window_size, int max_packet_size)
		{
			this.remoteId=id;
			this.remoteMaxPacket=max_packet_size;
			this.remoteWindow=window_size;
			
		}
		
		public byte[] GetPendingData()
		{
			return this.pendingData;
		}

		public byte[] TakePendingData()
		{
			byte[] data=this.pendingData;
			// Resets to the shared empty array so HasPendingData reports false until more data is
			// stored.
			this.pendingData=ConnectionBase.EmptyBytes;
			return data;
		}
		
		public bool HasPendingData()
		{
			return this.pendingData.Length>0;
		}
		
		public void SetPendingData(byte[] buffer, int start, int number)
		{
			this.pendingData=ByteUtilities.SubArray(buffer, start, number);
		}

		public void AppendPendingData(byte[] buffer, int start, int number)
		{
			if(this.pendingData.Length>0)
			{
				// Builds a new array holding the old bytes followed by the new ones: 3 pending
				// plus 5 appended gives 8.
				byte[] da=new byte[this.pendingData.Length+number];
				ArrayCopier.Copy(this.pendingData, 0, da, 0, this.pendingData.Length);
				ArrayCopier.Copy(buffer, start, da, this.pendingData.Length, number);
				this.pendingData=da;
			}
			else
				this.pendingData=ByteUtilities.SubArray(buffer, start, number);
		}

		public string GetChannelType()
		{
			return this.channelType;
		}

		public string GetDescription()
		{
			return this.description;
		}
		
		public int GetLocalId()
		{
			return this.localId;
		}
					
		public int GetLocalWindow()
		{
			return this.localWindow;
		}

		public int GetLocalMaxPacket()
		{
			return this.localMaxPacket;
		}

		public int GetRemoteId()
		{
			return this.remoteId;
		}
					
		public long GetRemoteWindow()
		{
			return this.remoteWindow;
		}
		
		public int GetRemoteMaxPacket()
		{
			return this.remoteMaxPacket;
		}
					
		public long GetMaxTransferable()
		{
			// A single send is capped by both limits: with a max packet of 32768 and a window of
			// 1000 bytes left, at most 1000 bytes may go.
			return System.Math.Min(this.remoteMaxPacket, this.remoteWindow);
		}
		
		/// <summary>
		/// Subtract specified number of bytes from the window size of the channel on local side.
		/// </summary>
		public void ConsumeLocalWindow(int number)
		{
			this.localWindow-=number;
		}
		
		/// <summary>
		/// Subtract specified number of bytes from the window size of the channel on remote side.
		/// </summary>
		public void ConsumeRemoteWindow(int number)
		{
			this.remoteWindow-=number;
		}
		
		/// <summary>
		/// Add specified number of bytes to the window size of the channel on local side.
		/// </summary>
		public void AddLocalWindow(int number)
		{
			this.localWindow+=number;
		}
		
		/// <summary>
		/// Add specified number of bytes to the window size of the remote side.
		/// </summary>
		public void AddRemoteWindow(int number)
		{
			this.remoteWindow+=number;
		}
		
		public void Unregister()
		{
			this.transport.SendWindowAdjust(this);
		}

		public void SendData(byte[] buffer)
		{
			this.Transmit(buffer, 0, buffer.Length);
		}

		/// <summary>
		/// Send data over channel.
		/// </summary>
		public void Transmit(byte[] buffer, int start, int number)
		{
			// After SendClose has run, data is silently dropped.
			if(this.transport!=null)
				this.transport.SendChannelData(this, buffer, start, number);
		}

		public bool IsCloseSent()
		{
			return this.closeSent;
		}

		/// <summary>
		/// Send CLOSED message that signals that channel is no more usable.
		/// </summary>
		public void SendClose()
		{
			if(this.closeSent || this.transport==null)
				return;
			// The transport is detached before sending, so any later Transmit or SendEof on this
			// channel does nothing, and a second SendClose returns at once.
			SshTransport session=this.transport;
			this.transport=null;
			// Close counts as sent even when the session is no longer connected, so it is never
			// retried.
			this.closeSent=true;
			ByteWriter message=SshTransport.CreateMessage(97);
			// Message 97 and 96 carry the peer's channel number (remoteId), not the local one.
			message.WriteInt32(this.remoteId);
			if(session.IsConnected())
				session.SendPacket(message);
		}

		public bool IsEofSent()
		{
			return this.eofSent;
		}
		
		/// <summary>
		/// Send EOF message that signals that all channel data has been sent.
		/// </summary>
		public void SendEof()
		{
			if(!this.eofSent && this.transport!=null)
			{
				ByteWriter message=SshTransport.CreateMessage(96);
				message.WriteInt32(this.remoteId);
				if(this.transport.IsConnected())
					this.transport.SendPacket(message);
			}
			// EOF is marked as sent even when nothing went out (no transport or disconnected), so
			// it is never attempted again.
			this.eofSent=true;
		}
		
		public void SendPacket(ByteWriter message)
		{
			this.transport.SendPacket(message); 
		}

		#region ICloneable Members

		public object Clone()
		{
			// Always throws; channels cannot be copied.
			throw new ServerException(702, "Clone is not supported by SSHChannel.");
		}

		#endregion
	}
}
