/*
 * Describes a service menu button by type, icon, content and tooltip; the enum below fixes its two
 * types at the explicit values 0 and 1.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AudioRecorderFree.Interfaces
{
    public interface IServiceMenuButton
    {
        ServiceMenuButtonTypeEnum ButtonType { get; set; }

        ImageSource Icon { get; set;}
        
        object Content { get; set; }

        object ToolTip { get; set; }
    }

    public enum ServiceMenuButtonTypeEnum
    {
        AinetMenu = 0,
        InAppMessage = 1
    }
}
