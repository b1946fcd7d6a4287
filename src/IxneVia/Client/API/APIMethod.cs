/*
 * Four request verbs, Get, Post, Put and Delete, that the i_Method argument of
 * IIxneviaAPIService.ActualSend takes.
 */
namespace IxneVia.Client.API
{
    public enum APIMethod
    {
        Get,
        Post,
        Put,
        Delete
    }
}
