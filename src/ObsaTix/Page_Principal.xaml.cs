using System.Windows;
using System.Windows.Controls;

namespace ObsaTix
{
    /// <summary>
    /// Página principal, se abre después de un Login correcto.
    /// </summary>
    public partial class Page_Principal : Page
    {
        public Page_Principal()
        {
            InitializeComponent();
            lbUserName.Content = Application.Current.Properties["acpLoginUserName"];
        }
    }
}
