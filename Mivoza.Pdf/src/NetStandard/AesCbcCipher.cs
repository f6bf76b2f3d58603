using System.Security.Cryptography;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// AES in CBC mode without padding, one 16-byte block per call, the chaining carried from
	/// block to block.
	/// </summary>
	internal class AesCbcCipher
	{
		private ICryptoTransform transform;

		internal void Init(bool encrypt, byte[] iv, byte[] key)
		{
			Aes aes = Aes.Create();
			aes.Mode = CipherMode.CBC;
			aes.Padding = PaddingMode.None;
			transform = encrypt ? aes.CreateEncryptor(key, iv) : aes.CreateDecryptor(key, iv);
		}

		internal void ProcessBlock(byte[] input, int inputOffset, byte[] output, int outputOffset)
		{
			transform.TransformBlock(input, inputOffset, 16, output, outputOffset);
		}
	}
}
