// Stand-in for the ERP's .NET API, namespace S50cBO18 (business objects): only the members the
// project calls, as plain fields. Where the project writes `new XClass()` into an X, X holds the
// members and XClass is empty.
using System;
using System.Collections.Generic;
using S50cSys18;

namespace S50cBO18
{
    // Customers and suppliers share these members.
    public abstract class PartyRecord
    {
        public double PartyID, LedgerAccountBalance;
        public string OrganizationName, AddressLine1, AddressLine2, PostalCode, FederalTaxId, Telephone1, MobileTelephone1, Fax, Email, Comments, CountryID, CurrencyID;
        public bool Locked;
        public short ZoneID, PaymentID, TenderID, EntityFiscalStatusID;
        public DateTime CreateDate;
        public TaxablePersonTypeEnum TaxablePersonType;
        public Party PartyInfo = new PartyClass();

        internal PartyRecord Copy() => (PartyRecord)MemberwiseClone();
    }

    public class Customer : PartyRecord
    {
        public double CustomerID, LimitPurchaseValue, GlobalDiscount;
        public int SalesmanId;
        public CustomerLimitType LimitType;
        public short PriceLineID, CustomerLevel, LimitPurchaseDays, CarrierID;
        public bool ActiveParty;
    }

    public class CustomerClass : Customer { }

    public class Supplier : PartyRecord
    {
        public double SupplierID, DirectDiscount;
    }

    public class SupplierClass : Supplier { }

    public class Party
    {
        public double PartyID;
        public ExtraFieldList ExtraFields = new ExtraFieldListClass();
        public OneBasedList<PartyBankAccount> AccountList = new OneBasedList<PartyBankAccount>();
    }

    public class PartyClass : Party { }

    // The lists that the project walks from 1 to Count are indexed from 1.
    public class OneBasedList<T>
    {
        private readonly List<T> items = new List<T>();

        public int Count => items.Count;

        public T this[short Index] => items[Index - 1];

        public void Add(T Item) => items.Add(Item);

        internal T Find(Predicate<T> match) => items.Find(match);
    }

    public class ExtraFieldList : OneBasedList<ExtraField>
    {
        public ExtraField Find(int ExtraFieldID) => Find(f => f.ExtraFieldID == ExtraFieldID);
    }

    public class ExtraFieldListClass : ExtraFieldList { }

    public class ExtraField
    {
        public int ExtraFieldID, NumberAnswer;
        public double PartyID, TransDocNumber;
        public string TextAnswer, MemoAnswer, TransDocument, TransSerial;
        public bool BooleanAnswer;
    }

    public class ExtraFieldClass : ExtraField { }

    public class ConfExtraFields
    {
        public short ExtraFieldID;
        public string ExtraFieldName, TableName;
        public bool TextField, NumberField;
    }

    public class CountryCode
    {
        public string CountryID = "", ISOCountryID = "";
    }

    public class CountryCodeClass : CountryCode { }

    public class Zone
    {
        public short ZoneID;
        public string TaxRegionID;
    }

    public class CurrencyDefinition
    {
        public string CurrencyID;
        public double BuyExchange;
    }

    public class Salesman
    {
        public double SalesmanID;
        public string Initials;
    }

    public class Warehouse
    {
        public short WarehouseID;
    }

    public class Family
    {
        public string FamilyID;
    }

    public class UnitList : List<string>
    {
        public bool IsInCollection(string UnitID) => Contains(UnitID);

        public UnitList Clone()
        {
            UnitList copy = new UnitList();
            copy.AddRange(this);
            return copy;
        }
    }

    public class Item
    {
        public string ItemID, Description, WeightUnitOfMeasure, ItemQuantityCalcFormula, PropertyID1, PropertyID2, PropertyID3;
        public short TaxableGroupID;
        public int ItemType, PropertyControlMode, PropertyControlType, PropertyExpirationDateControl;
        public double WeightMeasure, ItemTax, ItemTax2, ItemTax3, UnitConversion, PropertyMaximumQuantity;
        public bool PropertyEnabled, PropertyUseExpirationDate, PropertyUseProductionDate, UsePriceOnProp1, UsePriceOnProp2, UsePriceOnProp3;
        public Family Family = new Family();
        public UnitList UnitList = new UnitList();

        // The item's first unit is its default one.
        public string GetDefaultUnitForTransaction(DocumentTypeEnum TransDocType) => UnitList.Count > 0 ? UnitList[0] : "";
    }

    public class ItemExtraInfo
    {
        public string ItemQuantityCalcFormula;
    }

    public class ItemProperties
    {
        public string PropertyID1, PropertyID2, PropertyID3, PropertyValue1;
        public int ControlMode, ControlType, ExpirationDateControl;
        public bool UseExpirationDate, UseProductionDate, UsePriceOnProp1, UsePriceOnProp2, UsePriceOnProp3;
        public double MaximumQuantity, PhysicalQty, PhysicalUnits;
        public DateTime ProductionDate, ExpirationDate;

        public void ResetValues()
        {
            PropertyValue1 = "";
            ProductionDate = ExpirationDate = default;
            PhysicalQty = PhysicalUnits = 0;
        }
    }

    public class ItemTransactionDetail
    {
        public short WarehouseID, WarehouseOutgoing, WarehouseReceipt, TaxableGroupID;
        public string BaseCurrency, ItemID, Description, FamilyID, UnitOfSaleID, WeightUnitOfMeasure, Comments;
        public DateTime CreateDate, ActualDeliveryDate;
        public double PartyID, LineItemID, WeightMeasure, ItemTax, ItemTax2, ItemTax3, Quantity, Units, PackQuantity, StockUnits, UnitConversion,
            Quantity1, Quantity2, Quantity3, Quantity4, TaxIncludedPrice, UnitPrice, DiscountValue;
        public int PartyTypeCode, ItemType;
        public UnitList UnitList;
        public ItemExtraInfo ItemExtraInfo = new ItemExtraInfo();
        public ItemProperties ItemProperties = new ItemProperties();

        public void SetUnitOfSaleID(string UnitOfSaleID)
        {
            this.UnitOfSaleID = UnitOfSaleID;
        }
    }

    public class ItemTransactionDetailClass : ItemTransactionDetail { }

    // A stock document as it is saved: its header, its lines and whether it was voided.
    public class StockTransaction
    {
        public string TransDocument, TransSerial, VoidMotive, Comments, BaseCurrency;
        public double TransDocNumber, PartyID, BaseCurrencyExchange;
        public DocumentTypeEnum TransDocType;
        public TransBehaviorEnum TransBehavior;
        public DateTime CreateDate, CreateTime, ActualDeliveryDate;
        public short PartyAddressID;
        public int PartyTypeCode;
        public bool Voided;
        public ExtraFieldList ExtraFieldList = new ExtraFieldListClass();
        public Warehouse WarehouseOutgoing = new Warehouse(), WarehouseReceipt = new Warehouse();
        public List<ItemTransactionDetail> Details = new List<ItemTransactionDetail>();
    }

    // What item and account transactions share for the till.
    public abstract class TillTransaction
    {
        public DateTime CreateDate;
        public Till Till = new Till();
    }

    public class Till
    {
        public string TillID;
    }

    public class TillSession
    {
        public string TillID;
        public DateTime OpeningDate;
        public bool Closed;
    }

    public class ItemTransaction : TillTransaction
    {
        public TenderLineItemList TenderLineItem = new TenderLineItemListClass();
    }

    public class AccountTransaction : TillTransaction
    {
        public TenderLineItemList TenderLineItems = new TenderLineItemListClass();
        public PartyTypeEnum PartyTypeCode;
    }

    public class TenderLineItem
    {
        public PartyTypeEnum PartyTypeCode;
        public double PartyID, Amount;
        public Tender Tender;
        public CurrencyDefinition TenderCurrency;
        public DateTime CreateDate;
        public string TillId;
        public TenderCheck TenderCheck = new TenderCheckClass();
        public TenderWireTransfer TenderWireTransfer = new TenderWireTransferClass();
    }

    public class TenderLineItemClass : TenderLineItem { }

    public class TenderLineItemList : List<TenderLineItem> { }

    public class TenderLineItemListClass : TenderLineItemList { }

    public class TenderCheck
    {
        public string CheckSequenceNumber, BankID, TillId;
        public double CheckAmount;
        public DateTime CheckDeferredDate;
    }

    public class TenderCheckClass : TenderCheck { }

    public class TenderWireTransfer
    {
        public DateTime AccountingDate;
        public PartyBankAccount BankAccount, PartyBankAccount;
    }

    public class TenderWireTransferClass : TenderWireTransfer { }

    public class Bank
    {
        public short BankID;
        public Party PartyInfo = new PartyClass();
    }

    public class BankClass : Bank { }

    public class PartyBankAccount
    {
        public short BankAccountID;
    }

    public class PartyBankAccountClass : PartyBankAccount { }

    public class DocumentSeriesNumber
    {
        public string TransDocumentID, Series;
        public double DocNumber;
    }

    public class DocumentSeriesNumberClass : DocumentSeriesNumber { }

    public class DocumentSeriesNumberList : List<DocumentSeriesNumber> { }

    public class DocumentSeriesNumberListClass : DocumentSeriesNumberList { }
}
