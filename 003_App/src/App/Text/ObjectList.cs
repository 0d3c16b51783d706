namespace App.Text {
	using System;
	using System.Collections;

	internal sealed class ObjectList : ArrayList {
		public ObjectList() {
		}

		public ObjectList( ICollection items ) : base( items ) {
		}

		internal int CountItems() {
			int result = ListSize.J( this, 970, 979 );
			return result;
		}

		/// <summary>
		/// A larger size loops until Count reaches size, so each pass must add exactly one element.
		/// </summary>
		internal void TrimFrom( int size ) {
			if ( size < ListSize.J( this, 881, 872 ) ) {
				RangeRemover.J( this, size, ListSize.J( this, 516, 541 ) - size, 534, 543 );
				return;
			}
			while ( size > Count ) {
				ListHelper.X( this, null, 284, 308 );
			}
		}

		internal void InsertValue( object value, int index ) {
			Collection2.X( this, index, value, 340, 341 );
		}

		internal void AppendItem( object value ) {
			ListHelper.X( this, value, 757, 733 );
		}

		internal void AppendAll( ICollection items ) {
			ListRangeAdder.Q( this, items, 578, 608 );
		}

		/// <summary>
		/// Same as InsertValue with the arguments in list order.
		/// </summary>
		internal void InsertAtIndex( int index, object value ) {
			this.InsertValue( value, index );
		}

		internal void ReplaceAt( object value, int index ) {
			StringTokenizer.SetListItem( this, index, value, 266, 375 );
		}

		/// <summary>
		/// An empty list throws instead of returning null.
		/// </summary>
		internal object PeekLast() {
			object result = null;
			if ( ListSize.J( this, 617, 624 ) == 0 ) {
				throw new Exception();
			}
			result = this[ ListSize.J( this, 244, 237 ) - 1 ];
			return result;
		}

		internal bool IsEmpty() {
			bool result = ListSize.J( this, 766, 743 ) == 0;
			return result;
		}

		internal object GetAt( int index ) {
			object result = HelperElement.GetItem( this, index, 434, 500 );
			return result;
		}

		internal object GetElement( int index ) {
			object result = HelperElement.GetItem( this, index, 901, 963 );
			return result;
		}

		internal bool Contains( object value ) {
			int found = IntegerElement.IndexInList( this, value, 261, 283 );
			bool missing = found == -1;
			bool removed = !missing;
			if ( removed ) {
				ListRemover.Q( this, IntegerElement.IndexInList( this, value, 756, 746 ), 776, 768 );
			}
			return removed;
		}

		internal void RemoveAtIndex( int index ) {
			ListRemover.Q( this, index, 979, 987 );
		}

		public override string ToString() {
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			AdapterInfoMapper.AppendChar( builder, '[', 141, 235 );
			int index = 0;
			while ( index < Count ) {
				// The separator goes only between items, so two items give "[x<sep>y]".
				if ( index > 0 ) {
					RecordSession.AppendText( builder, StringDecryptor.DecryptString( 1421193972 ), 724, 697 );
				}
				RecordSession.AppendText( builder, NetworkHelpers.ToText( HelperElement.GetItem( this, index, 159, 217 ), 397, 480 ), 295, 330 );
				index += 1;
			}

			builder.Append( ']' );
			string result = builder.ToString();
			return result;
		}

		/// <summary>
		/// The copy has its own backing list but shares the element references.
		/// </summary>
		public override object Clone() {
			object result = new ObjectList( this );
			return result;
		}
	}

	internal sealed class TokenException : Exception {
		internal TokenException() : base( StringDecryptor.DecodeString3( 1452862156 ) ) {
		}

		internal static Type GetObjectType( object value, int first, int second ) {
			return value.GetType();
		}
	}

	internal class ListEnumerator {
		internal ListEnumerator() {
			position = 0;
			items = null;
		}

		/// <summary>
		/// A null list makes HasNext false and NextItem throw TokenException.
		/// </summary>
		public virtual object NextItem() {
			if ( items == null || !( position <= ListSize.J( items, 970, 979 ) ) ) {
				throw new TokenException();
			}
			object result = HelperElement.GetItem( items, position++, 881, 823 );
			return result;
		}

		public virtual bool HasNext() {
			bool result = !( items == null || position >= ListSize.J( items, 516, 541 ) );
			return result;
		}

		private System.Collections.ArrayList items;
		private int position;

		internal static char ParseChar( string value, int first, int second ) {
			return System.Xml.XmlConvert.ToChar( value );
		}
	}

	internal sealed class StringTokenizer : ListEnumerator {
		private int position;
		private int nextPosition;
		private int length;
		private string text;
		private string delimiters;
		private bool returnDelimiters;
		private bool delimitersChanged;
		private char maxDelimiter;

		/// <summary>
		/// Cached so each character test can skip the delimiter search for any char above the
		/// highest delimiter; null delimiters leave it at '\0'.
		/// </summary>
		private void ComputeMaxDelimiter() {
			if ( delimiters != null ) {
				char highest = '\0';
				for ( int index = 0; index < StringLengthHelper.Q( delimiters, 881, 884 ); index++ ) {
					char current = NetworkHelpers.GetCharAt( delimiters, index, 970, 937 );
					if ( highest < current ) {
						highest = current;
					}
				}
				maxDelimiter = highest;
			}
			else {
				maxDelimiter = '\0';
			}
		}

		/// <summary>
		/// Source text and its length are captured once here, so tokenizing never sees later
		/// changes; a null source is replaced by a fixed text rather than failing.
		/// </summary>
		internal StringTokenizer( string source, string delimiterChars, bool returnDelims ) {
			position = 0;
			nextPosition = -1;
			delimitersChanged = false;
			bool isNull = ( source == null );
			if ( isNull ) {
				source = StringDecryptor.GetText( 1768584998 );
			}
			text = source;
			length = StringLengthHelper.Q( source, 516, 513 );
			delimiters = delimiterChars;
			returnDelimiters = returnDelims;
			this.ComputeMaxDelimiter();
		}

		internal StringTokenizer( string source, string delimiterChars ) : this( source, delimiterChars, false ) {
		}

		private int SkipDelimiters( int start ) {
			if ( delimiters == null ) {
				throw new NullReferenceException();
			}
			int current = start;
			// When delimiters are returned as tokens, nothing is skipped, so each delimiter run is
			// split into one-character tokens.
			while ( !returnDelimiters && current < length ) {
				char ch = NetworkHelpers.GetCharAt( text, current, 653, 750 );
				bool isDelimiter = ch <= maxDelimiter && ServerConfig.IndexOfChar( delimiters, ch, 764, 674 ) >= 0;
				if ( !isDelimiter ) {
					break;
				}
				current += 1;
			}
			return current;
		}

		private int ScanToken( int start ) {
			int current = start;
			while ( current < length ) {
				char ch = NetworkHelpers.GetCharAt( text, current, 78, 45 );
				bool isDelimiter = ch <= maxDelimiter && ServerConfig.IndexOfChar( delimiters, ch, 534, 584 ) >= 0;
				if ( isDelimiter ) {
					break;
				}
				current += 1;
			}

			// An empty span means the scan stopped on a delimiter at start; it becomes a
			// one-character token so the position still advances. Example with "a,,b", delimiters
			// "," and returnDelims true: tokens a , , b; with false: a b.
			if ( returnDelimiters && start == current ) {
				char ch = NetworkHelpers.GetCharAt( text, current, 284, 383 );
				bool isDelimiter = ch <= maxDelimiter && ServerConfig.IndexOfChar( delimiters, ch, 851, 781 ) >= 0;
				if ( isDelimiter ) {
					current += 1;
				}
			}
			return current;
		}

		internal bool HasMoreTokens() {
			nextPosition = SkipDelimiters( position );
			bool result = nextPosition < length;
			return result;
		}

		internal string ReadToken() {
			// The position cached by HasMoreTokens is reused only if delimiters are unchanged;
			// resetting it to -1 makes a later call without HasMoreTokens rescan.
			position = nextPosition >= 0 && !delimitersChanged ? nextPosition : SkipDelimiters( position );
			delimitersChanged = false;
			nextPosition = -1;
			// Reading past the last token throws instead of returning an empty string.
			if ( position >= length ) {
				throw new Exception();
			}
			int start = position;
			position = ScanToken( position );
			string result = Md4Hash.CutText( text, start, position - start, 734, 757 );
			return result;
		}

		public override bool HasNext() {
			bool result = HasMoreTokens();
			return result;
		}

		public override object NextItem() {
			object result = ReadToken();
			return result;
		}

		internal static char ToUpperChar( char value, int first, int second ) {
			return char.ToUpper( value );
		}

		internal static void SetListItem( System.Collections.ArrayList list, int index, object value, int first, int second ) {
			list[ index ] = value;
		}

		internal static bool DirectoryExists( string path, int first, int second ) {
			return System.IO.Directory.Exists( path );
		}

		internal static System.Security.Cryptography.X509Certificates.X509Certificate2Enumerator GetCertEnumerator( System.Security.Cryptography.X509Certificates.X509Certificate2Collection certificates, int first, int second ) {
			return certificates.GetEnumerator();
		}
	}
}
