/*
 * Scrapes a user's anime list page and each listed title's recommendations page, then ranks the
 * recommended titles for the window to bind to. LoadData either restores the list saved in
 * settings or starts a background thread that parses the list page, queues each title onto the UI
 * thread and starts up to workers WebClient chains. Each chain claims the next free title under a
 * lock and continues when its download completes. ParseResult hands the results to the UI thread,
 * where CalcBestAnime recomputes progress and both rankings, and Done saves once every title is
 * finished or dropped.
 */
using HtmlAgilityPack;
using LorraLor.MVVM;
using MyAnimelistRecommender.DataObject;
using MyAnimelistRecommender.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Threading;

namespace MyAnimelistRecommender
{
    public class Datamodel : ViewModelBase
    {
        /// <summary>
        /// Items are added only through disp on the UI thread, because the list is bound; the
        /// download chains read it under a lock.
        /// </summary>
        private ObservableCollection<DataObject.Anime> _AnimeList = new ObservableCollection<DataObject.Anime>();

        public ObservableCollection<DataObject.Anime> AnimeList
        {
            get { return _AnimeList; }
            set { if (value != _AnimeList) { _AnimeList = value; OnPropertyChanged("AnimeList"); } }
        }


        private string _UserName = "sampleuser";

        public string UserName
        {
            get { return _UserName; }
            set { if (value != _UserName) { _UserName = value; OnPropertyChanged("UserName"); } }
        }


        private int _AnimeCount;

        public int AnimeCount
        {
            get { return _AnimeCount; }
            set { if (value != _AnimeCount) { _AnimeCount = value; OnPropertyChanged("AnimeCount"); } }
        }

        private int _AnimeProgress;

        public int AnimeProgress
        {
            get { return _AnimeProgress; }
            set { if (value != _AnimeProgress) { _AnimeProgress = value; OnPropertyChanged("AnimeProgress"); } }
        }


        private DataObject.Anime _SelectedAnime;

        public DataObject.Anime SelectedAnime
        {
            get { return _SelectedAnime; }
            set { if (value != _SelectedAnime) { _SelectedAnime = value; OnPropertyChanged("SelectedAnime"); } }
        }

        private List<DataObject.RecommendationGroup> _Recs;

        public List<DataObject.RecommendationGroup> Recs
        {
            get { return _Recs; }
            set { if (value != _Recs) { _Recs = value; OnPropertyChanged("Recs"); } }
        }

        private List<DataObject.RecommendationGroup> _SRecs;

        public List<DataObject.RecommendationGroup> SRecs
        {
            get { return _SRecs; }
            set { if (value != _SRecs) { _SRecs = value; OnPropertyChanged("SRecs"); } }
        }

        
        private bool _IsBusy;

        /// <summary>
        /// Has no field of its own; IsBusy's setter raises both names, so bindings to either one
        /// refresh together.
        /// </summary>
        public bool IsNotBusy
        {
            get { return !IsBusy; }
            set { IsBusy = !value; }
        }
        public bool IsBusy
        {
            get { return _IsBusy; }
            set { if (value != _IsBusy) { _IsBusy = value; OnPropertyChanged("IsBusy"); OnPropertyChanged("IsNotBusy"); } }
        }

        /// <summary>
        /// Set only while the list page itself is being fetched, and cleared right after that
        /// request, before any title is parsed.
        /// </summary>
        private bool _IsVeryBusy;

        public bool IsNotVeryBusy
        {
            get { return !IsVeryBusy; }
            set { IsVeryBusy = !value; }
        }
        public bool IsVeryBusy
        {
            get { return _IsVeryBusy; }
            set { if (value != _IsVeryBusy) { _IsVeryBusy = value; OnPropertyChanged("IsVeryBusy"); OnPropertyChanged("IsNotVeryBusy"); } }
        }


        /// <summary>
        /// Number of download chains started after the list is parsed, so at most this many
        /// recommendation pages download at once.
        /// </summary>
        private int workers = 30;

        /// <summary>
        /// UI dispatcher captured in LoadData; the list thread and the download callbacks pass
        /// every list and ranking change through it.
        /// </summary>
        private Dispatcher disp;

        private delegate void Del(IEnumerable<Anime> x, Dispatcher disp);

        /// <summary>
        /// Without force, a list saved in settings is reused and only the rankings are recomputed.
        /// It must be called on the UI thread, because that thread's dispatcher is captured for
        /// later marshalling.
        /// </summary>
        public void LoadData(bool force = false)
        {
            if (!force && Properties.Settings.Default.Animes != null)
            {
                AnimeList = Properties.Settings.Default.Animes.SaveList;
                CalcBestAnime();
                return;
            }

            
            IsVeryBusy = true;
            IsBusy = true;

            // Settings go back to their defaults before the new list is built; the list is stored
            // again only by Done.
            Properties.Settings.Default.Reset();
            AnimeList.Clear();

            disp = Dispatcher.CurrentDispatcher;

            new Thread(() =>
            {
                HtmlWeb web = new HtmlWeb();
                HtmlNodeCollection nodeCol = null;
                try
                {
                    // Only a WebException is caught; it leaves nodeCol null.
                    HtmlDocument document = web.Load("http://myanimelist.net/animelist/" + UserName + "&status=7&order=0");

                    nodeCol = document.DocumentNode.SelectNodes("//body/div/table");
                }
                catch (WebException)
                {
                }

                bool dropped = false;
                IsVeryBusy = false;
                // An unknown user or an unreachable site gives no tables; nothing is saved and Load
                // is enabled again.
                if (nodeCol == null)
                {
                    IsBusy = false;
                    return;
                }
                // The first three tables are skipped. A row holding category_totals ends a status
                // section: if the next table's text says Dropped, later titles are flagged
                // dropped, and i += 2 plus the loop step skips that table and the one after it. A
                // totals row met once the flag is set ends the scan.
                for (int i = 3; i < nodeCol.Count; i++)
                {
                    HtmlNode val = nodeCol[i].SelectSingleNode("tr");

                    if (val.InnerHtml.Contains("category_totals"))
                    {
                        if (dropped)
                            break;
                        if (i + 1 < nodeCol.Count && nodeCol[i + 1].InnerText.Contains("Dropped"))
                            dropped = true;
                        i += 2;
                        continue;
                    }

                    // Title, link and score each take the first match found; the score is the td
                    // with width 45.
                    HtmlNode name = val.Descendants("a")
                     .Where(link => link.GetAttributeValue("class", "") == "animetitle")
                     .SelectMany(link => link.Descendants("span"))
                     .ToArray()[0];

                    string uri = val.Descendants("a")
                     .Where(link => link.GetAttributeValue("class", "") == "animetitle")
                     .Select(link => link.GetAttributeValue("href", ""))
                     .ToArray()[0];


                    string score = val.Descendants("td")
                        .Where(cell => cell.GetAttributeValue("width", "") == "45")
                        .Select(cell => cell.InnerText)
                        .ToArray()[0];

                    int scoreInt;

                    Anime anime = new Anime();
                    anime.Title = name.InnerText;
                    // The page fetched later is the title's link with /userrecs appended.
                    anime.Uri = uri + "/userrecs";
                    anime.Dropped = dropped;

                    // A score that is not a whole number becomes 0, which zeroes this title's
                    // share of CalcedVotes.
                    if (int.TryParse(score, out scoreInt))
                    {
                        anime.Score = scoreInt;
                    }
                    else
                    {
                        anime.Score = 0;
                    }

                    disp.BeginInvoke(new Action(() => { this._AnimeList.Add(anime); }));

                }


                // Done ends the load here when no title is left to fetch (an empty or all-dropped list).
                disp.Invoke(new Action(() => { CalcBestAnime(); Done(); }));


                // Each call claims one title and only then creates its own WebClient, so with 30
                // workers and 12 titles only 12 clients start.
                for (int y = 0; y < this.workers; y++)
                {
                    DownloadNextRecommendation();
                }

            }).Start();




        }

        /// <summary>
        /// Claims the first title not yet marked IsWorking and downloads it with the given client,
        /// creating and wiring a client only when none is passed in. A dropped title is claimed but
        /// skipped by recursing with the same client. When nothing is left the call returns and
        /// that chain ends.
        /// </summary>
        private void DownloadNextRecommendation(WebClient wc = null)
        {

            Anime next = null;
            // The lock makes finding and marking a title one step, so two chains never claim the
            // same title.
            lock (AnimeList)
            {
                next = AnimeList.Where(x => !x.IsWorking).FirstOrDefault();
                if (next == null)
                    return;

                if (wc == null)
                {
                    wc = new WebClient();
                    wc.Encoding = Encoding.UTF8;
                    wc.DownloadStringCompleted += wc_DownloadStringCompleted;
                }

                next.IsWorking = true;

                if (!next.Dropped)
                {
                    // The client and the title travel as user state, so the completion handler can
                    // continue this chain and attach the results to the right title.
                    wc.DownloadStringAsync(new Uri(next.Uri), new Model.AsyncAnimeResult() { WebClient = wc, Anime = next });
                }
                else
                    DownloadNextRecommendation(wc);
            }
        }

        void wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var a = e.UserState as AsyncAnimeResult;
            // The next download is started before parsing, keeping the client busy; a failed
            // request is not parsed, so its title stays unfinished and nothing is saved.
            DownloadNextRecommendation(a.WebClient);
            if (e.Error == null)
                ParseResult(e.Result, a.Anime);
        }

        /// <summary>
        /// Builds the whole collection first and only then hands it to the title through disp;
        /// assigning Recommends is what makes the title count as done.
        /// </summary>
        void ParseResult(string Html, Anime Anime)
        {
            

            HtmlDocument document = new HtmlDocument();
            document.LoadHtml(Html);
            HtmlNodeCollection bodies = document.DocumentNode.SelectNodes("//body");


            ObservableCollection<Recommendation> lr = new ObservableCollection<Recommendation>();
            foreach (HtmlNode node in bodies)
            {
                // Each div whose id contains raArea is one recommendation; its name, link, count
                // and image are read from fixed positions among its parent's and grandparent's
                // children.
                var val = node.Descendants("div")
                    .Where(div => div.GetAttributeValue("id", "").Contains("raArea"))
                    .ToArray();

                foreach (var item in val)
                {

                    string count = "0",
                        name,
                        uri,
                        img = "";

                    // An XPath built from a node's own XPath is absolute, so it resolves from the
                    // document root to that exact node.
                    name = item.ParentNode.ChildNodes[3].SelectSingleNode(item.ParentNode.ChildNodes[3].XPath + "/a").InnerText;


                    var r = item.ParentNode.ChildNodes[3].SelectSingleNode(item.ParentNode.ChildNodes[3].XPath + "/a");

                    uri = r.GetAttributeValue("href", "");


                    var imgNode = item.SelectSingleNode(item.ParentNode.ParentNode.ChildNodes[1].XPath + "/div[1]/a[1]/img[1]");

                    if (imgNode != null)
                    {

                        img = imgNode.GetAttributeValue("src", "");
                    }
                    // A parent with fewer than 8 children has no count element, so count stays
                    // "0".
                    if (item.ParentNode.ChildNodes.Count >= 8)
                    {
                        count = item.ParentNode.ChildNodes[7].SelectSingleNode(item.ParentNode.ChildNodes[7].XPath + "/a/strong").InnerText;
                    }

                    // The stored count is the shown count plus 1: a shown 3 gives 4, and an absent
                    // count gives 1.
                    lr.Add(new DataObject.Recommendation() { RecomendCount = int.Parse(count) + 1, Name = name, Uri = uri, Anime = Anime, Image = img });
                }
            }


            disp.Invoke(new Action(() => { Anime.Recommends = lr; CalcBestAnime(); Done(); }));
        }

        /// <summary>
        /// Saves only when progress has reached the count, using the counts from the CalcBestAnime
        /// call just before. For example, 10 titles with 2 dropped and 8 parsed give 10 of 10 and
        /// trigger the save; with 7 parsed it is 9 of 10 and nothing happens.
        /// </summary>
        void Done()
        {
            if (AnimeCount <= AnimeProgress)
            {
                DataObject.SaveState save = new DataObject.SaveState();
                save.SaveList = AnimeList;
                Properties.Settings.Default.Animes = save;
                Properties.Settings.Default.Save();
                IsBusy = false;
            }
        }

        private RecommendationGroup _SelectedRecommendation;
        public RecommendationGroup SelectedRecommendation
        {
            get { return _SelectedRecommendation; }
            set
            {
                if (value != _SelectedRecommendation)
                {
                    _SelectedRecommendation = value;
                    // Raised under the property's own name, so both ranking lists bound to it follow.
                    base.OnPropertyChanged("SelectedRecommendation");
                }
            }
        }

        /// <summary>
        /// Rebuilds both rankings from scratch on each call, so it can be rerun at any time, such
        /// as after a source title's IsActivated changes.
        /// </summary>
        public void CalcBestAnime()
        {

            List<Recommendation> lr = new List<Recommendation>();
            AnimeCount = AnimeList.Count;


            List<Anime> done = AnimeList.Where(a => a.Recommends != null && !a.Dropped).ToList();
            // Dropped titles count as progress, although they are never downloaded.
            AnimeProgress = done.Count + AnimeList.Where(x => x.Dropped).Count();

            foreach (var item in done)
            {
                lr.AddRange(item.Recommends);
            }

            // Titles already in the list (matched by exact name) and recommendations from titles
            // with IsActivated off are left out. For example, a title recommended by A (count 4,
            // score 8) and B (count 2, score 10) gets Votes 6, CalcedVotes 3.2 + 2 = 5.2, Sources
            // 2, MaxRecs 4 and MaxRecName A's title.
            var rg =
            lr.Where(i => !AnimeList.Select(x => x.Title).Contains(i.Name) && i.Anime.IsActivated)
            .GroupBy(i => i.Name)
            .Select(g => new RecommendationGroup()
            {
                Votes = g.Sum(x => x.RecomendCount),
                CalcedVotes = g.Sum(x => ((x.RecomendCount * x.Anime.Score) / 10d)),
                Sources = g.Count(),
                Name = g.Key,
                Uri = g.First().Uri,
                MaxRecName = g.OrderBy(x => x.RecomendCount).Last().Anime.Title,
                MaxRecs = g.Max(x => x.RecomendCount),
                Image = g.First().Image
            }).ToList();

            // Both lists hold the same group objects in different orders.
            Recs = rg.OrderByDescending(x => x.Votes).ToList();
            SRecs = rg.OrderByDescending(x => x.CalcedVotes).ToList();

        }
    }
}
