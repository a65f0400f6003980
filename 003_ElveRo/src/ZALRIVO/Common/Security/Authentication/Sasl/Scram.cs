/*
 * Runs the server side of a SCRAM-style login. CreateStoredKey turns a password into a salt, a
 * stored key and a server key. ClientFirst fetches a user's salt and iteration count through a
 * delegate and replies with both nonces. ClientFinal fetches the keys by combined nonce, checks
 * the client proof and returns the server signature. All calls on an instance share its hash and
 * HMAC objects, and the HMAC key is reset on each use.
 */
using System;
using System.Text;
using ZALRIVO.Common.Helpers;
using System.Security.Cryptography;

namespace ZALRIVO.Common.Security.Authentication.Sasl
{
	public class Scram : IDisposable
	{
		/// <summary>
		/// ClientFinal uses this lookup, keyed by the combined nonce; returning false makes
		/// ClientFinal fail with null outputs.
		/// </summary>
		public delegate bool GetLoginSessionInformationDelegate(/*IN*/byte[] combinedNonce, /*OUT*/out string userName, /*OUT*/out byte[] storedKey, /*OUT*/out byte[] serverKey);
		/// <summary>
		/// Returning false marks the user name as unknown, which sends ClientFirst to its fake-data
		/// branch or to a null result.
		/// </summary>
		public delegate bool GetSaltAndIterationCountDelegate(/*IN*/string userName, /*OUT*/out byte[] salt, /*OUT*/out uint iterationCount);

		#region client/server first/final messages
		public class ServerFirstMessage
		{
			public byte[] ClientNonce { get; private set; }
			public byte[] ServerNonce { get; private set; }
			public byte[] Salt { get; private set; }
			public uint IterationCount { get; private set; }

			public ServerFirstMessage(byte[] clientNonce, byte[] serverNonce, byte[] salt, uint iterationCount)
			{
				// Both nonces must be non-empty because GetCombinedNonce reads their lengths; the
				// salt may be null.
				if (ByteArrayHelpers.IsNullOrEmpty(clientNonce))
				{
					throw new ArgumentNullException("clientNonce");
				}

				if (ByteArrayHelpers.IsNullOrEmpty(serverNonce))
				{
					throw new ArgumentNullException("serverNonce");
				}
				ClientNonce = clientNonce;
				ServerNonce = serverNonce;
				Salt = salt;
				IterationCount = iterationCount;
			}

			/// <summary>
			/// Client nonce first, then server nonce: two 16-byte nonces give 32 bytes, with the
			/// server part at offset 16.
			/// </summary>
			public byte[] GetCombinedNonce()
			{
				int clientLength = ClientNonce.Length;
				int serverLength = ServerNonce.Length;
				byte[] combinedNonce = new byte[clientLength + serverLength];
				Array.Copy(ClientNonce, combinedNonce, clientLength);
				Array.Copy(ServerNonce, 0, combinedNonce, clientLength, serverLength);
				return combinedNonce;
			}
		}

		public class ServerFinalMessage
		{
			public byte[] ServerSignature { get; private set; }

			public ServerFinalMessage(byte[] serverSignature)
			{
				ServerSignature = serverSignature;
			}
		}
		#endregion client/server first/final messages

		#region properties
		public uint NonceLength { get; private set; }
		public uint SaltSize { get; private set; }
		public uint IterationCount { get; private set; }
		#endregion properties

		#region fields
		private HashAlgorithm hashAlgorithm;
		private HMAC hmac;
		#endregion fields

		#region constructor (change this if we want to replace the core crypto algorithms.)
		private void Initialize(string hashName, string hmacName, uint iterationCount)
		{
			this.hashAlgorithm = HashAlgorithm.Create(hashName);
			if (this.hashAlgorithm == null)
			{
				throw new ArgumentException(string.Format("Unknown hash algorithm ('{0}')", hashName));
			}
			this.hmac = HMAC.Create(hmacName);
			if (this.hmac == null)
			{
				throw new ArgumentException(string.Format("Unknown hmac ('{0}')", hmacName));
			}
			this.hashAlgorithm.Initialize();
			this.hmac.Initialize();

			// Salt size is the hash length in bytes and the nonce length is half of it: a 256-bit
			// hash gives 32 and 16.
			this.SaltSize = ((uint)this.hashAlgorithm.HashSize) / 8U;
			NonceLength = this.SaltSize / 2;
			IterationCount = iterationCount;
		}

		public Scram(string hashName, string hmacName, uint iterationCount)
		{
			Initialize(hashName, hmacName, iterationCount);
		}
		#endregion constructor

		#region public methods
		public void Dispose()
		{
			if (this.hashAlgorithm != null)
			{
				this.hashAlgorithm.Dispose();
				this.hashAlgorithm = null;
			}

			if (this.hmac != null)
			{
				this.hmac.Dispose();
				this.hmac = null;
			}
		}

		public ServerFirstMessage ClientFirst(/*IN*/string userName, /*IN*/byte[] clientNonce, /*IN*/GetSaltAndIterationCountDelegate getSaltAndIterationCount, bool fakeDataIfUserNameDoesntExist = true)
		{
			// verify input
			if (string.IsNullOrEmpty(userName))
			{
				throw new ArgumentException("userName can't be null or empty");
			}

			if (ByteArrayHelpers.IsNullOrEmpty(clientNonce))
			{
				throw new ArgumentException("clientNonce can't be null or empty");
			}

			if (clientNonce.Length != this.NonceLength)
			{
				throw new ArgumentException("Invalid nonce length");
			}

			if (getSaltAndIterationCount == null)
			{
				throw new ArgumentNullException("getSaltAndIterationCount");
			}

			// retrieve the salt & iteration count
			byte[] salt;
			uint iterationCount;
			if (getSaltAndIterationCount(userName, out salt, out iterationCount))
			{
				// For a known user, the salt and iteration count come from the delegate, not from
				// this instance.
				return new ServerFirstMessage(clientNonce, GenerateNonce(this.NonceLength), salt, iterationCount);
			}

			// user name doesn't exist, so fake the data?
			if (fakeDataIfUserNameDoesntExist)
			{
				// For an unknown user, PBKDF2 over the hash of the user name gives a salt that is
				// the same on each request for that name, paired with this instance's
				// IterationCount.
				this.hashAlgorithm.Initialize();

				byte[] userNameUTF8 = Encoding.UTF8.GetBytes(userName);
				byte[] userNameHash = hashAlgorithm.ComputeHash(userNameUTF8);

				byte[] fixedSalt = new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 };

				ServerFirstMessage serverFirstMessage;
				using (Rfc2898DeriveBytes saltPBKDF2 = new Rfc2898DeriveBytes(userNameHash, fixedSalt, (int)IterationCount))
				{
					salt = saltPBKDF2.GetBytes((int)SaltSize);

					serverFirstMessage = new ServerFirstMessage(clientNonce, GenerateNonce(NonceLength), salt, IterationCount);
				}

				return serverFirstMessage;
			}

			// no user name, nothing to see here...
			return null;
		}

		public ServerFinalMessage ClientFinal(/*IN*/byte[] clientProof, /*IN*/byte[] combinedNonce, /*IN*/GetLoginSessionInformationDelegate getLoginSessionInformation, out byte[] serverSignature, out string authenticatedUserName)
		{
			// verify input
			if (ByteArrayHelpers.IsNullOrEmpty(clientProof))
			{
				throw new ArgumentException("clientProof can't be null or empty");
			}

			if (ByteArrayHelpers.IsNullOrEmpty(combinedNonce))
			{
				throw new ArgumentException("combinedNonce can't be null or empty");
			}

			if (getLoginSessionInformation == null)
			{
				throw new ArgumentNullException("getLoginSessionInformation");
			}

			// retrieve the server info
			byte[] storedKey,
				   serverKey;
			if (getLoginSessionInformation(combinedNonce, out authenticatedUserName, out storedKey, out serverKey))
			{
				// compute the client signature
				byte[] authMessage = combinedNonce;

				hmac.Key = storedKey;
				byte[] clientSignature = hmac.ComputeHash(authMessage);

				// compute & verify the client key
				byte[] clientKey = ByteArrayHelpers.Xor(clientSignature, clientProof);

				// The proof is the client key XORed with HMAC(storedKey, combinedNonce), so XORing
				// the signature back out recovers the client key, whose hash must equal the stored
				// key.
				byte[] clientStoredKey = hashAlgorithm.ComputeHash(clientKey);
				if (ByteArrayHelpers.Equals(clientStoredKey, storedKey))
				{
					// generate the server signature
					hmac.Key = serverKey;
					// Only a matching proof yields a signature, computed over the same message
					// with the server key.
					serverSignature = hmac.ComputeHash(authMessage);
					return new ServerFinalMessage(serverSignature);
				}
			}

			// something went wrong, don't authenticate
			serverSignature = null;
			// This is reached when the lookup fails or the proof doesn't match; the user name is
			// cleared even if the lookup found it.
			authenticatedUserName = null;
			return null;
		}

		/// <summary>
		/// Fills a new array of the given length from a fresh cryptographic random generator on
		/// each call.
		/// </summary>
		public static byte[] GenerateNonce(uint length)
		{
			using (var rng = new RNGCryptoServiceProvider())
			{
				byte[] nonce = new byte[length];
				rng.GetBytes(nonce);
				return nonce;
			}
		}

		public byte[] CreateStoredKey(/*IN*/string password, /*OUT*/out byte[] salt, /*OUT*/out byte[] serverKey)
		{
			// This overload generates a random salt of SaltSize bytes, which is read back below;
			// the salted password is always 32 bytes, whatever the hash size.
			using (Rfc2898DeriveBytes saltPBKDF2 = new Rfc2898DeriveBytes(password, (int)SaltSize, (int)IterationCount))
			{
				byte[] saltedPassword = saltPBKDF2.GetBytes(32);

				salt = saltPBKDF2.Salt;

				// generate the client key & store it
				hmac.Key = saltedPassword;
				// Client and server keys are HMACs of fixed UTF-8 labels, keyed by the salted
				// password.
				byte[] clientKey = hmac.ComputeHash(Encoding.UTF8.GetBytes("Client Key"));

				// compute the server key
				hmac.Key = saltedPassword;
				serverKey = hmac.ComputeHash(Encoding.UTF8.GetBytes("Server Key"));

				// Only the hash of the client key is returned; the caller stores it with the salt
				// and server key for the lookup delegates.
				byte[] storedKey = hashAlgorithm.ComputeHash(clientKey);
				return storedKey;
			}
		}
		#endregion public methods
	}
}
