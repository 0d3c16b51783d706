/*
 * Reads and writes individual fields of binary request messages, addressing each field by a
 * comma-separated type template such as "%s,i,i". DecodeRequestParameter reads a message's header
 * fields and then walks the template, skipping every field but the last. For named fields it finds
 * the template in a static map keyed by request type and field name. EncodeRequestParameter works
 * the other way, appending one typed value to an existing byte array. All results pass through
 * ByteUtilities and ByteWriter.
 */
using System;
using System.Collections;

namespace PowerShellServer.core
{
	#region ** class RequestParameterCodec
	internal class RequestParameterCodec : EnvironmentInfo
	{
		public const int ErrorCodecFailure = 1500;

		/// <summary>
		/// Maps lower-case "requesttype:fieldname" keys to templates listing every field from the
		/// start of the request body up to and including the named one, so decoding can step over
		/// the preceding fields.
		/// </summary>
		static Hashtable m_parseMap;

		static RequestParameterCodec()
		{
			m_parseMap = new Hashtable();
		
			// pty-req
			m_parseMap["pty-req:terminaltype"] = "%s";
			// Each entry extends the previous one by one field, so the last type code is the field
			// being named.
			m_parseMap["pty-req:terminalwidthcharacters"] = "%s,i";
			m_parseMap["pty-req:terminalheightrows"] = "%s,i,i";
			m_parseMap["pty-req:terminalwidthpixels"] = "%s,i,i,i";
			m_parseMap["pty-req:terminalheightpixels"] = "%s,i,i,i,i";
			m_parseMap["pty-req:terminalmodes"] = "%s,i,i,i,i,s";
			
			// x11-req
			m_parseMap["x11-req:singleconnection"] = "%f";     
			m_parseMap["x11-req:x11authprotocol"] = "%f,s";    
			m_parseMap["x11-req:x11authcookie"] = "%f,s,s";    
			m_parseMap["x11-req:x11screennumber"] = "%f,s,s,i";
			
			// env
			m_parseMap["env:variablename"] = "%s";             
			m_parseMap["env:variablevalue"] = "%s,s";          
			
			// exec
			m_parseMap["exec:command"] = "%s";              
			
			// exit-status
			m_parseMap["exit-status:status"] = "%i";			
			
			// exit-signal
			m_parseMap["exit-signal:signalname"] = "%s";
			m_parseMap["exit-signal:coredumped"] = "%s,f";           
			m_parseMap["exit-signal:errormessage"] = "%s,f,s";     
			m_parseMap["exit-signal:language"] = "%s,f,s,s";        
			
			// subsystem
			m_parseMap["subsystem:subsystem"] = "%s";          
			
			// xon-xoff && signal
			m_parseMap["xon-xoff:clientcando"] = "%f";       
			m_parseMap["signal:signalname"] = "%s";       
		}

		/// <summary>
		/// Named header templates return as soon as their field is read. For message code 98, any
		/// other template without a leading "%" is resolved through the map, and a missing key
		/// throws ErrorCodecFailure.
		/// </summary>
		public static byte[] DecodeRequestParameter(byte[] message, string template)
		{
			ByteWriter buf = new ByteWriter(message);
			string strTemplate = template;
			byte messageCode = buf.ReadByte();

			if(template.Equals("sshCommand"))
				return new byte[]{ messageCode };

			if(messageCode == 98)
			{	
				int               channelId = buf.ReadInt();
				if(template.Equals("channelId"))
					return ByteUtilities.Str2Bytes("" + channelId);

				string           requestType = buf.ReadString();
				if(template.Equals("requestType"))
					return ByteUtilities.Str2Bytes(requestType);

				bool             wantsReply = buf.ReadBoolean();
				if(template.Equals("wantsReply"))
					return ByteUtilities.Str2Bytes("" + wantsReply);
			
				if(!template.StartsWith("%"))
				{
					// Lower-casing the key makes field names case-insensitive, as in "pty-req" +
					// "TerminalHeightRows".
					string fieldName = (requestType + ":" + template).ToLower();

					if(!m_parseMap.ContainsKey(fieldName))
					{
						throw new ServerException(ErrorCodecFailure, 
							"Cannot read parameter: field name unknown.");
					}
					else
						strTemplate = (string)m_parseMap[fieldName];
				}
			}

			// Drops the leading "%" so that only the comma-separated type codes remain.
			strTemplate = ByteUtilities.SubString(strTemplate, 1);
			string[] fields = ByteUtilities.Split(strTemplate, ",", true);

			byte[] result = EnvironmentInfo.EmptyByteArray;

			// Every field is read to advance the buffer, but only the last one read is returned.
			// For "%s,i,i" the terminal type and width are read and then dropped, and the height
			// is returned as decimal text such as "24".
			for(int i = 0;i < fields.Length;i++)
			{
				string field = fields[i];

				if( field.Equals("s") || field.Equals("m") )
					result = buf.ReadByteString();
				else if( field.Equals("i") )
					result = ByteUtilities.Str2Bytes("" + buf.ReadInt());
				else if( field.Equals("l") )
					result = ByteUtilities.Str2Bytes("" + buf.ReadLong());
				else if( field.Equals("b") )
					result = ByteUtilities.Str2Bytes("" + buf.ReadByte());
				else if( field.Equals("f") )
					result = ByteUtilities.Str2Bytes("" + buf.ReadBoolean());
				else
				{
					throw new ServerException(ErrorCodecFailure, 
						"Cannot read parameter: field type unknown.");
				}
			}
			
			return result;
		}

		public static string DecodeRequestParameterText(byte[] message, string template)
		{
			return ByteUtilities.Bytes2Str(DecodeRequestParameter(message, template));
		}

		/// <summary>
		/// A "0x" prefix switches number parsing to base 16 and skips those two characters, so
		/// "0x1F" with template "i" writes the int 31. Template "f" instead parses the whole string
		/// with bool.Parse.
		/// </summary>
		public static byte[] EncodeRequestParameter(byte[] message, string template, string valueStr)
		{
			ByteWriter buf = new ByteWriter();
			int indexValue = 0, scale = 10;

			// New bytes go after any existing message bytes, so one call per field builds a
			// message in order.
			if(message != null)
				buf.Write(message);

			if(valueStr.StartsWith("0x"))
			{
				indexValue = 2;
				scale = 16;
			}

			if(template.Equals("s"))
				buf.Write(valueStr);
			else if(template.Equals("sb"))
				buf.WriteArray(ByteUtilities.Decode(8, ByteUtilities.Str2Bytes(valueStr)));
			else if(template.Equals("m"))
				buf.WriteArray(new BigInteger(
					ByteUtilities.SubString(valueStr, indexValue), scale).GetBytes());
			else if(template.Equals("l"))
				buf.WriteLong(ByteUtilities.ParseLong(
					ByteUtilities.SubString(valueStr, indexValue), scale));
			else if(template.Equals("i"))
				buf.WriteInt((int)ByteUtilities.ParseLong(
					ByteUtilities.SubString(valueStr, indexValue), scale));
			else if(template.Equals("b"))
				buf.WriteByte((byte)ByteUtilities.ParseLong(
					ByteUtilities.SubString(valueStr, indexValue), scale));
			else if(template.Equals("f"))
				buf.Write(bool.Parse(valueStr));
			else
			{
				throw new ServerException(ErrorCodecFailure, 
					"Cannot write parameter: field type unknown.");
			}

			return buf.ToByteArray();
		}

		public static string FormatBytesAsText(byte[] bytes)
		{
			return ByteUtilities.Bytes2Ascii(ByteUtilities.Encode(8, bytes));
		}

		/// <summary>
		/// Applies the steps of FormatBytesAsText in reverse order.
		/// </summary>
		public static byte[] ParseBytesFromText(string str)
		{
			return ByteUtilities.Decode(8, ByteUtilities.Ascii2Bytes(str));
		}

		/// <summary>
		/// Every member shown is static, so an instance holds no state of its own.
		/// </summary>
		public RequestParameterCodec()
		{
		}
	}
	#endregion
}
