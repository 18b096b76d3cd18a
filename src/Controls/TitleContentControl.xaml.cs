/*
 * A user control whose code only loads its XAML and implements INotifyPropertyChanged; its helper
 * raises PropertyChanged with a new event args object on each call when a subscriber exists.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace AudioRecorderFree.Controls
{
    /// <summary>
    /// Interaktionslogik für TitleContentControl.xaml
    /// </summary>
    public partial class TitleContentControl : UserControl, INotifyPropertyChanged
    {
        public TitleContentControl()
        {
            InitializeComponent();
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs(name)); }
        }

        #endregion
    }
}
