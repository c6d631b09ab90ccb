/*
 * Builds the JWT bearer validation settings from constants in AuthenticationOptions. Incoming
 * tokens must carry the named issuer and audience, must not be expired, and must be signed with
 * the symmetric key built from SecurityKey.
 */
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.IdentityModel.Tokens;
using System.Text;

namespace NotificationService
{
    internal class AuthenticationOptions
    {
        const string SecurityKey = "PLACEHOLDER_JWT_SIGNING_KEY_CHANGE_ME";
        public const int LifeTime = 720;
        public const string Issuer = "NotificationAuthenticationServer";
        public const string Audience = "NotificationAuthenticationClient";

        public static SymmetricSecurityKey GetSymmetricSecurityKey()
        {
            // The key is the ASCII bytes of the constant, so any token issuer must derive its
            // signing key the same way for the signatures to match.
            return new SymmetricSecurityKey(Encoding.ASCII.GetBytes(SecurityKey));
        }
    }

    internal static class JwtBearer
    {
        internal static void Configure(JwtBearerOptions options)
        {
            // Lets the handler fetch metadata over plain HTTP; the parameters below give the key
            // directly.
            options.RequireHttpsMetadata = false;
            options.TokenValidationParameters = new TokenValidationParameters
            {
                // укзывает, будет ли валидироваться издатель при валидации токена
                ValidateIssuer = true,
                // строка, представляющая издателя
                ValidIssuer = AuthenticationOptions.Issuer,

                // будет ли валидироваться потребитель токена
                ValidateAudience = true,
                // установка потребителя токена
                ValidAudience = AuthenticationOptions.Audience,
                // будет ли валидироваться время существования
                ValidateLifetime = true,

                // установка ключа безопасности
                IssuerSigningKey = AuthenticationOptions.GetSymmetricSecurityKey(),
                // валидация ключа безопасности
                ValidateIssuerSigningKey = true
            };
        }
    }
}
