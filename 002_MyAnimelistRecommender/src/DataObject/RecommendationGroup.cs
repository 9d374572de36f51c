/*
 * One ranking row for a recommended title, holding its summed and score-weighted votes, the number
 * of source titles, and the strongest recommender with its count.
 */
using System;

namespace MyAnimelistRecommender.DataObject
{
    public class RecommendationGroup
    {
        public int Votes { get; set; }

        public int MaxRecs { get; set; }

        public string MaxRecName { get; set; }

        public double CalcedVotes { get; set; }

        public int Sources { get; set; }

        public string Uri { get; set; }

        public string Name { get; set; }

        public string Image { get; set; }
    }
}
