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
            var res = _calculator.ComputeHash(input);

            return res;
        }
    }
}
