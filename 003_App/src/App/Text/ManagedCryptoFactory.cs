/*
 * Three CryptoProvider implementations that answer the same questions in different ways: which key
 * containers, certificates, CSPs, stores and algorithms exist, and which algorithm object to
 * create for a given name. ManagedCryptoFactory builds its name lists once in its constructor and
 * creates algorithm classes defined in this program. NativeCryptoFactory does the same with the
 * framework's CryptoServiceProvider classes, plus one type loaded at runtime when it can be found.
 * ReflectionCryptoFactory forwards every call by reflection to an object created from a type name.
 * In the first two, each Create method passes its input through StringHelper.J and tests the
 * result against candidates in a fixed order; the first passing test decides, and if none passes
 * it throws a CryptographicException whose message includes the original input.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;

using nsoftware.Sys.Internal.Public;

namespace App.Text
{
	/// <summary>
	/// Provider backed by algorithm classes in this program; it needs no native CSP or external
	/// type.
	/// </summary>
	internal sealed class ManagedCryptoFactory : CryptoProvider
	{
		/// <summary>
		/// The five lists are filled only in the constructor, and the getters hand out these same
		/// instances, not copies, so a caller that edits a returned list changes what later calls
		/// see.
		/// </summary>
		private IList keyContainerNames = new ArrayList();
		private IList certificateNames = new ArrayList();
		private IList cspNames = new ArrayList();
		private IList storeNames = new ArrayList();
		private IList algorithmNames = new ArrayList();

		/// <summary>
		/// Fills the lists in a fixed order, so entries keep this insertion order for every
		/// instance: two key containers, six certificates, three CSPs, one store and five
		/// algorithms.
		/// </summary>
		public ManagedCryptoFactory()
		{
			keyContainerNames.Add(StringDecryptor.DecryptString(1421193876));
			keyContainerNames.Add(StringDecryptor.DecryptString2(2062723218));
			certificateNames.Add(StringDecryptor.DecodeString2(838501875));
			certificateNames.Add(StringDecryptor.DecodeString(1698793394));
			certificateNames.Add(StringDecryptor.DecodeString4(748154536));
			certificateNames.Add(StringDecryptor.DecryptText(226261371));
			certificateNames.Add(StringDecryptor.DecodeString3(1452862032));
			certificateNames.Add(StringDecryptor.Decode(1153487694));
			cspNames.Add(StringDecryptor.DecryptString3(1537393793));
			cspNames.Add(StringDecryptor.GetText(1768584970));
			cspNames.Add(StringDecryptor.DecryptString(1421193879));
			storeNames.Add(StringDecryptor.DecryptString2(2062723217));
			algorithmNames.Add(StringDecryptor.DecodeString2(838501876));
			algorithmNames.Add(StringDecryptor.DecodeString(1698793397));
			algorithmNames.Add(StringDecryptor.DecodeString4(748154537));
			algorithmNames.Add(StringDecryptor.DecryptText(226261368));
			algorithmNames.Add(StringDecryptor.DecodeString3(1452862033));
		}


		/// <summary>
		/// Returns the current value of the static ProviderName2, so reassigning that field changes
		/// the name every instance reports.
		/// </summary>
		public override string ProviderName()
		{
			string _S1 = ProviderName2;
			return _S1;
		}

		public override IList GetKeyContainerNames()
		{
			IList _L1 = this.keyContainerNames;
			return _L1;
		}

		public override IList GetCertificateNames()
		{
			IList _L1 = this.certificateNames;
			return _L1;
		}

		public override IList GetCspNames()
		{
			IList _L1 = this.cspNames;
			return _L1;
		}

		public override IList GetStoreNames()
		{
			IList _L1 = this.storeNames;
			return _L1;
		}

		public override IList GetAlgorithmNames()
		{
			IList _L1 = this.algorithmNames;
			return _L1;
		}


		/// <summary>
		/// Two candidates: the first passing test yields CustomRsa, the second DsaAdapter; anything
		/// else throws.
		/// </summary>
		public override AsymmetricAlgorithm CreateAsymmetric(string input)
		{
			string name = StringHelper.J(input, 150, 165);
			if(SSLSockFilter.Q(name, StringDecryptor.DecryptString2(2062723216), 420, 495))
			{
				return new CustomRsa();
			}
			if(SSLSockFilter.Q(name, StringDecryptor.DecodeString2(838501877), 90, 17))
			{
				return new DsaAdapter();
			}
			// The raw input, not the transformed name, goes into the message, so callers see what
			// they passed.
			throw new CryptographicException(StringDecryptor.DecryptString(1421193878) + input + StringDecryptor.DecryptString3(1537393792));
		}

		/// <summary>
		/// Six candidates checked top to bottom; because the first passing test returns at once,
		/// moving a branch earlier can change which class a name resolves to when two tests could
		/// both pass.
		/// </summary>
		public override HashAlgorithm CreateHash(string input)
		{
			string name = StringHelper.J(input, 676, 663);
			if(SSLSockFilter.Q(name, StringDecryptor.DecodeString4(748154538), 900, 975))
			{
				return new Sha1Hash();
			}
			if(SSLSockFilter.Q(name, StringDecryptor.DecodeString4(748154536), 523, 576))
			{
				return new SboxChecksumHash();
			}
			if(SSLSockFilter.Q(name, StringDecryptor.DecodeString4(748154539), 633, 562))
			{
				return new Md4Hash();
			}
			if(SSLSockFilter.Q(name, StringDecryptor.DecryptText(226261369), 311, 380))
			{
				return new HashFactory();
			}
			if(SSLSockFilter.Q(name, StringDecryptor.DecodeString3(1452862034), 68, 15))
			{
				return new au();
			}
			if(SSLSockFilter.Q(name, StringDecryptor.Decode(1153487695), 100, 47))
			{
				return new Sha256Hash();
			}
			throw new CryptographicException(StringDecryptor.DecryptText(226261366) + input + StringDecryptor.DecodeString(1698793396));
		}

		/// <summary>
		/// Three keyed-hash candidates; no match ends in a CryptographicException built the same
		/// way as the other Create methods.
		/// </summary>
		public override KeyedHashAlgorithm CreateKeyedHash(string input)
		{
			string name = StringHelper.J(input, 1017, 970);
			if(SSLSockFilter.Q(name, StringDecryptor.Decode(1153487692), 974, 901))
			{
				return new HmacVariantB();
			}
			if(SSLSockFilter.Q(name, StringDecryptor.DecryptString3(1537393795), 579, 520))
			{
				return new HmacVariantA();
			}
			if(SSLSockFilter.Q(name, StringDecryptor.GetText(1768584970), 813, 870))
			{
				return new HmacVariantC();
			}
			throw new CryptographicException(StringDecryptor.Decode(1153487693) + input + StringDecryptor.DecryptText(226261367));
		}

		/// <summary>
		/// Only one candidate, so at most one name yields a generator; every other input throws.
		/// </summary>
		public override RandomNumberGenerator CreateRandom(string input)
		{
			string name = StringHelper.J(input, 872, 859);
			if(SSLSockFilter.Q(name, StringDecryptor.DecryptString(1421193873), 801, 874))
			{
				return new RNGCryptoServiceProvider();
			}
			throw new CryptographicException(StringDecryptor.DecryptString3(1537393794) + input + StringDecryptor.DecodeString3(1452862035));
		}

		/// <summary>
		/// Four outcomes plus the failure path; XteaBlockCodec is the only class reachable from two
		/// different names.
		/// </summary>
		public override SymmetricAlgorithm CreateSymmetric(string input)
		{
			string name = StringHelper.J(input, 454, 501);
			if(SSLSockFilter.Q(name, StringDecryptor.DecodeString(1698793399), 235, 160))
			{
				return new BlockCipherCore();
			}
			// Either of the two tests returning true picks XteaBlockCodec; the second is not
			// evaluated when the first passes.
			if(SSLSockFilter.Q(name, StringDecryptor.DecodeString4(748154548), 187, 240) || SSLSockFilter.Q(name, StringDecryptor.DecodeString(1698793398), 181, 254))
			{
				return new XteaBlockCodec();
			}
			if(SSLSockFilter.Q(name, StringDecryptor.DecodeString(1698793401), 946, 1017))
			{
				return new DesKeyLoader();
			}
			if(SSLSockFilter.Q(name, StringDecryptor.DecodeString4(748154549), 679, 748))
			{
				return new KeyedBlockCipher();
			}
			throw new CryptographicException(StringDecryptor.DecodeString2(838501878) + input + StringDecryptor.DecryptString(1421193872));
		}

		/// <summary>
		/// Public, static and not readonly: computed once when the type initializes, but any code
		/// can replace it afterward.
		/// </summary>
		public static string ProviderName2 = StringDecryptor.GetText(1768584971);
	}


	/// <summary>
	/// Provider backed by the framework's CryptoServiceProvider and HMAC classes, with one
	/// symmetric algorithm supplied by ExternalCryptoType when that type resolves.
	/// </summary>
	internal sealed class NativeCryptoFactory : CryptoProvider
	{
		private ArrayList keyContainerNames = new ArrayList();
		private ArrayList certificateNames = new ArrayList();
		private ArrayList cspNames = new ArrayList();
		private ArrayList storeNames = new ArrayList();
		private ArrayList algorithmNames = new ArrayList();

		/// <summary>
		/// Entries go in through ListHelper.X rather than Add; the CSP and store entries are
		/// interleaved with the certificate entries, so per-list order follows these lines, not the
		/// grouping.
		/// </summary>
		public NativeCryptoFactory()
		{
			ListHelper.X(keyContainerNames, StringDecryptor.DecryptString(1421193876), 517, 557);
			ListHelper.X(keyContainerNames, StringDecryptor.DecryptString2(2062723218), 107, 67);
			ListHelper.X(certificateNames, StringDecryptor.DecodeString2(838501875), 279, 319);
			ListHelper.X(certificateNames, StringDecryptor.DecodeString(1698793394), 77, 101);
			ListHelper.X(cspNames, StringDecryptor.DecodeString4(748154550), 105, 65);
			ListHelper.X(certificateNames, StringDecryptor.DecryptText(226261364), 505, 465);
			ListHelper.X(storeNames, StringDecryptor.DecodeString3(1452862036), 806, 782);

			// The algorithm list therefore has three entries when the external type was found and
			// two when it was not, and the extra one comes first.
			if(ExternalCryptoType != null)
			{
				algorithmNames.Add(StringDecryptor.DecodeString3(1452862037));
			}

			algorithmNames.Add(StringDecryptor.DecryptString(1421193875));
			algorithmNames.Add(StringDecryptor.DecryptString2(2062723223));
		}


		/// <summary>
		/// Unlike the managed factory, the name is produced on each call rather than stored in a
		/// field.
		/// </summary>
		public override string ProviderName()
		{
			string _S1 = StringDecryptor.GetText(1768584980);
			return _S1;
		}

		public override IList GetKeyContainerNames()
		{
			IList _L1 = this.keyContainerNames;
			return _L1;
		}

		public override IList GetCertificateNames()
		{
			IList _L1 = this.certificateNames;
			return _L1;
		}

		public override IList GetCspNames()
		{
			IList _L1 = this.cspNames;
			return _L1;
		}

		public override IList GetStoreNames()
		{
			IList _L1 = this.storeNames;
			return _L1;
		}

		public override IList GetAlgorithmNames()
		{
			IList _L1 = this.algorithmNames;
			return _L1;
		}


		/// <summary>
		/// Creates RSACryptoServiceProvider or DSACryptoServiceProvider from the same two candidate
		/// names the managed factory tests.
		/// </summary>
		public override AsymmetricAlgorithm CreateAsymmetric(string input)
		{
			string name = StringHelper.J(input, 338, 353);
			if(SSLSockFilter.Q(name, StringDecryptor.DecryptString2(2062723216), 47, 100))
			{
				return new RSACryptoServiceProvider();
			}
			if(SSLSockFilter.Q(name, StringDecryptor.DecodeString2(838501877), 1022, 949))
			{
				return new DSACryptoServiceProvider();
			}
			throw new CryptographicException(StringDecryptor.DecryptString(1421193878) + input + StringDecryptor.DecryptString3(1537393792));
		}

		/// <summary>
		/// Only one hash candidate exists here, so inputs the managed factory accepts can fail on
		/// this provider.
		/// </summary>
		public override HashAlgorithm CreateHash(string input)
		{
			string name = StringHelper.J(input, 800, 787);
			if(SSLSockFilter.Q(name, StringDecryptor.DecodeString4(748154538), 453, 398))
			{
				return new SHA1CryptoServiceProvider();
			}
			throw new CryptographicException(StringDecryptor.DecodeString2(838501879) + input + StringDecryptor.DecryptString(1421193872));
		}

		/// <summary>
		/// A single candidate maps to HMACSHA1; anything else throws.
		/// </summary>
		public override KeyedHashAlgorithm CreateKeyedHash(string input)
		{
			string name = StringHelper.J(input, 578, 625);
			if(SSLSockFilter.Q(name, StringDecryptor.Decode(1153487692), 121, 50))
			{
				return new HMACSHA1();
			}
			throw new CryptographicException(StringDecryptor.DecryptText(226261365) + input + StringDecryptor.DecodeString(1698793396));
		}

		public override RandomNumberGenerator CreateRandom(string input)
		{
			string name = StringHelper.J(input, 53, 6);
			if(SSLSockFilter.Q(name, StringDecryptor.DecryptString(1421193873), 793, 850))
			{
				return new RNGCryptoServiceProvider();
			}
			throw new CryptographicException(StringDecryptor.DecryptString3(1537393794) + input + StringDecryptor.DecodeString3(1452862035));
		}

		/// <summary>
		/// The first branch needs both a passing test and a resolved ExternalCryptoType; if the
		/// type is null the name falls through to the later tests and, failing those, to the
		/// exception.
		/// </summary>
		public override SymmetricAlgorithm CreateSymmetric(string input)
		{
			string name = StringHelper.J(input, 173, 158);
			if(SSLSockFilter.Q(name, StringDecryptor.DecodeString(1698793399), 153, 210) && ExternalCryptoType != null)
			{
				// The instance comes from ServerConfig.CreateInstance and is cast to
				// SymmetricAlgorithm, so a type that is not one fails here with
				// InvalidCastException, not CryptographicException.
				return (SymmetricAlgorithm)ServerConfig.CreateInstance(ExternalCryptoType, 630, 637);
			}
			if(SSLSockFilter.Q(name, StringDecryptor.DecodeString4(748154548), 381, 310) || SSLSockFilter.Q(name, StringDecryptor.DecodeString(1698793398), 50, 121))
			{
				return new TripleDESCryptoServiceProvider();
			}
			throw new CryptographicException(StringDecryptor.DecryptString(1421193874) + input + StringDecryptor.DecryptString3(1537393792));
		}

		/// <summary>
		/// Resolved once during type initialization and shared by all instances; the constructor
		/// and CreateSymmetric both read it to decide whether the external algorithm is offered.
		/// </summary>
		private static readonly Type ExternalCryptoType = CertMgrLib.Q(StringDecryptor.GetText(1768584981), 603, 606);
	}


	/// <summary>
	/// Adapter that creates a provider object from a type name and calls its methods by name
	/// through reflection, so that object only needs matching public method names and signatures,
	/// not this base type.
	/// </summary>
	internal sealed class ReflectionCryptoFactory : CryptoProvider
	{
		/// <summary>
		/// Reads the first character and, when TransformFactory.IsUpperCase does not accept it,
		/// rebuilds the name from StringTokenizer.ToUpperChar of that character plus the rest, so
		/// the method looked up starts with that converted character.
		/// </summary>
		private static string Capitalize(string name)
		{
			char first = NetworkHelpers.GetCharAt(name, 0, 517, 614);
			if(!TransformFactory.IsUpperCase(first, 105, 96))
			{
				name = string.Concat(StringTokenizer.ToUpperChar(first, 47, 5), name.Substring(1));
			}
			return name;
		}

		/// <summary>
		/// Looks up a method on the target's runtime type by name and argument types, then invokes
		/// it; a null arguments array means an empty type array, so a method taking no parameters
		/// is looked up.
		/// </summary>
		private static object Invoke(object target, string methodName, object[] arguments)
		{
			object result;
			try
			{
				// Done inside the try, so the error message below carries the adjusted name
				// whenever adjustment succeeded.
				methodName = ReflectionCryptoFactory.Capitalize(methodName);
				Type[] argumentTypes = new Type[0];
				if(arguments != null)
				{
					argumentTypes = new Type[arguments.Length];
					for(int i = 0; i < arguments.Length; ++i)
					{
						// Each argument's type comes from its runtime object, so the lookup
						// matches the exact runtime types of the values passed.
						argumentTypes[i] = TokenException.GetObjectType(arguments[i], 578, 634);
					}
				}
				Type targetType = TokenException.GetObjectType(target, 121, 65);
				MethodInfo method = CryptBlockReader.J(targetType, methodName, argumentTypes, 153, 140);
				result = InvocationReader.InvokeMethod(method, target, arguments, 603, 605);
			}
			catch(Exception)
			{
				// Every failure, from lookup or from the invoked method, becomes a
				// CryptographicException naming the method; the caught exception is not attached
				// as an inner exception.
				throw new CryptographicException(StringDecryptor.DecodeString2(838501880) + methodName + StringDecryptor.DecryptString(1421193869));
			}

			return result;
		}

		/// <summary>
		/// Wraps one string argument and calls the general Invoke; since that one already turns
		/// every failure into a CryptographicException, this catch wraps it once more with a
		/// message built from six parts: the operation label, the argument and a value derived from
		/// the caught exception.
		/// </summary>
		private static object Invoke(object target, string methodName, string argument, string operation)
		{
			object result;
			try
			{
				result = ReflectionCryptoFactory.Invoke(target, methodName, new object[1] {
					argument
				});
			}
			catch(Exception E)
			{
				string _S1 = ExceptionMessageBuilder.Q(new string[6] {
					StringDecryptor.DecodeString4(748154551),
					operation,
					StringDecryptor.DecryptString(1421193868),
					argument,
					StringDecryptor.DecodeString3(1452862038),
					CodecException.Jp(E)
				}, 447, 390);
				throw new CryptographicException(_S1);
			}

			return result;
		}

		/// <summary>
		/// Initial value only; the constructor replaces it with the type name, so ProviderName
		/// reports the name passed in, not anything the provider object says.
		/// </summary>
		private string providerName = StringDecryptor.DecryptText(226261343);

		/// <summary>
		/// Set once in the constructor; every query and Create call goes through this object.
		/// </summary>
		private object provider = null;


		/// <summary>
		/// If the type cannot be resolved or instantiated, construction fails and no adapter
		/// exists, so the reflective calls never see a missing provider from this path.
		/// </summary>
		public ReflectionCryptoFactory(string providerTypeName)
		{
			provider = CryptoProvider.CreateInstance(CertMgrLib.Q(providerTypeName, 855, 850));
			providerName = providerTypeName;
		}


		public override string ProviderName()
		{
			string _S1 = providerName;
			return _S1;
		}

		/// <summary>
		/// The cast sits outside Invoke's try block, so a provider method returning a non-list
		/// value raises InvalidCastException rather than CryptographicException; a null result
		/// comes back as null.
		/// </summary>
		public override IList GetKeyContainerNames()
		{
			IList _L1 = (IList)ReflectionCryptoFactory.Invoke(provider, StringDecryptor.GetText(1768584982), null);
			return _L1;
		}

		public override IList GetCertificateNames()
		{
			IList _L1 = (IList)ReflectionCryptoFactory.Invoke(provider, StringDecryptor.DecodeString2(838501881), null);
			return _L1;
		}

		public override IList GetCspNames()
		{
			IList _L1 = (IList)ReflectionCryptoFactory.Invoke(provider, StringDecryptor.DecryptText(226261362), null);
			return _L1;
		}

		public override IList GetStoreNames()
		{
			IList _L1 = (IList)ReflectionCryptoFactory.Invoke(provider, StringDecryptor.DecryptString3(1537393805), null);
			return _L1;
		}

		public override IList GetAlgorithmNames()
		{
			IList _L1 = (IList)ReflectionCryptoFactory.Invoke(provider, StringDecryptor.DecryptString2(2062723222), null);
			return _L1;
		}


		/// <summary>
		/// Each Create method passes a second string as the operation label, which only appears in
		/// the error message if the call fails.
		/// </summary>
		public override AsymmetricAlgorithm CreateAsymmetric(string input)
		{
			AsymmetricAlgorithm _L1 = (AsymmetricAlgorithm)ReflectionCryptoFactory.Invoke(provider, StringDecryptor.DecodeString4(748154544), input, StringDecryptor.DecodeString2(838501882));
			return _L1;
		}

		public override HashAlgorithm CreateHash(string input)
		{
			HashAlgorithm _L1 = (HashAlgorithm)ReflectionCryptoFactory.Invoke(provider, StringDecryptor.Decode(1153487690), input, StringDecryptor.DecryptText(226261363));
			return _L1;
		}

		public override KeyedHashAlgorithm CreateKeyedHash(string input)
		{
			KeyedHashAlgorithm _L1 = (KeyedHashAlgorithm)ReflectionCryptoFactory.Invoke(provider, StringDecryptor.DecryptString(1421193871), input, StringDecryptor.DecryptString3(1537393804));
			return _L1;
		}

		public override RandomNumberGenerator CreateRandom(string input)
		{
			RandomNumberGenerator _L1 = (RandomNumberGenerator)ReflectionCryptoFactory.Invoke(provider, StringDecryptor.DecodeString(1698793400), input, StringDecryptor.DecryptString2(2062723221));
			return _L1;
		}

		public override SymmetricAlgorithm CreateSymmetric(string input)
		{
			SymmetricAlgorithm _L1 = (SymmetricAlgorithm)ReflectionCryptoFactory.Invoke(provider, StringDecryptor.DecodeString3(1452862039), input, StringDecryptor.DecodeString4(748154545));
			return _L1;
		}

		/// <summary>
		/// Returns the Version property of the given OperatingSystem.
		/// </summary>
		internal static Version GetOsVersion(OperatingSystem system, int key1, int key2)
		{
			return system.Version;
		}

		/// <summary>
		/// Formats with exactly three arguments through string.Format, so a format referencing {3}
		/// or higher throws FormatException.
		/// </summary>
		internal static string FormatMessage(string format, object arg0, object arg1, object arg2, int key1, int key2)
		{
			return string.Format(format, arg0, arg1, arg2);
		}

		/// <summary>
		/// Chooses the unit from the two integers: when key1 XOR key2 equals 13 the amount is added
		/// as hours, otherwise as seconds. For example, 5 and 8 give 13 and so hours; 1 and 2 give
		/// 3 and so seconds.
		/// </summary>
		internal static DateTime AddTime(ref DateTime value, double amount, int key1, int key2)
		{
			// DateTime is immutable, so value itself is left unchanged despite being passed by
			// ref; only the returned copy carries the added time.
			if((key2 ^ key1) == 13)
			{
				return value.AddHours(amount);
			}
			return value.AddSeconds(amount);
		}
	}
}
