/*
 * Gives view models property-change notification: SetProperty stores a value and raises
 * PropertyChanged with the caller's property name, but only when the new value differs by Equals.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Client.Core.ViewModels
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(storage, value))
            {
                return false;
            }
            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Public and virtual, so subclasses can add work and other objects can raise the event by
        /// name.
        /// </summary>
        public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
