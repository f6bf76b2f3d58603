/*
 * Derives the keys and checks passwords for a PDF /Standard encryption filter: RC4 and
 * digest-based key derivation from padded passwords for 40- and 128-bit keys, and SHA-256-based
 * password checks for 256-bit keys. To write a file, FreeConfig runs UnregisterPartition, which
 * fills ownerKey, encryptionKey and userKey in a fixed order, and ViewSymbol turns them into an
 * encryption dictionary. To read a file, SaveOptions starts with SortPath, which checks the
 * dictionary and picks an AES or RC4 subclass. It then tries the password as the user password in
 * AttachPath and, failing that, as the owner password in HideActivator. Every RC4 step here shares
 * one stateRC4 table, so each EncryptRC4 call depends on the SetupRC4 call just before it.
 */
using System;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Exceptions;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Core.Security
{
	public abstract class PdfStandardSecurityHandler : PdfSecurityHandler
	{
		private bool encryptMetadata;

		private string userPassword;

		private string ownerPassword;

		private int keySize;

		private int revision;

		private bool viewFlag;

		private long permissions;

		/// <summary>
		/// One RC4 permutation shared by every SetupRC4/EncryptRC4 pair on this handler; any call
		/// between a pair would change its output.
		/// </summary>
		protected byte[] stateRC4 = new byte[256];

		/// <summary>
		/// Fixed 32 bytes that fill out a password shorter than 32 bytes, and that stand in for a
		/// null or empty password.
		/// </summary>
		private byte[] passwordPadding = new byte[32]
		{
			40,
			191,
			78,
			94,
			78,
			117,
			138,
			65,
			100,
			0,
			78,
			86,
			255,
			250,
			1,
			8,
			46,
			46,
			0,
			182,
			208,
			104,
			62,
			128,
			47,
			12,
			169,
			254,
			100,
			83,
			105,
			122
		};

		/// <summary>
		/// File-level key, keySize / 8 bytes long, set by ComputeEncryptionKey and used by
		/// ComputeUserKey and GetObjectEncryptionKey.
		/// </summary>
		private byte[] encryptionKey;

		/// <summary>
		/// Number of digest bytes GetObjectEncryptionKey keeps for each object, set at the end of
		/// UnregisterPartition.
		/// </summary>
		private int objectKeyLength;

		/// <summary>
		/// Digest used for all key derivation; UnregisterPartition and HideActivator replace it
		/// before each derivation.
		/// </summary>
		internal Md5Digest rootData;

		/// <summary>
		/// 32-byte values written as /O and /U; for the strengthened path only the first 16 bytes
		/// of userKey are derived.
		/// </summary>
		protected byte[] ownerKey = new byte[32];

		private byte[] paddedOwnerPassword = new byte[32];

		protected byte[] userKey = new byte[32];

		/// <summary>
		/// Encoded user password; set by the UserPassword setter, or by HideActivator with the user
		/// password it recovers from /O.
		/// </summary>
		private byte[] userPasswordBytes;

		private byte[] paddedUserPassword = new byte[32];

		public bool EncryptMetadata
		{
			get
			{
				return encryptMetadata;
			}
			set
			{
				encryptMetadata = value;
				// Turning metadata encryption on raises a key below 128 bits to 128; turning it
				// off leaves the size as it is.
				if (encryptMetadata && keySize < 128)
				{
					keySize = 128;
				}
			}
		}

		public string UserPassword
		{
			get
			{
				return userPassword;
			}
			set
			{
				userPassword = value;
				// A null password keeps the byte form null, so PadPasswords falls back to the
				// padding bytes alone.
				userPasswordBytes = ((userPassword == null) ? null : WinAnsiEncoding.DeployMenuItem.SortConnection(userPassword));
			}
		}

		public string OwnerPassword
		{
			get
			{
				return ownerPassword;
			}
			set
			{
				ownerPassword = value;
			}
		}

		public virtual int KeySize
		{
			get
			{
				return keySize;
			}
			set
			{
				keySize = value;
			}
		}

		public bool EnablePrint
		{
			get
			{
				// Each flag property tests one bit of permissions; clearing ANDs with the bit's
				// complement, e.g. -5 is ~4, so only that bit drops.
				return (permissions & 4) == 4;
			}
			set
			{
				if (value)
				{
					permissions |= 4L;
				}
				else
				{
					permissions &= -5;
				}
			}
		}

		public bool HighQualityPrint
		{
			get
			{
				return (permissions & 0x800) == 2048;
			}
			set
			{
				if (value)
				{
					permissions |= 2048L;
				}
				else
				{
					permissions &= -2049;
				}
			}
		}

		public bool EnableDocumentChange
		{
			get
			{
				return (permissions & 8) == 8;
			}
			set
			{
				if (value)
				{
					permissions |= 8L;
				}
				else
				{
					permissions &= -9;
				}
			}
		}

		public bool EnableAnnotationsAndFieldsEdit
		{
			get
			{
				return (permissions & 0x20) == 32;
			}
			set
			{
				if (value)
				{
					permissions |= 32L;
				}
				else
				{
					permissions &= -33;
				}
			}
		}

		public bool EnableFormsFill
		{
			get
			{
				return (permissions & 0x100) == 256;
			}
			set
			{
				if (value)
				{
					permissions |= 256L;
				}
				else
				{
					permissions &= -257;
				}
			}
		}

		public bool EnableDocumentAssembly
		{
			get
			{
				return (permissions & 0x400) == 1024;
			}
			set
			{
				if (value)
				{
					permissions |= 1024L;
				}
				else
				{
					permissions &= -1025;
				}
			}
		}

		public bool EnableContentExtraction
		{
			get
			{
				return (permissions & 0x10) == 16;
			}
			set
			{
				if (value)
				{
					permissions |= 16L;
				}
				else
				{
					permissions &= -17;
				}
			}
		}

		public bool EnableContentExtractionForAccessibility
		{
			get
			{
				return (permissions & 0x200) == 512;
			}
			set
			{
				if (value)
				{
					permissions |= 512L;
				}
				else
				{
					permissions &= -513;
				}
			}
		}

		internal int UnregisterDeployment
		{
			get
			{
				return revision;
			}
			set
			{
				revision = value;
			}
		}

		internal bool ViewAssistant
		{
			get
			{
				return viewFlag;
			}
			set
			{
				viewFlag = value;
			}
		}

		internal long AttachTreeNode
		{
			get
			{
				return permissions;
			}
			set
			{
				permissions = value;
			}
		}

		public PdfStandardSecurityHandler()
		{
			// 4294967292 has every bit set except the two lowest, so every Enable* getter starts
			// out true; keys are 128-bit with metadata encrypted.
			permissions = 4294967292L;
			userPassword = null;
			ownerPassword = null;
			keySize = 128;
			encryptMetadata = true;
		}

		internal override void FreeConfig()
		{
			// A null owner key makes ComputeOwnerKey derive a new /O value from the owner password
			// instead of copying one.
			UnregisterPartition(null);
		}

		/// <summary>
		/// The order is required: the passwords are padded first, the owner key feeds the
		/// encryption-key digest, and the user key is encrypted with the encryption key. Example:
		/// 40-bit keys give an object key of min(5 + 5, 16) = 10 bytes, and 128 or more bits give
		/// 16.
		/// </summary>
		internal virtual void UnregisterPartition(byte[] existingOwnerKey)
		{
			rootData = new Md5Digest();
			PadPasswords();
			ComputeOwnerKey(existingOwnerKey);
			ComputeEncryptionKey();
			ComputeUserKey();
			if (keySize == 128)
			{
				objectKeyLength = 16;
			}
			else
			{
				objectKeyLength = Math.Min(keySize / 8 + 5, 16);
			}
		}

		private void PadPasswords()
		{
			// The user password is cut to its first 32 bytes, or topped up with leading padding
			// bytes to exactly 32.
			if (userPasswordBytes == null)
			{
				Array.Copy(passwordPadding, 0, paddedUserPassword, 0, 32);
			}
			else
			{
				Array.Copy(userPasswordBytes, 0, paddedUserPassword, 0, Math.Min(userPasswordBytes.Length, 32));
				if (userPasswordBytes.Length < 32)
				{
					Array.Copy(passwordPadding, 0, paddedUserPassword, userPassword.Length, 32 - userPasswordBytes.Length);
				}
			}
			// An empty owner password counts as missing and becomes the padding bytes alone.
			byte[] ownerPasswordBytes = ((ownerPassword != null) ? WinAnsiEncoding.DeployMenuItem.SortConnection(ownerPassword) : null);
			if (ownerPasswordBytes == null || ownerPasswordBytes.Length == 0)
			{
				Array.Copy(passwordPadding, 0, paddedOwnerPassword, 0, 32);
				return;
			}
			Array.Copy(ownerPasswordBytes, 0, paddedOwnerPassword, 0, Math.Min(ownerPasswordBytes.Length, 32));
			if (ownerPassword.Length < 32)
			{
				Array.Copy(passwordPadding, 0, paddedOwnerPassword, ownerPassword.Length, 32 - ownerPassword.Length);
			}
		}

		private void ComputeEncryptionKey()
		{
			int keyLength = keySize / 8;
			encryptionKey = new byte[keyLength];
			MemoryStream stream = new MemoryStream();
			stream.Write(paddedUserPassword, 0, paddedUserPassword.Length);
			stream.Write(ownerKey, 0, ownerKey.Length);
			// Only the low 32 bits of the permissions go into the digest, least significant byte
			// first: -4 gives FC FF FF FF.
			long permissionFlags = AttachTreeNode;
			byte[] permissionBytes = new byte[4]
			{
				(byte)permissionFlags,
				(byte)(permissionFlags >> 8),
				(byte)(permissionFlags >> 16),
				(byte)(permissionFlags >> 24)
			};
			stream.Write(permissionBytes, 0, 4);
			if (documentID != null)
			{
				stream.Write(documentID, 0, documentID.Length);
			}
			// Four 0xFF bytes mark files whose metadata stays unencrypted, so such files derive a
			// different key.
			if (!encryptMetadata)
			{
				stream.WriteByte(byte.MaxValue);
				stream.WriteByte(byte.MaxValue);
				stream.WriteByte(byte.MaxValue);
				stream.WriteByte(byte.MaxValue);
			}
			byte[] hash = rootData.ToggleSelection(stream.ToArray());
			// Every key size other than 40 bits, and revision 3 at any size, re-digests the first
			// keyLength bytes 50 more times, resetting the digest after each round.
			if (keySize != 40 || revision == 3)
			{
				for (int i = 0; i < 50; i++)
				{
					hash = rootData.ToggleSelection(hash, 0, keyLength);
					rootData.Reset();
				}
			}
			Array.Copy(hash, 0, encryptionKey, 0, encryptionKey.Length);
		}

		private void ComputeOwnerKey(byte[] existingOwnerKey)
		{
			// With no /O value given, the owner key is built by encrypting the padded user
			// password with a key drawn from the digest of the padded owner password.
			if (existingOwnerKey == null)
			{
				byte[] hash = rootData.ToggleSelection(paddedOwnerPassword);
				if (keySize != 40 || revision == 3)
				{
					for (int i = 0; i < 50; i++)
					{
						hash = rootData.ToggleSelection(hash);
					}
				}
				byte[] key = new byte[keySize / 8];
				Array.Copy(hash, 0, key, 0, key.Length);
				SetupRC4(key, 0, key.Length);
				EncryptRC4(paddedUserPassword, 0, ownerKey.Length, ownerKey);
				if (keySize != 40 || revision == 3)
				{
					// Rounds 1 to 19 re-encrypt ownerKey with the base key XORed by the round
					// number; HideActivator runs these rounds in reverse to recover the user
					// password.
					for (int round = 1; round < 20; round++)
					{
						for (int k = 0; k < key.Length; k++)
						{
							key[k] = (byte)(hash[k] ^ round);
						}
						SetupRC4(key, 0, key.Length);
						EncryptRC4(ownerKey, 0, ownerKey.Length, ownerKey);
					}
				}
			}
			else
			{
				Array.Copy(existingOwnerKey, 0, ownerKey, 0, ownerKey.Length);
			}
		}

		private void ComputeUserKey()
		{
			// The strengthened path builds 16 meaningful bytes from the padding plus the document
			// ID, and AttachPath compares only those 16. The 40-bit path without revision 3
			// encrypts the 32 padding bytes and compares all 32.
			if (keySize != 40 || revision == 3)
			{
				MemoryStream stream = new MemoryStream();
				stream.Write(passwordPadding, 0, passwordPadding.Length);
				if (documentID != null)
				{
					stream.Write(documentID, 0, documentID.Length);
				}
				byte[] hash = rootData.ToggleSelection(stream.ToArray());
				Array.Copy(hash, 0, userKey, 0, 16);
				SetupRC4(encryptionKey, 0, encryptionKey.Length);
				EncryptRC4(userKey, 0, userKey.Length, userKey);
				for (int round = 1; round < 20; round++)
				{
					for (int j = 0; j < encryptionKey.Length; j++)
					{
						hash[j] = (byte)(encryptionKey[j] ^ round);
					}
					// The digest buffer is reused as scratch space for the key XORed with the
					// round number, so only its first encryptionKey.Length bytes act as the key.
					SetupRC4(hash, 0, encryptionKey.Length);
					EncryptRC4(userKey, 0, 16, userKey);
				}
				Random random = new Random();
				// The last 16 bytes are filled from System.Random and take no part in checking the
				// password.
				for (int k = 16; k < 32; k++)
				{
					userKey[k] = (byte)random.Next(256);
				}
			}
			else
			{
				SetupRC4(encryptionKey, 0, encryptionKey.Length);
				EncryptRC4(passwordPadding, 0, passwordPadding.Length, userKey);
			}
		}

		/// <summary>
		/// Digests the file key, the low three bytes of the object number and the low two of the
		/// generation, each least significant byte first, plus an optional salt. Object 0x010203
		/// with generation 0 adds 03 02 01 00 00. The first objectKeyLength bytes of the digest are
		/// returned.
		/// </summary>
		protected byte[] GetObjectEncryptionKey(int objectID, int generationNumber, byte[] salt)
		{
			byte[] objectBytes = new byte[5]
			{
				(byte)objectID,
				(byte)(objectID >> 8),
				(byte)(objectID >> 16),
				(byte)generationNumber,
				(byte)(generationNumber >> 8)
			};
			MemoryStream stream = new MemoryStream();
			stream.Write(encryptionKey, 0, encryptionKey.Length);
			stream.Write(objectBytes, 0, objectBytes.Length);
			if (salt != null)
			{
				stream.Write(salt, 0, salt.Length);
			}
			byte[] hash = rootData.ToggleSelection(stream.ToArray());
			byte[] key = new byte[objectKeyLength];
			Array.Copy(hash, 0, key, 0, objectKeyLength);
			return key;
		}

		/// <summary>
		/// Standard RC4 key schedule on stateRC4, using length key bytes starting at offset; a
		/// length of zero throws DivideByZeroException from the modulo.
		/// </summary>
		protected void SetupRC4(byte[] key, int offset, int length)
		{
			int keyIndex = 0;
			int j = 0;
			for (int i = 0; i < 256; i++)
			{
				stateRC4[i] = (byte)i;
			}
			for (int i = 0; i < 256; i++)
			{
				j = (key[keyIndex + offset] + stateRC4[i] + j & 0xFF);
				byte temp = stateRC4[i];
				stateRC4[i] = stateRC4[j];
				stateRC4[j] = temp;
				keyIndex = (keyIndex + 1) % length;
			}
		}

		/// <summary>
		/// RC4 keystream XOR, so the same call both encrypts and decrypts. Output starts at index 0
		/// of dataOut and may overwrite dataIn in place. The counters restart at zero on each call,
		/// which is why each call here follows its own SetupRC4.
		/// </summary>
		protected void EncryptRC4(byte[] dataIn, int offset, int length, byte[] dataOut)
		{
			length += offset;
			int i = 0;
			int j = 0;
			for (int index = offset; index < length; index++)
			{
				i = (i + 1 & 0xFF);
				j = (stateRC4[i] + j & 0xFF);
				byte temp = stateRC4[i];
				stateRC4[i] = stateRC4[j];
				stateRC4[j] = temp;
				dataOut[index - offset] = (byte)(dataIn[index] ^ stateRC4[(stateRC4[i] + stateRC4[j]) & 0xFF]);
			}
		}

		internal bool AttachPath(byte[] userValue, byte[] ownerValue)
		{
			bool result = true;
			// A 256-bit /U holds a 32-byte hash, then an 8-byte validation salt (bytes 32-39) and
			// an 8-byte key salt (bytes 40-47). The password is run through
			// SaslPrep.RebuildControl, UTF-8 encoded and cut to 127 bytes, then hashed with
			// SHA-256 together with the validation salt.
			if (keySize == 256)
			{
				byte[] validationSalt = new byte[8];
				byte[] keySalt = new byte[8];
				Array.Copy(userValue, 32, validationSalt, 0, 8);
				Array.Copy(userValue, 40, keySalt, 0, 8);
				string password = SaslPrep.RebuildControl(userPassword ?? "");
				byte[] passwordBytes = System.Text.Encoding.UTF8.GetBytes(password);
				int length = ((passwordBytes.Length <= 127) ? passwordBytes.Length : 127);
				byte[] input = new byte[length + 8];
				Array.Copy(passwordBytes, 0, input, 0, length);
				Array.Copy(validationSalt, 0, input, length, 8);
				byte[] hash = new Sha256Digest().SplitSelection(input);
				// Revision 6 feeds that hash through ComputeStrongHash, with the password already
				// cut to the same 127 bytes.
				if (revision == 6)
				{
					if (length < passwordBytes.Length)
					{
						byte[] truncated = new byte[length];
						Buffer.BlockCopy(passwordBytes, 0, truncated, 0, length);
						passwordBytes = truncated;
					}
					hash = ComputeStrongHash(passwordBytes, hash, null);
				}
				for (int i = 0; i < 32; i++)
				{
					if (userValue[i] != hash[i])
					{
						result = false;
						break;
					}
				}
			}
			else
			{
				// For RC4-era keys, all keys are recomputed from the current password, keeping the
				// file's own /O value, and the result is compared with /U.
				UnregisterPartition(ownerValue);
				int compareLength = ((keySize != 40 || revision == 3) ? 16 : 32);
				for (int j = 0; j < compareLength; j++)
				{
					if (userValue[j] != userKey[j])
					{
						result = false;
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Checks the password as the owner password. For 256-bit keys, /O is checked the same way
		/// as /U, except that the hash input also takes the first 48 bytes of /U. For older keys,
		/// the user password is decrypted from /O and then checked through AttachPath.
		/// </summary>
		internal bool HideActivator(byte[] userValue, byte[] ownerValue)
		{
			if (keySize == 256)
			{
				byte[] validationSalt = new byte[8];
				byte[] keySalt = new byte[8];
				Array.Copy(ownerValue, 32, validationSalt, 0, 8);
				Array.Copy(ownerValue, 40, keySalt, 0, 8);
				string password = SaslPrep.RebuildControl(ownerPassword ?? "");
				byte[] passwordBytes = System.Text.Encoding.UTF8.GetBytes(password);
				int length = ((passwordBytes.Length <= 127) ? passwordBytes.Length : 127);
				byte[] input = new byte[length + 8 + 48];
				Array.Copy(passwordBytes, 0, input, 0, length);
				Array.Copy(validationSalt, 0, input, length, 8);
				Array.Copy(userValue, 0, input, length + 8, 48);
				byte[] hash = new Sha256Digest().SplitSelection(input);
				if (revision == 6)
				{
					// Only the first 48 bytes of /U enter the strong hash, matching the 48 bytes
					// used in the SHA-256 input above.
					if (userValue.Length > 48)
					{
						byte[] truncatedUser = new byte[48];
						Buffer.BlockCopy(userValue, 0, truncatedUser, 0, 48);
						userValue = truncatedUser;
					}
					if (length < passwordBytes.Length)
					{
						byte[] truncatedPassword = new byte[length];
						Buffer.BlockCopy(passwordBytes, 0, truncatedPassword, 0, length);
						passwordBytes = truncatedPassword;
					}
					hash = ComputeStrongHash(passwordBytes, hash, userValue);
				}
				bool result = true;
				for (int i = 0; i < 32; i++)
				{
					if (ownerValue[i] != hash[i])
					{
						result = false;
						break;
					}
				}
				return result;
			}
			rootData = new Md5Digest();
			PadPasswords();
			byte[] ownerHash = rootData.ToggleSelection(paddedOwnerPassword);
			if (keySize != 40 || revision == 3)
			{
				for (int j = 0; j < 50; j++)
				{
					ownerHash = rootData.ToggleSelection(ownerHash);
				}
			}
			byte[] key = new byte[keySize / 8];
			Array.Copy(ownerHash, 0, key, 0, key.Length);
			byte[] decrypted = new byte[32];
			// 40-bit keys without revision 3 need one RC4 pass. Otherwise rounds 19 down to 0 undo
			// ComputeOwnerKey: round 0 XORs with zero, so the last pass uses the plain base key.
			if (keySize == 40 && revision != 3)
			{
				SetupRC4(key, 0, key.Length);
				EncryptRC4(ownerValue, 0, decrypted.Length, decrypted);
			}
			else
			{
				Array.Copy(ownerValue, 0, decrypted, 0, decrypted.Length);
				for (int round = 19; round >= 0; round--)
				{
					for (int k = 0; k < key.Length; k++)
					{
						key[k] = (byte)(ownerHash[k] ^ round);
					}
					SetupRC4(key, 0, key.Length);
					EncryptRC4(decrypted, 0, decrypted.Length, decrypted);
				}
			}
			// The recovered padded user password replaces the stored bytes, so the AttachPath call
			// rebuilds /U from it.
			userPasswordBytes = decrypted;
			return AttachPath(userValue, ownerValue);
		}

		/// <summary>
		/// Each round fills the buffer with 64 copies of password, k and the optional u, and
		/// encrypts it with AES-CBC, taking the key from bytes 0-15 of k and the IV from bytes
		/// 16-31. Because there are 64 copies, the length is always a multiple of 16: a 10-byte
		/// password with a 32-byte k gives 64 * 42 = 2688 bytes. At most 64 * (127 + 64 + 48) =
		/// 15296 bytes, well inside 65536.
		/// </summary>
		protected byte[] ComputeStrongHash(byte[] password, byte[] k, byte[] u)
		{
			MessageDigest[] hashes = new MessageDigest[3]
			{
				new Sha256Digest(),
				new Sha384Or512Digest(384),
				new Sha384Or512Digest(512)
			};
			byte[] buffer = new byte[65536];
			byte[] aesKey = new byte[16];
			byte[] aesIv = new byte[16];
			int position = 0;
			int length = 1;
			byte[] encrypted = new byte[65536];
			// At least 64 rounds run. After that the loop goes on until the last encrypted byte is
			// no more than the round index minus 32.
			for (int i = 0; i < 64 || i - 32 < encrypted[length - 1]; i++)
			{
				position = 0;
				for (int j = 0; j < 64; j++)
				{
					Buffer.BlockCopy(password, 0, buffer, position, password.Length);
					position += password.Length;
					Buffer.BlockCopy(k, 0, buffer, position, k.Length);
					position += k.Length;
					if (u != null)
					{
						Buffer.BlockCopy(u, 0, buffer, position, u.Length);
						position += u.Length;
					}
				}
				length = position;
				Buffer.BlockCopy(k, 0, aesKey, 0, 16);
				Buffer.BlockCopy(k, 16, aesIv, 0, 16);
				AesCbcCipher cipher = new AesCbcCipher();
				cipher.Init(encrypt: true, aesIv, aesKey);
				for (position = 0; position < length; position += 16)
				{
					cipher.ProcessBlock(buffer, position, encrypted, position);
				}
				// The sum of the first 16 encrypted bytes, each taken mod 3, picks SHA-256,
				// SHA-384 or SHA-512 to hash the whole encrypted buffer.
				int sum = 0;
				for (int m = 0; m < 16; m++)
				{
					sum += encrypted[m] % 3;
				}
				k = hashes[sum % 3].SplitSelection(encrypted, 0, length);
			}
			// SHA-384 and SHA-512 results are cut to 32 bytes so the caller can compare them with
			// the 32-byte hash in /U or /O.
			if (k.Length > 32)
			{
				byte[] truncated = new byte[32];
				Buffer.BlockCopy(k, 0, truncated, 0, 32);
				k = truncated;
			}
			return k;
		}

		internal override byte[] UnregisterToolbar(byte[] data, int objectNumber, int generationNumber)
		{
			return data;
		}

		internal override byte[] SortPciture(byte[] data, int objectNumber, int generationNumber)
		{
			return data;
		}

		internal override Stream UnregisterToolbar(Stream data, int objectNumber, int generationNumber)
		{
			return null;
		}

		internal override Stream SortPciture(Stream data, int objectNumber, int generationNumber)
		{
			return null;
		}

		internal override PdfCosDictionaryContainer ViewSymbol()
		{
			// /P is written as the permissions cast to int, so the default 4294967292 is written
			// as -4.
			return new PdfCosDictionaryContainer
			{
				[PdfNames.Filter] = PdfNames.Standard,
				[PdfNames.Length] = new PdfCosNumber(keySize),
				[PdfNames.O] = new PdfCosString(ownerKey),
				[PdfNames.U] = new PdfCosString(userKey),
				[PdfNames.P] = new PdfCosNumber((int)AttachTreeNode)
			};
		}

		/// <summary>
		/// A missing encryption dictionary yields a handler that passes data through. The
		/// user-password check runs first. The owner-password check runs only when /O exists, and
		/// when both fail an invalid-password exception is thrown.
		/// </summary>
		internal static PdfSecurityHandler SaveOptions(PdfCosDictionary encryptDictionary, byte[] documentIdentifier, string password)
		{
			if (encryptDictionary == null)
			{
				return new PassThroughSecurityHandler();
			}
			PdfStandardSecurityHandler handler = SortPath(encryptDictionary, documentIdentifier, password, out var userValue, out var ownerValue, out var userEncryptedKey, out var ownerEncryptedKey, out var permsValue);
			bool isUserPassword = handler.AttachPath(userValue, ownerValue);
			if (!isUserPassword && (ownerValue == null || !handler.HideActivator(userValue, ownerValue)))
			{
				throw new PdfInvalidPasswordException("Can not decrypt pdf file. Invalid password.");
			}
			if (handler.KeySize == 256)
			{
				(handler as PdfAesSecurityHandler).DisconnectOptions(isUserPassword, userValue, userEncryptedKey, ownerValue, ownerEncryptedKey, permsValue);
			}
			return handler;
		}

		internal static PdfStandardSecurityHandler SortPath(PdfCosDictionary encryptDictionary, byte[] documentIdentifier, string password, out byte[] userValue, out byte[] ownerValue, out byte[] userEncryptedKey, out byte[] ownerEncryptedKey, out byte[] permsValue)
		{
			if (encryptDictionary.SelectSolution("/Filter", "") != "/Standard")
			{
				throw new PdfEncryptionException("Unknown encryption filter.");
			}
			int version = encryptDictionary.InsertDrive("/V", -1);
			int revisionNumber = encryptDictionary.InsertDrive("/R", -1);
			// Accepted (V, R) pairs are (1, 2), (1, 3), (2, 2), (2, 3), (4, 4), (5, 5) and (5, 6);
			// any other pair throws.
			if (version != 1 || (revisionNumber != 2 && revisionNumber != 3))
			{
				if (version != 2 || (revisionNumber != 3 && revisionNumber != 2))
				{
					if (version != 5 || (revisionNumber != 5 && revisionNumber != 6))
					{
						if (version != 4 || revisionNumber != 4)
						{
							throw new PdfEncryptionException("Unknown encryption algorithm.");
						}
					}
				}
			}
			// /P is read as a number and cast to long, and defaults to -1 when absent.
			long permissionFlags = (long)encryptDictionary.DeployNode("/P", -1.0);
			int length = encryptDictionary.InsertDrive("/Length", -1);
			userValue = encryptDictionary.DisablePackage("/U", null);
			if (userValue == null)
			{
				throw new PdfEncryptionException("/U key is mising.");
			}
			ownerValue = encryptDictionary.DisablePackage("/O", null);
			userEncryptedKey = encryptDictionary.DisablePackage("/UE", null);
			ownerEncryptedKey = encryptDictionary.DisablePackage("/OE", null);
			permsValue = encryptDictionary.DisablePackage("/Perms", null);
			PdfStandardSecurityHandler handler = null;
			// Crypt-filter versions look up the /StmF name in /CF; /AESV2 or /AESV3 selects AES
			// and any other /CFM selects RC4. A missing filter entry throws.
			if ((version == 4 && revisionNumber == 4) || (version == 5 && revisionNumber == 6) || (version == 5 && revisionNumber == 5))
			{
				string streamFilter = encryptDictionary.SelectSolution("/StmF", "");
				if (encryptDictionary[PdfNames.CF] is PdfCosDictionary cryptFilters && cryptFilters[streamFilter] is PdfCosDictionary cryptFilter)
				{
					string cryptMethod = cryptFilter.SelectSolution("/CFM", "");
					if (cryptMethod == "/AESV2" || cryptMethod == "/AESV3")
					{
						handler = new PdfAesSecurityHandler();
						if (revisionNumber == 6)
						{
							(handler as PdfAesSecurityHandler).UseEnhancedPasswordValidation = true;
						}
					}
					else
					{
						handler = new PdfRc4SecurityHandler();
					}
				}
				if (handler == null)
				{
					throw new PdfEncryptionException("Unknown encryption algorithm.");
				}
				// EncryptMetadata is assigned before KeySize, so the 128-bit raise in its setter
				// is overwritten by the size set below.
				handler.EncryptMetadata = encryptDictionary.ExitClient("/EncryptMetadata", true);
			}
			else
			{
				handler = new PdfRc4SecurityHandler();
			}
			handler.AttachTreeNode = permissionFlags;
			handler.UnregisterDeployment = revisionNumber;
			// The one supplied password is stored as both user and owner password, so either check
			// in SaveOptions can accept it.
			handler.UserPassword = password;
			handler.OwnerPassword = password;
			handler.ProcessXmlFile = documentIdentifier;
			// Version 1 always uses 40-bit keys whatever /Length says; other versions take /Length
			// as given.
			if (version == 1)
			{
				handler.KeySize = 40;
			}
			else
			{
				handler.KeySize = length;
			}
			// 256-bit keys need 48-byte /U and /O values for the hash plus two salts, and older
			// keys need 32 bytes.
			int requiredLength = ((handler.KeySize == 256) ? 48 : 32);
			if (userValue.Length < requiredLength || (ownerValue != null && ownerValue.Length < requiredLength))
			{
				throw new PdfEncryptionException("Invalid /U or /O key length.");
			}
			return handler;
		}
	}
}
