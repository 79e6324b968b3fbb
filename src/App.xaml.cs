using ZallaVo.Installer.V2;
using System.Windows;

namespace ZallaVo.Installer
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
