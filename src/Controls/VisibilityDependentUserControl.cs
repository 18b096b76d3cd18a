/*
 * Turns a change of the WPF IsVisible property into an OnVisibilityChanged(old, new) call for
 * subclasses, on top of the shortcut handling inherited from ShortcutUserControl.
 */
using System.Windows;
using System.Windows.Controls;

namespace AudioRecorderFree.Controls
{
    public class VisibilityDependentUserControl : ShortcutUserControl
    {
        protected virtual void OnVisibilityChanged(bool oldValue, bool newValue)
        {
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property.Name == "IsVisible")
            {
                OnVisibilityChanged((bool)e.OldValue, (bool)e.NewValue);
            }
        }
    }
}
