/*
 * Defines partner identifiers as an enum whose integer values are all set explicitly, so each
 * member keeps its number whatever its position in the list.
 */
namespace IxneVia.BL.Interfaces.Enums {
///<summary>
/// Ixnevia Partner IDs
///</summary>
public enum ePartnerID
{
   /// <summary>
   /// Zero is also default(ePartnerID), so an unassigned field of this type reads as this member.
   /// </summary>
   Ixnevia = 0,
   IxneviaOld = 1,
   GCam = 3301,
   Outspark = 3302,
   TGN_TV = 3303,
   CABAL = 3304,
   MMORPG = 3305,
   GPotato = 3306,
   GamesCoIl = 3307,
   RunesOfMagicEU = 3308,
   MmoBomb = 3309,
   WorldOfTanksEU = 3310,
   WorldOfTanksUS = 3311,
   RunesOfMagicUS = 3312,
   MmoCrunch = 3313,
   NTreev = 3314,
   eGAM3Rs = 3315,
   Aeria = 3316,
   WorldOfTanksRU = 3317,
   RunesOfMagicRU = 3318,
   Nuuvem = 3319,
   Enjin = 3320,
   AliveInGames = 3321,
   Infernum = 3322,
   Zenimax = 3323,
   Webzen = 3324,
   PointMmo = 3325,
   MicroVolts = 3326,
   FaceOfMankind = 3327,
   EGCabal = 3328,
   WebzenAC = 3329,
   Audition2 = 3330,
   MGT = 3331,
   AsiaSoftVietnam = 3332,
   AsiaSoftThailand = 3333,
   AsiaSoftSingaporeMalaysia = 3334,
   ClansterNet = 3335,
   Neoseeker = 3336,
   OW_IronSource = 5000,
   /// <summary>
   /// Listed after the 5000 entry but numbered 3337; explicit values make declaration order
   /// irrelevant to the numbers.
   /// </summary>
   TeamSpeak = 3337
}
}
