/*
 * Shared INotifyPropertyChanged raising for view models; the name overload wraps the name and
 * calls the args overload.
 */
using System.ComponentModel;

namespace LorraLor.MVVM
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        protected virtual void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            // Copied to a local so an unsubscribe between the null check and the call cannot leave
            // it null.
            var handler = PropertyChanged;

            if (handler != null)
                handler(this, args);
        }
    }
}
