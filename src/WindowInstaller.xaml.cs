/*
 * Window whose constructor only loads its XAML layout; it holds no further logic.
 */
using ZallaVo.Installer.V2;
using System.Windows;
using System.Windows.Controls;

namespace ZallaVo.Installer
{
    public partial class WindowInstaller : Window
    {
        public WindowInstaller()
        {
            InitializeComponent();
        }
    }
}
