/*
 * Contract to query a URL for a dynamic result, or post an object to it.
 */
namespace SuperTicker.ClientAPI
{
    public interface IDataAccess
    {
        dynamic Query(string url);
        bool Post(string url, object contents);
    }
}
