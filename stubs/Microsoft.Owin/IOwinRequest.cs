// Stand-in for Microsoft.Owin.dll's request view: only the request headers, which the CORS policy of
// 016's Startup reads.
namespace Microsoft.Owin
{
    public interface IOwinRequest
    {
        IHeaderDictionary Headers { get; }
    }

    public interface IHeaderDictionary
    {
        /// <summary>The header's value, or null when the request has none.</summary>
        string Get(string key);
    }
}
