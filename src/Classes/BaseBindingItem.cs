/*
 * Base for bindable objects: raises PropertyChanged with one reused event-args object per property
 * name, and flags the object Dirty when a change is announced.
 */
using System.ComponentModel;
using System.Windows;

namespace AudioRecorderFree.Classes
{
    public class BaseBindingItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Evaluated once, when the type is first used, by querying a throwaway DependencyObject.
        /// </summary>
        public static readonly bool IsInDesignMode = DesignerProperties.GetIsInDesignMode(new DependencyObject());
        public event PropertyChangedEventHandler PropertyChanged;
        private readonly System.Collections.Generic.Dictionary<string, PropertyChangedEventArgs> _propertyChangedArgsCache = new System.Collections.Generic.Dictionary<string, PropertyChangedEventArgs>();

        public BaseBindingItem()
        {
            Dirty = true;
        }


        public bool Dirty { get; set; }

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            // With no subscribers this returns early, so Dirty is not set.
            if (handler == null || _propertyChangedArgsCache == null) return;
            if (!_propertyChangedArgsCache.ContainsKey(name))
                _propertyChangedArgsCache[name] = new PropertyChangedEventArgs(name);
            handler(this, _propertyChangedArgsCache[name]);
            // New instances also start Dirty, because the constructor sets it.
            Dirty = true;
        }

    }
}
