/*
 * Issues signed JWT bearer tokens for users kept in an identity configuration section. It also
 * reports whether the built-in admin user has a stored hash and lets an authorized caller replace
 * that hash. Token, Hash and Pass all read the section through IConfigurationService and pass
 * GetDefaultConfig as the factory for a configuration holding only the admin user. Pass then
 * writes the changed section back. Credentials arrive as Base64 text that is decoded and compared
 * byte for byte with the stored PasswordHash.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.IdentityModel.Tokens;
using NotificationService.Core;
using NotificationService.Core.Configuration;
using NotificationService.Core.Exceptions;
using NotificationService.Identity;
using NotificationService.Models;
using Org.BouncyCastle.Security;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace NotificationService.Controllers
{
    [Route("api/[Controller]/[Action]")]
    public class IdentityController : Controller
    {
        /// <summary>
        /// Login of the only user that Hash and Pass look at, and of the single user in the default
        /// configuration.
        /// </summary>
        private const string DefaultLogin = "admin";

        private readonly IConfigurationService _configService;

        public IdentityController(IConfigurationService configService)
        {
            _configService = configService;
        }
        
        [HttpPost]
        public async Task<ActionResult<TokenResponse>> Token([FromBody] TokenRequest request)
        {
            try
            {
                // Throws PasswordException for an unknown user or a mismatched hash. Any other
                // failure, such as malformed Base64 or a missing body, falls to the general catch
                // and yields a 400 with no body.
                var identity = await GetIdentity(request.Username, request.Password);

                // The token is valid from now until now plus AuthenticationOptions.LifeTime
                // minutes and is signed with HMAC-SHA256 using the shared symmetric key, so the
                // validating side needs the same issuer, audience and key.
                var now = DateTime.UtcNow;
                // создаем JWT-токен
                var jwt = new JwtSecurityToken(
                    issuer: AuthenticationOptions.Issuer,
                    audience: AuthenticationOptions.Audience,
                    notBefore: now,
                    claims: identity.Claims,
                    expires: now.Add(TimeSpan.FromMinutes(AuthenticationOptions.LifeTime)),
                    signingCredentials: new SigningCredentials(AuthenticationOptions.GetSymmetricSecurityKey(), SecurityAlgorithms.HmacSha256));
                var encodedJwt = new JwtSecurityTokenHandler().WriteToken(jwt);
                
                var response = new TokenResponse
                {
                    access_token = encodedJwt,
                    username = identity.Name
                };

                return Json(response);
            }
            catch (PasswordException)
            {
                return Unauthorized(ErrorResponse.Create("Invalid username or password"));
            }
            catch (Exception)
            {
                return BadRequest();
            }
        }
        
        [HttpGet]
        [Produces("application/json")]
        public async Task<ActionResult<bool>> Hash()
        {
            try
            {
                var config = await _configService.GetSection(GetDefaultConfig);
                if (config.Users == null)
                {
                    return Json(false);
                }
                
                // True only when the admin user exists with a non-empty hash; a missing Users list
                // also yields false.
                var result = config.Users.Any(u => u.Login == DefaultLogin && u.PasswordHash.Length > 0);

                return Json(result);
            }
            catch (Exception e)
            {
                return BadRequest(ErrorResponse.Create(e));
            }
        }
        
        [HttpPut]
        [Authorize]
        [Produces("application/json")]
        public async Task<ActionResult> Pass([FromBody] PasswordRequest request)
        {
            try
            {
                if(request == null)
                {
                    throw new ArgumentNullException(nameof(request));
                }
                var config = await _configService.GetSection(GetDefaultConfig);

                // Users is not null-checked here; a null list throws and ends as a 400 like any
                // other error.
                var user = config.Users.FirstOrDefault(u => u.Login == DefaultLogin);
                if (user == null)
                {
                    throw new IdentifierNotFoundException(DefaultLogin, "Application User");
                }

                // The request value is decoded from Base64 and stored as the hash itself, so it
                // must be in the same form that Token later sends for comparison.
                user.PasswordHash = Convert.FromBase64String(request.Password);

                // The whole section, including the changed user, is saved back in one call.
                await _configService.SaveSection(config);

                return Ok();
            }
            catch (Exception e)
            {
                return BadRequest(ErrorResponse.Create(e));
            }          
        }

        private async Task<ClaimsIdentity> GetIdentity(string username, string passwordHash)
        {
            var config = await _configService.GetSection(GetDefaultConfig);

            var bytes = Convert.FromBase64String(passwordHash);
            // находим пользователя
            var user = config.Users.FirstOrDefault(x => x.Login == username);
            
            // An unknown login and a wrong hash raise the same exception, so Token answers both
            // with the same 401 message.
            if (user == null || !user.PasswordHash.SequenceEqual(bytes))
            {
                throw new PasswordException("The username or password is incorrect");
            }

            var claims = new List<Claim>
            {
                new Claim(ClaimsIdentity.DefaultNameClaimType, user.Login)
            };
            // The identity carries one claim, the login, which becomes the token's name and is
            // returned as username in the response.
            return new ClaimsIdentity(claims, "Token", ClaimsIdentity.DefaultNameClaimType, ClaimsIdentity.DefaultRoleClaimType);
        }
        
        /// <summary>
        /// Builds a configuration with a single admin user whose hash is produced by
        /// PasswordHashCalculator.ResolveHash.
        /// </summary>
        private IdentityConfiguration GetDefaultConfig()
        {
            var calculator = new PasswordHashCalculator();
            var adminHash = calculator.ResolveHash(string.Empty);
            
            return new IdentityConfiguration
            {
                Users = new List<ApplicationUser>
                {
                    new ApplicationUser
                    {
                        Login = DefaultLogin,
                        PasswordHash = adminHash
                    }
                }
            };
        }
    }
}
