/*
 * Tests for Datamodel that build a four-title list in memory, run CalcBestAnime and check the two
 * rankings it fills: Recs by summed votes and SRecs by score-weighted votes. One test passes the
 * list through the application settings before LoadData, and one checks the change notification of
 * SelectedRecommendation.
 */
using MyAnimelistRecommender.DataObject;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xunit;

namespace MyAnimelistRecommender.Tests
{
    public class DatamodelTests
    {
        /// <summary>
        /// Alpha (score 8) and Beta (5) recommend Xeno; Alpha and the unscored Delta recommend
        /// Ypsilon; Beta recommends Alpha, which is on the list; the dropped Gamma recommends Zeta.
        /// </summary>
        private static ObservableCollection<Anime> SampleList()
        {
            return new ObservableCollection<Anime>
            {
                Title("Alpha", 8, false, Rec("Xeno", 3), Rec("Ypsilon", 1)),
                Title("Beta", 5, false, Rec("Xeno", 1), Rec("Alpha", 5)),
                Title("Gamma", 9, true, Rec("Zeta", 20)),
                Title("Delta", 0, false, Rec("Ypsilon", 10))
            };
        }

        private static Anime Title(string title, int score, bool dropped, params Recommendation[] recs)
        {
            return new Anime { Title = title, Score = score, Dropped = dropped, Recommends = new ObservableCollection<Recommendation>(recs) };
        }

        private static Recommendation Rec(string name, int count)
        {
            return new Recommendation { Name = name, RecomendCount = count, Uri = "http://myanimelist.net/anime/" + name };
        }

        private static void AssertSampleRankings(Datamodel model)
        {
            // Ypsilon's 11 votes put it ahead of Xeno's 4 in Recs, while the weighted totals
            // reverse the order in SRecs; Alpha is absent because it is on the list, Zeta because
            // only the dropped Gamma recommends it.
            Assert.Equal(new[] { "Ypsilon", "Xeno" }, model.Recs.Select(r => r.Name));
            Assert.Equal(new[] { "Xeno", "Ypsilon" }, model.SRecs.Select(r => r.Name));

            var xeno = model.Recs[1];
            Assert.Equal(4, xeno.Votes);
            // The expected values agree with each count times its source's score over ten: Xeno
            // 3×0.8 + 1×0.5 = 2.9, Ypsilon 1×0.8 + 10×0 = 0.8; the third argument compares to six
            // decimal places.
            Assert.Equal(2.9, xeno.CalcedVotes, 6);
            Assert.Equal(2, xeno.Sources);
            // Alpha gave Xeno 3 against Beta's 1, so it is the largest single source.
            Assert.Equal("Alpha", xeno.MaxRecName);
            Assert.Equal(3, xeno.MaxRecs);

            var ypsilon = model.Recs[0];
            Assert.Equal(11, ypsilon.Votes);
            Assert.Equal(0.8, ypsilon.CalcedVotes, 6);
            Assert.Equal("Delta", ypsilon.MaxRecName);
            Assert.Equal(10, ypsilon.MaxRecs);
        }

        [Fact]
        public void CalcBestAnime_RanksByVotesAndByScoreWeightedVotes_LeavingOutListedAndDroppedTitles()
        {
            var model = new Datamodel { AnimeList = SampleList() };

            model.CalcBestAnime();

            AssertSampleRankings(model);
            // Both counts include the dropped Gamma.
            Assert.Equal(4, model.AnimeCount);
            Assert.Equal(4, model.AnimeProgress);
        }

        [Fact]
        public void CalcBestAnime_LeavesOutUntickedTitlesUntilTickedAgain()
        {
            var model = new Datamodel { AnimeList = SampleList() };
            var delta = model.AnimeList[3];

            delta.IsActivated = false;
            model.CalcBestAnime();

            // With Delta unticked, only Alpha's single vote for Ypsilon remains.
            var ypsilon = model.Recs.Single(r => r.Name == "Ypsilon");
            Assert.Equal(1, ypsilon.Votes);
            Assert.Equal(1, ypsilon.Sources);
            Assert.Equal("Alpha", ypsilon.MaxRecName);

            delta.IsActivated = true;
            // Recalculating after ticking Delta again must match a fresh run, so nothing from the
            // previous run may linger.
            model.CalcBestAnime();

            AssertSampleRankings(model);
        }

        [Fact]
        public void LoadData_TakesTheCachedListFromTheSettings()
        {
            var saved = SampleList();
            Properties.Settings.Default.Animes = new SaveState { SaveList = saved };
            // Save then Reload makes the model read the list back from storage, and NotSame checks
            // it holds a different instance from the saved one.
            Properties.Settings.Default.Save();
            Properties.Settings.Default.Reload();

            var model = new Datamodel();
            model.LoadData();

            Assert.NotSame(saved, model.AnimeList);
            Assert.Equal(new[] { "Alpha", "Beta", "Gamma", "Delta" }, model.AnimeList.Select(a => a.Title));
            AssertSampleRankings(model);
            // Reset returns the settings to their defaults so later tests start without the saved
            // list.
            Properties.Settings.Default.Reset();
        }

        [Fact]
        public void SelectedRecommendation_IsAnnouncedUnderItsOwnName()
        {
            var model = new Datamodel();
            var raised = new List<string>();
            model.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            model.SelectedRecommendation = new RecommendationGroup();

            // Exactly one notification is expected.
            Assert.Equal(new[] { "SelectedRecommendation" }, raised);
        }
    }
}
