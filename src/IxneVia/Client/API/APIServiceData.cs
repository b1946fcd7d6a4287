/*
 * Plain data classes carry API results and profile, presence, play-time, promotion, tracking,
 * update and server data, with no logic beyond the FullUserName property and field defaults. Most
 * result classes pair an eAPIResult status with a list or array payload. Payloads nest:
 * MyGamesDataResult holds MyGameData, which holds PlayingUser; PlayBookResult holds UserPlayBook,
 * which holds PlayBookGame; CampainData holds XorMessageData, which holds MessageData.
 * PromotionsCampaignsResult, PromotionsMessagesResult and TrackingCounterResult inherit a Token
 * string from TrackingResult. Payload collections start out null unless a default is given.
 */
using System;
using System.Collections.Generic;

namespace IxneVia.Client.API
{
    public class MyGameData
    {
        public int GameId { get; set; }
        public DateTime LastPlayed { get; set; }
        public bool IsCurrentlyPlayedByLoggedInUser { get; set; }
        public long TotalTimeInSeconds { get; set; }
        /// <summary>
        /// Starts out null, so readers must check for null before enumerating when the list was
        /// never assigned.
        /// </summary>
        public List<PlayingUser> PlayingFriends { get; set; }
    }

    public class MyGamesDataResult
    {
        public eAPIResult RequestResult;

        public List<MyGameData> Games { get; set; }
    }


    public class PlayBookResult
    {
        public eAPIResult Result;

        public List<UserPlayBook> Users { get; set; }
    }

    public class UserPlayBook
    {
        public string UserName { get; set; }

        public List<PlayBookGame> PlayedGames { get; set; }
    }

    public class PlayBookGame
    {
        public int GameId;
        public int PlayTimeInSec;
        public DateTime LastPlayTime;
    }


    public class PlayingResult
    {
        public eAPIResult Result;

        public List<PlayingUser> Users;
    }

    public class PlayingUser
    {
        public string UserName { get; set; }
        public string FullUserName
        {
            get
            {
                return UserName + "@xmpp.gamehub.example";
            }
        }
        public int GameId { get; set; }
        public ePlayingStatus Status { get; set; }
        public DateTime When { get; set; }

        public string NickName { get; set; }
    }

    public class ProfileResult
    {
        #region Members

        public string FirstName;
        public string LastName;
        public string NickName;
        public string UserName;
        public int Gender;
        public long BirthDateMiliseconds;
        public string Country;

        public string AvatarSmallLink;
        public string AvatarMediumLink;
        public string AvatarLargeLink;

        #endregion
    }

    public class CampainData
    {
        public string Id { get; set; }
        /// <summary>
        /// Nullable, so a campaign can carry no start or end date instead of DateTime.MinValue.
        /// </summary>
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public ePromotionsCampaignStatus CampaignStatus { get; set; }
        public string Name { get; set; }
        public string Goals { get; set; }
        public string TargetAudiance { get; set; }
        /// <summary>
        /// Each entry groups its own MessageData array under an Id and target audience, giving a
        /// two-level nesting below the campaign.
        /// </summary>
        public XorMessageData[] XorMessages { get; set; }
    }

    public class MessageData
    {
        public string Id { get; set; }
        public string MessageUrl { get; set; }
    }

    public class PromotionsCampaignData
    {
        public string CampaignId;
        public bool PassesFilter;
        public ePromotionsCampaignStatus CampaignStatus;
        public string Version;
        public PromotionsUpdateCondition[] UpdateConditions;
    }

    /// <summary>
    /// Inherits Token from TrackingResult alongside the campaign array.
    /// </summary>
    public class PromotionsCampaignsResult : TrackingResult
    {
        public PromotionsCampaignData[] Campaigns;
    }

    public class PromotionsMessageData
    {
        public string GroupMessageId;
        public string MessageId;
        public bool PassesFilter;
        public bool Viewed;
        public int Priority;
        public bool DisplayedBubblicon;
        /// <summary>
        /// Kept as an untyped Newtonsoft JSON object, so message content of any shape can be held
        /// without a matching class.
        /// </summary>
        public Newtonsoft.Json.Linq.JObject MessageInfo;
        public PromotionsUpdateCondition[] UpdateConditions;
    }

    public class PromotionsMessagesResult : TrackingResult
    {
        public PromotionsMessageData [] Messages;
    }

    public class PromotionsPartnerCampaignResult
    {
        public CampainData[] Campaigns;
    }

    public class PromotionsUpdateCondition
    {
        public bool PlayAnyGame;
        public string MorePlayTimeForGenre;
        public eUpdateConditionType UpdateConditionType;
        public int TrackKind;
        public string Extra;
        public int InTime;
        /// <summary>
        /// PlayGameX and TimePassSecs start at -1 rather than the int default 0, so a condition
        /// whose value was never assigned can be told apart from one set to 0.
        /// </summary>
        public int PlayGameX = -1;
        public int TimePassSecs = -1;
        public bool ConditionMet;
        public DateTime ReceivedTimestamp;
        public int GenreTimestampSec;
    }

    public class XorMessageData
    {
        public string Id { get; set; }
        public string TargetAudiance { get; set; }
        public MessageData[] Messages { get; set; }
    }

    public class ServerInfo
    {
        #region Members

        public int Load { get; set; }
        public string Address { get; set; }

        #endregion

    }

    public class ServerNeedGameIconResult
    {
        public bool ServerNeed;
        public eAPIResult Result;
    }

    public class ServerTimeResult
    {
        public DateTime Date;
        public eAPIResult Result;
    }

    public class SystemParam
    {
        /// <summary>
        /// Empty-string defaults mean a newly constructed parameter never has a null Name or Value
        /// unless one is assigned later.
        /// </summary>
        public string Name = "";
        public string Value = "";
    }

    public class TrackingCounterResult : TrackingResult
    {
        /// <summary>
        /// The internal setter lets only code in the same assembly fill the rows; other callers can
        /// read them only.
        /// </summary>
        public TrackingCounterRow[] Data { get; internal set; }
    }

    public class TrackingCounterRow
    {
        /// <summary>
        /// Every property here has an internal setter; GameId and CounterKindId are nullable, so a
        /// row can lack either id.
        /// </summary>
        public Double Value { get; internal set; }

        public DateTime LastAccess { get; internal set; }

        public DateTime FirstAccess { get; internal set; }

        public int? GameId { get; internal set; }

        public int? CounterKindId { get; internal set; }
    }

    public class TrackingResult
    {
        /// <summary>
        /// Shared by every result class that derives from this one; it defaults to an empty string
        /// rather than null.
        /// </summary>
        public string Token = "";
    }

    public class UpdatesResult
    {
        #region Members

        public eUpdateStatus UpdateStatus;
        public eAPIResult Result;
        public string UpdateURL = "";
        public string CheckSum = "";
        public string UpdateVersion = "";
        /// <summary>
        /// Defaults to an empty array, so enumerating the alternatives needs no null check unless
        /// null is assigned later.
        /// </summary>
        public string[] AlternativeURLs = new string[] { };

        #endregion
    }

    public class UserProfileUpdate
    {
        #region Members

        public string FirstName;
        public string LastName;
        public string NickName;
        /// <summary>
        /// Gender and BirthDateMiliseconds are nullable here, unlike in ProfileResult, so an update
        /// can carry no value for them, distinct from 0.
        /// </summary>
        public int? Gender;
        public long? BirthDateMiliseconds;
        public string Country;

        #endregion
    }

    public class XmppServersResult
    {
        public eAPIResult Result;

        public ServerInfo[] Servers { get; set; }
    }
}
