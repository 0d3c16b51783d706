/*
 * Reads a single file, or a numbered series of part files, as one continuous byte stream. When the
 * path contains the marker text, a run of '?' characters in it is replaced by the part counter to
 * build each part's name. OpenPart opens the next part whenever the current one reports no bytes
 * available. The series ends when a later part cannot be opened.
 */
using System;
using System.IO;
using nsoftware.Sys.Internal.Public;
namespace App.Text
{
	internal sealed class CryptFileStream : BufferedStreamBase
	{
		private FileReadStream stream=null;
		/// <summary>
		/// Holds the original path, including any '?' run, so each OpenPart call can rebuild the
		/// next part's name from it.
		/// </summary>
		private string pattern=StringDecryptor.DecodeString3(1452862072);
		private bool multiPart=false;
		/// <summary>
		/// Counter substituted into the next part name; after a part opens, it equals the number of
		/// parts opened so far.
		/// </summary>
		private int partIndex=0;
		public CryptFileStream(string path)
		{
			this.pattern=path;
			OpenPart(path);
		}

		private void OpenPart(string path)
		{
			try
			{
				if(this.stream!=null)
				{
					this.stream.Close();
				}
			}
			catch (IOException)
			{
				throw new CodecException(304,HelperElement.Concatenate(StringDecryptor.DecodeString(1698793461),path,StringDecryptor.DecryptString2(2062723293),203,192));
			}
			// Part numbering applies only when the marker text appears after the first character
			// of the path.
			if(SMIMECryptProv.IndexOfText(path,StringDecryptor.DecryptText(226261311),997,1004)>0)
			{
				this.multiPart=true;
				var start=SMIMECryptProv.IndexOfText(path,StringDecryptor.Decode(1153487632),1007,998);
				var width=0;
				var pos=start;
				// Counts the consecutive '?' characters from start; this width is the minimum
				// length of the substituted number.
				while(pos<StringLengthHelper.GetLength(path,543,538))
				{
					if(NetworkHelpers.GetCharAt(path,pos,1013,918)!='?')
					{
						break;
					}
					width++;
					pos++;
				}
				var number=EnvironmentProbe.JoinValues(StringDecryptor.DecodeString4(748154502),this.partIndex,934,955);
				// Left-pads the number with another decoded string until it is at least width
				// characters long.
				while(width>StringLengthHelper.GetLength(number,149,144))
				{
					number=FramedStage.Concat(StringDecryptor.GetText(1768585032),number,587,590);
				}
				// Keeps the path before start and after the '?' run, and puts the number in place
				// of the run.
				path=HelperElement.Concatenate(BinaryCodec.SubstringRange(path,0,start),number,BinaryCodec.SubstringFrom(path,start+width),186,177);
				this.partIndex++;
			}
			var exists=new CryptBlockReader(path).Exists();
			// partIndex stays within this bound only for the first part, so a missing first file
			// is an error while a missing later part just ends the series.
			if(this.partIndex<=(this.multiPart?1:0)&&!exists)
			{
				throw new CodecException(4,HelperElement.Concatenate(StringDecryptor.DecodeString4(748154606),path,StringDecryptor.DecodeString2(838501774),977,986));
			}
			try
			{
				this.stream=new FileReadStream(path);
			}
			catch (IOException)
			{
				if(this.partIndex<=(this.multiPart?1:0))
				{
					throw new CodecException(4,StringDecryptor.Decode(1153487633)+path+StringDecryptor.DecryptText(226261309));
				}
				// A later part that fails to open ends the series: numbering stops and partIndex
				// drops back to the count of parts actually opened.
				this.stream=null;
				this.multiPart=false;
				this.partIndex--;
			}
		}
		public override int ReadByte()
		{
			int c;
			// Moves on to the next part once the current part has no bytes left.
			if(this.multiPart&&this.Available()==0)
			{
				this.OpenPart(this.pattern);
			}
			if(this.stream!=null)
			{
				c=this.stream.ReadByte();
				return c;
			}
			c=-1;
			return c;
		}
		public override int Read(byte[] buffer)
		{
			var c=this.ReadBuffer(buffer,0,buffer.Length);
			return c;
		}
		public override int ReadBuffer(byte[] buffer,int offset,int count)
		{
			if(buffer==null)
			{
				throw new NullReferenceException();
			}
			// Rejects ranges outside the buffer; the last test catches int overflow in
			// offset+count.
			if(offset<0||offset>buffer.Length||count<0||offset+count>buffer.Length||offset+count<0)
			{
				throw new Exception();
			}
			if(count==0)
			{
				return 0;
			}
			var c=this.ReadByte();
			// End of input before any byte returns -1 rather than 0.
			if(c==-1)
			{
				return -1;
			}
			buffer[offset]=(byte)c;
			var read=1;
			// An IOException after the first byte ends the read early and returns the bytes
			// already copied.
			try
			{
				while(read<count)
				{
					c=this.ReadByte();
					if(c==-1)
					{
						break;
					}
					buffer[offset+read]=(byte)c;
					read++;
				}
			}
			catch (IOException)
			{
			}
			return read;
		}
		public override long Seek(long position)
		{
			// Seeks only within the currently open part, not across the whole series.
			var c=this.stream.Seek(position);
			return c;
		}
		public override int Available()
		{
			int c;
			if(this.multiPart&&this.stream.Available()==0)
			{
				this.OpenPart(this.pattern);
			}
			if(this.stream!=null)
			{
				c=this.stream.Available();
				return c;
			}
			c=0;
			return c;
		}
		public override void Flush()
		{
			if(this.stream!=null)
			{
				this.stream.Flush();
			}
		}
		public override bool CanRead()
		{
			var c=this.stream.CanRead();
			return c;
		}
		public int GetBlockCount()
		{
			// Stays 0 for a single unnumbered file.
			var c=this.partIndex;
			return c;
		}
	}
}
