/*
 * Fifteen named targets, Messenger through Reddit, with values 0 to 14 in declaration order.
 * Inserting a member shifts every later value.
 */
namespace IxneVia.Client.API
{
    public enum eSocialNetwork
    {
        Messenger,
        Steam,
        Facebook,
        GTalk,
        YahooMessenger,
        Enjin,
        Twitter,
        Youtube,
        MMORPG,
        VKontakte,
        Email,
        Neoseeker,
        Discord,
        Gfycat,
        Reddit
    }
}
