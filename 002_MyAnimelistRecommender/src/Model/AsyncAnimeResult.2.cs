using MyAnimelistRecommender.DataObject;
using System.Net;

namespace MyAnimelistRecommender.Model
{
    /// <summary>
    /// This pairs an anime with the web client used for its download.
    /// </summary>
    public class AsyncAnimeResult
    {
        public Anime Anime;
        public WebClient WebClient;
    }
}
