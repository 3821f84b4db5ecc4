/*
 * Encrypt and decrypt pairs, one for strings and one for byte arrays.
 */
namespace MisaZo.Interfaces
{
	public interface IEncryptor
	{
		string Encrypt(string text);
		string Decrypt(string encryptedText);
	}

	public interface IBinaryEncryptor
	{
		byte[] Encrypt(byte[] data);
		byte[] Decrypt(byte[] data);
	}
}
