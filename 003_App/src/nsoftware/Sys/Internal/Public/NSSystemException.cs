namespace nsoftware.Sys.Internal.Public {
	using System;

	// SMIMECryptProv throws it when no key container of the provider can be opened or created. Its declaration in
	// Kerberos.cs (a repeat that stays out) has the constructor but not the message.
	internal sealed class NSSystemException : Exception {
		public const string PRIVATE_KEY = "Could not open or create the private key container of the cryptographic provider.";

		public NSSystemException(string message) : base(message) {
		}
	}
}
