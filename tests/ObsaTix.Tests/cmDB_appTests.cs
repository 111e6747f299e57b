using System;
using System.Data.SqlClient;
using System.IO;
using LogicaDeNegocio;
using SqlServerStandIn;
using Xunit;

namespace ObsaTix.Tests
{
    public class cmDB_appTests
    {
        static readonly string Database = Path.Combine(AppContext.BaseDirectory, "Database");
        /// <summary>
        /// Port 0 makes Start pick a free port and return it. Both tests share this one seeded
        /// database, since the static field is set once.
        /// </summary>
        static readonly string ConnStr = "Data Source=127.0.0.1," + TdsServer.Start(0, NewDatabaseFile(),
            Path.Combine(Database, "schema.sql"), Path.Combine(Database, "seed.sql")) + ";User ID=obsatix;Password=obsatix";

        /// <summary>A new database file in the output folder, so that no run leaves one in the temp folder.</summary>
        static string NewDatabaseFile()
        {
            string file = Path.Combine(AppContext.BaseDirectory, "ObsaTix.Tests.db");
            // Deleting first lets every run start from an empty file; File.Delete does nothing
            // when the file is absent.
            File.Delete(file);
            return file;
        }

        [Fact]
        public void InsertsReadsBackAndCountsUsers()
        {
            var db = new cmDB_app();
            string hash = PasswordUtil.GetHash("clave123");
            db.dba_NonQuery_Param(ConnStr, "INSERT INTO secUsuarios (idUser, Password, Apellido, Nombre, idEmpresa, idSucursal, Estado) VALUES (@idUser, @Password, @Apellido, @Nombre, @idEmpresa, @idSucursal, @Estado)",
                7, new[] { "@idUser", "@Password", "@Apellido", "@Nombre", "@idEmpresa", "@idSucursal", "@Estado" },
                new object[] { "jperez", hash, "Perez", "Juan", 2, 3, 1 });

            var ds = db.dba_DataSet_Param(ConnStr, "SELECT idUser, Password, { fn CONCAT(Apellido, Nombre) } AS UserName, idEmpresa, idSucursal, Estado FROM secUsuarios WHERE idUser = @idUser",
                1, new[] { "@idUser" }, new object[] { "jperez" });
            Assert.Equal(1, db.Cant);
            var row = ds.Tables[0].Rows[0];
            Assert.Equal("PerezJuan", row["UserName"]);
            Assert.Equal("3", row["idSucursal"].ToString());
            Assert.True(Convert.ToBoolean(row["Estado"]));
            Assert.True(PasswordUtil.ValidatePass("clave123", row["Password"].ToString()));

            // COUNT(*) arrives as an 8-byte integer, hence 1L rather than 1; only the row inserted
            // above has idEmpresa 2.
            Assert.Equal(1L, db.dba_Escalar_Param(ConnStr, "SELECT COUNT(*) FROM secUsuarios WHERE idEmpresa = @idEmpresa",
                1, new[] { "@idEmpresa" }, new object[] { 2 }));
        }

        [Fact]
        public void MissingTableThrowsSqlException()
        {
            var db = new cmDB_app();
            var e = Assert.Throws<SqlException>(() => db.dba_DataSet_Param(ConnStr, "SELECT * FROM noExiste", 0, new string[0], new object[0]));
            Assert.Contains("no such table: noExiste", e.Message);
        }
    }
}
