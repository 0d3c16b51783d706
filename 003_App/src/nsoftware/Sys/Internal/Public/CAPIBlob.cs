/*
 * Wraps a BlobHolder created at construction and forwards every call to it, so Allocate, GetBlob
 * and EncodeName all act on the one blob this instance holds.
 */
namespace nsoftware.Sys.Internal.Public {
	using System.CodeDom.Compiler;
	using System.ComponentModel;
	using App.Text;

#pragma warning disable 168, 219, 414, 693			// usage unnecessary avoid, implicit bool avoid
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed partial class CAPIBlob {

		private BlobHolder blob = null;

		public CAPIBlob() {
			blob = new BlobHolder();
		}

		public void Allocate(int size) {
			blob.Allocate(size);
		}

		public CRYPT_BLOB GetBlob() {
			return blob.GetBlob();
		}


		public void EncodeName(string name) {
			blob.EncodeName(name);
		}
	}
#pragma warning restore 168, 219, 414, 693
}
