// Stand-in for ExternalConn.dll: hands Page_Login the connection string of an external site, the first
// line of ExternalConn.txt in the folder of this DLL.
using System.IO;
using System.Linq;

namespace MQ
{
    public class ExternalConn
    {
        public string connStr
        {
            get { return File.ReadLines(Path.Combine(Path.GetDirectoryName(typeof(ExternalConn).Assembly.Location), "ExternalConn.txt")).First(); }
        }
    }
}
