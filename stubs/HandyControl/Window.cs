// Stand-in for the HandyControl library, which no package registry here serves: only the
// Window class that MainWindow derives from, and the XAML namespace that maps to it.
using System.Windows.Markup;

[assembly: XmlnsDefinition("https://handyorg.github.io/handycontrol", "HandyControl.Controls")]

namespace HandyControl.Controls
{
    public class Window : System.Windows.Window
    {
    }
}
