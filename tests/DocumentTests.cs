using MSSSage50cExample;
using S50cBO18;
using System.Data;
using Xunit;

namespace MSSSage50c.Tests
{
    public class DocumentTests : ERPTest
    {
        [Fact]
        public void StockDocumentIsPostedWithItsLinesBatchAndSeriesNumber()
        {
            Assert.True(cSage50c.pCliente(Cliente(), vendedor, Versao, out msg), msg);
            Lote("1", "L1");
            DataRow documento = Documento("DCCCLI", "1", "DCCPAI", "PT");
            DataRow[] linhasDoc = { Linha("DCLUND", "CX", "DCLQTD", "2"), Linha("DCLLIN", "2", "DCLQT2", "5", "DCLQTD", "5", "DCLVLD", "1") };

            Assert.True(Posta(documento, linhasDoc), msg);

            StockTransaction doc = Assert.Single(erp.StockTransactions);
            // PartyID 1 comes from DCCCLI and BaseCurrency from the CFGS50CCoin parameter; the
            // warehouses below are DCCARO and DCCARD of the default row.
            Assert.Equal(("GT", "A", 1.0, 1.0, "EUR"), (doc.TransDocument, doc.TransSerial, doc.TransDocNumber, doc.PartyID, doc.BaseCurrency));
            Assert.Equal((1, 2), (doc.WarehouseOutgoing.WarehouseID, doc.WarehouseReceipt.WarehouseID));
            // Extra field 4 is "Projeto", which MSFMAP maps from DCC UT1, and "Obra" is that
            // column's default value.
            Assert.Equal((4, "Obra"), (doc.ExtraFieldList[1].ExtraFieldID, doc.ExtraFieldList[1].TextAnswer));
            // Posting records the number used for the document type and series pair.
            Assert.Equal(1.0, erp.DocumentSeriesProvider.SeriesNumbers[("GT", "A")]);
            ItemTransactionDetail caixas = doc.Details[0], unidades = doc.Details[1];
            // DCLUND differs from DCLUN2: the line is in DCLUN2 and its units come from the item's conversion
            Assert.Equal(("UN", 12.0, 2.0, 6.0, 2.0), (caixas.UnitOfSaleID, caixas.Quantity, caixas.Units, caixas.PackQuantity, caixas.StockUnits));
            Assert.Equal(("UN", 5.0, 5.0, 1.0), (unidades.UnitOfSaleID, unidades.Quantity, unidades.Units, unidades.PackQuantity));
            // Group 4 is the (23, "PT", "PT") entry. The customer created first is in zone 1,
            // whose tax region is PT.
            Assert.Equal((2, 1, 2, 4), (caixas.WarehouseID, caixas.WarehouseOutgoing, caixas.WarehouseReceipt, caixas.TaxableGroupID));
            // DCLPRU fills UnitPrice, because CFGIVAInc is not set here; DiscountValue comes from
            // DCLVLD.
            Assert.Equal((2.5, 0.0, 1.0), (unidades.UnitPrice, unidades.TaxIncludedPrice, unidades.DiscountValue));
            Assert.Equal(("L1", 12.0), (caixas.ItemProperties.PropertyValue1, caixas.ItemProperties.PhysicalQty));
            Assert.Equal((2026, 12, 1), (caixas.ItemProperties.ProductionDate.Year, caixas.ItemProperties.ProductionDate.Month, caixas.ItemProperties.ProductionDate.Day));
            // DCTDVL "99999999" leaves ExpirationDate at its default.
            Assert.Equal(default, caixas.ItemProperties.ExpirationDate);
            Assert.Equal("", unidades.ItemProperties.PropertyValue1);

            // Posting the same type, series and number again is refused.
            Assert.False(Posta(documento, linhasDoc));
            Assert.Equal("O documento GT da série A número 1 já foi integrado!", msg);
        }

        [Theory]
        [InlineData("DCCSER", "I", "A série I não está configurada para ser externa")]
        [InlineData("DCCTPD", "FT", "O documento FT não é de stock")]
        [InlineData("DCCTPD", "XX", "O documento XX não existe ou não foi preenchido corretamente")]
        [InlineData("DCCNDC", "0", "O número de documento não é superior a zero")]
        [InlineData("DCCARO", "9", "O Armazém de origem 9 não existe no ERP")]
        public void StockDocumentIsRefused(string coluna, string valor, string erro)
        {
            Assert.False(Posta(Documento(coluna, valor), Linha()));
            Assert.Equal(erro, msg);
            Assert.Empty(erp.StockTransactions);
        }

        [Fact]
        public void StockDocumentWithoutLinesIsRefusedThroughTheERPEvents()
        {
            // The ERP's refusal comes back through its events. The message is wrapped with the
            // document's type, series and number.
            Assert.False(Posta(Documento()));
            Assert.Equal("Erro ao validar o documento GT da série A número 1, erro: O documento não tem linhas.", msg);
        }

        [Fact]
        public void ErrorsOfALineOrOfTheExtraFieldsFailTheDocument()
        {
            // the ERP refuses the first of two lines
            Assert.False(Posta(Documento(), Linha("DCLQT2", "0"), Linha("DCLLIN", "2")));
            Assert.Equal("A linha 1 do artigo A1 não tem quantidade.", msg);

            // The DCC mapping now names something that is neither an extra field nor a transaction
            // property.
            Program.Executa("UPDATE MSFMAP SET FMDefValue = 'Inexistente' WHERE FMTable = 'DCC'");
            // DCLNDC must match DCCNDC, or the line belongs to another document.
            Assert.False(Posta(Documento("DCCNDC", "2"), Linha("DCLNDC", "2")));
            Assert.Equal("O campo extra Inexistente dos documentos não existe no ERP.", msg);
            // A failed extra field must leave nothing posted.
            Assert.DoesNotContain(erp.StockTransactions, t => t.TransDocNumber == 2);
        }

        [Fact]
        public void VoidOfAPostedDocumentAndOfANewOne()
        {
            // The void motive is the 11th ACL field.
            string motivo = Acl("", "", "", "", "", "", "", "", "", "", "Engano");
            Assert.True(Posta(Documento(), Linha()), msg);
            // With DCCANU "S", the document already posted is voided instead of being refused as a
            // duplicate. Its single line is not added again.
            Assert.True(Posta(Documento("DCCANU", "S", "DCCACL", motivo), Linha()), msg);
            Assert.Equal((true, "Engano", 1), (erp.StockTransactions[0].Voided, erp.StockTransactions[0].VoidMotive, erp.StockTransactions[0].Details.Count));
            // A voided document cannot be voided a second time.
            Assert.False(Posta(Documento("DCCANU", "S", "DCCACL", motivo), Linha()));
            Assert.Equal("Não foi possível anular o documento de stock GT da série A número 1", msg);

            // A number not yet posted is posted and then voided.
            Assert.True(Posta(Documento("DCCNDC", "2", "DCCANU", "S", "DCCACL", motivo), Linha("DCLNDC", "2")), msg);
            Assert.Equal((2.0, true, "Engano"), (erp.StockTransactions[1].TransDocNumber, erp.StockTransactions[1].Voided, erp.StockTransactions[1].VoidMotive));
        }

        [Theory]
        [InlineData("TR", 4, 3)]
        [InlineData("TD", 3, 4)]
        public void TransferDirectionsTakeTheWarehousesFromTheSalesman(string tipo, short origem, short destino)
        {
            // The salesman's ACL holds 3 and 4 in fields 3 and 4. TR and TD take them in opposite
            // order and ignore DCCARO and DCCARD. Each line's WarehouseID is the destination.
            Assert.True(Posta(Documento("DCCTPD", tipo), Linha()), msg);
            StockTransaction doc = erp.StockTransactions[0];
            Assert.Equal((origem, destino), (doc.WarehouseOutgoing.WarehouseID, doc.WarehouseReceipt.WarehouseID));
            Assert.Equal((origem, destino, destino), (doc.Details[0].WarehouseOutgoing, doc.Details[0].WarehouseReceipt, doc.Details[0].WarehouseID));
        }

        [Fact]
        public void LineRules()
        {
            // tax-included price, a price/quantity line, the salesman's zone and its tax region
            Program.Executa("INSERT INTO MSPAR VALUES ('CFGIVAInc', '1')");
            // This group is keyed on a 0% rate in region AC.
            erp.TaxesProvider.TaxableGroups.Add((0, "PT", "AC"), 7);
            // "Q" with DCLQTM makes the quantity 3 instead of 12. The second line has no DCLTCL,
            // so it keeps 12, and its DCLTXI of 0 selects group 7.
            Assert.True(Posta(Documento("DCCPAI", "PT"), Linha("DCLTCL", "Q", "DCLQTM", "3"), Linha("DCLLIN", "2", "DCLQTM", "3", "DCLTXI", "0")), msg);
            ItemTransactionDetail[] det = erp.StockTransactions[0].Details.ToArray();
            // With CFGIVAInc at 1, DCLPRU goes to TaxIncludedPrice and UnitPrice stays 0.
            Assert.Equal((2.5, 0.0), (det[0].TaxIncludedPrice, det[0].UnitPrice));
            Assert.Equal((3.0, 12.0), (det[0].Quantity, det[1].Quantity));
            // With no customer, the region is AC, from salesman zone 2: 23% gives 6 and 0% gives
            // 7.
            Assert.Equal((6, 7), (det[0].TaxableGroupID, det[1].TaxableGroupID));
        }

        [Theory]
        [InlineData("1", null)]
        [InlineData("0", "O Artigo B`1 não existe")]
        public void BackquoteInTheItemCodeIsRetriedAsAnApostropheUnderCFGChangeQuote(string trocar, string erro)
        {
            Program.Executa("UPDATE MSPAR SET PARVAL = @v WHERE PARCOD = 'CFGChangeQuote'", "@v", trocar);
            // Only with CFGChangeQuote at 1 is the backquote retried as an apostrophe, which finds
            // item B'1. On success msg stays empty.
            Assert.Equal(erro == null, Posta(Documento(), Linha("DCLART", "B`1")));
            Assert.Equal(erro ?? "", msg);
            if (erro == null)
            {
                Assert.Equal("B'1", erp.StockTransactions[0].Details[0].ItemID);
            }
        }

        [Fact]
        public void TwoBatchesForOneLineAreRefused()
        {
            Lote("1", "L1");
            Lote("1", "L2");
            Assert.False(Posta(Documento(), Linha()));
            Assert.Equal("Erro Processamento lotes [Erro mais que um lote por linha no documento!]", msg);
        }

        [Fact]
        public void DocumentExtraFieldsOnEachKindOfTransaction()
        {
            S50cBL18.BSOItemTransaction venda = new S50cBL18.BSOItemTransaction();
            // The document keys of the extra field come from the DCC row, whatever the kind of
            // transaction.
            ExtraFieldList campos = cSage50c.pProcessaCamposExtraDocs(Documento("DCCNDC", "9"), "DCC", Versao, ref venda, out msg);
            Assert.Equal((4, "Obra", "GT", "A", 9.0), (campos[1].ExtraFieldID, campos[1].TextAnswer, campos[1].TransDocument, campos[1].TransSerial, campos[1].TransDocNumber));

            S50cBL18.AccountTransactionManager recibo = new S50cBL18.AccountTransactionManager();
            DataRow rcc = Program.Linha(Program.Tabela("RCC", "TPD SER NDC UT1"), "RCCTPD", "RC", "RCCSER", "A", "RCCNDC", "3", "RCCUT1", "Obra");
            campos = cSage50c.pProcessaCamposExtraDocs(rcc, "RCC", Versao, ref recibo, out msg);
            Assert.Equal((4, "RC", 3.0), (campos[1].ExtraFieldID, campos[1].TransDocument, campos[1].TransDocNumber));

            // a name that is no extra field falls to the transaction's property of that name
            S50cBL18.BSOStockTransaction stock = new S50cBL18.BSOStockTransactionClass();
            // A mapped name that is a property of the transaction is set on it. Nothing is added
            // to the list, and PartyID "7" becomes 7.0.
            Program.Executa("UPDATE MSFMAP SET FMDefValue = 'BaseCurrency' WHERE FMTable = 'DCC'");
            Assert.Equal(0, cSage50c.pProcessaCamposExtraDocs(Documento("DCCUT1", "USD"), "DCC", Versao, ref stock, out msg).Count);
            Program.Executa("UPDATE MSFMAP SET FMDefValue = 'PartyID' WHERE FMTable = 'DCC'");
            Assert.Equal(0, cSage50c.pProcessaCamposExtraDocs(Documento("DCCUT1", "7"), "DCC", Versao, ref stock, out msg).Count);
            Assert.Equal(("USD", 7.0), (stock.BaseCurrency, stock.PartyID));
            Program.Executa("UPDATE MSFMAP SET FMDefValue = 'Inexistente' WHERE FMTable = 'DCC'");
            // An unknown name gives null and an error message.
            Assert.Null(cSage50c.pProcessaCamposExtraDocs(Documento(), "DCC", Versao, ref stock, out msg));
            Assert.Equal("O campo extra Inexistente dos documentos não existe no ERP.", msg);
        }
    }
}
