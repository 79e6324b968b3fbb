using System.CodeDom.Compiler;
using System.Windows.Controls;

namespace ZallaVo.Installer.Pages
{
    /// <summary>
    /// Interaction logic for PageLizenz.xaml
    /// </summary>
    public partial class PageLizenz : Page  
    {
        /// <summary>
        /// This page holds name, e-mail and read-only expiry fields, with no logic beyond loading
        /// the XAML.
        /// </summary>
        public PageLizenz()
        {
            InitializeComponent();
        }
    }
}
