/*
 * Turns text into an encrypted string and back. Encrypt takes UTF-8 bytes through the binary
 * encryptor, then Base64, then a character substitution table, and Decrypt undoes these steps in
 * reverse order. The default table swaps '/', '+' and '=' for '-', '_' and '~', so "ab/c+="
 * becomes "ab-c_~". Both directions must use the same Replacements.
 */
using System.Linq;
using MisaZo.Interfaces;
using System;
using System.Text;
using System.Security.Cryptography;

namespace MisaZo.Types
{
    public class Encryptor : IEncryptor
    {
        private readonly IBinaryEncryptor _binaryEncryptor;
        private Tuple<char, char>[] _replacements;
        private char[] _replacementsArray;
        private char[] _replacementsArrayReverse;


        public Encryptor(IBinaryEncryptor binaryEncryptor)
        {
            _binaryEncryptor = binaryEncryptor;
            Replacements = new[]
            {
                Tuple.Create('/', '-'),
                Tuple.Create('+', '_'),
                Tuple.Create('=', '~'),
            };
        }

        /// <summary>
        /// Setting the pairs builds two lookup tables for codes 0 to 126: one maps Item1 to Item2
        /// and the other maps back, and unlisted characters map to themselves. Setting null turns
        /// substitution off.
        /// </summary>
        public Tuple<char, char>[] Replacements { get => _replacements; set { _replacements = value; if (value == null) return; _replacementsArray = Enumerable.Range(0, 127).Select(i => (char)(_replacements.FirstOrDefault(t => t.Item1 == i)?.Item2 ?? i)).ToArray(); _replacementsArrayReverse = Enumerable.Range(0, 127).Select(i => (char)(_replacements.FirstOrDefault(t => t.Item2 == i)?.Item1 ?? i)).ToArray(); } }

        public string Encrypt(string text)
        {
            byte[] encBinary = _binaryEncryptor.Encrypt(Encoding.UTF8.GetBytes(text));
            // A null result from the binary encryptor is passed on as null, here and in Decrypt.
            if (encBinary != null)
            {
                string encText = Convert.ToBase64String(encBinary);
                if (Replacements != null)
                {
                    StringBuilder nsb = new StringBuilder();
                    foreach (char ch in encText) nsb.Append(_replacementsArray[ch]);
                    encText = nsb.ToString();
                }
                return encText;
            }
            return null;
        }

        public string Decrypt(string encryptedText)
        {
            if (Replacements != null)
            {
                StringBuilder nsb = new StringBuilder();
                foreach (char ch in encryptedText) nsb.Append(_replacementsArrayReverse[ch]);
                encryptedText = nsb.ToString();
            }
            byte[] decBinary = _binaryEncryptor.Decrypt(Convert.FromBase64String(encryptedText));
            if (decBinary != null) return Encoding.UTF8.GetString(decBinary);
            return null;
        }
    }
}
