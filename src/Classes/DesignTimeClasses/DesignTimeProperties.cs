/*
 * Provides a Background attached property that takes effect only in a designer. When it is set,
 * the brush is copied onto the element's own Background property; at run time it is ignored, so
 * design previews can show a backdrop the running app never shows.
 */
using System.Windows;
using System.Windows.Media;

namespace AudioRecorderFree.Classes.DesignTimeClasses
{
    public static class DesignTimeProperties
    {
        private static bool? _inDesignMode;

        private static bool InDesignMode
        {
            get
            {
                // Design mode is read once, from the default metadata value of
                // DesignerProperties.IsInDesignModeProperty for FrameworkElement, and then cached
                // in the nullable field.
                if (_inDesignMode == null)
                {
                    // Helper property
                    var property =
                        System.ComponentModel.DependencyPropertyDescriptor.FromProperty(
                            System.ComponentModel.DesignerProperties.IsInDesignModeProperty,
                            typeof(FrameworkElement));
                    _inDesignMode = (bool)property.Metadata.DefaultValue;
                }
                return _inDesignMode.GetValueOrDefault(false);
            }
        }

        public static DependencyProperty BackgroundProperty =  DependencyProperty.RegisterAttached(
            "Background",
            typeof(Brush),
            typeof(DesignTimeProperties),
            new PropertyMetadata(OnDesignTimeBackgroundChanged));

        public static Brush GetBackground(DependencyObject dependencyObject)
        {
            return (Brush)dependencyObject.GetValue(BackgroundProperty);
        }

        public static void SetBackground(DependencyObject dependencyObject, Brush value)
        {
            dependencyObject.SetValue(BackgroundProperty, value);
        }

        private static void OnDesignTimeBackgroundChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            if (!InDesignMode)
                return;

            var type = d.GetType();

           // The property is looked up by name on the runtime type, so any element class that
           // declares a Background property can receive the brush.
           var  propInfo = type.GetProperty("Background");
            propInfo.SetValue(d, e.NewValue, null);
        }
    }
}
