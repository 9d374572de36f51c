/*
 * Holds the anime list that Datamodel stores in the application settings.
 */
using System.Collections.ObjectModel;

namespace MyAnimelistRecommender.DataObject
{
    public class SaveState
    {
        public ObservableCollection<Anime> SaveList { get; set; }

        public int MyProperty { get; set; }
    }
}
