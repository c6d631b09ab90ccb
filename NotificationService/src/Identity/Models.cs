/*
 * Defines a user record made of a login and a password hash, and a configuration section that
 * holds a list of such users, tied to a named configuration file.
 */
using NotificationService.Core.Configuration;
using System.Collections.Generic;

namespace NotificationService.Identity
{
    public class ApplicationUser
    {
        public string Login { get; set; }
        public byte[] PasswordHash { get; set; }
    }

    [ConfigurationFileName("Users.config")]
    public class IdentityConfiguration
    {
        public List<ApplicationUser> Users { get; set; }
    }
}
