/*
 * Hashes a password by taking its UTF-8 bytes and computing a SHA-1 digest with a hash instance
 * that each calculator creates once and reuses.
 */
using System.Security.Cryptography;
using System.Text;

namespace NotificationService.Identity
{
    class PasswordHashCalculator
    {
        readonly HashAlgorithm _calculator;
        public PasswordHashCalculator()
        {
            _calculator = SHA1.Create();            
        }

        public byte[] ResolveHash(string password)
        {
            var input = Encoding.UTF8.GetBytes(password);
            // SHA-1 always yields a 20-byte digest, whatever the password length, and an empty
            // password still gets hashed.
            return _calculator.ComputeHash(input);
        }
    }
}
