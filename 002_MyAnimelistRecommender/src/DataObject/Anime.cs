/*
 * Holds one anime's data for XML serialization and keeps each Recommendation's Anime
 * back-reference pointing at its owner. Assigning a collection to Recommends sets that reference
 * on every item already in it and subscribes to later changes, so added items get it too.
 * WebClient is left out of serialization.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace MyAnimelistRecommender.DataObject
{
    public class Anime
    {
        private ObservableCollection<Recommendation> _Recommends;
        public string Uri { get; set; }
        public string Title { get; set; }
        public int Score { get; set; }
        public bool IsActivated { get; set; }

        /// <summary>
        /// A new anime starts activated.
        /// </summary>
        public Anime()
        {
            IsActivated = true;
        }

        public ObservableCollection<Recommendation> Recommends
        {
            get
            {
                return _Recommends;
            }
            set
            {
                // Assigning the same instance again is ignored, so its handler is not attached
                // twice; assigning null just clears the field.
                if (value != _Recommends)
                {
                    _Recommends = value;
                    if (value != null)
                    {
                        _Recommends.CollectionChanged += _Recommends_CollectionChanged;
                        _Recommends.ToList().ForEach(x => x.Anime = this);
                    }
                }
            }
        }

        void _Recommends_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only NewItems are handled, so Add and Replace set the back-reference; removed items
            // are left as they are.
            if (e.NewItems != null)
            {
                foreach (Recommendation rec in e.NewItems)
                {
                    rec.Anime = this;
                }
            }
        }


        [XmlIgnore]
        public System.Net.WebClient WebClient;
        public bool Dropped { get; set; }
        public bool IsWorking { get; set; }
    }
}
