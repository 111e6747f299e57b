/*
 * Picks the start page from the first line of the file named by the DataBase app setting.
 * "specialConn" loads a login page class from an external assembly, "localConn" first requires the
 * DataBase_local file to exist, and any other value goes straight to Page_Login.xaml. Each failure
 * shows a message and calls Application.Current.Shutdown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace ObsaTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : NavigationWindow

    {
        /// <summary>
        /// Path taken from the DataBase app setting; only its first line is ever read.
        /// </summary>
        public String connStrFile;
        private String acpDataBase;
        public String SQLconnStr;
        public Page pageLogin;
        public MainWindow()
        {
            InitializeComponent();

            connStrFile = System.Configuration.ConfigurationManager.AppSettings["DataBase"];
            System.IO.FileInfo EnterFile = new System.IO.FileInfo(connStrFile);
            if (!EnterFile.Exists)
            {
                MessageBox.Show("No se puede determinar donde está instalada la aplicación");
                // Shutdown does not end the constructor. With the file missing, SQLconnStr stays
                // null, matches neither special value, and execution falls through to the final
                // login navigation.
                Application.Current.Shutdown();
            }
            else
            {
                // Se lee la info del connString.txt para determinar el DataBase
                // al que tenemos que acceder. 
                System.IO.StreamReader sr = new System.IO.StreamReader(connStrFile);
                // ReadLine returns null for an empty file; null also matches neither special
                // value, so the last else branch navigates to the login page.
                SQLconnStr = sr.ReadLine();
                acpDataBase = SQLconnStr;
                sr.Close();
            }
            
            if (SQLconnStr == "specialConn")
            {
                // Conexion especial, se carga la dll correspondiente //
                String filenameLoadSC;
                filenameLoadSC = System.Configuration.ConfigurationManager.AppSettings["LocalPathSC"];
                System.Reflection.Assembly assemblySC = System.Reflection.Assembly.LoadFile(filenameLoadSC + "SpecialConn.dll");
                Type typeSC = assemblySC.GetType("RS_onPages.Page_LoginSC");
                // GetType returns null when the assembly lacks that type name, which leads to the
                // shutdown branch below; a missing dll file instead throws from LoadFile.
                pageLogin = typeSC == null ? null : (Page)Activator.CreateInstance(typeSC);

                if (pageLogin != null)
                {
                  this.NavigationService.Navigate(pageLogin);
                }
                else
                {
                    MessageBox.Show("El Sistema no encuentra la conexión especial", "CynoVo PKI Services", MessageBoxButton.OKCancel);
                    Application.Current.Shutdown();
                }
            }

            else 
            {
                if (SQLconnStr == "localConn")
                {
                    System.IO.FileInfo EnterFileLocal = new System.IO.FileInfo(System.Configuration.ConfigurationManager.AppSettings["DataBase_local"]);
                    if (!EnterFileLocal.Exists)
                    {
                        MessageBox.Show("El Sistema no encuentra la conexión a la Base de Datos local", "CynoVo PKI Services", MessageBoxButton.OKCancel);
                        Application.Current.Shutdown();

                    }
                    else
                        this.NavigationService.Navigate(new Uri("Page_Login.xaml", UriKind.Relative));
                }
               else
                   this.NavigationService.Navigate(new Uri("Page_Login.xaml", UriKind.Relative));
            }
        }

        private void closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the close request keeps the window open, so the application ends through
            // the Shutdown calls on the pages.
            e.Cancel = true;
        }
    }
}
