// Exemplo: faz o papel do driver de sincronização do sistema de vendas. Cria a base de dados, arranca a API
// do ERP (o substituto em stubs/), preenche a empresa e chama cada trabalho do cSage50c.
using Microsoft.Data.Sqlite;
using MSSSage50c;
using S50cBO18;
using S50cSys18;
using System;
using System.Data;
using System.IO;

namespace MSSSage50cExample
{
    public class Program
    {
        /// <summary>
        /// Written into the FMVersion column of the MSFMAP rows and passed to every cSage50c job;
        /// cDriver.pLoadFieldMaps filters MSFMAP on this value, so mappings stored under another
        /// version are not loaded.
        /// </summary>
        const string sVersao = "1";
        public const string CLI = "COD NOM MOR LOC CPT NCT IVA TPC ACL PLA RES PRC TEL TLM FAX ZON CVD EML OBS TDC CT2 DDV DTC PAI UT1";

        public static void Main()
        {
            string sMsg = "";
            // The ACL separator as a string, so it can be concatenated; the CLIACL value built
            // with it below, split by cStrings.sysExtractString, gives field 1 "9", field 4 "S",
            // field 10 "1" and empty fields in between.
            string ACL = MSSDUtils.cStrings.sMSSSEPACL.ToString();

            // 1. base de dados nova, a partir do esquema
            MSSDatabase.cDatabase.sDatabasePath = Path.Combine(Path.GetTempPath(), "MSSExemplo.db");
            // File.Delete does nothing when the file is absent; removing the file makes each run
            // start from an empty database, and the first SqliteConnection that Executa opens
            // creates the file again.
            File.Delete(MSSDatabase.cDatabase.sDatabasePath);
            // The schema script is read from the build output folder and run as a single command,
            // so MSSSchema.sql has to be copied there.
            Executa(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "MSSSchema.sql")));
            Executa("INSERT INTO MSPAR VALUES ('CFGS50CCoin', 'EUR'), ('CFGIVAInc', '0'), ('CFGS50CProprityLot', 'LOTE')");
            Executa("INSERT INTO MSDOC VALUES ('GT', 0)");
            Executa("INSERT INTO MSUSR (USRCOD, USRS50CCodZona) VALUES ('1', '1')");
            // Executa takes name/value pairs, so both @v placeholders get sVersao. 'YourWorkShop'
            // must equal cDatabase.ERPs.YourWorkShop.ToString(), and 'S' is the FMUserField value
            // that pGetCamposUtilizadorTable selects; pGetMSSField then joins the table and
            // FMField into CLIUT1 and DCCUT1, which are filled in the rows below.
            Executa("INSERT INTO MSFMAP VALUES (@v, 'YourWorkShop', 'CLI', 'UT1', 'S', 'Customer.Segmento'), (@v, 'YourWorkShop', 'DCC', 'UT1', 'S', 'Documents.Projeto')", "@v", sVersao);
            // Rows[0] is the only MSUSR row, inserted above, and it is passed to every job as the
            // seller.
            DataRow drVendedor = MSSDatabase.cDatabase.BO_RunQryWithResult("SELECT * FROM MSUSR", out sMsg).Rows[0];

            // 2. API do ERP e dados da empresa
            cSage50c.APIStarted += (o, e) => Console.WriteLine("API iniciada");
            cSage50c.APIStopped += (o, e) => Console.WriteLine("API terminada");
            if (!cSage50c.pInitAPI("EXEMPLO", out sMsg))
            {
                Console.WriteLine("pInitAPI: " + sMsg);
                return;
            }
            S50cDL18.DSOFactory erp = cSage50c.DSOCache;
            cSage50c.SystemSettings.SystemInfo.UsePropertyItems = true;
            cSage50c.SystemSettings.WorkstationInfo.Document.Add(new Document { DocumentID = "GT", TransDocType = DocumentTypeEnum.srpStockCategory });
            cSage50c.SystemSettings.DocumentSeries.Add(new DocumentSeries { Series = "2026", SeriesType = SeriesTypeEnum.stExternal });
            erp.CountryProvider.Countries.Add(new CountryCodeClass { CountryID = "PT", ISOCountryID = "PT" });
            erp.CurrencyProvider.Currencies.Add(new CurrencyDefinition { CurrencyID = "EUR", BuyExchange = 1 });
            erp.ZoneProvider.Zones.Add(new Zone { ZoneID = 1, TaxRegionID = "PT" });
            erp.SalesmanProvider.Salesmen.Add(new Salesman { SalesmanID = 1, Initials = "VND" });
            erp.TenderProvider.Tenders.Add(new TenderClass { TenderID = 1, TenderType = TenderTypeEnum.srpCash });
            erp.CarrierProvider.Carriers.Add(1);
            erp.WarehouseProvider.Warehouses.Add(1, "Loja");
            erp.WarehouseProvider.Warehouses.Add(2, "Armazém");
            erp.TaxesProvider.TaxableGroups.Add((23, "PT", "PT"), 4);
            erp.ConfExtraFieldsProvider.ConfExtraFields.Add(new ConfExtraFields { ExtraFieldID = 1, ExtraFieldName = "Segmento", TableName = "Customer", TextField = true });
            erp.ConfExtraFieldsProvider.ConfExtraFields.Add(new ConfExtraFields { ExtraFieldID = 2, ExtraFieldName = "Projeto", TableName = "Documents", TextField = true });
            Item artigo = new Item { ItemID = "A1", Description = "Artigo 1", UnitConversion = 6, PropertyEnabled = true, PropertyID1 = "LOTE" };
            artigo.UnitList.AddRange(new[] { "UN", "CX" });
            erp.ItemProvider.Items.Add(artigo);
            // The session opens on the same day as the CreateDate given to the sale and the
            // receipt below, but at an earlier hour; TillManagerClass.CheckTransactionTillSession
            // compares only the day part.
            erp.TillSessionProvider.TillSessions.Add(new TillSession { TillID = "CX1", OpeningDate = new DateTime(2026, 12, 14, 8, 0, 0) });

            // 3. os trabalhos
            DataTable dtCLI = Tabela("CLI", CLI);
            // These are column/value pairs for Linha; CLIDTC is in the yyyyMMdd form that
            // cConversions.sysMSSDateToDateTime parses, and the columns not named stay DBNull.
            string[] aCliente = { "CLICOD", "1", "CLINOM", "Cliente Exemplo", "CLIMOR", "Rua 1", "CLILOC", "Lisboa", "CLICPT", "1000-001", "CLINCT", "123456789",
                "CLIIVA", "1", "CLITPC", "V", "CLIACL", "9" + ACL + ACL + ACL + "S" + ACL + ACL + ACL + ACL + ACL + ACL + "1", "CLIZON", "1", "CLICVD", "1",
                "CLIPAI", "PT", "CLIDTC", "20261214", "CLIUT1", "Retalho" };
            Mostra("pCliente (novo)", cSage50c.pCliente(Linha(dtCLI, aCliente), drVendedor, sVersao, out sMsg), sMsg);
            // This second row keeps CLICOD 1, so it targets the same customer with a new name and
            // a new CLIUT1 value.
            Com(Linha(dtCLI, aCliente), "CLINOM", "Cliente Alterado", "CLIUT1", "Grossista");
            Mostra("pCliente (alterado)", cSage50c.pCliente(dtCLI.Rows[1], drVendedor, sVersao, out sMsg), sMsg);
            // Reads the customer back; ExtraFields is indexed from 1, so [1] is its first extra
            // field, where the mapped Segmento value is expected.
            Customer cliente = erp.CustomerProvider.GetCustomer(1, false, true, "", false);
            Console.WriteLine("  ERP: cliente {0} '{1}', Segmento = {2}", cliente.CustomerID, cliente.OrganizationName, cliente.PartyInfo.ExtraFields[1].TextAnswer);
            // The third row differs only in an empty CLIIVA; the printed result shows how pCliente
            // treats a missing tax regime.
            Com(Linha(dtCLI, aCliente), "CLIIVA", "");
            Mostra("pCliente (sem regime de IVA)", cSage50c.pCliente(dtCLI.Rows[2], drVendedor, sVersao, out sMsg), sMsg);

            // A fresh CLI table holds the supplier row, which reuses aCliente with code F.42 and
            // an empty CLIUT1; the ERP supplier is then read back under number 42.
            DataRow drFornecedor = Com(Linha(Tabela("CLI", CLI), aCliente), "CLICOD", "F.42", "CLINOM", "Fornecedor Exemplo", "CLIUT1", "");
            Mostra("pFornecedor (F.42)", cSage50c.pFornecedor(drFornecedor, drVendedor, sVersao, out sMsg), sMsg);
            Supplier fornecedor = erp.SupplierProvider.GetSupplier(42, false);
            Console.WriteLine("  ERP: fornecedor {0} '{1}', entidade {2}", fornecedor.SupplierID, fornecedor.OrganizationName, fornecedor.PartyID);

            // DCCARO and DCCARD name warehouses 1 and 2, the two created above, and DCCTPD GT
            // matches both the MSDOC row and the workstation document.
            DataRow drDCC = Linha(Tabela("DCC", "TPD SER NDC ANU ACL DTA DTE HOR CLI PAI OBS LCE ARO ARD UT1"), "DCCTPD", "GT", "DCCSER", "2026", "DCCNDC", "7", "DCCANU", "N", "DCCDTA", "20261214", "DCCHOR", "101500",
                "DCCCLI", "1", "DCCPAI", "PT", "DCCARO", "1", "DCCARD", "2", "DCCUT1", "Obra 12");
            DataTable dtDCL = Tabela("DCL", "EXR TPD SER NDC LIN DTE ART UND UN2 QT2 TCL QTM QTD TXI OBS PRU VLD");
            string[] aLinha = { "DCLEXR", "2026", "DCLTPD", "GT", "DCLSER", "2026", "DCLNDC", "7", "DCLLIN", "1", "DCLART", "A1", "DCLUND", "CX", "DCLUN2", "UN",
                "DCLQT2", "12", "DCLQTD", "2", "DCLTXI", "23", "DCLPRU", "1.5" };
            Linha(dtDCL, aLinha);
            Com(Linha(dtDCL, aLinha), "DCLLIN", "2", "DCLUND", "UN");
            DataTable dtLotes = Tabela("DCT", "EXR TPD SER NDC LIN LOT DTL DVL QTD");
            Linha(dtLotes, "DCTEXR", "2026", "DCTTPD", "GT", "DCTSER", "2026", "DCTNDC", "7", "DCTLIN", "1", "DCTLOT", "L001", "DCTDVL", "20271231", "DCTQTD", "12");
            DataRow[] aDCL = { dtDCL.Rows[0], dtDCL.Rows[1] };
            Mostra("pDocStock (GT 2026/7)", cSage50c.pDocStock(drDCC, aDCL, dtLotes, drVendedor, sVersao, out sMsg), sMsg);
            // SaveDocumentEx in BSOStockTransaction appends saved documents to this list, so [0]
            // is the first document saved in this run.
            StockTransaction doc = erp.StockTransactions[0];
            foreach (ItemTransactionDetail det in doc.Details)
            {
                Console.WriteLine("  ERP: linha {0} {1} {2} {3}, armazém {4}, lote '{5}'", det.LineItemID, det.ItemID, det.Quantity, det.UnitOfSaleID, det.WarehouseID, det.ItemProperties.PropertyValue1);
            }
            Console.WriteLine("  ERP: Projeto = {0}, último número da série GT/2026 = {1}", doc.ExtraFieldList[1].TextAnswer, erp.DocumentSeriesProvider.SeriesNumbers[("GT", "2026")]);
            // The same header, lines and lots are sent again, to show what pDocStock reports for a
            // document number that is already in the ERP.
            Mostra("pDocStock (GT 2026/7 outra vez)", cSage50c.pDocStock(drDCC, aDCL, dtLotes, drVendedor, sVersao, out sMsg), sMsg);

            S50cBL18.BSOItemTransaction bsoVenda = new S50cBL18.BSOItemTransaction();
            bsoVenda.Transaction.CreateDate = new DateTime(2026, 12, 14, 11, 0, 0);
            // One tender line is needed, because the [0] read below would throw
            // ArgumentOutOfRangeException on an empty list.
            bsoVenda.Transaction.TenderLineItem.Add(new TenderLineItemClass());
            ExtraFieldList camposVenda = cSage50c.pProcessaCamposExtraDocs(drDCC, "DCC", sVersao, ref bsoVenda, out sMsg);
            Console.WriteLine("pProcessaCamposExtraDocs (venda): {0} campo(s), Projeto = {1}", camposVenda.Count, camposVenda[1].TextAnswer);
            cSage50c.EnsureOpenTill(ref bsoVenda, "CX1", out sMsg);
            // Success is judged only by sMsg coming back empty.
            Mostra("EnsureOpenTill (venda)", sMsg == "", sMsg);
            Console.WriteLine("  caixa da linha de pagamento: {0}", bsoVenda.Transaction.TenderLineItem[0].TillId);

            S50cBL18.AccountTransactionManager recibo = new S50cBL18.AccountTransactionManager();
            recibo.Transaction.CreateDate = new DateTime(2026, 12, 14, 12, 0, 0);
            recibo.Transaction.TenderLineItems.Add(new TenderLineItemClass());
            // This receipt row has no UT1 value, and no MSFMAP row was seeded for RCC.
            DataRow drRCC = Linha(Tabela("RCC", "TPD SER NDC UT1"), "RCCTPD", "RC", "RCCSER", "2026", "RCCNDC", "3");
            ExtraFieldList camposRecibo = cSage50c.pProcessaCamposExtraDocs(drRCC, "RCC", sVersao, ref recibo, out sMsg);
            Console.WriteLine("pProcessaCamposExtraDocs (recibo): {0} campo(s)", camposRecibo.Count);
            cSage50c.EnsureOpenTill(ref recibo, "CX1", out sMsg);
            Mostra("EnsureOpenTill (recibo)", sMsg == "", sMsg);
            Console.WriteLine("  caixa da linha de pagamento: {0}", recibo.Transaction.TenderLineItems[0].TillId);

            // 4. fim
            cSage50c.pDisposeAPI();
        }

        /// <summary>
        /// Prints "ok" or the message; a failed job whose sMsg is empty prints nothing after the
        /// colon.
        /// </summary>
        static void Mostra(string sTrabalho, bool bOk, string sMsg)
        {
            Console.WriteLine("{0}: {1}", sTrabalho, bOk ? "ok" : sMsg);
        }

        /* Tabela do sistema de vendas com as colunas de prefixo sNome e estes sufixos */
        public static DataTable Tabela(string sNome, string sSufixos)
        {
            DataTable dt = new DataTable(sNome);
            // Example: Tabela("RCC", "TPD SER NDC UT1") gives the columns RCCTPD, RCCSER, RCCNDC
            // and RCCUT1, all of type string. A double space yields an empty suffix and a column
            // named just sNome, and a repeated suffix throws DuplicateNameException.
            foreach (string sSufixo in sSufixos.Split(' '))
            {
                dt.Columns.Add(sNome + sSufixo, typeof(string));
            }
            return dt;
        }

        /* Acrescenta à tabela uma linha com os pares coluna, valor; as outras colunas ficam vazias */
        public static DataRow Linha(DataTable dt, params string[] aPares)
        {
            // Columns that are not named hold DBNull.Value rather than an empty string, although
            // ToString on them gives "".
            DataRow dr = Com(dt.NewRow(), aPares);
            dt.Rows.Add(dr);
            return dr;
        }

        /* Muda na linha as colunas dos pares coluna, valor */
        public static DataRow Com(DataRow dr, params string[] aPares)
        {
            // Even positions hold column names and odd positions hold values; an odd-length array
            // throws IndexOutOfRangeException on its last name, and an unknown column throws
            // ArgumentException.
            for (int i = 0; i < aPares.Length; i += 2)
            {
                dr[aPares[i]] = aPares[i + 1];
            }
            return dr;
        }

        /// <summary>
        /// Unlike cDatabase.BO_RunQryWithResult, this method does not catch errors, so a failing
        /// statement stops Main; each call opens and closes its own connection.
        /// </summary>
        public static void Executa(string sSql, params string[] aParametros)
        {
            using (SqliteConnection conn = new SqliteConnection("Data Source=" + MSSDatabase.cDatabase.sDatabasePath))
            {
                conn.Open();
                SqliteCommand cmd = conn.CreateCommand();
                cmd.CommandText = sSql;
                for (int i = 0; i < aParametros.Length; i += 2)
                {
                    cmd.Parameters.AddWithValue(aParametros[i], aParametros[i + 1]);
                }
                cmd.ExecuteNonQuery();
            }
        }
    }
}
