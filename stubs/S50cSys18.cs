// Stand-in for the ERP's .NET API, namespace S50cSys18 (system layer). The ERP is a whole host
// program that cannot be had here: this holds only the members the project calls, and the open
// company, whose data lives in plain in-memory collections that the caller fills.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace S50cSys18
{
    public enum DocumentTypeEnum { srpSaleCategory, srpStockCategory }
    public enum SeriesTypeEnum { stInternal, stExternal }
    public enum FrontOfficePermissionEnum { moNone }
    public enum TransBehaviorEnum { tbFinal }
    public enum TenderTypeEnum { srpCash, srpCheque, srpTransVirtual, srpDefined }
    public enum TenderUseEnum { srpTender }
    public enum PartyTypeEnum { srpCustomer, srpSupplier }
    public enum CustomerLimitType { clntNoLimit, clntLimitPurchaseAmount }
    public enum SalesmanIDTypeEnum { srpSalesmanIdTypeNumber }
    public enum TaxablePersonTypeEnum { tptIndividual, tptCompany }

    public class SystemManager
    {
        private static readonly Dictionary<string, Company> companies = new Dictionary<string, Company>();

        // The open company: each layer's settings and each new business object reach it.
        internal static Company Open;

        public bool OpenCompany(string CompanyID)
        {
            if (string.IsNullOrEmpty(CompanyID))
            {
                return false;
            }
            if (!companies.TryGetValue(CompanyID, out Open))
            {
                companies[CompanyID] = Open = new Company();
            }
            return true;
        }
    }

    internal class Company
    {
        public readonly SystemSettings Settings = new SystemSettings();
        public readonly S50cDL18.DSOFactory DSOCache = new S50cDL18.DSOFactory();
        public readonly List<S50cData18.DataManagerEventsClass> EventSinks = new List<S50cData18.DataManagerEventsClass>();
    }

    public class GlobalSettings
    {
        public SystemSettings SystemSettings => SystemManager.Open.Settings;

        public void DisposeQuickSearch() { }

        public void Dispose()
        {
            SystemManager.Open = null;
        }
    }

    public class SystemSettings
    {
        public SystemInfo SystemInfo = new SystemInfo();
        public WorkstationInfo WorkstationInfo = new WorkstationInfo();
        public KeyedList<DocumentSeries> DocumentSeries = new KeyedList<DocumentSeries>(s => s.Series);
    }

    public class SystemInfo
    {
        public bool UsePropertyItems;
        public string DefaultCountryID, TaxRegionID;
    }

    public class WorkstationInfo
    {
        public KeyedList<Document> Document = new KeyedList<Document>(d => d.DocumentID);
        public short WorkstationID;
    }

    public class Document
    {
        public string DocumentID;
        public DocumentTypeEnum TransDocType;
    }

    public class DocumentSeries
    {
        public string Series;
        public SeriesTypeEnum SeriesType;
    }

    public class Tender
    {
        public short TenderID;
        public TenderTypeEnum TenderType;
        public TenderUseEnum TenderUse;
    }

    public class TenderClass : Tender { }

    public class KeyedList<T> : KeyedCollection<string, T>
    {
        private readonly Func<T, string> key;

        public KeyedList(Func<T, string> key)
        {
            this.key = key;
        }

        protected override string GetKeyForItem(T item) => key(item);

        public bool IsInCollection(string Key) => Contains(Key);
    }
}
