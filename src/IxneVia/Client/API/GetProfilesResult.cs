/*
 * Carries the API result code and an array of profile results.
 */
namespace IxneVia.Client.API
{
    public class GetProfilesResult
    {
        public eAPIResult Result;
        public ProfileResult[] Profiles;
    }
}
