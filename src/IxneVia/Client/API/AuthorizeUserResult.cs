/*
 * Carries the API result code and whether authorization was granted.
 */
namespace IxneVia.Client.API
{
    public class AuthorizeUserResult
    {
        public eAPIResult Result;
        public bool Authorized;
    }
}
