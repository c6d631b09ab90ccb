/*
 * Encrypts and decrypts password strings through ASP.NET Core data protection. It uses a protector
 * whose purpose string is this class's name.
 */
using Microsoft.AspNetCore.DataProtection;
using NotificationService.Core.Contracts;

namespace NotificationService.Services
{
    class PasswordProtectionService : IPasswordProtectionService
    {
        private readonly IDataProtector _protector;
        public PasswordProtectionService(IDataProtectionProvider protector)
        {
            // Unprotect succeeds only for text that was protected with this same purpose string
            // and key ring, and throws otherwise.
            _protector = protector.CreateProtector(nameof(PasswordProtectionService));
        }

        public string Encode(string unprotectedPassword)
        {
            return _protector.Protect(unprotectedPassword);
        }

        public string Decode(string protectedPassword)
        {
            return _protector.Unprotect(protectedPassword);
        }
    }
}
