using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

namespace ZALRIVO.Common.Security.Signature
{
	/// <summary>
	/// Authenticode check of a signed Windows executable, made with the framework's PKCS#7 and
	/// X509 classes so that it runs where WinVerifyTrust does not.
	/// </summary>
	public static class FileSignature
	{
		/// <summary>
		/// Unsigned attribute in which a dual-signed file carries its second signature.
		/// </summary>
		private const string NestedSignatureOid = "1.3.6.1.4.1.311.2.4.1";

		/// <summary>
		/// True when the file holds an Authenticode signature whose digest equals the file's own,
		/// whose signer certificate chains to a trusted root and whose signer name is one of
		/// signerSubjects; a nested (dual) signature is checked the same way against
		/// nestedSignerSubjects. info receives the signer and serial number of each signature and
		/// the reason of a failure.
		/// </summary>
		public static bool CheckExecutableFileSignature(string fileName, out string[] info, string[] signerSubjects, string[] nestedSignerSubjects)
		{
			var messages = new List<string>();
			bool valid;
			try
			{
				byte[] image = File.ReadAllBytes(fileName);
				byte[] pkcs7 = GetSignatureAndDigest(image, out Func<HashAlgorithm, byte[]> imageDigest);
				if (pkcs7 == null)
				{
					messages.Add("The file is not signed");
					valid = false;
				}
				else
				{
					var signedCms = new SignedCms();
					signedCms.Decode(pkcs7);
					valid = CheckAuthenticode(signedCms, imageDigest, signerSubjects, messages);
					foreach (CryptographicAttributeObject attribute in signedCms.SignerInfos[0].UnsignedAttributes)
					{
						if (attribute.Oid.Value != NestedSignatureOid)
						{
							continue;
						}
						foreach (AsnEncodedData nested in attribute.Values)
						{
							var nestedCms = new SignedCms();
							nestedCms.Decode(nested.RawData);
							valid &= CheckAuthenticode(nestedCms, imageDigest, nestedSignerSubjects, messages);
						}
					}
				}
			}
			catch (Exception ex)
			{
				messages.Add(ex.Message);
				valid = false;
			}
			info = messages.ToArray();
			return valid;
		}

		/// <summary>
		/// Checks the signer's signature over the signed content, then the signer: its certificate
		/// must chain to a trusted root and its common name must be one of subjects.
		/// </summary>
		internal static bool CheckSigner(SignedCms signedCms, string[] subjects, List<string> messages)
		{
			try
			{
				signedCms.CheckSignature(true);
			}
			catch (CryptographicException ex)
			{
				messages.Add(ex.Message);
				return false;
			}
			X509Certificate2 signer = signedCms.SignerInfos[0].Certificate;
			messages.Add(string.Format("Signer: {0}; serial number: {1}", signer.Subject, signer.SerialNumber));
			if (!subjects.Contains(signer.GetNameInfo(X509NameType.SimpleName, false)))
			{
				messages.Add("The signer is not an accepted publisher");
				return false;
			}
			using (var chain = new X509Chain())
			{
				chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
				chain.ChainPolicy.ExtraStore.AddRange(signedCms.Certificates);
				if (!chain.Build(signer))
				{
					messages.AddRange(chain.ChainStatus.Select(s => s.StatusInformation.Trim()));
					return false;
				}
			}
			return true;
		}

		private static bool CheckAuthenticode(SignedCms signedCms, Func<HashAlgorithm, byte[]> imageDigest, string[] subjects, List<string> messages)
		{
			if (!CheckSigner(signedCms, subjects, messages))
			{
				return false;
			}

			// SpcIndirectDataContent ::= SEQUENCE { data SEQUENCE, messageDigest SEQUENCE {
			// digestAlgorithm SEQUENCE { algorithm OID, ... }, digest OCTET STRING } }
			byte[] content = signedCms.ContentInfo.Content;
			int pos = 0;
			if (content[0] == 0x04)
			{
				ReadHeader(content, ref pos);
			}
			ReadHeader(content, ref pos);
			int length = ReadHeader(content, ref pos);
			pos += length;
			ReadHeader(content, ref pos);
			length = ReadHeader(content, ref pos);
			int algorithmEnd = pos + length;
			int oidStart = pos;
			length = ReadHeader(content, ref pos);
			byte[] oid = content.Skip(oidStart).Take(pos + length - oidStart).ToArray();
			pos = algorithmEnd;
			int digestLength = ReadHeader(content, ref pos);
			byte[] signedDigest = content.Skip(pos).Take(digestLength).ToArray();

			string algorithm = new[] { "SHA1", "SHA256", "SHA384", "SHA512" }.FirstOrDefault(name => CryptoConfig.EncodeOID(CryptoConfig.MapNameToOID(name)).SequenceEqual(oid));
			if (algorithm == null)
			{
				messages.Add("Unsupported digest algorithm");
				return false;
			}
			if (!imageDigest(HashAlgorithm.Create(algorithm)).SequenceEqual(signedDigest))
			{
				messages.Add("The file does not match its signature");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Reads a DER tag and length at pos, leaves pos on the value and returns its length.
		/// </summary>
		private static int ReadHeader(byte[] der, ref int pos)
		{
			pos++;
			int length = der[pos++];
			if ((length & 0x80) != 0)
			{
				int count = length & 0x7F;
				length = 0;
				while (count-- > 0)
				{
					length = (length << 8) | der[pos++];
				}
			}
			return length;
		}

		/// <summary>
		/// Returns the PKCS#7 blob of the PE certificate table (null when there is none) and the
		/// Authenticode digest of the image: every byte before the certificate table except the
		/// checksum and the certificate table entry. A table that does not end the file is refused.
		/// </summary>
		private static byte[] GetSignatureAndDigest(byte[] image, out Func<HashAlgorithm, byte[]> imageDigest)
		{
			imageDigest = null;
			int peHeader = BitConverter.ToInt32(image, 0x3C);
			if (BitConverter.ToUInt32(image, peHeader) != 0x00004550)
			{
				throw new BadImageFormatException("Not a portable executable");
			}
			int optionalHeader = peHeader + 24;
			int checksum = optionalHeader + 64;
			int certificateEntry = optionalHeader + (BitConverter.ToUInt16(image, optionalHeader) == 0x20B ? 144 : 128);
			int tableOffset = BitConverter.ToInt32(image, certificateEntry);
			int tableSize = BitConverter.ToInt32(image, certificateEntry + 4);
			if (tableOffset == 0 || tableSize == 0)
			{
				return null;
			}
			if (tableOffset + tableSize != image.Length)
			{
				throw new BadImageFormatException("Data after the certificate table");
			}
			imageDigest = hashAlgorithm =>
			{
				hashAlgorithm.TransformBlock(image, 0, checksum, null, 0);
				hashAlgorithm.TransformBlock(image, checksum + 4, certificateEntry - checksum - 4, null, 0);
				hashAlgorithm.TransformFinalBlock(image, certificateEntry + 8, tableOffset - certificateEntry - 8);
				return hashAlgorithm.Hash;
			};
			// WIN_CERTIFICATE: dwLength, wRevision, wCertificateType (2 = PKCS#7), then the PKCS#7
			// blob, padded to eight bytes.
			if (BitConverter.ToUInt16(image, tableOffset + 6) != 2)
			{
				throw new BadImageFormatException("Unknown certificate type");
			}
			int pos = tableOffset + 8;
			int length = ReadHeader(image, ref pos) + pos - tableOffset - 8;
			return image.Skip(tableOffset + 8).Take(length).ToArray();
		}
	}
}
