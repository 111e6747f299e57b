/*
 * Checks the installation and then logs a user in. The constructor reads the site name from the
 * file in the DataBase app setting and looks that site up in cynovoMQ_RemoteSites through the root
 * connection string. It then checks the product row for that site and disables the accept button
 * when the row is missing or its status is not "A". The accept handler repeats the site lookup,
 * resolves the site's own connection string, and checks the user in secUsuarios and the password
 * through PasswordUtil.ValidatePass. On success it copies the gathered values into
 * Application.Current.Properties and navigates to Page_Principal; every query goes through
 * cmDB_app with the shared parameter arrays.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ObsaTix
{
    /// <summary>
    ///  Página para hacer el Login o registro. El usuario te clave está definido en la tabla secUsuarios 
    /// de la base de datos indisepki_core
    /// </summary>
    public partial class Page_Login : Page
    {
        /// <summary>
        /// Number of leading entries of Str_Param and Obj_Param that the next cmDB_app call binds;
        /// entries past it are ignored, so stale values left by an earlier query do no harm.
        /// </summary>
        public Int32 Cant_Param;
        public string strDB;
        public System.Data.DataSet dsDB;
        public cmDB_app cmd;
        /// <summary>
        /// Parameter names and values sit at matching indexes; both arrays are reused for every
        /// query on this page and overwritten from index 0 each time.
        /// </summary>
        public string[] Str_Param = new string[60];
        public object[] Obj_Param = new object[60];
        public string acpconnStr_root;
        /// <summary>
        /// Connection string for the lookup tables (remote sites, product, company data); in the
        /// localConn case it is replaced by the first line of the DataBase_local file.
        /// </summary>
        public string connStr_root;
        public string acpCompanyCode;
        public string acpOfficeCode;
        public string acpLoginUserName;
        public string acpDataBase;
        public string acpSiteFTPaddress;
        public string acpSiteFTPpath;
        public string acpSiteFTPuser;
        public string acpSiteFTPpassword;
        public string acpSiteURL;
        public string acpSiteNSC;
        public string acpSiteDFC;
        public string acpConnStr;
        public string acpSignReason;
        public string acpSignLocation;
        public string acpIssuerName;
        public string acpLocalShareFolder;
        public string acpVersion;
        public string acpServer;
        public string acpUserId;
        /// <summary>
        /// rsConnType of the chosen site; "External" makes the accept handler take the user
        /// connection string from an external assembly.
        /// </summary>
        public string pConnType;
        public string dataLocalShareFolder;
        public string dataLocalHelper;
        /// <summary>
        /// Read by the accept handler to decide whether to load the special-connection login page;
        /// nothing in this class sets it, so it holds false unless it is set from outside.
        /// </summary>
        public Boolean SpecialConn;
        public Page pageLogin;

        public Page_Login()
        {
            // Conecta con BD de local o remoto. 
            // SpecialConn, si es true no debe arrancar.
            // (Element0,DataSet1,string1,Cant_Param,Str_Param,Obj_Param)
            InitializeComponent();
            // Both root fields start equal and are kept equal below; acpconnStr_root is the copy
            // published to Application.Current.Properties after login.
            connStr_root = System.Configuration.ConfigurationManager.AppSettings["connStr_root"];
            acpconnStr_root = System.Configuration.ConfigurationManager.AppSettings["connStr_root"];
            String SQLconnStr="";
            String connStrFile = System.Configuration.ConfigurationManager.AppSettings["DataBase"];
            System.IO.FileInfo EnterFile = new System.IO.FileInfo(connStrFile);
            lbLoginError.Content = "";
            
            // Por defecto se conecta con el servidor remoto y en caso de determinar lo contrario
            // actualiza, pero sino está el archivo connStrFile, la aplicación no puede arrancar. 
            if (!EnterFile.Exists)
            {
                // Only the message is set here: no query runs and the accept button is not
                // disabled.
                lbLoginError.Content = "No se puede determinar donde está instalada la aplicación";
            }
            else
            {
                // Se lee la info del connString.txt para determinar el DataBase
                // al que tenemos que acceder. 
                System.IO.StreamReader sr = new System.IO.StreamReader(connStrFile);
                // The first line is the site name; it is matched against rsSiteName and, as
                // acpDataBase, against veCompany in the product lookup.
                SQLconnStr = sr.ReadLine();
                acpDataBase = SQLconnStr;
                sr.Close();

                // localConn keeps the same site name for the lookups but points them at the
                // connection string read from the DataBase_local file.
                if (SQLconnStr == "localConn")
                {
                // Se redefine la variable SQLconnStr con la información de la App.Config 
                // en esa variables estan las rutas a los archivos con la cadena de conexión y con 
                // la conexión a la Base de Datos que debe utilizar la aplicación. 
                
                    System.IO.StreamReader srStrConn = new System.IO.StreamReader(System.Configuration.ConfigurationManager.AppSettings["DataBase_local"]);

                    acpConnStr = srStrConn.ReadLine();
                    srStrConn.Close();
                    connStr_root = acpConnStr;
                    acpconnStr_root=acpConnStr;

                }

                // Se lee la info para conectarse al BD del servidor para saber los parámetros de la Firma Digital. 
                strDB = "SELECT * FROM cynovoMQ_RemoteSites WHERE rsSiteName = @rsSiteName";   // Parámetro Id de Empresa.   
                cmd = new cmDB_app();
                Cant_Param = 1;
                Str_Param[0] = "@rsSiteName";
                Obj_Param[0] = SQLconnStr;
                // If the query throws, dsDB stays unset and cmd.Cant keeps its initial 0, so the
                // check below reports a missing database instead of reading an empty result.
                try
                {
                    dsDB = cmd.dba_DataSet_Param(connStr_root, strDB, Cant_Param, Str_Param, Obj_Param);
                }
                catch (System.Exception) //Maneja la excepción en tiempo de ejecución
                {
                    MessageBox.Show("Hay problemas para conectar con la Base de Datos declarada en connStr.txt o DataBase_local.txt", "Connection to Data Base"); //Muestra el mensaje de error
                }

                // Cant is the row count of the first result table from the last dba_DataSet_Param
                // call on cmd.
                if (cmd.Cant > 0)
                {
                    acpSiteURL = dsDB.Tables[0].Rows[0]["rsSiteURL"].ToString();

                    string newVersionAvalible ="";
                    string thisVersion = System.Configuration.ConfigurationManager.AppSettings["Version"];
                    strDB = "SELECT * FROM cynovoMQ_Product WHERE veProductName = @veProductName AND veCompany = @veCompany";
                   
                    // A separate cmDB_app instance keeps cmd.Cant from the site lookup intact.
                    // This second query has no try block, so a failure here propagates out of the
                    // constructor.
                    cmDB_app cmd2 = new cmDB_app();
                    Cant_Param = 2;
                    Str_Param[0] = "@veProductName";
                    Obj_Param[0] = "CynoVo PKI Services";
                    Str_Param[1] = "@veCompany";
                    // veCompany is matched against the site name read from the connection file,
                    // not against a company id.
                    Obj_Param[1] = acpDataBase;
                    dsDB = cmd2.dba_DataSet_Param(connStr_root, strDB, Cant_Param, Str_Param, Obj_Param);
                
                    if (cmd2.Cant > 0)
                    {
                        // The three signature fields are set only here; when the product row is
                        // missing they stay null and are published as null after login.
                        acpSignReason = dsDB.Tables[0].Rows[0]["veSignReason"].ToString();
                        acpSignLocation = dsDB.Tables[0].Rows[0]["veSignLocation"].ToString();
                        acpIssuerName = dsDB.Tables[0].Rows[0]["veIssuerName"].ToString();
                        newVersionAvalible = dsDB.Tables[0].Rows[0]["veProductVersion"].ToString();
                        newVersionAvalible = thisVersion;
                        if (thisVersion != newVersionAvalible)
                        {
                            if (dsDB.Tables[0].Rows[0]["veEnableOldVersion"].ToString() == "Y")
                                {
                                    lbLoginError.Content = "La versión instalada no es la última publicada, pero está autorizado a operar. Se recomienda desinstalar la versión actual y bajar la nueva desde la siguiente ubicación: http://descargas.example/Downloads/Default_Downloads.htm";
                                    buLoginAccept.IsEnabled = true;
                                    lbVersion.Content = "Versión " + thisVersion;
                                    // veStatus must be exactly "A"; any other value, including a
                                    // NULL that Convert.ToString turns into an empty string,
                                    // disables login.
                                    if (System.Convert.ToString(dsDB.Tables[0].Rows[0]["veStatus"]) != "A")
                                    {
                                         lbLoginError.Content="Su empresa no está habilitada para ejecutar esta Plataforma. Comuníquese con soporte técnico de Soluciones Ejemplo";
                                         buLoginAccept.IsEnabled = false;
                                    }
                                }
                                else
                                    {
                                        lbLoginError.Content = "La versión instalada no es la última publicada. Desinstale la versión actual y baje la nueva desde la siguiente ubicación: http://descargas.example/Downloads/Default_Downloads.htm";
                                        buLoginAccept.IsEnabled = false;
                                    }
                        }
                        else
                            {
                                // lbVersion shows the configured Version setting, and that label
                                // content is later published as acpVersion.
                                lbVersion.Content = "Versión " + thisVersion;
                                if (System.Convert.ToString(dsDB.Tables[0].Rows[0]["veStatus"]) != "A")
                                    {
                                        lbLoginError.Content="Su empresa no está habilitada para ejecutar esta Plataforma. Comuníquese con soporte técnico de Soluciones Ejemplo";
                                        buLoginAccept.IsEnabled = false;
                                    }
                            }
                    }
                    else
                    {
                        lbLoginError.Content="La Plataforma no encuentra el registro de Control Producto-Empresa. Comuníquese con soporte técnico de Soluciones Ejemplo";
                        buLoginAccept.IsEnabled = false;
                    }
                }
                else
                {
                    // Reached both when no row matches the site name and when the site lookup
                    // threw.
                    lbLoginError.Content="El puntero connStr.Text apunta a una Base de Datos inexistente. Comuníquese con soporte técnico de Soluciones Ejemplo";
                    buLoginAccept.IsEnabled = false;
                }
            }
            tbUserName.Focusable = true;
            // Puts the caret in the user-name box whichever branch ran above.
            tbUserName.Focus();
        }

        /// <summary>
        /// Al presionar el botón Aceptar, la aplicación verifica usuario y clave del mismo, y si es el 
        /// correcto hace entrar a la aplicación.
        /// </summary>        

        private void buLoginAccept_Click(object sender, RoutedEventArgs e)
        {
            // Carga de las clases externas para las conexiones especiales
            if (SpecialConn)
            {
                // Loads PKI_onPages.Page_LoginSC from SpecialConn.dll in the LocalPathSC folder;
                // if that type is missing, a message is shown and the click ends.
                String filenameLoadSC;
                filenameLoadSC = System.Configuration.ConfigurationManager.AppSettings["LocalPathSC"];
                System.Reflection.Assembly assemblySC = System.Reflection.Assembly.LoadFile(filenameLoadSC + "SpecialConn.dll");
                Type typeSC = assemblySC.GetType("PKI_onPages.Page_LoginSC");
                pageLogin = typeSC == null ? null : (Page)Activator.CreateInstance(typeSC);

                if (pageLogin != null)
                {
                    this.NavigationService.Navigate(pageLogin);
                }
                else
                    {
                            MessageBox.Show("El Sistema no encuentra la biblioteca adicional para la conexión especial", "CynoVo PKI Services", MessageBoxButton.OKCancel);
                            return;
                    }
            }

            // The site name is read again from the connection file on every click, not taken from
            // the constructor, and is stored both as acpDataBase and as acpServer.
            String SQLconnStr = "";
            String connStrFile = System.Configuration.ConfigurationManager.AppSettings["DataBase"];
            System.IO.StreamReader sr = new System.IO.StreamReader(connStrFile);
            SQLconnStr = sr.ReadLine();
            sr.Close();
            acpDataBase = SQLconnStr;
            acpServer = SQLconnStr;
            strDB = "SELECT * FROM cynovoMQ_RemoteSites WHERE rsSiteName = @rsSiteName";   // Parámetro Id de Empresa.  
            cmd = new cmDB_app();
            Cant_Param = 1;
            Str_Param[0] = "@rsSiteName";
            Obj_Param[0] = SQLconnStr;
            try
            {
                // Same site lookup as in the constructor, run against connStr_root, which the
                // constructor may have switched to the local database.
                dsDB = cmd.dba_DataSet_Param(connStr_root, strDB, Cant_Param, Str_Param, Obj_Param);
            }
            catch (System.Exception ex0) //Maneja la excepción en tiempo de ejecución
            {
                MessageBox.Show("ERROR. Problemas para conectarse a la Base de Datos. "+ex0.Message, "CYNOVO PKI. CONECTANDO A BASE DE DATOS"); //Muestra el mensaje de error
                return;
            }
            // No matching site row: the click ends with the error shown and nothing published.
            if (cmd.Cant == 0)
            {
                lbLoginError.Content="El puntero connStr.Text apunta a una Base de Datos inexistente. Comuníquese con soporte técnico de Soluciones Ejemplo";
                return;
            }
            // rsSQLconnStr is the database that holds this site's users; the secUsuarios query
            // below runs against it, not against connStr_root.
            acpConnStr = dsDB.Tables[0].Rows[0]["rsSQLconnStr"].ToString();
            acpSiteURL = dsDB.Tables[0].Rows[0]["rsSiteURL"].ToString();
            acpSiteNSC = dsDB.Tables[0].Rows[0]["rsSiteNSC"].ToString();
            acpSiteDFC = dsDB.Tables[0].Rows[0]["rsSiteDFC"].ToString();
            acpSiteFTPaddress = dsDB.Tables[0].Rows[0]["rsFTPaddress"].ToString();
            acpSiteFTPpath = dsDB.Tables[0].Rows[0]["rsFTPpath"].ToString();
            acpSiteFTPuser = dsDB.Tables[0].Rows[0]["rsFTPuser"].ToString();
            acpSiteFTPpassword = dsDB.Tables[0].Rows[0]["rsFTPpassword"].ToString();
            pConnType= dsDB.Tables[0].Rows[0]["rsConnType"].ToString();
            // "External" replaces that connection string with the connStr property of
            // MQ.ExternalConn, created by reflection from a fixed path. A missing file, type or
            // property throws here, outside any try block, so the exception leaves the handler.
            if (pConnType== "External")
            {
                string fileName = @"c:\MQ_CynoVo\ExternalConn.dll";
                System.Reflection.Assembly DLL = System.Reflection.Assembly.LoadFile(fileName);
                Type tipo = DLL.GetType("MQ.ExternalConn");
                object objPropiedad;
                objPropiedad = Activator.CreateInstance(tipo);

                acpConnStr = (string)tipo.GetProperty("connStr").GetValue(objPropiedad, null);
            } 

                // CONCAT joins Apellido and Nombre with no separator, so UserName reads as the
                // surname followed directly by the first name.
                strDB = "SELECT idUser, Password, { fn CONCAT(Apellido, Nombre) } AS UserName, idEmpresa, idSucursal, Estado FROM secUsuarios WHERE idUser = @idUser"; 
                cmd = new cmDB_app();
                Cant_Param = 1;
                Str_Param[0] = "@idUser";
                // The typed user name is bound as a parameter, not spliced into the SQL text.
                Obj_Param[0] = tbUserName.Text;
        
                try
                {
                    dsDB = cmd.dba_DataSet_Param(acpConnStr, strDB, Cant_Param, Str_Param, Obj_Param);
                    // Only row 0 is read below, whatever the row count.
                    if (dsDB.Tables[0].Rows.Count == 0)
                    {
                        lbLoginError.Content = "El usuario no existe en la base de datos";
                    }
                    else
                    {
                        // A NULL Estado makes Convert.ToBoolean throw; the exception lands in the
                        // outer catch and shows the connection error message.
                        if (!Convert.ToBoolean(dsDB.Tables[0].Rows[0]["Estado"]))
                        {
                            lbLoginError.Content = "La cuenta ha sido bloqueada";
                        }
                        else
                        {
                            // Pregunta si el password es correcto
                            String hashValue = dsDB.Tables[0].Rows[0]["Password"].ToString();
                            // ValidatePass takes the salt from the bytes after the 64-byte SHA-512
                            // hash in the stored base64 value, rehashes the typed password with it
                            // and compares the strings. A malformed stored value throws and
                            // reaches the outer catch.
                            if (!LogicaDeNegocio.PasswordUtil.ValidatePass(tbPassword.Password, hashValue))
                                {
                                   lbLoginError.Content = "La contraseña no es correcta";
                                }
                            else
                                {
                                    // Busca los datos de la empresa
                                    Page_Principal page_Principal;     
                                    // Failures in this block, such as a missing
                                    // cynovoMQ_CompanyData row, only show a message. Login still
                                    // completes with whatever values these fields already hold.
                                    try
                                        {
                                            acpLoginUserName = dsDB.Tables[0].Rows[0]["UserName"].ToString();
                                            acpOfficeCode = dsDB.Tables[0].Rows[0]["idSucursal"].ToString();
                                            acpCompanyCode = dsDB.Tables[0].Rows[0]["idEmpresa"].ToString();

                                            // Trae los datos de la firma digital del servidor y los recursos de la máquina 
                                            // (Nombre del servidor y recurso compartido local)

                                            strDB = "SELECT * FROM cynovoMQ_CompanyData WHERE dataCompany = @dataCompany";   // Parámetro Id de Empresa.  
                                            cmDB_app cmd2 = new cmDB_app();
                                            Cant_Param = 1;
                                            Str_Param[0] = "@dataCompany";
                                            // The company-data row is matched by the site name
                                            // held in acpServer, on the root connection.
                                            Obj_Param[0] = acpServer;
                                            System.Data.DataSet dsDB2 = cmd2.dba_DataSet_Param(connStr_root, strDB, Cant_Param, Str_Param, Obj_Param);
                                            dataLocalShareFolder = dsDB2.Tables[0].Rows[0]["dataLocalShareFolder"].ToString();
                                            dataLocalHelper = dsDB2.Tables[0].Rows[0]["dataLocalHelper"].ToString();
                                        }
                                    catch (Exception ex2){
                                        MessageBox.Show("Problemas para encontrar el recurso compartido "+ex2.ToString());
                                    }
                                    // Variables de ambiente
                                    Application.Current.Properties["acpLoginName"] = tbUserName.Text;
                                    Application.Current.Properties["acpLoginUserName"] = acpLoginUserName;
                                    Application.Current.Properties["acpDataBase"] = acpDataBase;
                                    Application.Current.Properties["acpSiteURL"] = acpSiteURL;
                                    Application.Current.Properties["acpSiteNSC"] = acpSiteNSC; 
                                    Application.Current.Properties["acpSiteDFC"] = acpSiteDFC; 
                                    Application.Current.Properties["acpConnStr"] = acpConnStr;
                                    Application.Current.Properties["acpSignReason"] = acpSignReason;         
                                    Application.Current.Properties["acpSignLocation"] = acpSignLocation;  
                                    Application.Current.Properties["acpIssuerName"] = acpIssuerName; 
                                    // Stores the label's content object, which is "Versión " plus
                                    // the Version setting when the constructor set it.
                                    Application.Current.Properties["acpVersion"] = lbVersion.Content;
                                    Application.Current.Properties["acpServer"] = acpServer;
                                    Application.Current.Properties["acpSiteFTPuser"] = acpSiteFTPuser;
                                    Application.Current.Properties["acpSiteFTPpassword"] = acpSiteFTPpassword;
                                    Application.Current.Properties["acpSiteFTPaddress"] = acpSiteFTPaddress;
                                    Application.Current.Properties["acpSiteFTPpath"] = acpSiteFTPpath;
                                    Application.Current.Properties["acpUserId"] = tbUserName.Text;
                                    Application.Current.Properties["acpCompanyCode"] = acpCompanyCode;
                                    Application.Current.Properties["acpOfficeCode"] = acpOfficeCode;
                                    Application.Current.Properties["acpLocalShareFolder"] = dataLocalShareFolder;
                                    Application.Current.Properties["acpDataLocalHelper"] = dataLocalHelper;
                                    Application.Current.Properties["acpconnStr_root"] = acpconnStr_root;
                                    
                                    // Page_Principal is created only after every property has been
                                    // written, so all of them are available from its constructor
                                    // on.
                                    page_Principal = new Page_Principal();
                                    this.NavigationService.Navigate(page_Principal);
                                }
                        }
                    }
                }
                catch (System.Exception ex1) //Maneja la excepción en tiempo de ejecución
                {
                    // Catches failures anywhere in the user check, including a NULL Estado, a
                    // malformed stored hash and errors in the user query, and reports them all
                    // with the same connection message.
                    MessageBox.Show("ERROR. Problemas para conectarse a la Base de Datos. "+ex1.Message, "CYNOVO PKI. CONECTANDO A BASE DE DATOS"); //Muestra el mensaje de error
                }
        }

        /// <summary>
        /// Both the cancel and exit buttons end the whole application, not just this page.
        /// </summary>
        private void buLoginCancel_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void buExit_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }
    }
}
