/*
 * Base view model that raises PropertyChanged only when a property value actually changes, and
 * gives every derived view model the same shared AppResources instance. Setters call
 * CheckForPropertyChanged, which compares, stores and then notifies. The four-argument form can
 * post the notification to the UI thread instead.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Composite.Resources;

namespace Composite.ViewModels
{
    public class ViewModelBase
        : INotifyPropertyChanged
    {
        private static readonly AppResources resources = new AppResources();

        public AppResources Resources
        {
            get { return resources; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        
        /// <summary>
        /// Returns true only when the value was replaced. A null current value always counts as a
        /// change, so setting null over null still raises the event; value types are compared with
        /// Equals.
        /// </summary>
        protected virtual bool CheckForPropertyChanged<T>(ref T currentValue, T newValue, string propertyName)
        {
            // value hasn't changed, just return
            if (currentValue != null && currentValue.Equals(newValue))
            {
                return false;
            }
            currentValue = newValue;
            RaisePropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// With dispatchToUIThread false this is the three-argument form; with true the change is
        /// raised on the UI thread through SmartDispatcher.
        /// </summary>
        protected virtual bool CheckForPropertyChanged<T>(ref T currentValue, T newValue, string propertyName, bool dispatchToUIThread)
        {
            if (!dispatchToUIThread)
            {
                return CheckForPropertyChanged(ref currentValue, newValue, propertyName);
            }
            if (currentValue != null && currentValue.Equals(newValue))
            {
                return false;
            }
            currentValue = newValue;
            // The field is updated at once on the calling thread, but SmartDispatcher raises the
            // event later, so other code can read the new value before any handler is notified.
            SmartDispatcher.Dispatch(() => RaisePropertyChanged(propertyName));
            return true;
        }
    }

}
