/*
 * One title recommended by a listed anime, with its count, link and image; the Anime
 * back-reference is left out of XML serialization.
 */
using System;

namespace MyAnimelistRecommender.DataObject
{
    public class Recommendation
    {
        public int RecomendCount { get; set; }

        public string Name { get; set; }

        public string Uri { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public Anime Anime { get; set; }

        public string Image { get; set; }

    }
}
