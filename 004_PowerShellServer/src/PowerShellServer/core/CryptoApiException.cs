/*
 * Turns numeric cryptographic error codes into a server exception that carries readable text.
 * Callers either give their own message or pass only the code. In the second case, the code-only
 * constructor looks up text through GetErrorMessage, which is a fixed switch over the named
 * constants. The lookup is static and keeps no state, so callers can also use it directly without
 * creating an exception.
 */
namespace PowerShellServer.core
{
    using System;

    /// <summary>
    /// Adds no fields of its own, so the code and message are held only by whatever the base
    /// exception keeps from its constructor arguments.
    /// </summary>
    internal class CryptoApiException : ServerException
    {
        /// <summary>
        /// The 33 codes form one unbroken run, each constant one greater than the one before it,
        /// from BadUid up to BaseError. A code added here also needs its own case in
        /// GetErrorMessage, or its text falls back to the unknown-error message.
        /// </summary>
        public const int BadUid = -2146893823;
        public const int BadHash = -2146893822;
        public const int BadKey = -2146893821;
        public const int BadLength = -2146893820;
        public const int BadData = -2146893819;
        public const int InvalidSignature = -2146893818;
        public const int BadProviderVersion = -2146893817;
        public const int InvalidAlgorithm = -2146893816;
        public const int InvalidFlags = -2146893815;
        public const int InvalidType = -2146893814;
        public const int KeyNotValidForState = -2146893813;
        public const int HashNotValidForState = -2146893812;
        public const int KeyDoesNotExist = -2146893811;
        public const int OutOfMemory = -2146893810;
        public const int ObjectExists = -2146893809;
        public const int AccessDenied = -2146893808;
        public const int ObjectNotFound = -2146893807;
        public const int DataAlreadyEncrypted = -2146893806;
        public const int InvalidProvider = -2146893805;
        public const int InvalidProviderType = -2146893804;
        public const int ProviderPublicKeyInvalid = -2146893803;
        public const int KeysetDoesNotExist = -2146893802;
        public const int ProviderTypeNotDefined = -2146893801;
        public const int ProviderTypeRegisteredInvalid = -2146893800;
        public const int KeysetNotDefined = -2146893799;
        public const int KeysetRegisteredInvalid = -2146893798;
        public const int ProviderTypeMismatch = -2146893797;
        public const int SignatureFileCorrupt = -2146893796;
        public const int ProviderDllInitFailed = -2146893795;
        public const int ProviderDllNotFound = -2146893794;
        public const int KeysetParameterInvalid = -2146893793;
        public const int InternalError = -2146893792;
        public const int BaseError = -2146893791;

        /// <summary>
        /// Passes the caller's message to the base unchanged and skips the table lookup, so any
        /// text can be paired with any code, including codes not listed above.
        /// </summary>
        public CryptoApiException(int errorCode, string message) : base(errorCode, message)
        {
        }

        /// <summary>
        /// The lookup runs while the base-constructor arguments are evaluated, which is why
        /// GetErrorMessage has to be static. For example, new CryptoApiException(BadKey) gets the
        /// message "Bad key.".
        /// </summary>
        public CryptoApiException(int errorCode) : base(errorCode, GetErrorMessage(errorCode))
        {
        }

        /// <summary>
        /// Each case returns at once, so no case falls through to the next. Any value that matches
        /// none of the constants, such as zero or any positive number, leaves the switch and
        /// reaches the fallback return.
        /// </summary>
        public static string GetErrorMessage(int errorCode)
        {
            switch (errorCode)
            {
                case BadUid:
                    return "Bad UID.";

                case BadHash:
                    return "Bad hash.";

                case BadKey:
                    return "Bad key.";

                case BadLength:
                    return "Bad length.";

                case BadData:
                    return "Bad data.";

                case InvalidSignature:
                    return "Invalid signature.";

                case BadProviderVersion:
                    return "Bad version of provider.";

                case InvalidAlgorithm:
                    return "Invalid algorithm specified.";

                case InvalidFlags:
                    return "Invalid flags specified.";

                case InvalidType:
                    return "Invalid type specified.";

                case KeyNotValidForState:
                    return "Key not valid for use in specified state.";

                case HashNotValidForState:
                    return "Hash not valid for use in specified state.";

                case KeyDoesNotExist:
                    return "Key does not exist.";

                case OutOfMemory:
                    return "Insufficient memory available for the operation.";

                case ObjectExists:
                    return "Object already exists.";

                case AccessDenied:
                    return "Access denied.";

                case ObjectNotFound:
                    return "Object was not found.";

                case DataAlreadyEncrypted:
                    return "Data already encrypted.";

                case InvalidProvider:
                    return "Invalid provider specified.";

                case InvalidProviderType:
                    return "Invalid provider type specified.";

                case ProviderPublicKeyInvalid:
                    return "Provider's public key is invalid.";

                case KeysetDoesNotExist:
                    return "Keyset does not exist";

                case ProviderTypeNotDefined:
                    return "Provider type not defined.";

                case ProviderTypeRegisteredInvalid:
                    return "Provider type as registered is invalid.";

                case KeysetNotDefined:
                    return "The keyset is not defined.";

                case KeysetRegisteredInvalid:
                    return "Keyset as registered is invalid.";

                case ProviderTypeMismatch:
                    return "Provider type does not match registered value.";

                case SignatureFileCorrupt:
                    return "The digital signature file is corrupt.";

                case ProviderDllInitFailed:
                    return "Provider DLL failed to initialize correctly.";

                case ProviderDllNotFound:
                    return "Provider DLL could not be found.";

                case KeysetParameterInvalid:
                    return "The keyset parameter is invalid.";

                case InternalError:
                    return "An internal error occurred.";

                case BaseError:
                    return "A base error occurred.";
            }
            // Reached for every code outside the named set, so the result is never null and
            // callers can always use it as a message.
            return "Unknown CryptoAPI error.";
        }
    }
}
