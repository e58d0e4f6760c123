using System.Windows;
using System.Windows.Controls;

namespace DetailedEstimatingApp
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
    }
}
