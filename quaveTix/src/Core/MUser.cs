/*
 * Plain, non-Realm copy of the signed-in user, built from an RUser so its values can be passed
 * around as an ordinary object. The copy constructor carries over ObjectId, Id, the names, Token,
 * Url and PtaEffective; Role, ChangePassword and PasswordPolicyGroup are not copied.
 */
using Newtonsoft.Json;
using Realms;
using System;

namespace quaveTix.Core
{
    public class MUser
    {
        public MUser()
        {
        }
        public MUser(RUser u)
        {
            // Any exception while reading u, including the NullReferenceException from a null u,
            // is printed to the console and swallowed, so properties not yet assigned stay null or
            // 0 instead of the constructor failing.
            try
            {
                this.ObjectId = u.ObjectId;
                this.Id = u.Id;
                this.LoginName = u.LoginName;
                this.FirstName = u.FirstName;
                this.LastName = u.LastName;
                this.Token = u.Token;
                this.Url = u.Url;
                this.PtaEffective = u.PtaEffective;
            }
            catch (Exception ex)
            {
                Console.WriteLine("MUser(RUser u) Error while mapping RUser to MUser");
                Console.WriteLine(ex);
            }
        }
        public string ObjectId { get; set; }
        public int Id { get; set; }
        public string LoginName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Token { get; set; }
        public string Url { get; set; }
        public string PtaEffective { get; set; }
    }
}
