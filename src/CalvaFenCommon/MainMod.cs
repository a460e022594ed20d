/*
 * Shared helpers for the service: tolerant readers of database and config values, SQL Server
 * connection strings, WHERE fragments for request states, semicolon list splitting, filtering text
 * to what ISO-8859-15 can hold, an upsert into Tbc_Status and event-log writing. The numeric
 * readers all go through _drdouble, so drint, drintbool and StringToIntArr give 0 rather than
 * throwing on null, DBNull, text that is not a number or a value out of range. The SQL helpers
 * work on a connection and transaction the caller has opened.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.Text;

namespace CalvaFenCommon
{
    public static class MainMod
    {
        // Separador das listas guardadas numa só coluna (RET_Codigos, EO_Profile, OtherEOID_N, Instalacoes...)
        public static readonly char[] sepDinamicos = new char[] { ';' };

        // Chave dos segredos guardados em Tbc_Config (INCMChave, DentsuChave)
        public static readonly string bEnc = "JalridorTabacoComSrv";

        #region Leitura de valores

        /// <summary>
        /// The double is cast, which truncates toward zero, so "3.9" gives 3 and "-3.9" gives -3. A
        /// value outside the int range gives 0 instead of overflowing.
        /// </summary>
        public static int drint(object value)
        {
            double d = _drdouble(value);
            if (d > int.MaxValue || d < int.MinValue) return 0;
            return (int)d;
        }

        /// <summary>
        /// This accepts a real bool, the text true or false in any case with spaces around it, or
        /// anything numeric where nonzero is true. So "1" gives true, while "abc" and null give
        /// false through drint returning 0.
        /// </summary>
        public static bool drintbool(object value)
        {
            if (value is bool) return (bool)value;
            bool b;
            if (value is string && bool.TryParse(((string)value).Trim(), out b)) return b;
            return drint(value) != 0;
        }

        public static double _drdouble(object value)
        {
            if (value == null || value == DBNull.Value) return 0.0;
            try
            {
                if (value is string)
                {
                    double d;
                    if (double.TryParse((string)value, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d;
                    return 0.0;
                }
                return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            catch
            {
                return 0.0;
            }
        }

        /// <summary>
        /// DateTime.MinValue stands for a missing or unreadable date, so callers must test for it
        /// rather than for null. Values that are not a DateTime are turned into text and parsed
        /// with the invariant culture.
        /// </summary>
        public static DateTime drdatetime(object value)
        {
            if (value == null || value == DBNull.Value) return DateTime.MinValue;
            if (value is DateTime) return (DateTime)value;
            DateTime d;
            if (DateTime.TryParse(value.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out d)) return d;
            return DateTime.MinValue;
        }

        #endregion

        #region Ligações

        public static string ConnStrManual(string server, string db, string login, string pwd)
        {
            return ConnStrManual(server, db, login, pwd, 15);
        }

        /// <summary>
        /// Uses SQL Server authentication only, because IntegratedSecurity is forced off. The
        /// timeout is in seconds, and the shorter overload passes 15.
        /// </summary>
        public static string ConnStrManual(string server, string db, string login, string pwd, int timeout)
        {
            SqlConnectionStringBuilder sb = new SqlConnectionStringBuilder();
            sb.DataSource = server;
            sb.InitialCatalog = db;
            sb.UserID = login;
            sb.Password = pwd;
            sb.IntegratedSecurity = false;
            sb.ConnectTimeout = timeout;
            return sb.ConnectionString;
        }

        #endregion

        // Estados dos pedidos: P - pendente, E - aguarda a resposta
        public static string BuildWhereEstadoPedidos(string campo, bool pendentes, bool aguardaResposta)
        {
            // campo is pasted into the SQL text as is. For example, ("Estado", true, true) gives
            // "(Estado='P' or Estado='E')".
            List<string> estados = new List<string>();
            if (pendentes) estados.Add(string.Format("{0}='P'", campo));
            if (aguardaResposta) estados.Add(string.Format("{0}='E'", campo));
            // With neither state asked for, the result is a condition that no row meets rather
            // than an empty string, so it can still be joined with and.
            if (estados.Count == 0) return "(1=0)";
            return string.Format("({0})", string.Join(" or ", estados.ToArray()));
        }

        /// <summary>
        /// Items that are not numbers become 0 instead of being dropped, so "1;x;3" gives {1, 0,
        /// 3}, and "2.7" gives 2.
        /// </summary>
        public static int[] StringToIntArr(string lista)
        {
            string[] itens = StringToStringArr(lista);
            int[] retValue = new int[itens.Length];
            for (int i = 0; i < itens.Length; i++)
            {
                retValue[i] = drint(itens[i]);
            }
            return retValue;
        }

        /// <summary>
        /// Null or empty input gives an empty array. Items are trimmed and blank ones are skipped,
        /// so " a ; ;b;" gives {"a", "b"}.
        /// </summary>
        public static string[] StringToStringArr(string lista)
        {
            if (lista == null) return new string[0];
            List<string> itens = new List<string>();
            foreach (string item in lista.Split(sepDinamicos, StringSplitOptions.RemoveEmptyEntries))
            {
                if (item.Trim().Length > 0) itens.Add(item.Trim());
            }
            return itens.ToArray();
        }

        // Caracteres que o ISO-8859-15 tem em lugar dos do Latin-1 nas mesmas posições
        private const string iso8859_15_Novos = "\u20AC\u0160\u0161\u017D\u017E\u0152\u0153\u0178";
        private const string iso8859_15_Retirados = "\u00A4\u00A6\u00A8\u00B4\u00B8\u00BC\u00BD\u00BE";

        /// <summary>
        /// A char is kept when it is below 256 and not one of the replaced Latin-1 characters, or
        /// when it is one of the added ones; every other char becomes '?'. So "€½" keeps the euro
        /// sign and turns ½ into '?'. Null gives an empty string.
        /// </summary>
        public static string CheckIso8859_15Strings(string texto)
        {
            if (texto == null) return "";
            StringBuilder sb = new StringBuilder(texto.Length);
            foreach (char c in texto)
            {
                bool valido = (c < 256 && iso8859_15_Retirados.IndexOf(c) < 0) || iso8859_15_Novos.IndexOf(c) >= 0;
                sb.Append(valido ? c : '?');
            }
            return sb.ToString();
        }

        /// <summary>
        /// Does an update first and an insert only when no row matched, which keeps one row per
        /// Codigo. Both statements reuse the same parameters and run inside the caller's connection
        /// and transaction, so conn must already be open.
        /// </summary>
        public static void Update_Tbc_Status(SqlConnection conn, SqlTransaction trans, string codigo, string descricao, int sucesso)
        {
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = conn;
            cmd.Transaction = trans;
            cmd.CommandText = "Update Tbc_Status Set Descricao=@Descricao, Sucesso=@Sucesso Where Codigo=@Codigo";
            cmd.Parameters.Add("@Codigo", SqlDbType.VarChar, 5).Value = codigo;
            cmd.Parameters.Add("@Descricao", SqlDbType.VarChar, 200).Value = descricao;
            cmd.Parameters.Add("@Sucesso", SqlDbType.Int).Value = sucesso;

            // ExecuteNonQuery returns the number of rows matched, and 0 means this code has no
            // status row yet.
            if (cmd.ExecuteNonQuery() == 0)
            {
                cmd.CommandText = "Insert Into Tbc_Status (Codigo, Descricao, Sucesso) Values (@Codigo, @Descricao, @Sucesso)";
                cmd.ExecuteNonQuery();
            }
            cmd.Dispose();
        }

        /// <summary>
        /// Creates the source under the Application log on first use, then writes the method, the
        /// context and the exception's full text. Every exception, such as lacking the rights to
        /// create a source, is swallowed, so logging never throws into the caller.
        /// </summary>
        public static void WriteEventLog(Exception ex, string source, string method, string context, EventLogEntryType type)
        {
            try
            {
                if (!EventLog.SourceExists(source))
                {
                    EventLog.CreateEventSource(source, "Application");
                }
                EventLog.WriteEntry(source, string.Format("{0} [{1}]\r\n{2}", method, context, ex), type);
            }
            catch
            {
            }
        }
    }
}
