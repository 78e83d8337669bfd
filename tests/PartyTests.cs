/*
 * Exercises customer and supplier import through cSage50c against the ERP objects inherited from
 * ERPTest. The tests cover create-then-update keeping a single record, refusals with their exact
 * messages and nothing stored, and the currency parameter read from MSPAR. They also cover fiscal
 * status mapping, supplier codes of the form F.n, zone fallback to the salesman, and extra field
 * mapping.
 */
using S50cBO18;
using S50cSys18;
using System.Data;
using Xunit;

namespace MSSSage50c.Tests
{
    public class PartyTests : ERPTest
    {
        [Fact]
        public void CustomerIsCreatedThenUpdatedWithItsExtraFieldInPlace()
        {
            // Salesman 9 exists so the update's ACL naming it is accepted, yet the later assertion
            // shows the stored SalesmanId of 1 is kept.
            erp.SalesmanProvider.Salesmen.Add(new Salesman { SalesmanID = 9 });
            Assert.True(cSage50c.pCliente(Cliente(), vendedor, Versao, out msg), msg);
            // an existing customer keeps its salesman
            Assert.True(cSage50c.pCliente(Cliente("CLINOM", "Outro Nome", "CLIUT1", "Grossista", "CLIACL", Acl("", "", "", "N", "", "", "", "", "", "9")), vendedor, Versao, out msg), msg);

            // Assert.Single shows that the second call updated the customer instead of adding
            // another.
            Customer cliente = Assert.Single(erp.CustomerProvider.Customers);
            Assert.Equal("Outro Nome", cliente.OrganizationName);
            Assert.Equal(1, cliente.SalesmanId);
            Assert.Equal(TaxablePersonTypeEnum.tptCompany, cliente.TaxablePersonType);
            Assert.Equal(("PT", "EUR", 3, 5), (cliente.CountryID, cliente.CurrencyID, (int)cliente.TenderID, (int)cliente.CarrierID));
            Assert.Equal(1, cliente.PartyInfo.ExtraFields.Count);
            // ExtraFields is indexed from 1, and a customer's extra field carries the customer's
            // own PartyID, here 1.
            Assert.Equal((1, 1.0, "Grossista"), (cliente.PartyInfo.ExtraFields[1].ExtraFieldID, cliente.PartyInfo.ExtraFields[1].PartyID, cliente.PartyInfo.ExtraFields[1].TextAnswer));
        }

        [Theory]
        [InlineData("CLICOD", "X1", "O código do cliente tem de ser numérico!")]
        [InlineData("CLIIVA", "", "O Regime de IVA do cliente não foi preenchido!")]
        [InlineData("CLIACL", "9", "O Vendedor associado ao cliente não existe no ERP!")]
        [InlineData("CLIZON", "", "A zona do cliente não foi preenchida!")]
        [InlineData("CLIPAI", "ES", "O país do cliente não existe no ERP")]
        [InlineData("CLINOM", "", "O nome da entidade não está preenchido.")]
        public void CustomerIsRefused(string coluna, string valor, string erro)
        {
            // Only CLIACL is a separated list, with the salesman code as the tenth argument of
            // Acl; the other columns take the raw value.
            Assert.False(cSage50c.pCliente(Cliente(coluna, coluna == "CLIACL" ? Acl("", "", "", "", "", "", "", "", "", valor) : valor), vendedor, Versao, out msg));
            Assert.Equal(erro, msg);
            // A refused customer must leave the provider empty, so validation runs before anything
            // is written.
            Assert.Empty(erp.CustomerProvider.Customers);
        }

        [Fact]
        public void CurrencyParameterMustNameAnERPCurrency()
        {
            // Setting the CFGS50CCoin row to USD gives the "not filled correctly" message, while
            // deleting the row gives the plain "not filled" one.
            MSSSage50cExample.Program.Executa("UPDATE MSPAR SET PARVAL = 'USD' WHERE PARCOD = 'CFGS50CCoin'");
            Assert.False(cSage50c.pCliente(Cliente(), vendedor, Versao, out msg));
            Assert.Equal("O parâmetro da moeda não foi preenchido corretamente!", msg);

            MSSSage50cExample.Program.Executa("DELETE FROM MSPAR WHERE PARCOD = 'CFGS50CCoin'");
            // pFornecedor reads the same parameter, so the currency rule applies to suppliers too.
            Assert.False(cSage50c.pFornecedor(Cliente(), vendedor, Versao, out msg));
            Assert.Equal("O parâmetro da moeda não foi preenchido!", msg);
        }

        [Theory]
        [InlineData("1", 1)]
        [InlineData("2", 2)]
        [InlineData("3", 5)]
        public void CustomerFiscalStatusComesFromTheFirstCharacterOfCLIIVA(string iva, int estado)
        {
            // Only the first character counts: "10" gives status 1, "20" gives 2 and "30" gives 5.
            Assert.True(cSage50c.pCliente(Cliente("CLIIVA", iva + "0"), vendedor, Versao, out msg), msg);
            Assert.Equal(estado, erp.CustomerProvider.Customers[0].EntityFiscalStatusID);
        }

        [Fact]
        public void SupplierWithFCodeIsCreatedThenUpdated()
        {
            // F.42 gives SupplierID 42 and PartyID 1000000042, which is 42 plus 1,000,000,000.
            Assert.True(cSage50c.pFornecedor(Cliente("CLICOD", "F.42", "CLINOM", "Fornecedor"), vendedor, Versao, out msg), msg);
            Assert.True(cSage50c.pFornecedor(Cliente("CLICOD", "F.42", "CLINOM", "Fornecedor", "CLIUT1", "Grossista", "CLIIVA", "2"), vendedor, Versao, out msg), msg);

            Supplier fornecedor = Assert.Single(erp.SupplierProvider.Suppliers);
            Assert.Equal((42.0, 1000000042.0, 2), (fornecedor.SupplierID, fornecedor.PartyInfo.PartyID, (int)fornecedor.EntityFiscalStatusID));
            Assert.Equal(1, fornecedor.PartyInfo.ExtraFields.Count);
            // Supplier extra fields use ExtraFieldID 5 where the customer's used 1, and carry the
            // offset PartyID.
            Assert.Equal((5, 1000000042.0, "Grossista"), (fornecedor.PartyInfo.ExtraFields[1].ExtraFieldID, fornecedor.PartyInfo.ExtraFields[1].PartyID, fornecedor.PartyInfo.ExtraFields[1].TextAnswer));
        }

        [Fact]
        public void SupplierRules()
        {
            // The refusal message quotes the whole CLIIVA value, 50.
            Assert.False(cSage50c.pFornecedor(Cliente("CLIIVA", "50"), vendedor, Versao, out msg));
            Assert.Equal("O regime de iva 50 não é suportado!", msg);
            Assert.False(cSage50c.pFornecedor(Cliente("CLICOD", "F.X"), vendedor, Versao, out msg));
            Assert.Equal("O código do fornecedor tem de ser numérico!", msg);

            // without CLIZON the zone is the salesman's, and without that one the supplier is refused
            Assert.True(cSage50c.pFornecedor(Cliente("CLIZON", "", "CLIUT1", ""), vendedor, Versao, out msg), msg);
            // With CLIZON empty the zone 2 comes from the salesman's USRS50CCodZona entry;
            // clearing that entry makes the same call fail.
            Assert.Equal(2, erp.SupplierProvider.Suppliers[0].ZoneID);
            vendedor["USRS50CCodZona"] = "";
            Assert.False(cSage50c.pFornecedor(Cliente("CLIZON", "", "CLIUT1", ""), vendedor, Versao, out msg));
            Assert.Equal("A zona do fornecedor não está preenchida!", msg);
        }

        [Fact]
        public void PartyExtraFieldsMapTextNumberAndSeparatedLists()
        {
            // The ACL separator splits CLIUT2 into a text answer for field 2 and the number 3 for
            // field 3, and CLICOD 7 becomes the PartyID.
            ExtraFieldList campos = cSage50c.pProcessaCamposExtraCLIFORN(Cliente("CLICOD", "7", "CLIUT2", "Norte" + ACL + "3"), new PartyClass(), "", Versao, out msg);

            Assert.Equal("", msg);
            Assert.Equal(3, campos.Count);
            Assert.Equal((1, 7.0, "Retalho"), (campos[1].ExtraFieldID, campos[1].PartyID, campos[1].TextAnswer));
            Assert.Equal((2, "Norte"), (campos[2].ExtraFieldID, campos[2].TextAnswer));
            // A numeric answer leaves TextAnswer null.
            Assert.Equal((3, 3, (string)null), (campos[3].ExtraFieldID, campos[3].NumberAnswer, campos[3].TextAnswer));
        }

        [Fact]
        public void PartyExtraFieldsAreRefusedWhenUnknownOrNeitherTextNorNumber()
        {
            // Removing the first configured extra field makes the method return null with a
            // message naming the missing field.
            erp.ConfExtraFieldsProvider.ConfExtraFields.RemoveAt(0);
            Assert.Null(cSage50c.pProcessaCamposExtraCLIFORN(Cliente(), new PartyClass(), "", Versao, out msg));
            Assert.Equal("O campo extra Segmento dos clientes/fornecedores não existe no ERP.", msg);

            // A non-empty third argument, here 42, uses the Supplier configuration, so disabling
            // its TextField makes that call fail.
            erp.ConfExtraFieldsProvider.ConfExtraFields.Find(c => c.TableName == "Supplier").TextField = false;
            Assert.Null(cSage50c.pProcessaCamposExtraCLIFORN(Cliente(), new PartyClass(), "42", Versao, out msg));
            Assert.Equal("O campo Segmento não é número e texto!", msg);
        }
    }
}
