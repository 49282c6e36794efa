/*
 * Encrypts and decrypts whole byte arrays with AES in CBC mode and PKCS7 padding; each call makes
 * its own Aes object with the given key and disposes it when done.
 */
using System.Security.Cryptography;

public static class CryptoNet
{
	public static byte[] encrypt(byte[] data, byte[] key, byte[] iv)
	{
		using (Aes aes = Create(key))
			return aes.EncryptCbc(data, iv, PaddingMode.PKCS7);
	}

	public static byte[] decrypt(byte[] data, byte[] key, byte[] iv)
	{
		using (Aes aes = Create(key))
			return aes.DecryptCbc(data, iv, PaddingMode.PKCS7);
	}

	static Aes Create(byte[] key)
	{
		Aes aes = Aes.Create();
		aes.Key = key;
		return aes;
	}
}
