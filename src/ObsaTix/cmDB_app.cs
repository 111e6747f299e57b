/*
 * Runs parameterized SQL Server commands. Each call opens its own connection from the given string
 * and binds the first Cant_Param name/value pairs of the two arrays. dba_DataSet_Param also
 * records the row count of the first result table in Cant for callers to check.
 */
using System;

namespace ObsaTix
{
    public class cmDB_app
    {
        /// <summary>
        /// Set only by dba_DataSet_Param after a successful Fill; if that call throws, Cant keeps
        /// its previous value, which is 0 on a new instance.
        /// </summary>
        public Int32 Cant;

        public Object dba_Escalar_Param(string ConnStr, string StrSql, Int32 Cant_Param, String[] Str_Param, Object[] Obj_Param)
        {
            using (var sqlCn = new System.Data.SqlClient.SqlConnection(ConnStr))
            {
                sqlCn.Open();
                var ccmd = new System.Data.SqlClient.SqlCommand(StrSql, sqlCn);
                // The arrays may be longer than Cant_Param; only indexes 0 to Cant_Param-1 are
                // bound, and each name must match a placeholder in StrSql.
                for (int i = 0; i < Cant_Param; i++)
                {
                    ccmd.Parameters.Add(new System.Data.SqlClient.SqlParameter(Str_Param[i], Obj_Param[i]));
                }
                Object rv;
                // ExecuteScalar returns the first column of the first row, or null when there are
                // no rows.
                rv = ccmd.ExecuteScalar();
                sqlCn.Close();
                return rv;
            }
        }

        public void dba_NonQuery_Param(string ConnStr, string StrSql, Int32 Cant_Param, String[] Str_Param, Object[] Obj_Param)
        {
            using (var sqlCn = new System.Data.SqlClient.SqlConnection(ConnStr))
            {
                sqlCn.Open();
                var ccmd = new System.Data.SqlClient.SqlCommand(StrSql, sqlCn);
                for (int i = 0; i < Cant_Param; i++)
                {
                    ccmd.Parameters.Add(new System.Data.SqlClient.SqlParameter(Str_Param[i], Obj_Param[i]));
                }
                ccmd.ExecuteNonQuery();
                sqlCn.Close();
            }
        }

        public System.Data.DataSet dba_DataSet_Param(string ConnStr, string StrSql, Int32 Cant_Param, String[] Str_Param, Object[] Obj_Param)
        {
            using (var sqlCn = new System.Data.SqlClient.SqlConnection(ConnStr))
            {
                sqlCn.Open();
                var ccmd = new System.Data.SqlClient.SqlCommand(StrSql, sqlCn);
                System.Data.DataSet rv;
                for (int i = 0; i < Cant_Param; i++)
                {
                    ccmd.Parameters.Add(new System.Data.SqlClient.SqlParameter(Str_Param[i], Obj_Param[i]));
                }
                System.Data.SqlClient.SqlDataAdapter sqlDa = new System.Data.SqlClient.SqlDataAdapter(ccmd);
                rv = new System.Data.DataSet();
                sqlDa.Fill(rv);
                sqlCn.Close();
                // Counts rows of the first table only; a command that returns several result sets
                // fills more tables, but Cant ignores them.
                Cant = rv.Tables[0].Rows.Count;
                return rv;
            }
        }
    }
}
