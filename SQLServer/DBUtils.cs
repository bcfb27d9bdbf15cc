/*
 * Writes one error-log line for a failed database call, holding the exception type, a caller
 * message, the exception text, the stack trace and, when given, each parameter's name and value.
 */
using System;
using System.Text;
using System.Data.SqlClient;

namespace SQLServer {

    public class DBUtils {

        static StringBuilder sb = new StringBuilder();

        public static void SqlReport(Exception ex, string UserMessage) {
            Evbedex.Console.Error(@"""Evbedex.SqlReport"" " + ex.GetType().ToString() + " " + UserMessage + " - " + ex.Message + " -[" + ex.StackTrace + "]");
        }
        public static void SqlReport(Exception ex, string UserMessage, SqlParameter[] parms) {
            Evbedex.Console.Error(@"""Evbedex.SqlReport"" " + ex.GetType().ToString() + " " + UserMessage + " - " + ex.Message + " -[" + ex.StackTrace + "]" + GetParameterString(parms));
        }
        /// <summary>
        /// Reuses one static builder, emptied at the start of each call; each parameter adds "name
        /// value ", and a null value shows as "[Null]".
        /// </summary>
        static string GetParameterString(SqlParameter[] parms) {
            int i;
            string v;
            if (sb.Length > 0) sb.Remove(0, sb.Length);
            for (i = 0; i < parms.Length; i++) {
                sb.Append(parms[i].ParameterName + " ");
                if (parms[i].Value == null) {
                    v = "[Null]";
                }
                else {
                    v = parms[i].Value.ToString();
                }
                sb.Append(v + " ");
            }
            return sb.ToString();
        }
    }
}
