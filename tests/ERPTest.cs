using MSSSage50cExample;
using S50cBO18;
using S50cSys18;
using System;
using System.Data;
using System.IO;
using Xunit;

// cSage50c keeps the API in static fields: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MSSSage50c.Tests
{
    // Each test gets a sales-system database made from the shipped schema and a started API on a
    // company of its own, filled with the master data below.
    public abstract class ERPTest : IDisposable
    {
        protected const string Versao = "1";
        /// <summary>
        /// This is the field separator used inside ACL columns and MSFMAP lists.
        /// </summary>
        protected static readonly string ACL = MSSDUtils.cStrings.sMSSSEPACL.ToString();
        /// <summary>
        /// A new company name and database file for each test keep tests from seeing each other's
        /// data.
        /// </summary>
        protected readonly string empresa = Guid.NewGuid().ToString();
        protected readonly S50cDL18.DSOFactory erp;
        protected readonly DataRow vendedor;
        protected readonly DataTable linhas = Program.Tabela("DCL", "EXR TPD SER NDC LIN DTE ART UND UN2 QT2 TCL QTM QTD TXI OBS PRU VLD");
        protected readonly DataTable lotes = Program.Tabela("DCT", "EXR TPD SER NDC LIN LOT DTL DVL QTD");
        protected string msg;

        protected ERPTest()
        {
            MSSDatabase.cDatabase.sDatabasePath = Path.Combine(Path.GetTempPath(), empresa + ".db");
            Program.Executa(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "MSSSchema.sql")));
            // LOTE must match PropertyID1 of item A1 for batches to apply. CFGChangeQuote starts
            // on.
            Program.Executa("INSERT INTO MSPAR VALUES ('CFGS50CCoin', 'EUR'), ('CFGS50CProprityLot', 'LOTE'), ('CFGChangeQuote', '1')");
            Program.Executa("INSERT INTO MSDOC VALUES ('GT', 0), ('TR', 2), ('TD', 3), ('FT', 0)");
            // The salesman's ACL holds "3" and "4" in fields 3 and 4, which the TR and TD
            // transfers use as warehouses. Zone 2 has tax region AC.
            Program.Executa("INSERT INTO MSUSR (USRCOD, USRACL, USRS50CCodZona) VALUES ('1', @acl, '2')", "@acl", Acl("", "", "3", "4"));
            // CLI UT2 maps to a list of two fields, Rota then Visitas, each followed by the
            // separator, so one column fills both.
            Program.Executa("INSERT INTO MSFMAP VALUES (@v, 'YourWorkShop', 'CLI', 'UT1', 'S', 'Customer.Segmento'), (@v, 'YourWorkShop', 'CLI', 'UT2', 'S', @lista), " +
                "(@v, 'YourWorkShop', 'CLI', 'NOM', 'N', 'Customer.Nome'), (@v, 'YourWorkShop', 'DCC', 'UT1', 'S', 'Documents.Projeto'), (@v, 'YourWorkShop', 'RCC', 'UT1', 'S', 'Documents.Projeto')",
                "@v", Versao, "@lista", "Customer.Rota" + ACL + "Customer.Visitas" + ACL);
            // Tests may change this row, as the supplier zone test does.
            vendedor = MSSDatabase.cDatabase.BO_RunQryWithResult("SELECT * FROM MSUSR", out msg).Rows[0];

            // The API must be started before the company's settings and providers below are read.
            Assert.True(cSage50c.pInitAPI(empresa, out msg), msg);
            erp = cSage50c.DSOCache;
            SystemSettings sistema = cSage50c.SystemSettings;
            sistema.SystemInfo.UsePropertyItems = true;
            sistema.SystemInfo.DefaultCountryID = "PT";
            sistema.SystemInfo.TaxRegionID = "PT";
            // GT, TR and TD are stock documents; FT is a sale document and is refused for stock.
            foreach (string tipo in new[] { "GT", "TR", "TD" })
            {
                sistema.WorkstationInfo.Document.Add(new Document { DocumentID = tipo, TransDocType = DocumentTypeEnum.srpStockCategory });
            }
            sistema.WorkstationInfo.Document.Add(new Document { DocumentID = "FT", TransDocType = DocumentTypeEnum.srpSaleCategory });
            sistema.DocumentSeries.Add(new DocumentSeries { Series = "A", SeriesType = SeriesTypeEnum.stExternal });
            sistema.DocumentSeries.Add(new DocumentSeries { Series = "I", SeriesType = SeriesTypeEnum.stInternal });
            erp.CountryProvider.Countries.Add(new CountryCodeClass { CountryID = "PT", ISOCountryID = "PT" });
            erp.CurrencyProvider.Currencies.Add(new CurrencyDefinition { CurrencyID = "EUR", BuyExchange = 1 });
            erp.ZoneProvider.Zones.Add(new Zone { ZoneID = 1, TaxRegionID = "PT" });
            erp.ZoneProvider.Zones.Add(new Zone { ZoneID = 2, TaxRegionID = "AC" });
            erp.SalesmanProvider.Salesmen.Add(new Salesman { SalesmanID = 1 });
            // A customer gets tender 3 and carrier 5 from this setup.
            erp.TenderProvider.Tenders.Add(new TenderClass { TenderID = 3, TenderType = TenderTypeEnum.srpCash });
            erp.CarrierProvider.Carriers.Add(5);
            // Warehouses 1 to 4 exist, so warehouse 9 is refused.
            for (short armazem = 1; armazem <= 4; armazem++)
            {
                erp.WarehouseProvider.Warehouses.Add(armazem, "Armazém " + armazem);
            }
            // Taxable groups are keyed by (rate, country, region): 23% in PT/PT is 4, and in PT/AC
            // it is 6.
            erp.TaxesProvider.TaxableGroups.Add((23, "PT", "PT"), 4);
            erp.TaxesProvider.TaxableGroups.Add((23, "PT", "AC"), 6);
            // Field 5 is the Supplier field of the same name as field 1.
            Campo(1, "Segmento", "Customer", true);
            Campo(2, "Rota", "Customer", true);
            Campo(3, "Visitas", "Customer", false);
            Campo(4, "Projeto", "Documents", true);
            Campo(5, "Segmento", "Supplier", true);
            // One CX is 6 UN, and batches go to the property named by CFGS50CCoin's companion
            // parameter, LOTE.
            Item a1 = new Item { ItemID = "A1", UnitConversion = 6, PropertyEnabled = true, PropertyID1 = "LOTE" };
            a1.UnitList.AddRange(new[] { "UN", "CX" });
            erp.ItemProvider.Items.Add(a1);
            // The apostrophe in this item code is the target of the backquote retry.
            erp.ItemProvider.Items.Add(new Item { ItemID = "B'1", UnitConversion = 1 });
        }

        public void Dispose()
        {
            cSage50c.pDisposeAPI();
        }

        protected ConfExtraFields Campo(short id, string nome, string tabela, bool texto)
        {
            // A field is either text or number here. Tests clear TextField to make one that is
            // neither.
            ConfExtraFields conf = new ConfExtraFields { ExtraFieldID = id, ExtraFieldName = nome, TableName = tabela, TextField = texto, NumberField = !texto };
            erp.ConfExtraFieldsProvider.ConfExtraFields.Add(conf);
            return conf;
        }

        protected static string Acl(params string[] campos) => string.Join(ACL, campos);

        // A valid CLI row (customer 1, salesman 1 in CLIACL field 10), with these columns changed.
        protected static DataRow Cliente(params string[] pares) => Program.Com(Program.Linha(Program.Tabela("CLI", Program.CLI + " UT2"),
            "CLICOD", "1", "CLINOM", "Cliente", "CLIIVA", "1", "CLIACL", Acl("", "", "", "S", "", "", "", "", "", "1"), "CLIZON", "1", "CLICVD", "1",
            "CLIPAI", "PT", "CLIDTC", "20261214", "CLIUT1", "Retalho"), pares);

        // A valid DCC row: GT A/1, from warehouse 1 to warehouse 2.
        protected static DataRow Documento(params string[] pares) => Program.Com(Program.Linha(Program.Tabela("DCC", "TPD SER NDC ANU ACL DTA DTE HOR CLI PAI OBS LCE ARO ARD UT1"),
            "DCCTPD", "GT", "DCCSER", "A", "DCCNDC", "1", "DCCANU", "N", "DCCDTA", "20261214", "DCCHOR", "101500", "DCCARO", "1", "DCCARD", "2", "DCCUT1", "Obra"), pares);

        // A DCL line of GT A/1: 12 UN of A1 at 23% tax.
        protected DataRow Linha(params string[] pares) => Program.Com(Program.Linha(linhas, "DCLEXR", "2026", "DCLTPD", "GT", "DCLSER", "A", "DCLNDC", "1", "DCLLIN", "1",
            "DCLART", "A1", "DCLUND", "UN", "DCLUN2", "UN", "DCLQT2", "12", "DCLQTD", "12", "DCLTXI", "23", "DCLPRU", "2.5"), pares);

        /// <summary>
        /// Rows build up in the shared lotes table, and Posta passes all of them.
        /// </summary>
        protected DataRow Lote(string linha, string lote) => Program.Linha(lotes, "DCTEXR", "2026", "DCTTPD", "GT", "DCTSER", "A", "DCTNDC", "1", "DCTLIN", linha,
            "DCTLOT", lote, "DCTDTL", "20261201", "DCTDVL", "99999999", "DCTQTD", "12");

        protected bool Posta(DataRow documento, params DataRow[] linhasDoc) => cSage50c.pDocStock(documento, linhasDoc, lotes, vendedor, Versao, out msg);
    }
}
