/*
 * Identity core (Brimeto.ID): the signed-in user as the ID token describes them.
 */
using System;

namespace Brimeto.ID
{
    public class UserInfo
    {
        public string Id { get; set; }
        public string Email { get; set; }
        public bool EmailVerified { get; set; }
        public string GivenName { get; set; }
        public string FamilyName { get; set; }
        public Uri Picture { get; set; }
    }
}
