/*
 * Returns the username found for an email, with the API result code.
 */
namespace IxneVia.Client.API
{
    public class GetUsernameByEmailResult
    {
        public eAPIResult Result;
        public string Username;
    }
}
