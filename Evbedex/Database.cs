/*
 * Opens and closes a SQL Server connection whose connection string is read from app settings under
 * one fixed key, and reports whether that key is set. Connection and Close rely on Open having run
 * first, since only Open assigns cn.
 */
using System.Windows.Forms;
using System.Net.Sockets;
using System.Data.SqlClient;


namespace Evbedex {
    public partial class Database {

        private SqlConnection cn;
        
        public SqlConnection Connection {get {return cn;}}

        private static string cnName = "DefaultSqlConnection";

        public bool Open() {
            cn = new SqlConnection(System.Configuration.ConfigurationSettings.AppSettings[cnName]);
            try {
                cn.Open();
                return true;
            }
            catch {
                // Any failure to open yields false, and cn keeps the unopened connection.
                return false;
            }
        }

        public void Close() {
            cn.Close();
        }

        public static bool Available {
            get {
                try {
                    // This only checks that the setting exists; it never contacts the server.
                    return (System.Configuration.ConfigurationSettings.AppSettings[cnName] != null);
                }
                catch (System.Configuration.ConfigurationException) {
                    return false;
                }
            }
        }
    }
}
