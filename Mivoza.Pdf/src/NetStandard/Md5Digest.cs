using System;
using System.Security.Cryptography;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// MD5, the digest of the RC4 and AES-128 key derivation of the standard security handler.
	/// Each call hashes its input alone.
	/// </summary>
	internal class Md5Digest
	{
		internal byte[] ToggleSelection(byte[] data)
		{
			return MD5.HashData(data);
		}

		internal byte[] ToggleSelection(byte[] data, int offset, int count)
		{
			return MD5.HashData(new ReadOnlySpan<byte>(data, offset, count));
		}

		/// <summary>
		/// Starts the next digest; every digest is computed whole, so there is no state to clear.
		/// </summary>
		internal void Reset()
		{
		}
	}
}
