/*
 * Checks EnsureOpenTill for sales (BSOItemTransaction) and receipts (AccountTransactionManager).
 * When the till has a session opened on the transaction's date, the tender line gets that till and
 * the transaction's creation time. A single session from another day leaves the line untouched and
 * still returns an empty error.
 */
using S50cBO18;
using System;
using Xunit;

namespace MSSSage50c.Tests
{
    public class TillTests : ERPTest
    {
        /// <summary>
        /// The time of day shows that lines receive the full CreateDate, while the session is
        /// matched on the date alone.
        /// </summary>
        private static readonly DateTime hoje = new DateTime(2026, 12, 14, 10, 0, 0);

        [Fact]
        public void TenderLinesAreStampedWithTheTillAndDateOfTheTransaction()
        {
            erp.TillSessionProvider.TillSessions.Add(new TillSession { TillID = "CX1", OpeningDate = hoje.Date });
            S50cBL18.BSOItemTransaction venda = new S50cBL18.BSOItemTransaction();
            venda.Transaction.CreateDate = hoje;
            venda.Transaction.TenderLineItem.Add(new TenderLineItemClass());
            S50cBL18.AccountTransactionManager recibo = new S50cBL18.AccountTransactionManager();
            recibo.Transaction.CreateDate = hoje;
            recibo.Transaction.TenderLineItems.Add(new TenderLineItemClass());

            // Both transaction kinds are passed by ref, and an empty error string means success.
            cSage50c.EnsureOpenTill(ref venda, "CX1", out string erroVenda);
            cSage50c.EnsureOpenTill(ref recibo, "CX1", out string erroRecibo);

            Assert.Equal(("", "CX1", hoje), (erroVenda, venda.Transaction.TenderLineItem[0].TillId, venda.Transaction.TenderLineItem[0].CreateDate));
            Assert.Equal(("", "CX1", hoje), (erroRecibo, recibo.Transaction.TenderLineItems[0].TillId, recibo.Transaction.TenderLineItems[0].CreateDate));
        }

        [Fact]
        public void SingleOpenSessionFromAnotherDayLeavesTheLinesAsTheyAre()
        {
            // The only session opened the day before, so no line is stamped and TillId stays null.
            erp.TillSessionProvider.TillSessions.Add(new TillSession { TillID = "CX1", OpeningDate = hoje.AddDays(-1) });
            S50cBL18.AccountTransactionManager recibo = new S50cBL18.AccountTransactionManager();
            recibo.Transaction.CreateDate = hoje;
            recibo.Transaction.TenderLineItems.Add(new TenderLineItemClass());

            cSage50c.EnsureOpenTill(ref recibo, "CX1", out msg);

            Assert.Equal(("", null), (msg, recibo.Transaction.TenderLineItems[0].TillId));
        }
    }
}
