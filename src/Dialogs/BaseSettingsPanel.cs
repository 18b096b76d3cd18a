/*
 * Base class for settings panels. It is a user control that carries a menu name, offers a close
 * hook that derived panels can override, and raises property-change notifications for data
 * binding.
 */
using AudioRecorderFree.Interfaces;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;

namespace AudioRecorderFree.Dialogs
{
    public class BaseSettingsPanel : UserControl, INotifyPropertyChanged, ISettingsMenuItem
    {
        public string MenuName { get; set; }

        public virtual void PanelClose()
        {
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// PropertyChanged is raised only when there is a subscriber. The event args for each
        /// property name are created once, cached, and reused each later time that name is raised.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null && _propertyChangedArgsCache != null)
            {
                if (!_propertyChangedArgsCache.ContainsKey(name))
                {
                    _propertyChangedArgsCache[name] = new PropertyChangedEventArgs(name);
                }
                handler(this, _propertyChangedArgsCache[name]);
            }
        }
        private readonly Dictionary<string, PropertyChangedEventArgs> _propertyChangedArgsCache = new Dictionary<string, PropertyChangedEventArgs>();
        #endregion INotifyPropertyChanged Members
    }
}
