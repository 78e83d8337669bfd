// Stand-in for the ERP's .NET API, namespace S50cDL18 (data providers): only the members the
// project calls. Each provider looks its answers up in its collection, which the caller fills
// with the company's master data and which holds what the project saves.
using System;
using System.Collections.Generic;
using S50cBO18;
using S50cSys18;

namespace S50cDL18
{
    public class GlobalSettings
    {
        public DSOFactory DSOCache => SystemManager.Open.DSOCache;

        public void Dispose() { }
    }

    public class DSOFactory
    {
        public readonly DSOCustomer CustomerProvider = new DSOCustomer();
        public readonly DSOSupplier SupplierProvider = new DSOSupplier();
        public readonly DSOSalesman SalesmanProvider = new DSOSalesman();
        public readonly DSOCountry CountryProvider = new DSOCountry();
        public readonly DSOCurrency CurrencyProvider = new DSOCurrency();
        public readonly DSOTender TenderProvider = new DSOTender();
        public readonly DSOCarrier CarrierProvider = new DSOCarrier();
        public readonly DSOConfExtraFields ConfExtraFieldsProvider = new DSOConfExtraFields();
        public readonly DSOZone ZoneProvider = new DSOZone();
        public readonly DSOWarehouse WarehouseProvider = new DSOWarehouse();
        public readonly DSOItem ItemProvider = new DSOItem();
        public readonly DSOTaxes TaxesProvider = new DSOTaxes();
        public readonly DSODocumentSeries DocumentSeriesProvider = new DSODocumentSeries();
        public readonly DSOBank BankProvider = new DSOBank();
        public readonly DSOTillSession TillSessionProvider = new DSOTillSession();

        // The stock documents saved by S50cBL18.BSOStockTransaction.
        public readonly List<StockTransaction> StockTransactions = new List<StockTransaction>();

        // Keeps a copy of a customer or supplier; one without a name is refused through the events.
        internal static void Store<T>(List<T> records, T record, Predicate<T> sameID, double PartyID) where T : PartyRecord
        {
            if (string.IsNullOrEmpty(record.OrganizationName))
            {
                S50cData18.DataManagerEventsClass.RaiseWarningError("O nome da entidade não está preenchido.");
                return;
            }
            record.PartyID = record.PartyInfo.PartyID = PartyID;
            records.RemoveAll(sameID);
            records.Add((T)record.Copy());
        }
    }

    public class DSOCustomer
    {
        public readonly List<Customer> Customers = new List<Customer>();

        public Customer GetCustomer(double CustomerID, bool p2, bool p3, string p4, bool p5) => (Customer)Customers.Find(c => c.CustomerID == CustomerID)?.Copy();

        // A customer's party ID is its code.
        public void Save(Customer Customer, double CustomerID, bool IsNew)
        {
            DSOFactory.Store(Customers, Customer, c => c.CustomerID == CustomerID, CustomerID);
        }
    }

    public class DSOSupplier
    {
        public readonly List<Supplier> Suppliers = new List<Supplier>();

        public bool SupplierExists(double SupplierID) => Suppliers.Exists(s => s.SupplierID == SupplierID);

        public Supplier GetSupplier(double SupplierID, bool p2) => (Supplier)Suppliers.Find(s => s.SupplierID == SupplierID)?.Copy();

        // A supplier's party ID is 1 followed by its code, padded to ten digits.
        public void Save(Supplier Supplier, double SupplierID, bool IsNew)
        {
            DSOFactory.Store(Suppliers, Supplier, s => s.SupplierID == SupplierID, 1000000000 + SupplierID);
        }
    }

    public class DSOSalesman
    {
        public readonly List<Salesman> Salesmen = new List<Salesman>();

        public Salesman GetSalesman(double SalesmanID, ref string Initials, ref SalesmanIDTypeEnum IDType)
        {
            Salesman salesman = Salesmen.Find(s => s.SalesmanID == SalesmanID);
            if (salesman != null)
            {
                Initials = salesman.Initials;
            }
            return salesman;
        }
    }

    public class DSOCountry
    {
        public readonly List<CountryCode> Countries = new List<CountryCode>();

        // An unknown ISO code gives an empty country code.
        public CountryCode GetCountryCodesByISO(string ISOCountryID) => Countries.Find(c => c.ISOCountryID == ISOCountryID) ?? new CountryCodeClass();
    }

    public class DSOCurrency
    {
        public readonly List<CurrencyDefinition> Currencies = new List<CurrencyDefinition>();

        public bool CurrencyExists(string CurrencyID) => Currencies.Exists(c => c.CurrencyID == CurrencyID);

        public CurrencyDefinition GetCurrency(string CurrencyID, string p2) => Currencies.Find(c => c.CurrencyID == CurrencyID);
    }

    public class DSOTender
    {
        public readonly List<Tender> Tenders = new List<Tender>();

        public short GetFirstTenderCash() => Tenders.Find(t => t.TenderType == TenderTypeEnum.srpCash)?.TenderID ?? 0;

        public Tender GetFirstTenderType(TenderTypeEnum TenderType, TenderUseEnum TenderUse) => Tenders.Find(t => t.TenderType == TenderType && t.TenderUse == TenderUse);

        public Tender GetTender(short TenderID, string p2) => Tenders.Find(t => t.TenderID == TenderID);
    }

    public class DSOCarrier
    {
        public readonly List<short> Carriers = new List<short>();

        public short GetFirstCarrierID() => Carriers.Count > 0 ? Carriers[0] : (short)0;
    }

    public class DSOConfExtraFields
    {
        public readonly List<ConfExtraFields> ConfExtraFields = new List<ConfExtraFields>();

        // 0 when the table has no extra field of that name.
        public double FindExtraField(string ExtraFieldName, string TableName) => ConfExtraFields.Find(c => c.ExtraFieldName == ExtraFieldName && c.TableName == TableName)?.ExtraFieldID ?? 0;

        public ConfExtraFields GetConfExtraField(short ExtraFieldID) => ConfExtraFields.Find(c => c.ExtraFieldID == ExtraFieldID);
    }

    public class DSOZone
    {
        public readonly List<Zone> Zones = new List<Zone>();

        public Zone GetZone(short ZoneID) => Zones.Find(z => z.ZoneID == ZoneID);
    }

    public class DSOWarehouse
    {
        // Warehouse ID and description.
        public readonly Dictionary<short, string> Warehouses = new Dictionary<short, string>();

        public bool WarehouseExists(short WarehouseID, ref string Description)
        {
            if (!Warehouses.TryGetValue(WarehouseID, out string found))
            {
                return false;
            }
            Description = found;
            return true;
        }
    }

    public class DSOItem
    {
        public readonly List<Item> Items = new List<Item>();

        public Item GetItemForTransactionDetail(string ItemID, string CurrencyID, string p3, ref bool p4) => Items.Find(i => i.ItemID == ItemID);
    }

    public class DSOTaxes
    {
        public readonly Dictionary<(double TaxRate, string CountryID, string TaxRegionID), short> TaxableGroups = new Dictionary<(double, string, string), short>();

        public short GetTaxableGroupIDFromTaxRate(double TaxRate, string CountryID, string TaxRegionID) => TaxableGroups.TryGetValue((TaxRate, CountryID, TaxRegionID), out short id) ? id : (short)0;
    }

    public class DSODocumentSeries
    {
        // The last document number registered for each document type and series.
        public readonly Dictionary<(string TransDocument, string TransSerial), double> SeriesNumbers = new Dictionary<(string, string), double>();

        public void SaveDocSeriesNumberList(DocumentSeriesNumberList List, string TransDocument, string TransSerial)
        {
            foreach (DocumentSeriesNumber number in List)
            {
                SeriesNumbers[(TransDocument, TransSerial)] = number.DocNumber;
            }
        }
    }

    public class DSOBank
    {
        public readonly List<Bank> Banks = new List<Bank>();

        public bool BankExists(short BankID) => Banks.Exists(b => b.BankID == BankID);

        public Bank GetBank(short BankID) => Banks.Find(b => b.BankID == BankID);
    }

    public class DSOTillSession
    {
        public readonly List<TillSession> TillSessions = new List<TillSession>();

        // The till's sessions opened by that date and not yet closed.
        public TillSession[] GetOpenedTillSessions(string TillID, DateTime Date) => TillSessions.FindAll(s => s.TillID == TillID && !s.Closed && s.OpeningDate <= Date).ToArray();
    }
}
