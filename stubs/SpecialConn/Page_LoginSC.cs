// Stand-in for SpecialConn.dll: the special connection's login page, which MainWindow opens when
// connStr.txt says specialConn. It only says what it is.
using System.Windows.Controls;

namespace RS_onPages
{
    public class Page_LoginSC : Page
    {
        public Page_LoginSC()
        {
            Content = new Label { Content = "Stand-in for the special connection's login page (SpecialConn.dll)" };
        }
    }
}
