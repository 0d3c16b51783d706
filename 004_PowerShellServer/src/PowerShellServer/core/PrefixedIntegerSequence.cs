namespace PowerShellServer.core {
    using System;
    /// <summary>
    /// SEQUENCE (tag 48) holding an octet string followed by an integer; both are required, and
    /// they are read and written in that order.
    /// </summary>
    internal class PrefixedIntegerSequence : Asn1Element {
        internal OctetStringNode LeadingPrimitive = new OctetStringNode();
        internal Asn1Integer IntegerBody = new Asn1Integer();
        public PrefixedIntegerSequence() {
            this.ExpectedTag = 48;
        }
        /// <summary>
        /// The children are encoded into a separate stream first, so the outer header can be built
        /// around their finished content; SetEncodeTag then gives that block tag 48 before it is
        /// written to output.
        /// </summary>
        public override void WriteTo(BerStream output) {
            BerStream content = new BerStream();
            this.LeadingPrimitive.WriteTo(content);
            this.IntegerBody.WriteTo(content);
            content.SetEncodeTag(this.ExpectedTag);
            output.WriteEncoded(content.Encode());
        }
        /// <summary>
        /// Resumable decode: if the octet string is not Finished, the offset reached so far is
        /// returned and the integer is not attempted. ReadTrailer runs only after both children are
        /// Finished.
        /// </summary>
        protected internal override int ReadContent(byte[] data, int offset) {
            offset = this.LeadingPrimitive.ReadFrom(data, offset);
            bool ok = this.LeadingPrimitive.Finished;
            if (!ok) {
                return offset;
            } else {
                offset = this.IntegerBody.ReadFrom(data, offset);
                ok = this.IntegerBody.Finished;
                if (!ok) {
                    return offset;
                } else {
                    offset = this.ReadTrailer(data, offset);
                    return offset;
                }
            }
        }
    }
    /// <summary>
    /// SEQUENCE of an object identifier and, only when that identifier equals
    /// ObjectIdentifiers.X509CertificateOid, an explicit [0] wrapper decoded around a NullValue.
    /// </summary>
    internal class ObjectIdTaggedSequence : Asn1Element {
        internal ObjectIdNode AlgorithmObjectId = new ObjectIdNode();
        /// <summary>
        /// Tag 160 is context-specific [0] with the constructed bit set (0xA0), the usual form of
        /// an explicit tag.
        /// </summary>
        internal ExplicitTagWrapper OptionalParameters = new ExplicitTagWrapper(160);
        public ObjectIdTaggedSequence() {
            this.ExpectedTag = 48;
        }
        public override void WriteTo(BerStream output) {
            BerStream content = new BerStream();
            this.AlgorithmObjectId.WriteTo(content);
            this.OptionalParameters.WriteTo(content);
            content.SetEncodeTag(this.ExpectedTag);
            output.WriteEncoded(content.Encode());
        }
        protected internal override int ReadContent(byte[] data, int offset) {
            offset = this.AlgorithmObjectId.ReadFrom(data, offset);
            bool ok = this.AlgorithmObjectId.Finished;
            if (!ok) {
                return offset;
            } else {
                // Any other identifier skips the wrapper entirely and goes straight to the
                // trailer. For example, DataContentOid leaves OptionalParameters unread.
                ok = this.AlgorithmObjectId.ObjectId.Equals(ObjectIdentifiers.X509CertificateOid);
                if (ok) {
                    // DecodeWrapped installs the NullValue only when the wrapper has no inner
                    // value yet. On a resumed call the node created on the first attempt keeps its
                    // partial state, and the new NullValue is discarded.
                    offset = this.OptionalParameters.DecodeWrapped(data, offset, new NullValue());
                    ok = this.OptionalParameters.Finished;
                    if (!ok) {
                        return offset;
                    }
                }
                offset = this.ReadTrailer(data, offset);
                return offset;
            }
        }
    }
    internal class ObjectIdNode : Asn1ObjectIdentifier {
        public ObjectIdNode() {
        }
    }
    internal class NullValue : OctetStringNode {
        public NullValue() {
        }
    }
    /// <summary>
    /// Dotted-decimal object identifier strings that are compared with decoded ObjectId values. The
    /// decoders here use EnvelopedDataOid, SignedDataOid, DataContentOid, SigningCertificateOid,
    /// EncryptedDataOid, X509CertificateOid, RsaEncryptionOid and DsaKeyOid. The fields are public
    /// static and not readonly, so assigning one would change how every later comparison
    /// dispatches.
    /// </summary>
    internal class ObjectIdentifiers {
        public ObjectIdentifiers() {
        }
        public static string DsaKeyOid = "1.2.840.10040.4.1";
        public static string DsaSignatureOid = "1.2.840.10040.4.3";
        public static string RsaEncryptionOid = "1.2.840.113549.1.1.1";
        public static string Md2WithRsaOid = "1.2.840.113549.1.1.2";
        public static string Md5WithRsaOid = "1.2.840.113549.1.1.4";
        public static string Sha1WithRsaOid = "1.2.840.113549.1.1.5";
        public static string Sha256WithRsaOid = "1.2.840.113549.1.1.11";
        public static string DataContentOid = "1.2.840.113549.1.7.1";
        public static string EnvelopedDataOid = "1.2.840.113549.1.7.3";
        public static string SignedDataOid = "1.2.840.113549.1.7.2";
        public static string EncryptedDataOid = "1.2.840.113549.1.7.6";
        public static string UnstructuredNameOid = "1.2.840.113549.1.9.2";
        public static string ContentTypeOid = "1.2.840.113549.1.9.3";
        public static string MessageDigestOid = "1.2.840.113549.1.9.4";
        public static string SigningTimeOid = "1.2.840.113549.1.9.5";
        public static string Pkcs9Attribute8Oid = "1.2.840.113549.1.9.8";
        public static string SigningCertificateOid = "1.2.840.113549.1.9.16.1.9";
        public static string SmimeAlgorithmOid = "1.2.840.113549.1.9.16.3.8";
        public static string FriendlyNameOid = "1.2.840.113549.1.9.20";
        public static string LocalKeyIdOid = "1.2.840.113549.1.9.21";
        public static string X509CertificateOid = "1.2.840.113549.1.9.22.1";
        public static string PbeSha1Rc4_128Oid = "1.2.840.113549.1.12.1.1";
        public static string PbeSha1Rc4_40Oid = "1.2.840.113549.1.12.1.2";
        public static string PbeSha1TripleDesOid = "1.2.840.113549.1.12.1.3";
        public static string PbeSha1Rc2_128Oid = "1.2.840.113549.1.12.1.4";
        public static string PbeSha1Rc2_40Oid = "1.2.840.113549.1.12.1.5";
        public static string PbeSha1RcOid6 = "1.2.840.113549.1.12.1.6";
        public static string Pkcs12KeyBagOid = "1.2.840.113549.1.12.10.1.1";
        public static string Pkcs12PkcsKeyBagOid = "1.2.840.113549.1.12.10.1.2";
        public static string Pkcs12CertBagOid = "1.2.840.113549.1.12.10.1.3";
        public static string MessageDigestMd5Oid = "1.2.840.113549.2.5";
        public static string Rc2CbcOid = "1.2.840.113549.3.2";
        public static string Rc4Oid = "1.2.840.113549.3.4";
        public static string TripleDesCbcOid = "1.2.840.113549.3.7";
        public static string MicrosoftLocalKeySetOid = "1.3.6.1.4.1.311.17.1";
        public static string MicrosoftUpnNameOid = "1.3.6.1.4.1.311.20.2.3";
        public static string DesCbcOid = "1.3.14.3.2.7";
        public static string Sha1Oid = "1.3.14.3.2.26";
        public static string OiwSha1WithRsaOid = "1.3.14.3.2.29";
        public static string AesEcbOid = "2.16.840.1.101.3.4.1";
        public static string Aes128CbcOid = "2.16.840.1.101.3.4.1.2";
        public static string Aes192CbcOid = "2.16.840.1.101.3.4.1.22";
        public static string Aes256CbcOid = "2.16.840.1.101.3.4.1.42";
        public static string CommonNameOid = "2.5.4.3";
        public static string SerialNumberAttributeOid = "2.5.4.5";
        public static string CountryNameOid = "2.5.4.6";
        public static string LocalityNameOid = "2.5.4.7";
        public static string StateNameOid = "2.5.4.8";
        public static string StreetAddressOid = "2.5.4.9";
        public static string OrganizationNameOid = "2.5.4.10";
        public static string OrganizationalUnitOid = "2.5.4.11";
        public static string TitleOid = "2.5.4.12";
        public static string PostalCodeOid = "2.5.4.17";
        public static string UserIdOid = "0.9.2342.19200300.100.1.1";
        public static string EmailMailboxOid = "0.9.2342.19200300.100.1.3";
        public static string EmailAddressOid = "1.2.840.113549.1.9.1";
        public static string DomainComponentOid = "0.9.2342.19200300.100.1.25";
        public static string KeyUsageExtensionOid = "2.5.29.15";
        public static string SubjectAltNameOid = "2.5.29.17";
        public static string BasicConstraintsOid = "2.5.29.19";
        public static string AuthorityKeyIdOid = "2.5.29.35";
        public static string ExtendedKeyUsageOid = "2.5.29.37";
    }
    internal class ObjectIdHeader : Asn1ObjectIdentifier {
        public ObjectIdHeader() {
        }
    }
    /// <summary>
    /// SEQUENCE pairing an attribute-type object identifier with a value of any tag; it is the
    /// member type of RelativeDistinguishedNameSet.
    /// </summary>
    internal class RelativeDistinguishedName : Asn1Element {
        internal ObjectIdHeader AttributeTypeHeader = new ObjectIdHeader();
        internal Asn1Element AttributeValueNode = new Asn1Element();
        public RelativeDistinguishedName() {
            this.ExpectedTag = 48;
            // With tag checking off, the value node accepts whatever tag follows the identifier
            // instead of requiring one fixed tag.
            this.AttributeValueNode.SetCheckTag(false);
        }
        public override void WriteTo(BerStream output) {
            BerStream content = new BerStream();
            this.AttributeTypeHeader.WriteTo(content);
            this.AttributeValueNode.WriteTo(content);
            // The tag comes from SetSequenceTag rather than from ExpectedTag, so a change to
            // ExpectedTag does not affect what this method writes.
            content.SetSequenceTag();
            output.WriteEncoded(content.Encode());
        }
        protected internal override int ReadContent(byte[] data, int offset) {
            offset = this.AttributeTypeHeader.ReadFrom(data, offset);
            bool ok = this.AttributeTypeHeader.Finished;
            if (!ok) {
                return offset;
            } else {
                offset = this.AttributeValueNode.ReadFrom(data, offset);
                ok = this.AttributeValueNode.Finished;
                if (!ok) {
                    return offset;
                } else {
                    // Reached only after the value node is Finished; an unfinished value returns
                    // the offset before CaptureTag and the trailer.
                    this.AttributeValueNode.CaptureTag();
                    offset = this.ReadTrailer(data, offset);
                    return offset;
                }
            }
        }
    }
    /// <summary>
    /// SET (tag 49) whose members are plain Asn1Element nodes. WriteTo throws ServerException 222
    /// for any member that fails the type test.
    /// </summary>
    internal class GenericElementSet : ConstructedNode {
        public GenericElementSet() {
            this.ExpectedTag = 49;
        }
        public override void WriteTo(BerStream output) {
            BerStream content = new BerStream();
            int index = 0;
            // Members are written in stored order into the temporary stream. A member of the wrong
            // type throws before anything reaches output, because output is written only after the
            // loop.
            while (index < this.children.a()) {
                bool valid = this.children.d(index) is Asn1Element;
                if (!valid) throw new ServerException(222, "Type validation error in SetOfAttributeValues.");
                ((Asn1Element)this.children.d(index)).WriteTo(content);
                index = index + 1;
            }
            content.SetEncodeTag(this.ExpectedTag);
            output.WriteEncoded(content.Encode());
        }
        /// <summary>
        /// Supplies the node type for members of this set, here a plain Asn1Element with no fixed
        /// structure.
        /// </summary>
        protected internal override Asn1Element CreateChild() {
            return new Asn1Element();
        }
    }
    /// <summary>
    /// SET (tag 49) of AttributeValue members; same write loop as GenericElementSet, but each
    /// member must be an AttributeValue.
    /// </summary>
    internal class AttributeValueSet : ConstructedNode {
        public AttributeValueSet() {
            this.ExpectedTag = 49;
        }
        public override void WriteTo(BerStream output) {
            BerStream content = new BerStream();
            int index = 0;
            while (index < this.children.a()) {
                bool valid = this.children.d(index) is AttributeValue;
                if (!valid) throw new ServerException(222, "Type validation error in SetOfAttributeValues.");
                ((AttributeValue)this.children.d(index)).WriteTo(content);
                index = index + 1;
            }
            content.SetEncodeTag(this.ExpectedTag);
            output.WriteEncoded(content.Encode());
        }
        protected internal override Asn1Element CreateChild() {
            return new AttributeValue();
        }
    }
    /// <summary>
    /// SET (tag 49) of RelativeDistinguishedName pairs, forming one relative distinguished name of
    /// one or more type-and-value entries.
    /// </summary>
    internal class RelativeDistinguishedNameSet : ConstructedNode {
        public RelativeDistinguishedNameSet() {
            this.ExpectedTag = 49;
        }
        public override void WriteTo(BerStream output) {
            BerStream content = new BerStream();
            int index = 0;
            while (index < this.children.a()) {
                bool valid = this.children.d(index) is RelativeDistinguishedName;
                if (!valid) throw new ServerException(222, "Type validation error in RDNSequence.");
                ((RelativeDistinguishedName)this.children.d(index)).WriteTo(content);
                index = index + 1;
            }
            content.SetEncodeTag(this.ExpectedTag);
            output.WriteEncoded(content.Encode());
        }
        protected internal override Asn1Element CreateChild() {
            return new RelativeDistinguishedName();
        }
    }
    /// <summary>
    /// SEQUENCE (tag 48) of RelativeDistinguishedNameSet members, which gives names their two-level
    /// structure: a SEQUENCE OF a SET OF (identifier, value) pairs.
    /// </summary>
    internal class RdnSequence : ConstructedNode {
        public RdnSequence() {
            this.ExpectedTag = 48;
        }
        public override void WriteTo(BerStream output) {
            BerStream content = new BerStream();
            int index = 0;
            while (index < this.children.a()) {
                bool valid = this.children.d(index) is RelativeDistinguishedNameSet;
                if (!valid) throw new ServerException(222, "Type validation error in RDNSequence.");
                ((RelativeDistinguishedNameSet)this.children.d(index)).WriteTo(content);
                index = index + 1;
            }
            content.SetEncodeTag(this.ExpectedTag);
            output.WriteEncoded(content.Encode());
        }
        protected internal override Asn1Element CreateChild() {
            return new RelativeDistinguishedNameSet();
        }
    }
    /// <summary>
    /// Untagged pass-through around an RdnSequence: it writes no header of its own, and its
    /// Finished flag copies the inner sequence's flag after each read.
    /// </summary>
    internal class RdnSequenceWrapper : Asn1Element {
        public override void WriteTo(BerStream output) {
            this.WrappedRdnSequence.WriteTo(output);
        }
        /// <summary>
        /// Once Finished, repeated calls return the offset unchanged; otherwise decoding continues
        /// inside the wrapped sequence from the given offset.
        /// </summary>
        public override int ReadFrom(byte[] data, int offset) {
            if (!this.Finished) {
                offset = this.WrappedRdnSequence.ReadFrom(data, offset);
                this.Finished = this.WrappedRdnSequence.Finished;
            }
            return offset;
        }
        internal RdnSequence WrappedRdnSequence = new RdnSequence();
        public RdnSequenceWrapper() {
        }
    }
    internal class SerialNumber : Asn1RawInteger {
        public SerialNumber() {
        }
    }
    /// <summary>
    /// SEQUENCE of a name followed by a serial-number integer, with the name read first.
    /// RecipientInfoSequence uses it as its issuer field.
    /// </summary>
    internal class IssuerNameSequence : Asn1Element {
        internal RdnSequenceWrapper IssuerNameWrapper = new RdnSequenceWrapper();
        internal SerialNumber SerialNumberTerminator = new SerialNumber();
        public IssuerNameSequence() {
            this.ExpectedTag = 48;
        }
        public override void WriteTo(BerStream output) {
            BerStream content = new BerStream();
            this.IssuerNameWrapper.WriteTo(content);
            this.SerialNumberTerminator.WriteTo(content);
            content.SetEncodeTag(this.ExpectedTag);
            output.WriteEncoded(content.Encode());
        }
        protected internal override int ReadContent(byte[] data, int offset) {
            offset = this.IssuerNameWrapper.ReadFrom(data, offset);
            bool ok = this.IssuerNameWrapper.Finished;
            if (!ok) {
                return offset;
            } else {
                offset = this.SerialNumberTerminator.ReadFrom(data, offset);
                ok = this.SerialNumberTerminator.Finished;
                if (!ok) {
                    return offset;
                } else {
                    offset = this.ReadTrailer(data, offset);
                    return offset;
                }
            }
        }
    }
    /// <summary>
    /// SEQUENCE of an integer code and an octet string. SetKeySize and GetKeySize translate between
    /// a key size in bits and the integer code stored in KeySizeCode.
    /// </summary>
    internal class Rc2Parameters : Asn1Element {
        /// <summary>
        /// Same value as the literal 223 thrown by both key-size methods for unmapped input.
        /// </summary>
        public const int UnsupportedKeySizeCode = 223;
        internal Asn1Integer KeySizeCode = new Asn1Integer();
        internal OctetStringNode ValuePrimitive = new OctetStringNode();
        public Rc2Parameters() {
            this.ExpectedTag = 48;
        }
        /// <summary>
        /// Accepts only 40, 64 and 128. SetKeySize(40) stores 160, SetKeySize(64) stores 120 and
        /// SetKeySize(128) stores 58. Any other size, for example 56, throws ServerException 223
        /// and leaves KeySizeCode unchanged.
        /// </summary>
        public void SetKeySize(int keySize) {
            switch (keySize) {
            case 40:
                this.KeySizeCode.Value = 160;
                break;
            case 64:
                this.KeySizeCode.Value = 120;
                break;
            case 128:
                this.KeySizeCode.Value = 58;
                break;
            default:
                throw new ServerException(223, "Unsupported key size for RC2.");
            }
        }
        /// <summary>
        /// Inverse of SetKeySize: a code of 160 gives 40, 120 gives 64 and 58 gives 128. Any other
        /// decoded code throws rather than returning a default, so data carrying an unmapped code
        /// fails here.
        /// </summary>
        public int GetKeySize() {
            switch (this.KeySizeCode.Value) {
            case 160:
                return 40;
            case 120:
                return 64;
            case 58:
                return 128;
            default:
                throw new ServerException(223, "Unsupported key size for RC2.");
            }
        }
        public override void WriteTo(BerStream output) {
            BerStream content = new BerStream();
            this.KeySizeCode.WriteTo(content);
            this.ValuePrimitive.WriteTo(content);
            content.SetEncodeTag(this.ExpectedTag);
            output.WriteEncoded(content.Encode());
        }
        /// <summary>
        /// The integer code must be Finished before the octet string is read; the trailer is read
        /// only after both.
        /// </summary>
        protected internal override int ReadContent(byte[] data, int offset) {
            offset = this.KeySizeCode.ReadFrom(data, offset);
            bool ok = this.KeySizeCode.Finished;
            if (!ok) {
                return offset;
            } else {
                offset = this.ValuePrimitive.ReadFrom(data, offset);
                ok = this.ValuePrimitive.Finished;
                if (!ok) {
                    return offset;
                } else {
                    offset = this.ReadTrailer(data, offset);
                    return offset;
                }
            }
        }
    }
    /// <summary>
    /// SEQUENCE of an object identifier followed by an optional value of any tag. Whether the value
    /// is present is decided once per instance from the bytes after the identifier.
    /// Algorithm-identifier fields in this file use it or one of its subclasses.
    /// </summary>
    internal class IndefiniteLengthElement : Asn1Element {
        internal Asn1ObjectIdentifier OuterHeader = new Asn1ObjectIdentifier();
        public Asn1Element ContentNode = new Asn1Element();
        /// <summary>
        /// Set by CheckIndefiniteEnd, so the presence test runs only on the first call that gets
        /// past the identifier; resumed calls reuse that decision.
        /// </summary>
        private bool endChecked = false;
        public IndefiniteLengthElement() {
            this.ExpectedTag = 48;
            // ContentNode accepts any tag and starts out marked present; only CheckIndefiniteEnd
            // clears that mark.
            this.ContentNode.SetCheckTag(false);
            this.ContentNode.SetComplete(true);
        }
        public override void WriteTo(BerStream output) {
            BerStream content = new BerStream();
            this.OuterHeader.WriteTo(content);
            // An absent value (IsComplete false) is left out, so an element decoded without
            // parameters re-encodes without them.
            if (this.ContentNode.IsComplete()) this.ContentNode.WriteTo(content);
            content.SetEncodeTag(this.ExpectedTag);
            output.WriteEncoded(content.Encode());
        }
        protected internal override int ReadContent(byte[] data, int offset) {
            offset = this.OuterHeader.ReadFrom(data, offset);
            // With an indefinite outer length, the bytes at offset and offset + 1 must both exist
            // for the end-of-contents test; with fewer, the method returns and waits for more
            // data. With a definite length, only the identifier has to be Finished.
            bool ok = this.OuterHeader.Finished && (!this.Indefinite || offset + 1 < data.Length);
            if (!ok) {
                return offset;
            } else {
                ok = this.endChecked;
                if (!ok) {
                    // consumed is the identifier's whole size, header plus content. For example, a
                    // 2-byte header around a 9-byte identifier gives 11.
                    this.CheckIndefiniteEnd(this.OuterHeader.HeaderLength + this.OuterHeader.ContentLength, data, offset);
                }
                // The value is read only while it is still marked present; when CheckIndefiniteEnd
                // has cleared the mark, decoding goes straight to the trailer.
                ok = !this.ContentNode.IsComplete();
                if (!ok) {
                    offset = this.ContentNode.ReadFrom(data, offset);
                    ok = this.ContentNode.Finished;
                    if (!ok) {
                        return offset;
                    }
                    this.ContentNode.CaptureTag();
                }
                offset = this.ReadTrailer(data, offset);
                return offset;
            }
        }
        /// <summary>
        /// Indefinite form: two zero bytes at offset, the end-of-contents marker, mean the value is
        /// absent. Definite form: the value is absent when consumed is not less than this element's
        /// ContentLength. With consumed 11 and ContentLength 11 the identifier fills the sequence;
        /// with ContentLength 13, two bytes remain for a value such as NULL.
        /// </summary>
        protected internal void CheckIndefiniteEnd(int consumed, byte[] data, int offset) {
            bool ok = !this.Indefinite;
            if (!ok) {
                ok = this.ReadByte(data, offset) != 0 || this.ReadByte(data, offset + 1) != 0;
                if (!ok) {
                    this.ContentNode.SetComplete(false);
                }
            } else {
                ok = consumed < this.ContentLength;
                if (!ok) {
                    this.ContentNode.SetComplete(false);
                }
            }
            this.endChecked = true;
        }
    }
    /// <summary>
    /// Same behaviour as IndefiniteLengthElement; this type is used as the algorithm field of
    /// RecipientInfoSequence.
    /// </summary>
    internal class IndefiniteLengthSequence : IndefiniteLengthElement {
        public IndefiniteLengthSequence() {
        }
    }
    /// <summary>
    /// Same behaviour as IndefiniteLengthElement, keeping the inherited tag 48;
    /// EncryptedContentInfoSequence uses it for its algorithm field.
    /// </summary>
    internal class IndefiniteLengthSet : IndefiniteLengthElement {
        public IndefiniteLengthSet() {
        }
    }
    /// <summary>
    /// Octet-string subclass used as the last field of RecipientInfoSequence.
    /// </summary>
    internal class ZeroLengthPrimitive : OctetStringNode {
        public ZeroLengthPrimitive() {
        }
    }
    internal class VersionInteger : Asn1Integer {
        public VersionInteger() {
        }
    }
    /// <summary>
    /// SEQUENCE of four required fields, read and written in the same order: a version integer, an
    /// issuer-and-serial sequence, an algorithm identifier and an octet string.
    /// </summary>
    internal class RecipientInfoSequence : Asn1Element {
        internal VersionInteger VersionField = new VersionInteger();
        internal IssuerNameSequence IssuerField = new IssuerNameSequence();
        internal IndefiniteLengthSequence IndefiniteSerialField = new IndefiniteLengthSequence();
        internal ZeroLengthPrimitive NullField = new ZeroLengthPrimitive();
        public RecipientInfoSequence() {
            this.ExpectedTag = 48;
        }
        public override void WriteTo(BerStream output) {
            BerStream content = new BerStream();
            this.VersionField.WriteTo(content);
            this.IssuerField.WriteTo(content);
            this.IndefiniteSerialField.WriteTo(content);
            this.NullField.WriteTo(content);
            content.SetEncodeTag(this.ExpectedTag);
            output.WriteEncoded(content.Encode());
        }
        /// <summary>
        /// Each field must be Finished before the next is attempted. The nested early returns hand
        /// back the offset reached inside whichever field ran out of data.
        /// </summary>
        protected internal override int ReadContent(byte[] data, int offset) {
            offset = this.VersionField.ReadFrom(data, offset);
            bool ok = this.VersionField.Finished;
            if (!ok) {
                return offset;
            } else {
                offset = this.IssuerField.ReadFrom(data, offset);
                ok = this.IssuerField.Finished;
                if (!ok) {
                    return offset;
                } else {
                    offset = this.IndefiniteSerialField.ReadFrom(data, offset);
                    ok = this.IndefiniteSerialField.Finished;
                    if (!ok) {
                        return offset;
                    } else {
                        offset = this.NullField.ReadFrom(data, offset);
                        ok = this.NullField.Finished;
                        if (!ok) {
                            return offset;
                        } else {
                            offset = this.ReadTrailer(data, offset);
                            return offset;
                        }
                    }
                }
            }
        }
    }
    internal class ContentTypeHeader : Asn1ObjectIdentifier {
        public ContentTypeHeader() {
        }
    }
    /// <summary>
    /// SET (tag 49) of RecipientInfoSequence members; a member of any other type throws
    /// ServerException 222 on write.
    /// </summary>
    internal class RecipientInfoSet : ConstructedNode {
        public RecipientInfoSet() {
            this.ExpectedTag = 49;
        }
        public override void WriteTo(BerStream output) {
            BerStream content = new BerStream();
            int index = 0;
            while (index < this.children.a()) {
                bool valid = this.children.d(index) is RecipientInfoSequence;
                if (!valid) throw new ServerException(222, "Type validation error in RDNSequence.");
                ((RecipientInfoSequence)this.children.d(index)).WriteTo(content);
                index = index + 1;
            }
            content.SetEncodeTag(this.ExpectedTag);
            output.WriteEncoded(content.Encode());
        }
        protected internal override Asn1Element CreateChild() {
            return new RecipientInfoSequence();
        }
    }
    /// <summary>
    /// SEQUENCE of a content-type identifier, an algorithm identifier and an implicitly tagged
    /// octet string holding the encrypted bytes, in that order.
    /// </summary>
    internal class EncryptedContentInfoSequence : Asn1Element {
        /// <summary>
        /// Assigned in the constructors rather than at declaration, because how it is constructed
        /// depends on whether a sink is supplied.
        /// </summary>
        internal OctetStringNode2 ContentOctets;
        internal ContentTypeHeader AlgorithmHeader = new ContentTypeHeader();
        internal IndefiniteLengthSet IndefiniteBody = new IndefiniteLengthSet();
        public EncryptedContentInfoSequence() {
            this.ExpectedTag = 48;
            this.ContentOctets = new OctetStringNode2();
            // Tag 128 is context-specific [0] in primitive form (0x80). Without a sink, the
            // encrypted bytes are collected into the node's Content.
            this.ContentOctets.SetTag(128);
        }
        public EncryptedContentInfoSequence(Asn1ContentSink sink) {
            this.ExpectedTag = 48;
            this.ContentOctets = new OctetStringNode2(sink);
            // With a sink, the tag is 160, which is [0] with the constructed bit. OctetStringNode2
            // then passes the content bytes to the sink instead of storing them.
            this.ContentOctets.SetTag(160);
        }
        public override void WriteTo(BerStream output) {
            BerStream content = new BerStream();
            this.AlgorithmHeader.WriteTo(content);
            this.IndefiniteBody.WriteTo(content);
            this.ContentOctets.WriteTo(content);
            content.SetEncodeTag(this.ExpectedTag);
            output.WriteEncoded(content.Encode());
        }
        protected internal override int ReadContent(byte[] data, int offset) {
            offset = this.AlgorithmHeader.ReadFrom(data, offset);
            bool ok = this.AlgorithmHeader.Finished;
            if (!ok) {
                return offset;
            } else {
                offset = this.IndefiniteBody.ReadFrom(data, offset);
                ok = this.IndefiniteBody.Finished;
                if (!ok) {
                    return offset;
                } else {
                    offset = this.ContentOctets.ReadFrom(data, offset);
                    ok = this.ContentOctets.Finished;
                    if (!ok) {
                        return offset;
                    } else {
                        offset = this.ReadTrailer(data, offset);
                        return offset;
                    }
                }
            }
        }
    }
    /// <summary>
    /// SEQUENCE of a version integer, a SET of recipient infos and the encrypted content info, read
    /// and written in that order.
    /// </summary>
    internal class EnvelopedDataSequence : Asn1Element {
        internal EncryptedContentInfoSequence EncryptedContentInfo;
        internal VersionInteger VersionNumber = new VersionInteger();
        internal RecipientInfoSet RecipientInfos = new RecipientInfoSet();
        public EnvelopedDataSequence() {
            this.ExpectedTag = 48;
            this.EncryptedContentInfo = new EncryptedContentInfoSequence();
        }
        /// <summary>
        /// The sink goes only to the encrypted content info; the version and recipient infos never
        /// see it.
        /// </summary>
        public EnvelopedDataSequence(Asn1ContentSink sink) {
            this.ExpectedTag = 48;
            this.EncryptedContentInfo = new EncryptedContentInfoSequence(sink);
        }
        public override void WriteTo(BerStream output) {
            BerStream content = new BerStream();
            this.VersionNumber.WriteTo(content);
            this.RecipientInfos.WriteTo(content);
            this.EncryptedContentInfo.WriteTo(content);
            content.SetEncodeTag(this.ExpectedTag);
            output.WriteEncoded(content.Encode());
        }
        protected internal override int ReadContent(byte[] data, int offset) {
            offset = this.VersionNumber.ReadFrom(data, offset);
            bool ok = this.VersionNumber.Finished;
            if (!ok) {
                return offset;
            } else {
                offset = this.RecipientInfos.ReadFrom(data, offset);
                ok = this.RecipientInfos.Finished;
                if (!ok) {
                    return offset;
                } else {
                    offset = this.EncryptedContentInfo.ReadFrom(data, offset);
                    ok = this.EncryptedContentInfo.Finished;
                    if (!ok) {
                        return offset;
                    } else {
                        offset = this.ReadTrailer(data, offset);
                        return offset;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Explicit context tag around one inner element. The wrapper's own header is handled by
    /// base.ReadFrom, and the inner element is decoded afterwards into WrappedValue.
    /// </summary>
    internal class ExplicitTagWrapper : Asn1Element {
        /// <summary>
        /// Null until a decode or a caller assigns it. WriteTo dereferences it, so writing while it
        /// is null throws NullReferenceException.
        /// </summary>
        internal Asn1Element WrappedValue = null;
        public ExplicitTagWrapper() {
            this.ExpectedTag = 0;
        }
        /// <summary>
        /// Callers in this file pass 160, which is [0] constructed.
        /// </summary>
        public ExplicitTagWrapper(int tag) {
            this.ExpectedTag = tag;
        }
        public override void WriteTo(BerStream output) {
            BerStream content = new BerStream();
            this.WrappedValue.WriteTo(content);
            content.SetEncodeTag(this.ExpectedTag);
            output.WriteEncoded(content.Encode());
        }
        /// <summary>
        /// Returns at once when Finished. Otherwise it reads the header, creates a generic
        /// Asn1Element if no inner node was assigned, and decodes the inner node. The trailer is
        /// read only after the inner node is Finished.
        /// </summary>
        public override int ReadFrom(byte[] data, int offset) {
            bool ok = !this.Finished;
            if (!ok) {
                return offset;
            } else {
                // ReadContent below returns the offset unchanged, so the inner node is decoded
                // here, after base.ReadFrom returns, rather than inside it.
                offset = base.ReadFrom(data, offset);
                ok = !(this.WrappedValue == null);
                if (!ok) {
                    this.WrappedValue = new Asn1Element();
                }
                offset = this.WrappedValue.ReadFrom(data, offset);
                ok = this.WrappedValue.Finished;
                if (!ok) {
                    return offset;
                } else {
                    offset = this.ReadTrailer(data, offset);
                    return offset;
                }
            }
        }
        /// <summary>
        /// Like ReadFrom, but with a caller-chosen inner node, which lets ContentInfoChoice and
        /// ObjectIdTaggedSequence decode a specific type. inner is taken only while WrappedValue is
        /// null, so on a resumed call the node from the first call keeps being used and the new
        /// argument is dropped. This method has no Finished check at its start.
        /// </summary>
        public int DecodeWrapped(byte[] data, int offset, Asn1Element inner) {
            offset = base.ReadFrom(data, offset);
            bool ok = !(this.WrappedValue == null);
            if (!ok) {
                this.WrappedValue = inner;
            }
            offset = this.WrappedValue.ReadFrom(data, offset);
            ok = this.WrappedValue.Finished;
            if (!ok) {
                return offset;
            } else {
                offset = this.ReadTrailer(data, offset);
                return offset;
            }
        }
        /// <summary>
        /// Content step that does nothing; the inner node is decoded by ReadFrom or DecodeWrapped
        /// instead.
        /// </summary>
        protected internal override int ReadContent(byte[] data, int offset) {
            return offset;
        }
    }
    /// <summary>
    /// OCTET STRING (tag 4) that decodes either one definite-length block or the constructed
    /// indefinite form made of segments. Bytes are appended to Content, or forwarded to ContentSink
    /// when a sink is set.
    /// </summary>
    internal class OctetStringNode2 : OctetStringNode {
        /// <summary>
        /// When not null, content bytes go to this sink and Content is not filled.
        /// </summary>
        internal Asn1ContentSink ContentSink = null;
        public OctetStringNode2() {
            this.ExpectedTag = 4;
        }
        public OctetStringNode2(Asn1ContentSink sink) {
            this.ExpectedTag = 4;
            this.ContentSink = sink;
        }
        public override void WriteTo(BerStream output) {
            // An empty Content is written as a bare constructed header with tag 4 | 32 = 36, with
            // SetShortForm(false) on that stream, and no content bytes. Non-empty content uses the
            // base octet-string encoding.
            if (this.Content.Length == 0) {
                BerStream content = new BerStream();
                content.SetShortForm(false);
                content.SetEncodeTag(this.ExpectedTag | 32);
                output.WriteEncoded(content.Encode());
            } else {
                base.WriteTo(output);
            }
        }
        protected internal override int ReadContent(byte[] data, int offset) {
            int headerEnd;
            byte[] previous;
            // ok is true for a definite length, so the else branch handles the single-block case
            // and the loop handles the indefinite, segmented case.
            bool ok = !this.Indefinite;
            if (!ok) {
                // Each pass reads one segment header. HeaderRead is cleared first so that
                // ReadHeader parses a new header rather than treating one as already consumed.
                while (!this.Finished) {
                    this.HeaderRead = false;
                    headerEnd = this.ReadHeader(data, offset);
                    // ReadHeader can overwrite Indefinite with the segment's own form, so it is
                    // set back to true to keep this node in segmented mode on later calls.
                    this.Indefinite = true;
                    ok = this.HeaderRead;
                    if (!ok) {
                        // The segment header is incomplete. HeaderRead is restored to true so the
                        // outer header is not parsed again on the next call, and the returned
                        // offset still points at this segment's start.
                        this.HeaderRead = true;
                        return offset;
                    }
                    // When Finished is set after this header read, the loop stops without taking
                    // content and control moves on to the trailer.
                    ok = !this.Finished;
                    if (!ok) {
                        break;
                    }
                    // A segment is taken only when its tag is positive and all of its content lies
                    // before the end of data; otherwise the segment's start offset is returned, so
                    // the whole segment is retried later. For example, headerEnd 10 with
                    // ContentLength 5 needs data.Length of at least 16.
                    ok = this.DecodedTag > 0 && headerEnd + this.ContentLength < data.Length;
                    if (!ok) {
                        return offset;
                    }
                    ok = this.ContentSink != null;
                    if (!ok) {
                        // Without a sink, Content is reallocated to previous.Length +
                        // ContentLength bytes, for example 3 + 5 = 8, and the two calls below fill
                        // it with the old bytes followed by the new segment.
                        previous = ByteUtilities.n(this.Content);
                        this.Content = new byte[previous.Length + this.ContentLength];
                        ArrayCopier.a(previous, 0, this.Content, 0, previous.Length);
                        ArrayCopier.a(data, headerEnd, this.Content, previous.Length, this.ContentLength);
                    } else {
                        this.ContentSink.a(data, headerEnd, this.ContentLength);
                    }
                    // offset moves past the segment only after its content has been taken, so an
                    // early return above leaves offset at the segment start.
                    offset = headerEnd + this.ContentLength;
                }
            } else {
                // Definite form: content is taken only when the header has been read and offset +
                // ContentLength fits within data; otherwise the offset is returned unchanged. For
                // example, offset 20 with ContentLength 100 needs data.Length of at least 120.
                ok = !this.HeaderRead || offset + this.ContentLength > data.Length;
                if (!ok) {
                    ok = this.ContentSink != null;
                    if (!ok) {
                        this.Content = ByteUtilities.k(data, offset, this.ContentLength);
                    } else {
                        this.ContentSink.a(data, offset, this.ContentLength);
                    }
                    offset = offset + this.ContentLength;
                } else {
                    return offset;
                }
            }
            // Both branches reach the trailer only after all content has been consumed.
            offset = this.ReadTrailer(data, offset);
            return offset;
        }
    }
    /// <summary>
    /// SEQUENCE of a content-type identifier and an optional explicit [0] content whose node type
    /// is chosen from that identifier. EnvelopedDataOid, SignedDataOid, DataContentOid,
    /// SigningCertificateOid and EncryptedDataOid each map to their own node; any other identifier
    /// throws ServerException 224 when content is present.
    /// </summary>
    internal class ContentInfoChoice : Asn1Element {
        public const int UnrecognizedContentTypeCode = 224;
        /// <summary>
        /// Passed into each chosen inner node except EncryptedDataNode, which is constructed
        /// without it.
        /// </summary>
        private Asn1ContentSink sink = null;
        internal ContentTypeHeader ContentTypeHeaderField = new ContentTypeHeader();
        internal ExplicitTagWrapper ContentWrapper = new ExplicitTagWrapper(160);
        public ContentInfoChoice() {
            this.ExpectedTag = 48;
        }
        public ContentInfoChoice(Asn1ContentSink contentSink) {
            this.sink = contentSink;
            this.ExpectedTag = 48;
        }
        public override void WriteTo(BerStream output) {
            BerStream content = new BerStream();
            this.ContentTypeHeaderField.WriteTo(content);
            if (this.ContentWrapper.IsComplete()) this.ContentWrapper.WriteTo(content);
            content.SetEncodeTag(this.ExpectedTag);
            output.WriteEncoded(content.Encode());
        }
        protected internal override int ReadContent(byte[] data, int offset) {
            offset = this.ContentTypeHeaderField.ReadFrom(data, offset);
            int consumed;
            bool ok = this.ContentTypeHeaderField.Finished;
            if (!ok) {
                return offset;
            } else {
                // The identifier's total size in bytes, header plus content, used by the
                // definite-length presence test.
                consumed = this.ContentTypeHeaderField.HeaderLength + this.ContentTypeHeaderField.ContentLength;
                ok = !this.Indefinite;
                // Indefinite outer length: the content is absent when the next two bytes are both
                // zero, the end-of-contents marker. If those two bytes are not yet in data, the
                // method returns and waits for more.
                if (!ok) {
                    ok = offset + 1 < data.Length;
                    if (!ok) {
                        return offset;
                    }
                    ok = this.ReadByte(data, offset) != 0 || this.ReadByte(data, offset + 1) != 0;
                    if (!ok) {
                        this.ContentWrapper.SetComplete(false);
                    }
                } else {
                    // Definite length: the content is absent when the identifier alone fills the
                    // sequence, for example an 11-byte identifier inside a sequence whose
                    // ContentLength is 11.
                    ok = consumed < this.ContentLength;
                    if (!ok) {
                        this.ContentWrapper.SetComplete(false);
                    }
                }
                ok = !this.ContentWrapper.IsComplete();
                if (!ok) {
                    // Dispatch runs only when the content is present. The first matching
                    // identifier decides the inner type, and DecodeWrapped keeps an inner node
                    // that an earlier call has already installed.
                    ok = !this.ContentTypeHeaderField.ObjectId.Equals(ObjectIdentifiers.EnvelopedDataOid);
                    if (!ok) {
                        offset = this.ContentWrapper.DecodeWrapped(data, offset, new EnvelopedDataSequence(this.sink));
                    } else {
                        ok = !this.ContentTypeHeaderField.ObjectId.Equals(ObjectIdentifiers.SignedDataOid);
                        if (!ok) {
                            offset = this.ContentWrapper.DecodeWrapped(data, offset, new SignedDataNode(this.sink));
                        } else {
                            ok = !this.ContentTypeHeaderField.ObjectId.Equals(ObjectIdentifiers.DataContentOid);
                            if (!ok) {
                                offset = this.ContentWrapper.DecodeWrapped(data, offset, new OctetStringNode2(this.sink));
                            } else {
                                ok = !this.ContentTypeHeaderField.ObjectId.Equals(ObjectIdentifiers.SigningCertificateOid);
                                if (!ok) {
                                    offset = this.ContentWrapper.DecodeWrapped(data, offset, new ContentTypeNode(this.sink));
                                } else {
                                    ok = !this.ContentTypeHeaderField.ObjectId.Equals(ObjectIdentifiers.EncryptedDataOid);
                                    if (!ok) {
                                        offset = this.ContentWrapper.DecodeWrapped(data, offset, new EncryptedDataNode());
                                    } else {
                                        // Reached only for present content, so an unrecognised
                                        // identifier with no [0] part still decodes without error.
                                        throw new ServerException(ContentInfoChoice.UnrecognizedContentTypeCode, "Unrecognized Content-Type object identifier " + this.ContentTypeHeaderField.ObjectId);
                                    }
                                }
                            }
                        }
                    }
                }
                // The trailer is read when the content is absent or the wrapper is Finished; an
                // unfinished wrapper returns its offset so the call can be repeated with more
                // data.
                ok = !this.ContentWrapper.IsComplete() || this.ContentWrapper.Finished;
                if (!ok) {
                    return offset;
                } else {
                    offset = this.ReadTrailer(data, offset);
                    return offset;
                }
            }
        }
    }
    /// <summary>
    /// SEQUENCE of two raw integers, read and written in field order. SubjectPublicKeyInfo parses
    /// it from the key bytes when the algorithm is RsaEncryptionOid.
    /// </summary>
    internal class RsaPublicKeySequence : Asn1Element {
        internal Asn1RawInteger ModulusValue = new Asn1RawInteger();
        internal Asn1RawInteger ExponentValue = new Asn1RawInteger();
        public RsaPublicKeySequence() {
            this.ExpectedTag = 48;
        }
        public override void WriteTo(BerStream output) {
            BerStream content = new BerStream();
            this.ModulusValue.WriteTo(content);
            this.ExponentValue.WriteTo(content);
            content.SetEncodeTag(this.ExpectedTag);
            output.WriteEncoded(content.Encode());
        }
        protected internal override int ReadContent(byte[] data, int offset) {
            offset = this.ModulusValue.ReadFrom(data, offset);
            bool ok = this.ModulusValue.Finished;
            if (!ok) {
                return offset;
            } else {
                offset = this.ExponentValue.ReadFrom(data, offset);
                ok = this.ExponentValue.Finished;
                if (!ok) {
                    return offset;
                } else {
                    offset = this.ReadTrailer(data, offset);
                    return offset;
                }
            }
        }
    }
    /// <summary>
    /// SEQUENCE of two UtcTimeNode values read and written in order; TbsCertificateSequence reads
    /// it directly after the issuer name.
    /// </summary>
    internal class DsaSignatureSequence : Asn1Element {
        internal UtcTimeNode RValue = new UtcTimeNode();
        internal UtcTimeNode SValue = new UtcTimeNode();
        public DsaSignatureSequence() {
            this.ExpectedTag = 48;
        }
        public override void WriteTo(BerStream output) {
            BerStream content = new BerStream();
            this.RValue.WriteTo(content);
            this.SValue.WriteTo(content);
            content.SetEncodeTag(this.ExpectedTag);
            output.WriteEncoded(content.Encode());
        }
        protected internal override int ReadContent(byte[] data, int offset) {
            offset = this.RValue.ReadFrom(data, offset);
            bool ok = this.RValue.Finished;
            if (!ok) {
                return offset;
            } else {
                offset = this.SValue.ReadFrom(data, offset);
                ok = this.SValue.Finished;
                if (!ok) {
                    return offset;
                } else {
                    offset = this.ReadTrailer(data, offset);
                    return offset;
                }
            }
        }
    }
    /// <summary>
    /// SEQUENCE of an algorithm identifier and a bit string. Once both are read, the key bytes
    /// inside the bit string are parsed into PublicKeyParameters according to the algorithm
    /// identifier.
    /// </summary>
    internal class SubjectPublicKeyInfo : Asn1Element {
        public const int UnrecognizedKeyFormatCode = 225;
        internal IndefiniteLengthElement AlgorithmIdentifier = new IndefiniteLengthElement();
        internal BitStringNode PublicKeyBits = new BitStringNode();
        /// <summary>
        /// Set only by ReadContent. WriteTo writes the algorithm and the bit string but not this
        /// field, so changing it does not change the encoding.
        /// </summary>
        internal Asn1Element PublicKeyParameters = null;
        public SubjectPublicKeyInfo() {
            this.ExpectedTag = 48;
        }
        public override void WriteTo(BerStream output) {
            BerStream content = new BerStream();
            this.AlgorithmIdentifier.WriteTo(content);
            this.PublicKeyBits.WriteTo(content);
            content.SetEncodeTag(this.ExpectedTag);
            output.WriteEncoded(content.Encode());
        }
        protected internal override int ReadContent(byte[] data, int offset) {
            offset = this.AlgorithmIdentifier.ReadFrom(data, offset);
            byte[] bits, keyBytes;
            bool ok = this.AlgorithmIdentifier.Finished;
            if (!ok) {
                return offset;
            } else {
                offset = this.PublicKeyBits.ReadFrom(data, offset);
                ok = this.PublicKeyBits.Finished;
                if (!ok) {
                    return offset;
                } else {
                    bits = this.PublicKeyBits.Content;
                    // The first content byte of a BIT STRING counts the unused trailing bits; only
                    // 0 is accepted, and any other value throws ServerException 225.
                    ok = bits[0] == 0;
                    if (!ok) {
                        throw new ServerException(SubjectPublicKeyInfo.UnrecognizedKeyFormatCode, "Unrecognized public key format.");
                    }
                    // keyBytes is the bit-string content without that count byte. For example, 271
                    // content bytes give a 270-byte buffer, which is parsed from offset 0.
                    keyBytes = new byte[bits.Length - 1];
                    ArrayCopier.a(bits, 1, keyBytes, 0, keyBytes.Length);
                    // RSA keys are parsed as a two-integer sequence and DSA keys as a single raw
                    // integer. Any other identifier throws 225, after the bit string has already
                    // been consumed.
                    ok = !this.AlgorithmIdentifier.OuterHeader.ObjectId.Equals(ObjectIdentifiers.RsaEncryptionOid);
                    if (!ok) {
                        this.PublicKeyParameters = new RsaPublicKeySequence();
                        this.PublicKeyParameters.ReadFrom(keyBytes, 0);
                    } else {
                        ok = !this.AlgorithmIdentifier.OuterHeader.ObjectId.Equals(ObjectIdentifiers.DsaKeyOid);
                        if (!ok) {
                            this.PublicKeyParameters = new Asn1RawInteger();
                            this.PublicKeyParameters.ReadFrom(keyBytes, 0);
                        } else {
                            throw new ServerException(SubjectPublicKeyInfo.UnrecognizedKeyFormatCode, "Unrecognized public key format.");
                        }
                    }
                    offset = this.ReadTrailer(data, offset);
                    return offset;
                }
            }
        }
    }
    /// <summary>
    /// SEQUENCE with an optional explicit [0] version, six required fields in fixed order, then
    /// optional fields tagged [1], [2] and [3], each detected by peeking at its first tag byte.
    /// </summary>
    internal class TbsCertificateSequence : Asn1Element {
        internal ExplicitTagWrapper ExplicitVersion = new ExplicitTagWrapper(160);
        internal SerialNumber SerialNumberNode = new SerialNumber();
        internal IndefiniteLengthElement SignatureAlgorithm = new IndefiniteLengthElement();
        internal RdnSequenceWrapper IssuerName = new RdnSequenceWrapper();
        internal DsaSignatureSequence SignatureValue = new DsaSignatureSequence();
        internal RdnSequenceWrapper SubjectName = new RdnSequenceWrapper();
        internal SubjectPublicKeyInfo SubjectPublicKeyInfoField = new SubjectPublicKeyInfo();
        internal Asn1Sequence IssuerUniqueIdField = new Asn1Sequence();
        internal Asn1Sequence SubjectUniqueIdField = new Asn1Sequence();
        internal Asn1Sequence ExtensionsField = new Asn1Sequence();
        /// <summary>
        /// Each flag makes its presence check run once, so resumed calls keep the first decision
        /// about that optional field.
        /// </summary>
        private bool issuerUniqueIdChecked = false;
        private bool subjectUniqueIdChecked = false;
        private bool extensionsChecked = false;
        public TbsCertificateSequence() {
            this.ExpectedTag = 48;
            // 161, 162 and 163 are context-specific [1], [2] and [3] in constructed form. All
            // three fields start out absent until their tag is seen.
            this.IssuerUniqueIdField.SetTag(161);
            this.SubjectUniqueIdField.SetTag(162);
            this.ExtensionsField.SetTag(163);
            this.IssuerUniqueIdField.SetComplete(false);
            this.SubjectUniqueIdField.SetComplete(false);
            this.ExtensionsField.SetComplete(false);
            // The version wrapper gets a VersionInteger up front, so ReadFrom decodes the version
            // as that type rather than as a generic element.
            this.ExplicitVersion.WrappedValue = new VersionInteger();
        }
        public override void WriteTo(BerStream output) {
            BerStream content = new BerStream();
            // The version is written only when it is marked present; otherwise the encoding starts
            // with the serial number.
            bool ok = !this.ExplicitVersion.Complete;
            if (!ok) {
                this.ExplicitVersion.WriteTo(content);
            }
            this.SerialNumberNode.WriteTo(content);
            this.SignatureAlgorithm.WriteTo(content);
            this.IssuerName.WriteTo(content);
            this.SignatureValue.WriteTo(content);
            this.SubjectName.WriteTo(content);
            this.SubjectPublicKeyInfoField.WriteTo(content);
            content.SetEncodeTag(this.ExpectedTag);
            // The outer tag has already been set above; each optional field is given its tag again
            // just before it is appended.
            ok = !this.IssuerUniqueIdField.IsComplete();
            if (!ok) {
                this.IssuerUniqueIdField.SetTag(161);
                this.IssuerUniqueIdField.WriteTo(content);
            }
            ok = !this.SubjectUniqueIdField.IsComplete();
            if (!ok) {
                this.SubjectUniqueIdField.SetTag(162);
                this.SubjectUniqueIdField.WriteTo(content);
            }
            ok = !this.ExtensionsField.IsComplete();
            if (!ok) {
                this.ExtensionsField.SetTag(163);
                this.ExtensionsField.WriteTo(content);
            }
            output.WriteEncoded(content.Encode());
        }
        protected internal override int ReadContent(byte[] data, int offset) {
            // With no byte left, the presence of the version cannot be decided yet, so the offset
            // is returned unchanged.
            bool ok = offset < data.Length;
            if (!ok) {
                return offset;
            } else {
                // A first byte of 160 means the explicit [0] version is present. Otherwise the
                // version is marked absent and decoding starts at the serial number.
                ok = !(this.ReadByte(data, offset) == 160);
                if (!ok) {
                    offset = this.ExplicitVersion.ReadFrom(data, offset);
                    if (!this.ExplicitVersion.Finished) {
                        return offset;
                    }
                } else {
                    this.ExplicitVersion.SetComplete(false);
                }
                offset = this.SerialNumberNode.ReadFrom(data, offset);
                ok = this.SerialNumberNode.Finished;
                if (!ok) {
                    return offset;
                } else {
                    offset = this.SignatureAlgorithm.ReadFrom(data, offset);
                    ok = this.SignatureAlgorithm.Finished;
                    if (!ok) {
                        return offset;
                    } else {
                        offset = this.IssuerName.ReadFrom(data, offset);
                        ok = this.IssuerName.Finished;
                        if (!ok) {
                            return offset;
                        } else {
                            offset = this.SignatureValue.ReadFrom(data, offset);
                            ok = this.SignatureValue.Finished;
                            if (!ok) {
                                return offset;
                            } else {
                                offset = this.SubjectName.ReadFrom(data, offset);
                                ok = this.SubjectName.Finished;
                                if (!ok) {
                                    return offset;
                                } else {
                                    offset = this.SubjectPublicKeyInfoField.ReadFrom(data, offset);
                                    ok = this.SubjectPublicKeyInfoField.Finished;
                                    if (!ok) {
                                        return offset;
                                    } else {
                                        // Each optional field is decided from its first tag byte.
                                        // When no byte is available yet, the method returns the
                                        // current offset so the check can run once more data
                                        // arrives.
                                        ok = this.issuerUniqueIdChecked;
                                        if (!ok) {
                                            ok = offset < data.Length;
                                            if (!ok) {
                                                return offset;
                                            }
                                            this.CheckIssuerUniqueId(data, offset);
                                        }
                                        ok = !this.IssuerUniqueIdField.IsComplete();
                                        if (!ok) {
                                            offset = this.IssuerUniqueIdField.ReadFrom(data, offset);
                                        }
                                        ok = this.subjectUniqueIdChecked;
                                        if (!ok) {
                                            ok = offset < data.Length;
                                            if (!ok) {
                                                return offset;
                                            }
                                            this.CheckSubjectUniqueId(data, offset);
                                        }
                                        ok = !this.SubjectUniqueIdField.IsComplete();
                                        if (!ok) {
                                            offset = this.SubjectUniqueIdField.ReadFrom(data, offset);
                                        }
                                        ok = this.extensionsChecked;
                                        if (!ok) {
                                            ok = offset < data.Length;
                                            if (!ok) {
                                                return offset;
                                            }
                                            this.CheckExtensions(data, offset);
                                        }
                                        ok = !this.ExtensionsField.IsComplete();
                                        if (!ok) {
                                            offset = this.ExtensionsField.ReadFrom(data, offset);
                                        }
                                        offset = this.ReadTrailer(data, offset);
                                        return offset;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Marks the [1] field present only when the byte at offset is 161; the checked flag is set
        /// in either case. The [2] and [3] checks below follow the same rule with 162 and 163.
        /// </summary>
        private void CheckIssuerUniqueId(byte[] data, int offset) {
            if (this.ReadByte(data, offset) == 161) {
                this.IssuerUniqueIdField.SetComplete(true);
            }
            this.issuerUniqueIdChecked = true;
        }
        private void CheckSubjectUniqueId(byte[] data, int offset) {
            if (this.ReadByte(data, offset) == 162) {
                this.SubjectUniqueIdField.SetComplete(true);
            }
            this.subjectUniqueIdChecked = true;
        }
        private void CheckExtensions(byte[] data, int offset) {
            if (this.ReadByte(data, offset) == 163) {
                this.ExtensionsField.SetComplete(true);
            }
            this.extensionsChecked = true;
        }
    }
    /// <summary>
    /// SEQUENCE of the to-be-signed part, a signature algorithm identifier and a signature bit
    /// string; all three are required and are written in that order.
    /// </summary>
    internal class SignedCertificateSequence : Asn1Element {
        internal TbsCertificateSequence TbsCertificate = new TbsCertificateSequence();
        internal IndefiniteLengthElement SignatureAlgorithmField = new IndefiniteLengthElement();
        internal BitStringNode SignatureValueBits = new BitStringNode();
        public SignedCertificateSequence() {
            this.ExpectedTag = 48;
        }
        public override void WriteTo(BerStream output) {
            BerStream content = new BerStream();
            this.TbsCertificate.WriteTo(content);
            this.SignatureAlgorithmField.WriteTo(content);
            this.SignatureValueBits.WriteTo(content);
            content.SetEncodeTag(this.ExpectedTag);
            output.WriteEncoded(content.Encode());
        }
        /// <summary>
        /// The to-be-signed part must be Finished, including its optional-field checks, before the
        /// algorithm identifier is read.
        /// </summary>
        protected internal override int ReadContent(byte[] data, int offset) {
            offset = this.TbsCertificate.ReadFrom(data, offset);
            bool ok = this.TbsCertificate.Finished;
            if (!ok) {
                return offset;
            } else {
                offset = this.SignatureAlgorithmField.ReadFrom(data, offset);
                ok = this.SignatureAlgorithmField.Finished;
                if (!ok) {
                    return offset;
                } else {
                    offset = this.SignatureValueBits.ReadFrom(data, offset);
                    ok = this.SignatureValueBits.Finished;
                    if (!ok) {
                        return offset;
                    } else {
                        offset = this.ReadTrailer(data, offset);
                        return offset;
                    }
                }
            }
        }
    }
    internal class IndefiniteLengthContent : IndefiniteLengthElement {
        public IndefiniteLengthContent() {
        }
    }
    /// <summary>
    /// SEQUENCE of a version integer, a SignedCertificateSequence and an Asn1Sequence; all three
    /// are required and are written back in the same order.
    /// </summary>
    internal class SignedCertificateDocument : Asn1Element {
        internal VersionInteger VersionNumber = new VersionInteger();
        internal SignedCertificateSequence CertificateBody = new SignedCertificateSequence();
        /// <summary>
        /// ReadContent waits for this sequence to be Finished like the other two fields before the
        /// trailer is read.
        /// </summary>
        internal Asn1Sequence OptionalTrailer = new Asn1Sequence();
        public SignedCertificateDocument() {
            this.ExpectedTag = 48;
        }
        public override void WriteTo(BerStream output) {
            BerStream content = new BerStream();
            this.VersionNumber.WriteTo(content);
            this.CertificateBody.WriteTo(content);
            this.OptionalTrailer.WriteTo(content);
            content.SetEncodeTag(this.ExpectedTag);
            output.WriteEncoded(content.Encode());
        }
        protected internal override int ReadContent(byte[] data, int offset) {
            offset = this.VersionNumber.ReadFrom(data, offset);
            bool ok = this.VersionNumber.Finished;
            if (!ok) {
                return offset;
            } else {
                offset = this.CertificateBody.ReadFrom(data, offset);
                ok = this.CertificateBody.Finished;
                if (!ok) {
                    return offset;
                } else {
                    offset = this.OptionalTrailer.ReadFrom(data, offset);
                    ok = this.OptionalTrailer.Finished;
                    if (!ok) {
                        return offset;
                    } else {
                        offset = this.ReadTrailer(data, offset);
                        return offset;
                    }
                }
            }
        }
    }
}
