/*
 * Base for bindable view models: subclasses call OnPropertyChanged with a property name to raise
 * PropertyChanged, which is skipped when there are no subscribers.
 */
using System.ComponentModel;

namespace SierraStep.Helpers
{
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
