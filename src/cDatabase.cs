/*
 * Gives the program its access to the SQLite file named by sDatabasePath. Each query opens its own
 * connection, loads the whole result into a DataTable and closes the connection again, so no
 * connection outlives a call. Failures are caught and returned as a null table, with the exception
 * text in sMsg. pGetParValue builds on this to read one MSPAR value.
 */
using Microsoft.Data.Sqlite;
using System;
using System.Data;

namespace MSSDatabase
{
    public class cDatabase
    {
        public enum ERPs
        {
            YourWorkShop
        }

        /* Localização da base de dados do MSS (ficheiro SQLite, esquema em MSSSchema.sql) */
        public static string sDatabasePath = "MSS.db";

        /* Resultado da query; null com a mensagem em sMsg se falhar */
        public static DataTable BO_RunQryWithResult(string sQuery, out string sMsg, params SqliteParameter[] parametros)
        {
            sMsg = "";
            DataTable dtResult = new DataTable();

            try
            {
                using (SqliteConnection conn = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = sDatabasePath }.ToString()))
                {
                    conn.Open();
                    SqliteCommand cmd = conn.CreateCommand();
                    cmd.CommandText = sQuery;
                    cmd.Parameters.AddRange(parametros);
                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {
                        // Load reads the reader to the end, so the table is complete before the
                        // connection closes.
                        dtResult.Load(reader);
                    }
                }
            }
            catch (Exception erro)
            {
                sMsg = erro.Message;
                return null;
            }

            return dtResult;
        }

        /* Valor do parâmetro; vazio se não estiver definido */
        public static string pGetParValue(string sCodigo)
        {
            string sMsg = "";
            DataTable dtPar = BO_RunQryWithResult("SELECT PARVAL FROM MSPAR WHERE PARCOD = @PARCOD", out sMsg, new SqliteParameter("@PARCOD", sCodigo));

            // A failed query and a missing code both give "", and the query's sMsg is not
            // returned; if several rows share PARCOD, the first one wins.
            if ((dtPar == null) || (dtPar.Rows.Count == 0))
            {
                return "";
            }
            return dtPar.Rows[0]["PARVAL"].ToString();
        }
    }
}
