/*
 * Result codes with explicit values from 0 to 7. Unknown is 0, so it is the enum's default value.
 */
namespace IxneVia.Client.API
{
    public enum eAPIResult
    {
        Unknown = 0,
        Success = 1,
        Error = 2,
        UserAlreadyExists = 3,
        UserDoesNotExist = 4,
        UnsupportedMethod = 5,
        ClientSideError = 6,
        UnsupportedSubSystem = 7
    }
}
