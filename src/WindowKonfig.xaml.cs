/*
 * Window that only loads its XAML layout in its constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZallaVo.Installer
{
    public partial class WindowKonfig : Window
    {
        public WindowKonfig()
        {
            InitializeComponent();
        }
    }
}
