using System;
using System.Text;
using System.Security.Cryptography;

namespace LogicaDeNegocio
{
    /// <summary>
    /// Stored hashes are the Base64 text of a 64-byte SHA-512 digest followed by the salt bytes.
    /// ValidatePass depends on this layout, and so does every existing Password value in
    /// secUsuarios.
    /// </summary>
    public class PasswordUtil
    {    
        private static readonly Random random = new Random();

        /// <summary>
        /// Crea un hash para conservar la integridad de la contraseña, 
        /// matchea con el campo Password de la tabla secUsuarios. 
        /// </summary>
        /// <returns>string</returns>

        public static string GetHash(string plainText, byte[] saltBytes = null)
        {
            // If salt is not specified, generate it.

            if (saltBytes == null)
            {
                // Define min and max salt sizes.
                int minSaltSize = 4;
                int maxSaltSize = 8;

                // Generate a random number for the size of the salt.
                saltBytes = new byte[random.Next(minSaltSize, maxSaltSize)];
                
                // Fill the salt with cryptographically strong byte values.
                var rng = new RNGCryptoServiceProvider();
                // Salts made here never contain zero bytes. A salt passed in by the caller is used
                // as given.
                rng.GetNonZeroBytes(saltBytes);
                rng.Dispose();
            }

            // Convert plain text into a byte array.
            byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);

            // Allocate array, which will hold plain text and salt.
            byte[] plainTextWithSaltBytes =
                    new byte[plainTextBytes.Length + saltBytes.Length];

            // Copy plain text bytes into resulting array.
            for (int i = 0; i < plainTextBytes.Length; i++)
            {
                plainTextWithSaltBytes[i] = plainTextBytes[i];
            }

            // Append salt bytes to the resulting array.
            for (int i = 0; i < saltBytes.Length; i++)
            {
                // The salt goes after the text, so the digest covers text then salt. Changing this
                // order would make every stored hash fail to match.
                plainTextWithSaltBytes[plainTextBytes.Length + i] = saltBytes[i];
            }

            HashAlgorithm hash;

            // Initialize appropriate hashing algorithm class.
            hash = new SHA512Managed();

            // Compute hash value of our plain text with appended salt.
            var hashBytes = hash.ComputeHash(plainTextWithSaltBytes);
            hash.Dispose();

            // Create array which will hold hash and original salt bytes.
            var hashWithSaltBytes = new byte[hashBytes.Length +
                                             saltBytes.Length];

            // Copy hash bytes into resulting array.
            for (int i = 0; i < hashBytes.Length; i++)
                hashWithSaltBytes[i] = hashBytes[i];

            // Append salt bytes to the result.
            for (int i = 0; i < saltBytes.Length; i++)
                hashWithSaltBytes[hashBytes.Length + i] = saltBytes[i];

            // Convert result into a base64-encoded string.
            string hashValue = Convert.ToBase64String(hashWithSaltBytes);
            
            // Return the result.
            return hashValue;
        }

        /// <summary>
        /// Toma el Password que ingresa por la pantalla de Login y 
        /// compara con el de la base de datos para controlar integridad.
        /// devuelve un bool    
        /// </summary>
        public static bool ValidatePass(string pass, string hash)
        {
            // Convert base64-encoded hash value into a byte array.
            string hashval = hash.Trim();
            // Spaces are turned back into '+' before decoding, so a stored value whose '+' signs
            // became spaces still decodes.
            hashval = hashval.Replace(" ", "+");
            // Pads with '=' up to a multiple of 4. For example, a length of 90 becomes 92. The
            // padded string is also what gets compared at the end.
            if (hashval.Length % 4 > 0)
                hashval = hashval.PadRight(hashval.Length + 4 - hashval.Length % 4, '=');
            
            // Invalid Base64 throws FormatException here, and this method does not catch it.
            var hashWithSaltBytes = Convert.FromBase64String(hashval);

            // We must know size of hash (without salt).

            int hashSizeInBits = 512;
            // 512 bits is 64 bytes. Every byte after the first 64 is taken as salt, so a value of
            // exactly 64 bytes gives an empty salt.
            int hashSizeInBytes = hashSizeInBits / 8;

            // Make sure that the specified hash value is long enough.
            if (hashWithSaltBytes.Length < hashSizeInBytes)
                return false;

            // Allocate array to hold original salt bytes retrieved from hash.
            var saltBytes = new byte[hashWithSaltBytes.Length - hashSizeInBytes];

            // Copy salt from the end of the hash to the new array.
            for (int i = 0; i < saltBytes.Length; i++)
                saltBytes[i] = hashWithSaltBytes[hashSizeInBytes + i];

            // Compute a new hash string.

            var expectedHashString = GetHash(pass, saltBytes);
            // If the computed hash matches the specified hash,
            // the plain text value must be correct.
            return hashval == expectedHashString;
        }
    }
}
