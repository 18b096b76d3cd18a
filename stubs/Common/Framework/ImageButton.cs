// Stand-in for the proprietary Common framework's ImageButton: a Button whose picture is its
// content (the program sets none; no art ships).
using System.Windows.Controls;

namespace Common
{
    public class ImageButton : Button
    {
    }
}
