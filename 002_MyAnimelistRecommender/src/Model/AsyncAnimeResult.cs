using MyAnimelistRecommender.DataObject;
using System.Net;

namespace MyAnimelistRecommender.Model
{
    /// <summary>
    /// Pairs a title with the WebClient fetching it, passed as the async user state so the
    /// completion handler can reuse that client.
    /// </summary>
    public class AsyncAnimeResult
    {
        public Anime Anime { get; set; }

        public WebClient WebClient { get; set; }
    }
}
