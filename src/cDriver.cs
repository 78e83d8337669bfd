/*
 * Reads the sync configuration from the MSS database through cDatabase and keeps part of it in
 * static fields shared by all callers. pLoadFieldMaps must run before pGetCamposUtilizadorTable,
 * which otherwise returns null with a message. The loaded mappings are cached under a
 * "version|ERP" key, so a later call with the same key and no force returns at once. pGetMSSField
 * turns a mapping row into the name of a data-row column.
 */
using Microsoft.Data.Sqlite;
using MSSDatabase;
using System;
using System.Data;
using System.Linq;

namespace MSSDriver
{
    public class cDriver
    {
        private static DataTable dtSalesman = null;
        private static DataTable dtFieldMaps = null;
        private static string sFieldMapsLoaded = "";

        /* Definição do documento (com DOCDirection) */
        public static DataRow pGetDocumentByMSSCode(string sDocCode, out string sMsg)
        {
            DataTable dtDoc = cDatabase.BO_RunQryWithResult("SELECT * FROM MSDOC WHERE DOCCOD = @DOCCOD", out sMsg, new SqliteParameter("@DOCCOD", sDocCode));

            if ((dtDoc == null) || (dtDoc.Rows.Count == 0))
            {
                sMsg = String.Format("O documento {0} não está definido! {1}", sDocCode, sMsg);
                return null;
            }
            return dtDoc.Rows[0];
        }

        /* Carrega os vendedores (USR) */
        public static bool pLoadSalesmanSync(out string sMsg)
        {
            dtSalesman = cDatabase.BO_RunQryWithResult("SELECT * FROM MSUSR", out sMsg);
            return dtSalesman != null;
        }

        /* Carrega os mapeamentos de campos da versão e do ERP; bForce volta a carregá-los */
        public static bool pLoadFieldMaps(string sMSSVersion, cDatabase.ERPs erp, bool bForce)
        {
            string sMsg = "";
            // Example: version "1" with YourWorkShop gives the key "1|YourWorkShop".
            string sLoad = sMSSVersion + "|" + erp.ToString();

            if ((dtFieldMaps != null) && (sFieldMapsLoaded == sLoad) && !bForce)
            {
                return true;
            }

            dtFieldMaps = cDatabase.BO_RunQryWithResult("SELECT * FROM MSFMAP WHERE FMVersion = @FMVersion AND FMERP = @FMERP", out sMsg,
                new SqliteParameter("@FMVersion", sMSSVersion), new SqliteParameter("@FMERP", erp.ToString()));
            // The key is stored even when the query fails; dtFieldMaps is then null, so the cache
            // check above still reloads on the next call.
            sFieldMapsLoaded = sLoad;
            return dtFieldMaps != null;
        }

        /* Mapeamentos carregados dos campos de utilizador da tabela */
        public static DataRow[] pGetCamposUtilizadorTable(string sTable, out string sMsg)
        {
            sMsg = "";
            if (dtFieldMaps == null)
            {
                sMsg = "Os mapeamentos de campos não foram carregados!";
                return null;
            }
            // The comparisons are exact and case-sensitive: only rows whose FMUserField is exactly
            // "S" are kept, and no match gives an empty array rather than null.
            return dtFieldMaps.Rows.Cast<DataRow>().Where(r => r["FMTable"].ToString() == sTable && r["FMUserField"].ToString() == "S").ToArray();
        }

        /* Coluna da linha de dados que o mapeamento lê: a tabela seguida de FMField */
        public static string pGetMSSField(DataRow drMap, string sTable)
        {
            // Example: table "CLI" with FMField "UT1" gives "CLIUT1".
            return sTable + drMap["FMField"].ToString();
        }
    }
}
