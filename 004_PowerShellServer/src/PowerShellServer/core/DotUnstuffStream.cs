using System;

	namespace PowerShellServer.core
	{
		internal class DotUnstuffStream : SourceStream
		{
			// Wraps another stream and doubles every dot that starts a line
			// (or the very start of the stream).

			private const byte DOT = (byte)'.';
			private const byte LF  = (byte)'\n';

			/////////////////////////////////////////
			//
			internal SourceStream Inner;


			/////////////////////////////////////////
			//
			private byte[] buf = new byte[0]; int bufStart = 0, bufValidLen = 0;
			private bool atLeftMarginOrFirstChar = true;  // (true to handle dot at very beg of stream)



			/////////////////////////////////////////
			//
			internal DotUnstuffStream(SourceStream s)  { Inner = s; }


			/////////////////////////////////////////
			//
			public override int  ReadByte()
			{	byte[] b = new byte[1];
				int  bytes = this.Read( b, 0, 1 );
				if (bytes == -1)    return -1;
				else          return b[0] & 0xFF;
			}


			////////////////////////////////////////////////
			//
			public override int  Read(byte[] buf_in, int offset, int bufLen_desired) 
			{	if (bufLen_desired > this.bufValidLen)
				{	//
					// Buffer is too short, get more
					//
					byte[] saveBuf = this.buf;
					this.buf = new byte[bufLen_desired];
					Buffer.BlockCopy( saveBuf, this.bufStart, this.buf, 0, this.bufValidLen );
					int bytesRead = Inner.Read( this.buf, this.bufValidLen, bufLen_desired - this.bufValidLen );
					if (bytesRead == -1) 
					{
						if (this.bufValidLen == 0) 
							return -1;
					}
					else                                           
						this.bufValidLen += bytesRead;
					this.bufStart = 0; // reset
				}
				int bufPtr = 0;
				int bufEnd = this.bufStart + this.bufValidLen;

				//////////////////////////////////////////////////////////////////////////////
				//
				while ((bufPtr < bufLen_desired) && (this.bufStart < bufEnd))
				{
					if (this.buf[this.bufStart] == DOT && this.atLeftMarginOrFirstChar)
					{	//
						// We're at left margin, emit an extra DOT
						//
						buf_in[offset + bufPtr++] = DOT;
						this.atLeftMarginOrFirstChar = false;  // no longer at left margin
						continue;
					}

					this.atLeftMarginOrFirstChar  = (this.buf[this.bufStart] == LF);

					buf_in[offset + bufPtr++] = this.buf[this.bufStart++];
						
				}

				//////////////////////////////////////////////////////
				//
				// Keep track of how much space left in our buffer
				//
				this.bufValidLen = bufEnd - this.bufStart;


				return bufPtr;
			}





			///////////////////////////////////////////////
			//
			public override void Flush()
			{	Inner.Flush();
			}

		}
}
