/*
 * Returns a user's friends in two lists, approved and pending authorization, each entry a
 * FriendUser with a username and presence; both lists start null.
 */
using System.Collections.Generic;

namespace IxneVia.Client.API
{
    public class GetFriendsResult
    {
        public eAPIResult Result;
        public string Username { get; set; }
        public List<FriendUser> ApprovedFriends { get; set; }
        public List<FriendUser> PendingAuthorizationFriends { get; set; }
    }

    public class FriendUser
    {
        public string Username { get; set; }
        public string Presence { get; set; }
    }
}
