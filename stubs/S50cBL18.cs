// Stand-in for the ERP's .NET API, namespace S50cBL18 (business layer): only the members the
// project calls. Objects made here with `new` reach the open company.
using System;
using System.Collections.Generic;
using S50cBO18;
using S50cData18;
using S50cSys18;

namespace S50cBL18
{
    public class GlobalSettings
    {
        public void Dispose() { }
    }

    public class BSOCommonTransaction
    {
        public bool TransactionTaxIncluded;
        public DocumentTypeEnum TransactionType;
        public string CountryID, TaxRegionID;
    }

    public class BSOStockTransaction
    {
        private static List<StockTransaction> Saved => SystemManager.Open.DSOCache.StockTransactions;

        public FrontOfficePermissionEnum PermissionsType { get; set; }
        public StockTransaction Transaction { get; private set; } = new StockTransaction();
        public BSOCommonTransaction BSOCommonTransaction { get; } = new BSOCommonTransaction();
        public bool TransactionTaxIncluded { get; set; }

        // These land on the transaction.
        public DateTime createDate { get => Transaction.CreateDate; set => Transaction.CreateDate = value; }
        public DateTime CreateTime { get => Transaction.CreateTime; set => Transaction.CreateTime = value; }
        public DateTime ActualDeliveryDate { get => Transaction.ActualDeliveryDate; set => Transaction.ActualDeliveryDate = value; }
        public string BaseCurrency { get => Transaction.BaseCurrency; set => Transaction.BaseCurrency = value; }
        public double BaseCurrencyExchange { get => Transaction.BaseCurrencyExchange; set => Transaction.BaseCurrencyExchange = value; }
        public int PartyType { get => Transaction.PartyTypeCode; set => Transaction.PartyTypeCode = value; }
        public double PartyID { get => Transaction.PartyID; set => Transaction.PartyID = value; }

        public void InitNewTransaction(string TransDocument, string TransSerial)
        {
            Transaction.TransDocument = TransDocument;
            Transaction.TransSerial = TransSerial;
        }

        // True, with the saved document loaded, when that type, series and number were saved.
        public bool LoadStockTransaction(DocumentTypeEnum TransDocType, string TransSerial, string TransDocument, double TransDocNumber)
        {
            StockTransaction saved = Saved.Find(t => t.TransDocType == TransDocType && t.TransSerial == TransSerial && t.TransDocument == TransDocument && t.TransDocNumber == TransDocNumber);
            if (saved == null)
            {
                return false;
            }
            Transaction = saved;
            return true;
        }

        // Voids the loaded document; one already voided is refused through the events.
        public bool DeleteStockTransaction()
        {
            if (!Saved.Contains(Transaction))
            {
                return false;
            }
            if (Transaction.Voided)
            {
                DataManagerEventsClass.RaiseWarningMessage("O documento já está anulado.");
                return false;
            }
            Transaction.Voided = true;
            return true;
        }

        // Party type 0 is a customer.
        public bool CheckPartyID(double PartyID) => PartyType == 0 && SystemManager.Open.DSOCache.CustomerProvider.Customers.Exists(c => c.PartyID == PartyID);

        // A line without quantity is refused through the events.
        public void AddDetail(ItemTransactionDetail Detail, ref bool p2)
        {
            if (Detail.Quantity == 0)
            {
                DataManagerEventsClass.RaiseWarningError(String.Format("A linha {0} do artigo {1} não tem quantidade.", Detail.LineItemID, Detail.ItemID));
                return;
            }
            Transaction.Details.Add(Detail);
        }

        // A document with no lines is refused through the events.
        public bool ValidateForSave()
        {
            if (Transaction.Details.Count > 0)
            {
                return true;
            }
            DataManagerEventsClass.RaiseMessage("O documento não tem linhas.");
            return false;
        }

        public bool SaveDocumentEx(bool p1, ref bool Processed)
        {
            if (!ValidateForSave())
            {
                return false;
            }
            if (!Saved.Contains(Transaction))
            {
                Saved.Add(Transaction);
            }
            Processed = true;
            return true;
        }
    }

    public class BSOStockTransactionClass : BSOStockTransaction { }

    public class BSOItemTransaction
    {
        public ItemTransaction Transaction = new ItemTransaction();

        public void SetTillID(string TillID)
        {
            Transaction.Till.TillID = TillID;
        }
    }

    public class AccountTransactionManager
    {
        public AccountTransaction Transaction = new AccountTransaction();

        public void SetTillID(string TillID)
        {
            Transaction.Till.TillID = TillID;
        }
    }

    public class TillManagerClass
    {
        // True, with that session, when the transaction's till has a session still open that was
        // opened on the transaction's day.
        public bool CheckTransactionTillSession(TillTransaction Transaction, int p2, ref TillSession TillSession)
        {
            TillSession found = SystemManager.Open.DSOCache.TillSessionProvider.TillSessions.Find(s => s.TillID == Transaction.Till.TillID && !s.Closed && s.OpeningDate.Date == Transaction.CreateDate.Date);
            if (found == null)
            {
                return false;
            }
            TillSession = found;
            return true;
        }
    }
}
