using System.ComponentModel;

namespace Installer.Helpers
{
    /// <summary>
    /// Base of the bindable classes: raises PropertyChanged for the named property.
    /// </summary>
    public class ObservableItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
