using System.Windows;

namespace FenroRa
{
    /// <summary>
    /// Application entry and startup window.
    /// </summary>
    public partial class App : Application
    {
    }
}
