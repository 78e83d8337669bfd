/*
 * Pushes rows from the source tables into the S50c ERP libraries. pCliente and pFornecedor create
 * or update customers and suppliers, pDocStock builds, saves and optionally voids stock documents,
 * and private helpers build tender lines, lots and extra fields. pInitAPI must run first: it opens
 * the company and creates the settings objects that every other member reads through static
 * fields, and pDisposeAPI disposes them in a fixed order. ERP problems arrive through
 * DataManagerEvents handlers that write the shared transactionError/stransactionError pair, which
 * the processing methods clear on entry and check after saving. Failures come back as false or
 * null with text in sMsg, except in the payment and lot helpers, which rethrow with a prefixed
 * message.
 */
using S50cBO18;
using S50cSys18;
using S50cDL18;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;


namespace MSSSage50c
{
    public class cSage50c
    {
        /// <summary>
        /// Created by pInitAPI to open the company; pDisposeAPI only drops the reference.
        /// </summary>
        private static S50cSys18.SystemManager sys_manager = null;
        /// <summary>
        /// These settings objects are created together in pInitAPI, after the company is open, and
        /// each is disposed and nulled by pDisposeAPI; the processing methods reach the ERP mostly
        /// through dl_settings.DSOCache, so they all need a successful pInitAPI first.
        /// </summary>
        private static S50cData18.GlobalSettings data_settings = null;
        private static S50cCore18.GlobalSettings core_settings = null;
        private static S50cSys18.GlobalSettings system_settings = null;
        private static S50cDL18.GlobalSettings dl_settings = null;
        private static S50cPrint18.GlobalSettings print_settings = null;
        private static S50cBL18.GlobalSettings bl_settings = null;
        /// <summary>
        /// Taken from system_settings.SystemSettings in pInitAPI; backs the parametosSettings
        /// accessor.
        /// </summary>
        private static S50cSys18.SystemSettings parametos = null;
        /// <summary>
        /// Set only by the WarningError handler; the processing methods clear it on entry and turn
        /// a true value found after Save into an exception carrying stransactionError.
        /// </summary>
        private static bool transactionError = false;
        /// <summary>
        /// Last text written by any of the three DataManagerEvents handlers; pDocStock also uses a
        /// non-empty value to decide whether a failed ValidateForSave aborts the document.
        /// </summary>
        private static string stransactionError = "";
        /// <summary>
        /// Shared holder for the customer being worked on: pCliente fills and saves it, and
        /// pDocStock reuses it to look up a document's customer, so each call overwrites what the
        /// previous one left.
        /// </summary>
        private static S50cBO18.Customer cliente = null;
        /// <summary>
        /// Holds the supplier loaded or created by the latest pFornecedor call.
        /// </summary>
        private static S50cBO18.Supplier fornecedor = null;
        private static S50cBL18.BSOItemTransaction bso_item_transation = null;
        /// <summary>
        /// Keeps the event source that the handlers are attached to referenced from pInitAPI until
        /// pDisposeAPI.
        /// </summary>
        private static S50cData18.DataManagerEventsClass dataManagerEvents = null;
        /// <summary>
        /// Raised with a null sender and null arguments at the end of a successful pInitAPI and of
        /// pDisposeAPI.
        /// </summary>
        static public event EventHandler APIStarted;
        static public event EventHandler APIStopped;
        /// <summary>
        /// Guards pDisposeAPI so teardown only runs after a pInitAPI that got past opening the
        /// company, creating the settings and attaching the handlers.
        /// </summary>
        static bool apiStarted = false;

        static private string sMsgErro = "";

        static private S50cBO18.ItemTransaction item_transaction = null;

        /// <summary>
        /// Plain value holder for a short sequence and three doubles, set once by the constructor
        /// and exposed as read-write properties.
        /// </summary>
        private class ivaincidencia
        {
            public ivaincidencia(short sequence, double incidencia, double iva, double valor_iva)
            {
                this.incidencia = incidencia;
                this.taxsequence = sequence;
                this.iva = iva;
                this.valor_iva = valor_iva;
            }
            public short taxsequence { get; set; }
            public double incidencia { get; set; }
            public double iva { get; set; }
            public double valor_iva { get; set; }
        }

        /// <summary>
        /// Pairs an ERP extra-field or property name (sCampo) with the text read from a source
        /// column (sValue); pPreencheCamposUtilizador builds lists of these and the extra-field
        /// methods consume them.
        /// </summary>
        private class camposUtilizador
        {
            public camposUtilizador(string sCampo, string sValue)
            {
                this.sCampo = sCampo;
                this.sValue = sValue;
            }
            public string sCampo { get; set; }
            public string sValue { get; set; }

        }

        /// <summary>
        /// Reads through system_settings, so this and the other static accessors below throw
        /// NullReferenceException before pInitAPI or after pDisposeAPI has nulled the field.
        /// </summary>
        public static S50cSys18.SystemSettings SystemSettings
        {
            get { return system_settings.SystemSettings; }
        }

        /// <summary>
        /// SystemInfo of the SystemSettings captured in parametos when the API was started.
        /// </summary>
        public static SystemInfo parametosSettings
        {
            get { return parametos.SystemInfo; }
        }

        /// <summary>
        /// Provider cache of the data layer; EnsureOpenTill goes through this property, while the
        /// other methods use dl_settings.DSOCache directly.
        /// </summary>
        public static S50cDL18.DSOFactory DSOCache
        {
            get
            {
                return dl_settings.DSOCache;
            }
        }

        /// <summary>
        /// The as cast yields null instead of throwing when the manager is not of this concrete
        /// type.
        /// </summary>
        public static S50cData18.DataManager DataManager
        {
            get
            {
                return data_settings.DataManager as S50cData18.DataManager;
            }
        }

        /// <summary>
        /// Same pattern as DataManager: null when the printing manager is of another type.
        /// </summary>
        public static S50cPrint18.PrintingManager PrintingManager
        {
            get
            {
                return print_settings.PrintingManager as S50cPrint18.PrintingManager;
            }
        }

        /// <summary>
        /// Assigns TillId to the account transaction and then, unless the till has exactly one open
        /// session on the transaction's CreateDate and CheckTransactionTillSession returns false,
        /// stamps every tender line with the transaction's till and create date; with zero or two
        /// open sessions the stamping happens. Nothing is thrown out of here: errors come back in
        /// sErro.
        /// </summary>
        public static void EnsureOpenTill(ref S50cBL18.AccountTransactionManager AccountTransManager, string TillId, out string sErro)
        {
            sErro = "";
            TillSession tillSession = null;
            bool bAbrirCaixa = true;

            try
            {
                var tillManager = new S50cBL18.TillManagerClass();
                AccountTransManager.SetTillID(TillId);
                // Only a count of exactly one open session for this till and date leads to the
                // session check below.
                if (DSOCache.TillSessionProvider.GetOpenedTillSessions(TillId, AccountTransManager.Transaction.CreateDate).Length == 1)
                {
                    // tillSession is passed by reference for the manager to fill.
                    if (!tillManager.CheckTransactionTillSession(AccountTransManager.Transaction, 0, ref tillSession))
                    {
                        bAbrirCaixa = false;
                    }
                }

                if (bAbrirCaixa)
                {
                    // Each tender line takes Transaction.Till.TillID and CreateDate, read after
                    // SetTillID has run above.
                    foreach (TenderLineItem currentLine in AccountTransManager.Transaction.TenderLineItems)
                    {
                        currentLine.TillId = AccountTransManager.Transaction.Till.TillID;
                        currentLine.CreateDate = AccountTransManager.Transaction.CreateDate;
                    }
                }
            }
            catch (Exception erro)
            {
                // An exception with an empty message still yields a non-empty sErro, so callers
                // can test sErro against "" to detect failure.
                if (erro.Message=="")
                {
                    sErro = "Erro desconhecido ao abrir o caixa!";
                }
                else
                {
                    sErro = erro.Message;
                }
                return;
            }
        }

        /// <summary>
        /// Same flow as the AccountTransactionManager overload, for an item transaction; here the
        /// tender lines come from the transaction's TenderLineItem property.
        /// </summary>
        public static void EnsureOpenTill(ref S50cBL18.BSOItemTransaction BSOTrans, string TillId, out string sErro)
        {
            sErro = "";
            TillSession tillSession = null;
            bool bAbrirCaixa = true;

            try
            {
                var tillManager = new S50cBL18.TillManagerClass();
                BSOTrans.SetTillID(TillId);
                if (DSOCache.TillSessionProvider.GetOpenedTillSessions(TillId, BSOTrans.Transaction.CreateDate).Length == 1)
                {
                    if (!tillManager.CheckTransactionTillSession(BSOTrans.Transaction, 0, ref tillSession))
                    {
                        bAbrirCaixa = false;
                    }
                }

                if (bAbrirCaixa)
                {
                    foreach ( TenderLineItem currentLine in BSOTrans.Transaction.TenderLineItem )
                    {
                        currentLine.TillId = BSOTrans.Transaction.Till.TillID;
                        currentLine.CreateDate = BSOTrans.Transaction.CreateDate;
                    }
                }
            }
            catch (Exception erro)
            {
                if (erro.Message == "")
                {
                    sErro = "Erro desconhecido ao abrir o caixa!";
                }
                else
                {
                    sErro = erro.Message;
                }
                return;
            }
        }

        /// <summary>
        /// Keeps only the prompt text; Flags, Title and Result are ignored and transactionError is
        /// left unchanged, so this message alone does not make a save fail.
        /// </summary>
        private static void DataManagerEvents___DataManagerEvents_Event_Message(string Prompt, int Flags, string Title, ref int Result)
        {
            stransactionError = Prompt;
        }

        /// <summary>
        /// Takes the first message parameter as the error text; an empty MessageParams array would
        /// make the index throw inside the handler. transactionError is not set here.
        /// </summary>
        private static void DataManagerEvents___DataManagerEvents_Event_WarningMessage(int MessageID, ref string[] MessageParams)
        {
            stransactionError = MessageParams[0].ToString();
        }

        /// <summary>
        /// The only handler that raises transactionError, which the processing methods test right
        /// after their Save calls.
        /// </summary>
        private static void DataManagerEvents___DataManagerEvents_Event_WarningError(int Number, string Source, string Description)
        {
            transactionError = true;
            stransactionError = Description;
        }

        /// <summary>
        /// Starts the ERP API on the company sEmpresa: creates the settings of each layer, registers
        /// the handlers on the ERP's events and raises APIStarted.
        /// </summary>
        public static bool pInitAPI(string sEmpresa, out string sMsg)
        {
            sMsg = "";

            try
            {
                // OpenCompany returning false is turned into an exception so it ends in the same
                // catch and sMsg path as any other failure.
                sys_manager = new S50cSys18.SystemManager();
                if (!sys_manager.OpenCompany(sEmpresa))
                {
                    throw new Exception(String.Format("Não foi possível abrir a empresa {0}!", sEmpresa));
                }

                // The settings objects are created only once OpenCompany has succeeded; if any
                // constructor throws, apiStarted stays false and the fields already assigned
                // remain set.
                system_settings = new S50cSys18.GlobalSettings();
                data_settings = new S50cData18.GlobalSettings();
                core_settings = new S50cCore18.GlobalSettings();
                dl_settings = new S50cDL18.GlobalSettings();
                print_settings = new S50cPrint18.GlobalSettings();
                bl_settings = new S50cBL18.GlobalSettings();
                parametos = system_settings.SystemSettings;

                // The three handlers are attached before apiStarted is set, so they are in place
                // for every later Save made by this class.
                dataManagerEvents = new S50cData18.DataManagerEventsClass();
                dataManagerEvents.__DataManagerEvents_Event_Message += DataManagerEvents___DataManagerEvents_Event_Message;
                dataManagerEvents.__DataManagerEvents_Event_WarningMessage += DataManagerEvents___DataManagerEvents_Event_WarningMessage;
                dataManagerEvents.__DataManagerEvents_Event_WarningError += DataManagerEvents___DataManagerEvents_Event_WarningError;

                apiStarted = true;

                // The null check skips raising the event when nobody subscribed; subscribers
                // receive a null sender and null arguments.
                if (APIStarted != null)
                {
                    APIStarted(null, null);
                }
            }
            catch (Exception erro)
            {
                sMsg = erro.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Does nothing unless apiStarted is true, so a second call or a call after a failed
        /// pInitAPI is a no-op. Settings are disposed and nulled in this order: business layer,
        /// core, print, data layer, data settings after closing their connections, then system
        /// settings; sys_manager is only dereferenced. APIStopped fires after all fields are
        /// cleared.
        /// </summary>
        public static void pDisposeAPI()
        {
            if (apiStarted)
            {
                // DisposeQuickSearch runs first, while every other layer still exists;
                // system_settings itself is disposed near the end.
                if (system_settings != null)
                {
                    system_settings.DisposeQuickSearch();
                }

                if (bl_settings != null)
                {
                    bl_settings.Dispose();
                    bl_settings = null;
                }

                if (core_settings != null)
                {
                    core_settings.Dispose();
                    core_settings = null;
                }

                if (print_settings != null)
                {
                    print_settings.Dispose();
                    print_settings = null;
                }

                if (dl_settings != null)
                {
                    dl_settings.Dispose();
                    dl_settings = null;
                }

                if (data_settings != null)
                {
                    // Connections are closed through the DataManager while data_settings is still
                    // alive, before it is disposed.
                    data_settings.DataManager.CloseConnections();
                    data_settings.Dispose();
                    data_settings = null;
                }

                if (system_settings != null)
                {
                    system_settings.Dispose();
                    system_settings = null;
                }

                if (sys_manager != null)
                {
                    sys_manager = null;
                }

                // Clearing these and apiStarted lets a later pInitAPI start again with a new event
                // object and fresh handlers.
                parametos = null;
                dataManagerEvents = null;

                apiStarted = false;

                if (APIStopped != null)
                {
                    APIStopped(null, null);
                }
            }
        }

        /* Função para processamento dos clientes */
        public static bool pCliente(DataRow dtCLI, DataRow drCurrentSalesman, string sMSSVersion, out string sMsg)
        {
            // Builds an ERP customer from one source row and saves it: the customer is looked up
            // by the numeric CLICOD and created when the lookup returns null, required values (IVA
            // regime, salesman, zone, sales terms, country, currency parameter) throw with a
            // Portuguese message when empty or unknown, and extra fields are merged before Save.
            // Returns false with the message in sMsg on any failure.
            sMsg = "";
            bool cliente_novo = false;
            long codcli = 0;
            CountryCode iso = new CountryCodeClass();
            // customer_party starts as a blank party and is replaced by the existing customer's
            // PartyInfo only for an update.
            Party customer_party = new PartyClass();
            ExtraFieldList campos_extra = new ExtraFieldListClass();

            // Clears the shared event error state so only messages raised during this call count.
            transactionError = false;
            stransactionError = "";

            try
            {
                //verificar se codigo de cliente é numérico

                if ((!long.TryParse(dtCLI["CLICOD"].ToString(), out codcli)) && (codcli == 0))
                {
                    // TryParse leaves codcli at 0 when it fails, so a non-numeric or empty code
                    // such as "12A" reaches this throw, while "0" parses and passes.
                    throw new Exception("O código do cliente tem de ser numérico!");
                }

                //verificar se já existe o cliente
                cliente = dl_settings.DSOCache.CustomerProvider.GetCustomer(MSSDUtils.cConversions.sysStringToDouble(dtCLI["CLICOD"].ToString()), false, true, "", false);
                // A null lookup means a new code: a blank customer gets the same numeric ID, and
                // cliente_novo then drives both the salesman assignment and the new-record flag
                // passed to Save.
                if (cliente == null)
                {
                     cliente = new CustomerClass();
                    cliente.CustomerID = MSSDUtils.cConversions.sysStringToDouble(dtCLI["CLICOD"].ToString());
                    cliente_novo = true;
                }

                //Copia dos dados do cliente para o objeto do S50c
                cliente.OrganizationName = dtCLI["CLINOM"].ToString();
                cliente.AddressLine1 = dtCLI["CLIMOR"].ToString();
                cliente.AddressLine2 = dtCLI["CLILOC"].ToString();

                // Postal code and locality are joined with one space, e.g. CLICPT "1234" and
                // CLILOC "Centro" give "1234 Centro"; CLILOC also fills AddressLine2.
                cliente.PostalCode = dtCLI["CLICPT"].ToString() + " " + dtCLI["CLILOC"].ToString();


                cliente.FederalTaxId = dtCLI["CLINCT"].ToString();
                // Checked here, well before the first character of CLIIVA is read further down, so
                // those Substring(0, 1) calls never see an empty string.
                if (dtCLI["CLIIVA"].ToString() == "")
                {
                    throw new Exception("O Regime de IVA do cliente não foi preenchido!");
                }
               
                // CLITPC "V" removes the credit limit; every other value, including "B", which
                // also locks the customer below, limits by purchase amount.
                if (dtCLI["CLITPC"].ToString() == "V")
                {
                    cliente.LimitType = CustomerLimitType.clntNoLimit;
                }
                else
                {
                    cliente.LimitType = CustomerLimitType.clntLimitPurchaseAmount;
                }

                // The salesman code is piece 10 of CLIACL split on sMSSSEPACL, with the sMSSETX
                // character removed; it must exist in the ERP even for existing customers,
                // although it is assigned only to new ones.
                DSOSalesman provider = dl_settings.DSOCache.SalesmanProvider;
                double salesmanId = MSSDUtils.cConversions.sysStringToDouble(MSSDUtils.cStrings.sysExtractString(dtCLI["CLIACL"].ToString(), 10, MSSDUtils.cStrings.sMSSSEPACL).Replace(Convert.ToString(MSSDUtils.cStrings.sMSSETX), ""));
                string initials = "";
                SalesmanIDTypeEnum defaultSalesmanType = SalesmanIDTypeEnum.srpSalesmanIdTypeNumber;
                // A salesman not found by the provider aborts the customer before anything is
                // saved.
                if (provider.GetSalesman(salesmanId, ref initials, ref defaultSalesmanType) == null)
                {
                    throw new Exception("O Vendedor associado ao cliente não existe no ERP!");
                }

                // Existing customers keep their current salesman; only a new record takes the one
                // from CLIACL.
                if (cliente_novo)
                {
                    cliente.SalesmanId = MSSDUtils.cConversions.sysStringToInt(MSSDUtils.cStrings.sysExtractString(dtCLI["CLIACL"].ToString(), 10, MSSDUtils.cStrings.sMSSSEPACL).Replace(Convert.ToString(MSSDUtils.cStrings.sMSSETX), ""));
                }

                cliente.LimitPurchaseValue = MSSDUtils.cConversions.sysStringToDouble(dtCLI["CLIPLA"].ToString());
                cliente.LedgerAccountBalance = MSSDUtils.cConversions.sysStringToDouble(dtCLI["CLIRES"].ToString());
                cliente.PriceLineID = (short)MSSDUtils.cConversions.sysStringToInt(dtCLI["CLIPRC"].ToString());
                cliente.Telephone1 = dtCLI["CLITEL"].ToString();
                
                cliente.MobileTelephone1 = dtCLI["CLITLM"].ToString();
                cliente.Fax = dtCLI["CLIFAX"].ToString();

                // The lock flag follows CLITPC on every save, so an existing locked customer is
                // unlocked once the code is no longer "B".
                if (dtCLI["CLITPC"].ToString() == "B")
                {
                    cliente.Locked = true;
                }
                else
                {
                    cliente.Locked = false;
                }
              

                // Zone and sales terms (CLICVD) are mandatory; an empty value throws instead of
                // leaving the ERP's default.
                if (dtCLI["CLIZON"].ToString() != "")
                {
                    cliente.ZoneID = (short)MSSDUtils.cConversions.sysStringToInt(dtCLI["CLIZON"].ToString());
                }
                else
                {
                    throw new Exception("A zona do cliente não foi preenchida!");
                }

                if (dtCLI["CLICVD"].ToString() != "")
                {
                    cliente.PaymentID = (short)MSSDUtils.cConversions.sysStringToInt(dtCLI["CLICVD"].ToString());
                }
                else
                {
                    throw new Exception("As condições de venda no MSS não foram preenchidas!");
                }

                cliente.Email = dtCLI["CLIEML"].ToString();
                cliente.Comments = dtCLI["CLIOBS"].ToString();
                cliente.GlobalDiscount = MSSDUtils.cConversions.sysStringToDouble(dtCLI["CLITDC"].ToString());


                // Piece 4 of CLIACL decides the taxable person type: "S" gives an individual,
                // anything else, including an empty piece, a company.
                if (MSSDUtils.cStrings.sysExtractString(dtCLI["CLIACL"].ToString(),4, MSSDUtils.cStrings.sMSSSEPACL).Replace(Convert.ToString(MSSDUtils.cStrings.sMSSETX), "") == "S")
                {
                    cliente.TaxablePersonType = TaxablePersonTypeEnum.tptIndividual;
                }
                else
                {
                    cliente.TaxablePersonType = TaxablePersonTypeEnum.tptCompany;
                }

                // Every saved customer is marked active, whatever its previous state.
                cliente.ActiveParty = true;

                cliente.CustomerLevel = (short)MSSDUtils.cConversions.sysStringToInt(dtCLI["CLICT2"].ToString());
                cliente.LimitPurchaseDays = (short)MSSDUtils.cConversions.sysStringToInt(dtCLI["CLIDDV"].ToString());


                cliente.CreateDate = MSSDUtils.cConversions.sysMSSDateToDateTime(dtCLI["CLIDTC"].ToString());

                // The country is looked up by ISO code and accepted only when the returned
                // ISOCountryID equals CLIPAI exactly, so an unknown code ends in the second throw.
                if (dtCLI["CLIPAI"].ToString() != "")
                {
                    iso = dl_settings.DSOCache.CountryProvider.GetCountryCodesByISO(dtCLI["CLIPAI"].ToString());
                }
                else
                {
                    throw new Exception("O país do cliente não está preenchido!");
                }

                if (iso.ISOCountryID.Equals(dtCLI["CLIPAI"].ToString()))
                {
                    cliente.CountryID = iso.CountryID;
                }
                else
                {
                    throw new Exception("O país do cliente não existe no ERP");
                }

                // The currency parameter CFGS50CCoin must be non-empty and known to the currency
                // provider before it is copied to the customer.
                if (MSSDatabase.cDatabase.pGetParValue("CFGS50CCoin") == "")
                {
                    throw new Exception("O parâmetro da moeda não foi preenchido!");
                }

                if (!dl_settings.DSOCache.CurrencyProvider.CurrencyExists((MSSDatabase.cDatabase.pGetParValue("CFGS50CCoin"))))
                {
                    throw new Exception("O parâmetro da moeda não foi preenchido corretamente!");
                }

                cliente.CurrencyID = MSSDatabase.cDatabase.pGetParValue("CFGS50CCoin");

                // Tender and carrier are not taken from the row: the first cash tender and the
                // first carrier known to the ERP are set on every save.
                cliente.TenderID = (short)dl_settings.DSOCache.TenderProvider.GetFirstTenderCash();

                cliente.CarrierID = dl_settings.DSOCache.CarrierProvider.GetFirstCarrierID();

                // The first character of CLIIVA maps "1" to status 1, "2" to 2 and anything else
                // to 5; e.g. "2X" gives 2.
                if (dtCLI["CLIIVA"].ToString().Substring(0, 1) == "1")
                {
                    cliente.EntityFiscalStatusID = 1;
                }
                else if (dtCLI["CLIIVA"].ToString().Substring(0, 1) == "2")
                {
                    cliente.EntityFiscalStatusID = 2;
                }
                else
                {
                    cliente.EntityFiscalStatusID = 5;
                }

                cliente.PriceLineID = (short)MSSDUtils.cConversions.sysStringToInt(dtCLI["CLIPRC"].ToString());

                // For an update the existing PartyInfo receives the extra fields; for a new
                // customer the blank PartyClass is used.
                if (!cliente_novo)
                {
                    customer_party = cliente.PartyInfo;
                }

                // If processing the extra fields fails, null comes back and its message is the
                // failure reported through the catch below.
                campos_extra = pProcessaCamposExtraCLIFORN(dtCLI, customer_party, "", sMSSVersion,out sMsg);
                if (campos_extra == null)
                {
                    throw new Exception(sMsg);
                }
                // ERP lists are indexed from 1 to Count with a short index, hence the loop from 1
                // with <=.
                for (int i = 1; i <= campos_extra.Count; i++)
                {
                   customer_party.ExtraFields.Add(campos_extra[(short)i]); 
                } 

                // PartyInfo is written back only when new fields were added; values of fields the
                // party already had were changed inside that party object by
                // pProcessaCamposExtraCLIFORN.
                if (campos_extra.Count > 0)
                {
                    cliente.PartyInfo = customer_party;
                }


                // cliente_novo is passed as Save's new-record flag; a WarningError raised during
                // the save is detected by the flag check that follows, not by a return value.
                dl_settings.DSOCache.CustomerProvider.Save(cliente, cliente.CustomerID, cliente_novo);

                if (transactionError)
                {
                    throw new Exception(stransactionError);
                }
            }
            catch (Exception erro)
            {
                sMsg = erro.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Supplier counterpart of pCliente over the same row layout: the code may carry an "F."
        /// prefix, existence is checked with SupplierExists before loading, the zone may fall back
        /// to the salesman row's USRS50CCodZona, and no salesman, limit, carrier or customer level
        /// is set. Returns false with sMsg on the first failure.
        /// </summary>
        public static bool pFornecedor(DataRow dtCLI, DataRow drCurrentSalesman, string sMSSVersion, out string sMsg)
        {
            sMsg = "";
            long codfor = 0;
            string codigo_fornecedor = "";
            string infra_estrutura = "";
            bool fornecedor_existe = false;
            CountryCode iso = new CountryCodeClass();
            Party supplier_party = new PartyClass();
            ExtraFieldList campos_extra = new ExtraFieldListClass();

            transactionError = false;
            stransactionError = "";
            try
            {
                //verificar se codigo do fornecedor é numérico
                codigo_fornecedor = dtCLI["CLICOD"].ToString();

                // An empty CLIIVA makes Substring(0, 1) throw ArgumentOutOfRangeException, which
                // the catch reports in sMsg; a regime starting with "5" is rejected explicitly.
                if (dtCLI["CLIIVA"].ToString().Substring(0, 1) == "5")
                {
                    throw new Exception(String.Format("O regime de iva {0} não é suportado!", dtCLI["CLIIVA"].ToString()));
                }

                // The prefix is examined only for codes longer than two characters: "F.123"
                // becomes "123", while "F." on its own is kept and fails the numeric check below.
                if (codigo_fornecedor.Length > 2)
                {
                    infra_estrutura = dtCLI["CLICOD"].ToString().Substring(0, 2);
                }

                if (infra_estrutura == "F.")
                {
                    codigo_fornecedor = dtCLI["CLICOD"].ToString().Substring(2);
                }

                // As in pCliente, a failed TryParse leaves codfor at 0, so any non-numeric
                // remainder throws.
                if ((!long.TryParse(codigo_fornecedor, out codfor)) && (codfor == 0))
                {
                    throw new Exception("O código do fornecedor tem de ser numérico!");
                }

                // The existence result chooses between loading and creating, and its inverse
                // becomes Save's new-record flag.
                fornecedor_existe = dl_settings.DSOCache.SupplierProvider.SupplierExists(MSSDUtils.cConversions.sysStringToDouble(codigo_fornecedor));

                if (fornecedor_existe)
                {
                    fornecedor = dl_settings.DSOCache.SupplierProvider.GetSupplier(MSSDUtils.cConversions.sysStringToDouble(codigo_fornecedor), false);
                }
                else
                {
                    fornecedor = new SupplierClass();
                    fornecedor.SupplierID = MSSDUtils.cConversions.sysStringToDouble(codigo_fornecedor);
                }


                //Copia dos dados do fornecedor para o objeto do S50c
                fornecedor.OrganizationName = dtCLI["CLINOM"].ToString();
                fornecedor.AddressLine1 = dtCLI["CLIMOR"].ToString();
                fornecedor.AddressLine2 = dtCLI["CLILOC"].ToString();
                fornecedor.PostalCode = dtCLI["CLICPT"].ToString() + " " + dtCLI["CLILOC"].ToString();
                fornecedor.FederalTaxId = dtCLI["CLINCT"].ToString();
                fornecedor.Telephone1 = dtCLI["CLITEL"].ToString();
                fornecedor.MobileTelephone1 = dtCLI["CLITLM"].ToString();
                fornecedor.Fax = dtCLI["CLIFAX"].ToString();
                fornecedor.LedgerAccountBalance = MSSDUtils.cConversions.sysStringToDouble(dtCLI["CLIRES"].ToString());


                if (dtCLI["CLITPC"].ToString() == "B")
                {
                    fornecedor.Locked = true;
                }
                else
                {
                    fornecedor.Locked = false;
                }

                // The zone comes from the row first, then from the salesman row's USRS50CCodZona;
                // only when both are empty does the supplier fail.
                if (dtCLI["CLIZON"].ToString() != "")
                {
                    fornecedor.ZoneID = (short)MSSDUtils.cConversions.sysStringToInt(dtCLI["CLIZON"].ToString());
                }
                else if (drCurrentSalesman["USRS50CCodZona"].ToString() != "")
                {
                    fornecedor.ZoneID = (short)MSSDUtils.cConversions.sysStringToInt(drCurrentSalesman["USRS50CCodZona"].ToString());
                }
                else
                {
                    throw new Exception("A zona do fornecedor não está preenchida!");
                }

                if (dtCLI["CLICVD"].ToString() != "")
                {
                    fornecedor.PaymentID = (short)MSSDUtils.cConversions.sysStringToInt(dtCLI["CLICVD"].ToString());
                }
                else
                {
                    throw new Exception("As condições de venda do fornecedor no MSS não foram preenchidas!");
                }

                fornecedor.Email = dtCLI["CLIEML"].ToString();
                fornecedor.Comments = dtCLI["CLIOBS"].ToString();
                // CLITDC goes to DirectDiscount here, where pCliente writes it to GlobalDiscount.
                fornecedor.DirectDiscount = MSSDUtils.cConversions.sysStringToDouble(dtCLI["CLITDC"].ToString());

                fornecedor.CreateDate = MSSDUtils.cConversions.sysMSSDateToDateTime(dtCLI["CLIDTC"].ToString());

                if (dtCLI["CLIPAI"].ToString() != "")
                {
                    iso = dl_settings.DSOCache.CountryProvider.GetCountryCodesByISO(dtCLI["CLIPAI"].ToString());
                }
                else
                {
                    throw new Exception("O país do fornecedor não está preenchido!");
                }

                if (iso.ISOCountryID.Equals(dtCLI["CLIPAI"].ToString()))
                {
                    fornecedor.CountryID = iso.CountryID;
                }
                else
                {
                    throw new Exception("O país do fornecedor não existe no ERP!");
                }


                if (MSSDatabase.cDatabase.pGetParValue("CFGS50CCoin") == "")
                {
                    throw new Exception("O parâmetro da moeda não foi preenchido!");
                }

                if (!dl_settings.DSOCache.CurrencyProvider.CurrencyExists((MSSDatabase.cDatabase.pGetParValue("CFGS50CCoin"))))
                {
                    throw new Exception("O parâmetro da moeda não foi preenchido corretamente!");
                }
                fornecedor.CurrencyID = MSSDatabase.cDatabase.pGetParValue("CFGS50CCoin");

                fornecedor.TenderID = (short)dl_settings.DSOCache.TenderProvider.GetFirstTenderCash();

                // Only regimes starting with "1" or "2" set a status; any other value, which
                // cannot start with "5" after the check above, leaves EntityFiscalStatusID as it
                // already was on the object.
                if (dtCLI["CLIIVA"].ToString().Substring(0, 1) == "1")
                {
                    fornecedor.EntityFiscalStatusID = 1;

                }
                else if (dtCLI["CLIIVA"].ToString().Substring(0, 1) == "2")
                {
                    fornecedor.EntityFiscalStatusID = 2;
                }

                if (MSSDUtils.cStrings.sysExtractString(dtCLI["CLIACL"].ToString(), 4, MSSDUtils.cStrings.sMSSSEPACL).Replace(Convert.ToString(MSSDUtils.cStrings.sMSSETX), "") == "S")
                {
                    fornecedor.TaxablePersonType = TaxablePersonTypeEnum.tptIndividual;
                }
                else
                {
                    fornecedor.TaxablePersonType = TaxablePersonTypeEnum.tptCompany;
                }
                
                if (fornecedor_existe)
                {
                    supplier_party = fornecedor.PartyInfo;
                }

                // Passing the stripped supplier code selects the Supplier extra-field table and
                // lets a new supplier's extra fields get a derived party ID.
                campos_extra = pProcessaCamposExtraCLIFORN(dtCLI, supplier_party, codigo_fornecedor, sMSSVersion, out sMsg);
                if (campos_extra == null)
                {
                    throw new Exception(sMsg);
                }
                for (int i = 1; i <= campos_extra.Count; i++)
                {
                    supplier_party.ExtraFields.Add(campos_extra[(short)i]);
                }

                if (campos_extra.Count > 0)
                {
                    fornecedor.PartyInfo = supplier_party;
                }


                dl_settings.DSOCache.SupplierProvider.Save(fornecedor, fornecedor.SupplierID, !fornecedor_existe);

                if (transactionError)
                {
                    throw new Exception(stransactionError);
                }
            }
            catch (Exception erro)
            {
                sMsg = erro.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Turns the mapped user fields of a customer or supplier row into ERP extra fields:
        /// answers for fields the party already holds are written into party.ExtraFields in place,
        /// and only fields the party lacks are returned as new ExtraField objects for the caller to
        /// add. An empty codfor means customer, otherwise supplier. A missing extra-field
        /// definition or a field that is neither text nor number returns null with sMsg set.
        /// </summary>
        public static ExtraFieldList pProcessaCamposExtraCLIFORN(DataRow dtCLI, Party party, string codfor, string sMSSVersion, out string sMsg)
        {
            sMsg = "";
            string sTable = "";
            double nPartyID = 0;

            ExtraFieldList fieldlist = new ExtraFieldListClass();
            ConfExtraFields conf = null;

            List<camposUtilizador> lstcampos = new List<camposUtilizador>();

            transactionError = false;
            stransactionError = "";


            try
            {
                // A null party is replaced by a blank one, leaving nPartyID at 0, which later
                // selects a derived party ID for new fields.
                if (party == null)
                {
                    party = new PartyClass();
                }
                else
                {
                    nPartyID = party.PartyID;
                }

                // preencher lista de campos extra
                lstcampos = pPreencheCamposUtilizador(dtCLI, "CLI", sMSSVersion, out sMsg);

                // The customer/supplier choice changes only the table searched by FindExtraField
                // and the party ID rule; the mapping list always comes from the "CLI" map.
                if (codfor == "")
                {
                    sTable = "Customer";
                }
                else
                {
                    sTable = "Supplier";
                }

                for (int i = 0; i < lstcampos.Count; i++)
                {
                    // verificar se existe o campo extra
                    double nExtraID = dl_settings.DSOCache.ConfExtraFieldsProvider.FindExtraField(lstcampos[i].sCampo, sTable);

                    // FindExtraField returns 0 for a name not defined on that table; the first
                    // such name aborts the whole list, so no partial result is returned.
                    if (nExtraID == 0)
                    {
                        throw new Exception(String.Format("O campo extra {0} dos clientes/fornecedores não existe no ERP.", lstcampos[i].sCampo));
                    }

                    // The id is narrowed to short for GetConfExtraField, while Find and
                    // ExtraFieldID take it as int.
                    conf = dl_settings.DSOCache.ConfExtraFieldsProvider.GetConfExtraField(((short)nExtraID));

                    // Verificar se cliente/fornecedor já existe linha com o campo extra
                    ExtraField ef = party.ExtraFields.Find((int)nExtraID);

                    // When the party already has this field, every entry with the same field id
                    // and the party's own PartyID is updated; entries of another PartyID are left
                    // untouched.
                    if (ef != null)
                    {
                        // cliente/fornecedor existente
                        for (int x = 1; x <= party.ExtraFields.Count; x++)
                        {
                            ExtraField ExtraFieldLine = party.ExtraFields[((short)x)];

                            if ((ExtraFieldLine.ExtraFieldID == (int)nExtraID) && (ExtraFieldLine.PartyID == nPartyID))
                            {
                                // A field configured as both text and number gets both answers;
                                // one configured as neither throws. Boolean and memo answers are
                                // always reset.
                                if (conf.TextField)
                                {
                                    party.ExtraFields[((short)x)].TextAnswer = lstcampos[i].sValue;
                                }

                                if (conf.NumberField)
                                {
                                    party.ExtraFields[((short)x)].NumberAnswer = MSSDUtils.cConversions.sysStringToInt(lstcampos[i].sValue);
                                }

                                if (!conf.TextField && !conf.NumberField)
                                {
                                    throw new Exception(String.Format("O campo {0} não é número e texto!", lstcampos[i].sCampo));
                                }

                                party.ExtraFields[((short)x)].BooleanAnswer = false;
                                party.ExtraFields[((short)x)].MemoAnswer = "";
                            }
                        }
                    }
                    else
                    {
                        //cliente/forncedor novo
                        ef = new ExtraFieldClass();



                        double lPartyID=0;

                        // For a supplier without a party ID the ID is "1" followed by zeros and
                        // the code, making ten digits: code "123" adds 9 - 3 = 6 zeros and gives
                        // 1000000123; codes of nine or more digits get no zeros.
                        if (codfor != "" && nPartyID == 0)
                        {
                            int inflen = codfor.Length;
                            string sid = "1";
                            for (int x = 1 + inflen; x < 10; x++)
                            {
                                sid += "0";
                            }
                            sid += codfor;

                            lPartyID = MSSDUtils.cConversions.sysStringToDouble(sid);
                        }
                        else if (codfor == "" && nPartyID == 0)
                        {
                            // A new customer uses its numeric CLICOD as party ID, e.g. "42" gives
                            // 42.
                            lPartyID  = MSSDUtils.cConversions.sysStringToDouble(dtCLI["CLICOD"].ToString());
                        }
                        else
                        {
                            // A party that already has an ID keeps it for its new fields.
                            lPartyID = party.PartyID;
                        }


                        ef.PartyID = lPartyID;
                        ef.ExtraFieldID = (int)nExtraID;

                        if (conf.TextField)
                        {
                            ef.TextAnswer = lstcampos[i].sValue;
                        }

                        if (conf.NumberField)
                        {
                            ef.NumberAnswer = MSSDUtils.cConversions.sysStringToInt(lstcampos[i].sValue);
                        }

                        if (!conf.TextField && !conf.NumberField)
                        {
                            throw new Exception(String.Format("O campo {0} não é número e texto!", lstcampos[i].sCampo));
                        }


                        ef.BooleanAnswer = false;
                        ef.MemoAnswer = "";

                        // Only these newly built fields reach the returned list.
                        fieldlist.Add(ef);
                    }
                }
            }
            catch (Exception erro)
            {
                sMsg = erro.Message;
                return null;
            }

            return fieldlist;
        }

        /// <summary>
        /// Applies a document row's mapped user fields to an item transaction: each name is first
        /// looked up as a document extra field, and a name unknown there is set instead, through
        /// reflection, on the public property of DCC with exactly that name. Known extra fields
        /// come back as new ExtraField objects keyed by the DCCTPD, DCCSER and DCCNDC values for
        /// the caller to attach; null with sMsg means a name matched neither.
        /// </summary>
        public static ExtraFieldList pProcessaCamposExtraDocs(DataRow dtDOC, string sTable, string sMSSVersion, ref S50cBL18.BSOItemTransaction DCC,out string sMsg)
        {
            sMsg = "";
            ExtraFieldList fieldlist = new ExtraFieldListClass();
            List<camposUtilizador> lstcampos = new List<camposUtilizador>();

            transactionError = false;
            stransactionError = "";

            try
            {
               // preencher lista de campos extra
               lstcampos = pPreencheCamposUtilizador(dtDOC, sTable, sMSSVersion,out sMsg);

                bool bEncontrou = false;
                for (int i = 0; i < lstcampos.Count; i++)
                {
                    // bEncontrou is reset per field and marks that a property took the value,
                    // which skips the extra-field branch below.
                    bEncontrou = false;
                    // verificar se existe o campo extra    
                    double nExtraID = dl_settings.DSOCache.ConfExtraFieldsProvider.FindExtraField(lstcampos[i].sCampo, "Documents");

                    

                    if (nExtraID == 0)
                    {
                        foreach (System.Reflection.PropertyInfo pInfo in DCC.GetType().GetProperties())
                        {
                            if (pInfo.Name == lstcampos[i].sCampo)
                            {
                                // The property type is compared by name, so only String receives
                                // the raw text; any other type is given the integer from
                                // sysStringToInt.
                                if (pInfo.PropertyType.Name.ToUpper() == "STRING")
                                {
                                    pInfo.SetValue(DCC, lstcampos[i].sValue);
                                }
                                else
                                {
                                    pInfo.SetValue(DCC, MSSDUtils.cConversions.sysStringToInt(lstcampos[i].sValue));
                                }
                                
                                bEncontrou = true;
                                break;
                            }
                        }

                        // Unknown both as an extra field and as a property: the whole mapping
                        // fails.
                        if (!bEncontrou)
                        {
                            throw new Exception(String.Format("O campo extra {0} dos documentos não existe no ERP.", lstcampos[i].sCampo));
                        }
                    }

                    // Reached only when FindExtraField returned a non-zero id.
                    if (!bEncontrou)
                    {
                        ConfExtraFields conf = dl_settings.DSOCache.ConfExtraFieldsProvider.GetConfExtraField(((short)nExtraID));

                        ExtraField ef = new ExtraFieldClass();

                        ef.TransDocument = dtDOC["DCCTPD"].ToString();
                        ef.TransSerial = dtDOC["DCCSER"].ToString();
                        ef.TransDocNumber = MSSDUtils.cConversions.sysStringToDouble(dtDOC["DCCNDC"].ToString());

                        ef.ExtraFieldID = (int)nExtraID;

                        // Unlike the customer/supplier version, a field that is neither text nor
                        // number is still added, with only the boolean and memo answers set.
                        if (conf.TextField)
                        {
                            ef.TextAnswer = lstcampos[i].sValue;
                        }

                        if (conf.NumberField)
                        {
                            ef.NumberAnswer = MSSDUtils.cConversions.sysStringToInt(lstcampos[i].sValue);
                        }


                        ef.BooleanAnswer = false;
                        ef.MemoAnswer = "";

                        fieldlist.Add(ef);
                    }                    
                }
            }
            catch (Exception erro)
            {
                sMsg = erro.Message;
                return null;
            }

            return fieldlist;
        }

        /// <summary>
        /// Same lookup order as the item-transaction overload, applied to a stock transaction;
        /// pDocStock calls this one with the "DCC" map.
        /// </summary>
        public static ExtraFieldList pProcessaCamposExtraDocs(DataRow dtDOC, string sTable, string sMSSVersion, ref S50cBL18.BSOStockTransaction DCC, out string sMsg)
        {
            sMsg = "";
            ExtraFieldList fieldlist = new ExtraFieldListClass();
            List<camposUtilizador> lstcampos = new List<camposUtilizador>();

            transactionError = false;
            stransactionError = "";

            try
            {
                // preencher lista de campos extra
                lstcampos = pPreencheCamposUtilizador(dtDOC, sTable, sMSSVersion, out sMsg);

                bool bEncontrou = false;
                for (int i = 0; i < lstcampos.Count; i++)
                {
                    bEncontrou = false;
                    // verificar se existe o campo extra    
                    double nExtraID = dl_settings.DSOCache.ConfExtraFieldsProvider.FindExtraField(lstcampos[i].sCampo, "Documents");



                    if (nExtraID == 0)
                    {
                        foreach (System.Reflection.PropertyInfo pInfo in DCC.GetType().GetProperties())
                        {
                            if (pInfo.Name == lstcampos[i].sCampo)
                            {
                                if (pInfo.PropertyType.Name.ToUpper() == "STRING")
                                {
                                    pInfo.SetValue(DCC, lstcampos[i].sValue);
                                }
                                else
                                {
                                    pInfo.SetValue(DCC, MSSDUtils.cConversions.sysStringToInt(lstcampos[i].sValue));
                                }
                                bEncontrou = true;
                                break;
                            }
                        }

                        if (!bEncontrou)
                        {
                            throw new Exception(String.Format("O campo extra {0} dos documentos não existe no ERP.", lstcampos[i].sCampo));
                        }
                    }

                    if (!bEncontrou)
                    {
                        ConfExtraFields conf = dl_settings.DSOCache.ConfExtraFieldsProvider.GetConfExtraField(((short)nExtraID));

                        ExtraField ef = new ExtraFieldClass();

                        ef.TransDocument = dtDOC["DCCTPD"].ToString();
                        ef.TransSerial = dtDOC["DCCSER"].ToString();
                        ef.TransDocNumber = MSSDUtils.cConversions.sysStringToDouble(dtDOC["DCCNDC"].ToString());

                        ef.ExtraFieldID = (int)nExtraID;

                        if (conf.TextField)
                        {
                            ef.TextAnswer = lstcampos[i].sValue;
                        }

                        if (conf.NumberField)
                        {
                            ef.NumberAnswer = MSSDUtils.cConversions.sysStringToInt(lstcampos[i].sValue);
                        }


                        ef.BooleanAnswer = false;
                        ef.MemoAnswer = "";

                        fieldlist.Add(ef);
                    }
                }
            }
            catch (Exception erro)
            {
                sMsg = erro.Message;
                return null;
            }

            return fieldlist;
        }

        /// <summary>
        /// Account-transaction overload with identical matching, except that created extra fields
        /// are keyed by the RCCTPD, RCCSER and RCCNDC columns.
        /// </summary>
        public static ExtraFieldList pProcessaCamposExtraDocs(DataRow dtDOC, string sTable, string sMSSVersion, ref S50cBL18.AccountTransactionManager RCC, out string sMsg)
        {
            sMsg = "";
            ExtraFieldList fieldlist = new ExtraFieldListClass();
            List<camposUtilizador> lstcampos = new List<camposUtilizador>();

            transactionError = false;
            stransactionError = "";

            try
            {
                // preencher lista de campos extra
                lstcampos = pPreencheCamposUtilizador(dtDOC, sTable, sMSSVersion, out sMsg);

                bool bEncontrou = false;
                for (int i = 0; i < lstcampos.Count; i++)
                {
                    bEncontrou = false;
                    // verificar se existe o campo extra    
                    double nExtraID = dl_settings.DSOCache.ConfExtraFieldsProvider.FindExtraField(lstcampos[i].sCampo, "Documents");



                    if (nExtraID == 0)
                    {
                        foreach (System.Reflection.PropertyInfo pInfo in RCC.GetType().GetProperties())
                        {
                            if (pInfo.Name == lstcampos[i].sCampo)
                            {
                                if (pInfo.PropertyType.Name.ToUpper() == "STRING")
                                {
                                    pInfo.SetValue(RCC, lstcampos[i].sValue);
                                }
                                else
                                {
                                    pInfo.SetValue(RCC, MSSDUtils.cConversions.sysStringToInt(lstcampos[i].sValue));
                                }
                                bEncontrou = true;
                                break;
                            }
                        }

                        if (!bEncontrou)
                        {
                            throw new Exception(String.Format("O campo extra {0} dos documentos não existe no ERP.", lstcampos[i].sCampo));
                        }
                    }

                    if (!bEncontrou)
                    {
                        ConfExtraFields conf = dl_settings.DSOCache.ConfExtraFieldsProvider.GetConfExtraField(((short)nExtraID));

                        ExtraField ef = new ExtraFieldClass();

                        ef.TransDocument = dtDOC["RCCTPD"].ToString();
                        ef.TransSerial = dtDOC["RCCSER"].ToString();
                        ef.TransDocNumber = MSSDUtils.cConversions.sysStringToDouble(dtDOC["RCCNDC"].ToString());

                        ef.ExtraFieldID = (int)nExtraID;

                        if (conf.TextField)
                        {
                            ef.TextAnswer = lstcampos[i].sValue;
                        }

                        if (conf.NumberField)
                        {
                            ef.NumberAnswer = MSSDUtils.cConversions.sysStringToInt(lstcampos[i].sValue);
                        }


                        ef.BooleanAnswer = false;
                        ef.MemoAnswer = "";

                        fieldlist.Add(ef);
                    }
                }
            }
            catch (Exception erro)
            {
                sMsg = erro.Message;
                return null;
            }

            return fieldlist;
        }
        
        /* Função para processamento dos documentos de stock */
        public static bool pDocStock(DataRow dtDCC, DataRow[] dtDCL, DataTable dtLotes,  DataRow drCurrentSalesman, string sMSSVersion, out string sMsg)
        {
            // Imports one stock document (header dtDCC, lines dtDCL, optional lot rows dtLotes) as
            // a final stock transaction numbered from the row. Order matters: type and series are
            // validated; an existing document is reported as already integrated or, when DCCANU is
            // "S", voided and the method returns; otherwise header, extra fields and lines are
            // built, validated and saved, the number is recorded for the series, and a document
            // flagged voided is loaded back and deleted. Returns false with sMsg on failure.
            sMsg = "";
            string countryid = "";
            string taxregineid = "";
            bool bMsg = true;
            bool bProcessado = false;
            Zone zona = null;
            CurrencyDefinition currencyDefinition = null;
            transactionError = false;
            stransactionError = "";
            try
            {

                // A row from the RCC table on the stock path is refused before any ERP call.
                if (dtDCC.Table.TableName == "RCC")
                {
                    throw new Exception("Erro de conferência de categoria de documento. Existem recibos configurados com categoria diferente de Recibo");
                }

               //Documento válido e conferir se existe ou não flags erradas
                if (!system_settings.SystemSettings.WorkstationInfo.Document.IsInCollection(dtDCC["DCCTPD"].ToString()))
                {
                    throw new Exception(String.Format("O documento {0} não existe ou não foi preenchido corretamente", dtDCC["DCCTPD"].ToString()));
                }
                // The document definition is taken from the workstation's collection only after
                // IsInCollection confirmed the key.
                Document doc = system_settings.SystemSettings.WorkstationInfo.Document[dtDCC["DCCTPD"].ToString()];
                if (!system_settings.SystemSettings.DocumentSeries.IsInCollection(dtDCC["DCCSER"].ToString()))
                {
                    throw new Exception(String.Format("A série {0} não existe ou não foi preenchida corretamente", dtDCC["DCCSER"].ToString()));
                }

                // Only external series are accepted; the document number below comes from DCCNDC.
                if (system_settings.SystemSettings.DocumentSeries[dtDCC["DCCSER"].ToString()].SeriesType != SeriesTypeEnum.stExternal)
                {
                    throw new Exception(String.Format("A série {0} não está configurada para ser externa", dtDCC["DCCSER"].ToString()));
                }

                // A non-empty CFGPosto overrides the workstation ID in the shared system settings,
                // and the new value stays for later calls.
                if (MSSDatabase.cDatabase.pGetParValue("CFGPosto") != "")
                {
                    system_settings.SystemSettings.WorkstationInfo.WorkstationID = (short)MSSDUtils.cConversions.sysStringToInt(MSSDatabase.cDatabase.pGetParValue("CFGPosto"));
                }

                S50cSys18.DocumentTypeEnum docType = doc.TransDocType;
                if (doc.TransDocType != S50cSys18.DocumentTypeEnum.srpStockCategory)
                {
                    throw new Exception(String.Format("O documento {0} não é de stock", dtDCC["DCCTPD"].ToString()));
                }

                // The transaction is created with no front-office permission checks and final
                // behaviour, then initialised for type and series before the number is set.
                S50cBL18.BSOStockTransaction bso_stock_transaction = new S50cBL18.BSOStockTransactionClass();
                bso_stock_transaction.PermissionsType = S50cSys18.FrontOfficePermissionEnum.moNone;
                bso_stock_transaction.Transaction.TransBehavior = TransBehaviorEnum.tbFinal;
                bso_stock_transaction.InitNewTransaction(dtDCC["DCCTPD"].ToString(), dtDCC["DCCSER"].ToString());
              
                // DCCNDC must convert to a number above zero.
                if (MSSDUtils.cConversions.sysStringToDouble(dtDCC["DCCNDC"].ToString()) > 0)
                {
                    bso_stock_transaction.Transaction.TransDocNumber = MSSDUtils.cConversions.sysStringToDouble(dtDCC["DCCNDC"].ToString());
                }
                else
                {
                    throw new Exception("O número de documento não é superior a zero");
                }


                // Loading by type, series and number detects a previous import: with DCCANU "N" it
                // is an error, with "S" the next block voids it.
                if (bso_stock_transaction.LoadStockTransaction(docType, dtDCC["DCCSER"].ToString(), dtDCC["DCCTPD"].ToString(), MSSDUtils.cConversions.sysStringToDouble(dtDCC["DCCNDC"].ToString())))
                {
                    if (dtDCC["DCCANU"].ToString()=="N")
                    {
                        throw new Exception(String.Format("O documento {0} da série {1} número {2} já foi integrado!", dtDCC["DCCTPD"].ToString(), dtDCC["DCCSER"].ToString(), dtDCC["DCCNDC"].ToString()));
                    }
                }       

                // A document already present and flagged "S" is voided with the motive from piece
                // 11 of DCCACL, and nothing else is imported.
                if (bso_stock_transaction.LoadStockTransaction(docType, dtDCC["DCCSER"].ToString(), dtDCC["DCCTPD"].ToString(), MSSDUtils.cConversions.sysStringToDouble(dtDCC["DCCNDC"].ToString())))
                {
                    if (dtDCC["DCCANU"].ToString()=="S")
                    {
                        bso_stock_transaction.Transaction.VoidMotive = MSSDUtils.cStrings.sysExtractString(dtDCC["DCCACL"].ToString(), 11, MSSDUtils.cStrings.sMSSSEPACL).Replace(Convert.ToString(MSSDUtils.cStrings.sMSSETX), "");
                        if (!bso_stock_transaction.DeleteStockTransaction() )
                        {
                            throw new Exception(String.Format("Não foi possível anular o documento de stock {0} da série {1} número {2}", dtDCC["DCCTPD"].ToString(), dtDCC["DCCSER"].ToString(), dtDCC["DCCNDC"].ToString()));
                        }

                        bso_stock_transaction = null;

                        return true;
                    }
                }

                // Tax inclusion and transaction type are set on the common transaction as well as
                // on the stock transaction.
                S50cBL18.BSOCommonTransaction BSOCommonTrans = bso_stock_transaction.BSOCommonTransaction;

              
                // CFGIVAInc "1" makes line prices tax-included, so DCLPRU goes to
                // TaxIncludedPrice; any other value sends it to UnitPrice.
                if (MSSDatabase.cDatabase.pGetParValue("CFGIVAInc")=="1")
                {
                    bso_stock_transaction.TransactionTaxIncluded = true;
                    BSOCommonTrans.TransactionTaxIncluded = true;
                }
                else
                {
                    bso_stock_transaction.TransactionTaxIncluded = false;
                    BSOCommonTrans.TransactionTaxIncluded = false;
                }

                
                BSOCommonTrans.TransactionType = S50cSys18.DocumentTypeEnum.srpStockCategory;
               
                bso_stock_transaction.Transaction.TransDocType = S50cSys18.DocumentTypeEnum.srpStockCategory;
              
                // DCCDTE, when filled, is the delivery date; otherwise the document date DCCDTA is
                // reused.
                bso_stock_transaction.createDate = MSSDUtils.cConversions.sysMSSDateToDateTime(dtDCC["DCCDTA"].ToString());
                if (dtDCC["DCCDTE"].ToString() != "")
                {
                    bso_stock_transaction.ActualDeliveryDate = MSSDUtils.cConversions.sysMSSDateToDateTime(dtDCC["DCCDTE"].ToString());
                }
                else
                {
                    bso_stock_transaction.ActualDeliveryDate = MSSDUtils.cConversions.sysMSSDateToDateTime(dtDCC["DCCDTA"].ToString());

                }
               
                // DCCHOR must be exactly six digits in HHmmss, e.g. "143005" gives 14:30:05;
                // ParseExact supplies today's date and throws FormatException for any other shape,
                // failing the document.
                bso_stock_transaction.CreateTime = DateTime.ParseExact(dtDCC["DCCHOR"].ToString(), "HHmmss", System.Globalization.CultureInfo.InvariantCulture);

              
                // With a customer code the zone comes from that customer and the party is set only
                // when CheckPartyID accepts it; without one, the salesman row's zone is used and
                // no party is set.
                if (dtDCC["DCCCLI"].ToString() != "")
                {
                    cliente = dl_settings.DSOCache.CustomerProvider.GetCustomer(MSSDUtils.cConversions.sysStringToDouble(dtDCC["DCCCLI"].ToString()), false , true, "", false);
                    if (cliente == null)
                    {
                        throw new Exception("O cliente não existe no Sage 50c");
                    }
                    zona = dl_settings.DSOCache.ZoneProvider.GetZone(cliente.ZoneID);

                    bso_stock_transaction.PartyType = 0;

                    if (bso_stock_transaction.CheckPartyID(cliente.PartyID))
                    {
                        bso_stock_transaction.PartyID = cliente.PartyID;
                    }
                }
                else
                {
                    zona = dl_settings.DSOCache.ZoneProvider.GetZone((short)MSSDUtils.cConversions.sysStringToInt(drCurrentSalesman["USRS50CCodZona"].ToString()));
                    if (zona == null)
                    {
                        throw new Exception("A zona configurada na ficha do utilizador não existe");
                    }
                    
                }

                // A DCCPAI value selects that country with the zone's tax region; an empty one
                // falls back to the company's default country and tax region. Both values feed the
                // tax-group lookup of every line.
                if (dtDCC["DCCPAI"].ToString() != "")
                {
                  
                        countryid = dl_settings.DSOCache.CountryProvider.GetCountryCodesByISO(dtDCC["DCCPAI"].ToString()).CountryID;
                        taxregineid = zona.TaxRegionID;

                        BSOCommonTrans.CountryID = countryid;
                        BSOCommonTrans.TaxRegionID = taxregineid;
                    
                }
                else
                {
                    countryid = system_settings.SystemSettings.SystemInfo.DefaultCountryID;
                    taxregineid = system_settings.SystemSettings.SystemInfo.TaxRegionID;

                    BSOCommonTrans.CountryID = countryid;
                    BSOCommonTrans.TaxRegionID = taxregineid;
                }


                if (MSSDatabase.cDatabase.pGetParValue("CFGS50CCoin") == "")
                {
                    throw new Exception("O parâmetro da moeda não foi preenchido!");
                }

                if (!dl_settings.DSOCache.CurrencyProvider.CurrencyExists(MSSDatabase.cDatabase.pGetParValue("CFGS50CCoin")))
                {
                    throw new Exception("O parâmetro da moeda não foi preenchido corretamente!");
                }
                // The base currency comes from CFGS50CCoin and its exchange rate from that
                // currency's BuyExchange.
                bso_stock_transaction.BaseCurrency = MSSDatabase.cDatabase.pGetParValue("CFGS50CCoin");
                currencyDefinition = dl_settings.DSOCache.CurrencyProvider.GetCurrency(MSSDatabase.cDatabase.pGetParValue("CFGS50CCoin"), "");
                bso_stock_transaction.BaseCurrencyExchange = currencyDefinition.BuyExchange;

         

                bso_stock_transaction.Transaction.Comments = dtDCC["DCCOBS"].ToString();

                // DCCLCE selects the party address by number.
                bso_stock_transaction.Transaction.PartyAddressID = (short)MSSDUtils.cConversions.sysStringToInt(dtDCC["DCCLCE"].ToString());

                StockTransaction stockTransConta = bso_stock_transaction.Transaction;

                // Extra fields are attached to the same Transaction object the lines use; a null
                // list means a field matched neither an extra field nor a property, and its
                // message fails the document.
                ExtraFieldList DocExtraInfo = pProcessaCamposExtraDocs(dtDCC, "DCC", sMSSVersion,ref bso_stock_transaction, out sMsg);
                if ( DocExtraInfo != null )
                {
                    for (int i = 1; i <= DocExtraInfo.Count; i++)
                    {
                        stockTransConta.ExtraFieldList.Add(DocExtraInfo[((short)i)]);
                    }
                }
                else
                {
                    throw new Exception(sMsg);
                }

                /* loop para as linhas do documento de stock */
                string strConfig = MSSDatabase.cDatabase.pGetParValue("CFGChangeQuote");

                // Each line gets a new detail object; warehouses, item data, quantities, prices
                // and lots are filled on it before AddDetail.
                foreach (DataRow dtLinha in dtDCL)
                {
                    S50cBO18.ItemTransactionDetail item_trans_detail = new ItemTransactionDetailClass();

                    // The document definition is re-read for every line by the header's type code;
                    // its DOCDirection decides how warehouses are assigned.
                    DataRow dtDocrow = MSSDriver.cDriver.pGetDocumentByMSSCode(dtDCC["DCCTPD"].ToString(), out sMsg);

                    // Direction 2 moves stock from the warehouse in piece 4 of the salesman's
                    // USRACL to the one in piece 3, after checking both exist; the header
                    // warehouses are set as well.
                    if (MSSDUtils.cConversions.sysStringToInt(dtDocrow["DOCDirection"].ToString()) == 2)
                    {
                        DSOWarehouse dsowar = dl_settings.DSOCache.WarehouseProvider;
                        Int16 nwar = (Int16)MSSDUtils.cConversions.sysStringToInt(MSSDUtils.cStrings.sysExtractString(drCurrentSalesman["USRACL"].ToString(), 4, MSSDUtils.cStrings.sMSSSEPACL));
                        string description = null;
                        if (!dsowar.WarehouseExists(nwar, ref description))
                        {
                            throw new Exception(String.Format("O Armazém de origem {0} não existe no ERP",
                                    MSSDUtils.cStrings.sysExtractString(drCurrentSalesman["USRACL"].ToString(), 4, MSSDUtils.cStrings.sMSSSEPACL)));
                        }
                        item_trans_detail.WarehouseOutgoing = (Int16)MSSDUtils.cConversions.sysStringToInt(MSSDUtils.cStrings.sysExtractString(drCurrentSalesman["USRACL"].ToString(), 4, MSSDUtils.cStrings.sMSSSEPACL));
                        stockTransConta.WarehouseOutgoing.WarehouseID = (Int16)MSSDUtils.cConversions.sysStringToInt(MSSDUtils.cStrings.sysExtractString(drCurrentSalesman["USRACL"].ToString(), 4, MSSDUtils.cStrings.sMSSSEPACL));
                        dsowar = dl_settings.DSOCache.WarehouseProvider;
                        nwar = (Int16)MSSDUtils.cConversions.sysStringToInt(MSSDUtils.cStrings.sysExtractString(drCurrentSalesman["USRACL"].ToString(), 3, MSSDUtils.cStrings.sMSSSEPACL));
                        description = null;
                        if (!dsowar.WarehouseExists(nwar, ref description))
                        {
                            throw new Exception(String.Format("O Armazém de destino {0} não existe no ERP",
                                    MSSDUtils.cStrings.sysExtractString(drCurrentSalesman["USRACL"].ToString(), 3, MSSDUtils.cStrings.sMSSSEPACL)));
                        }
                        item_trans_detail.WarehouseID = (Int16)MSSDUtils.cConversions.sysStringToInt(MSSDUtils.cStrings.sysExtractString(drCurrentSalesman["USRACL"].ToString(), 3, MSSDUtils.cStrings.sMSSSEPACL));
                        item_trans_detail.WarehouseReceipt = (Int16)MSSDUtils.cConversions.sysStringToInt(MSSDUtils.cStrings.sysExtractString(drCurrentSalesman["USRACL"].ToString(), 3, MSSDUtils.cStrings.sMSSSEPACL));
                        stockTransConta.WarehouseReceipt.WarehouseID = (Int16)MSSDUtils.cConversions.sysStringToInt(MSSDUtils.cStrings.sysExtractString(drCurrentSalesman["USRACL"].ToString(), 3, MSSDUtils.cStrings.sMSSSEPACL));
                    }

                    // Direction 3 is the reverse: piece 3 is the origin and piece 4 the
                    // destination.
                    if (MSSDUtils.cConversions.sysStringToInt(dtDocrow["DOCDirection"].ToString()) == 3)
                    {

                        DSOWarehouse dsowar = dl_settings.DSOCache.WarehouseProvider;
                        Int16 nwar = (Int16)MSSDUtils.cConversions.sysStringToInt(MSSDUtils.cStrings.sysExtractString(drCurrentSalesman["USRACL"].ToString(), 3, MSSDUtils.cStrings.sMSSSEPACL));
                        string description = null;
                        if (!dsowar.WarehouseExists(nwar, ref description))
                        {
                            throw new Exception(String.Format("O Armazém de origem {0} não existe no ERP",
                                    MSSDUtils.cStrings.sysExtractString(drCurrentSalesman["USRACL"].ToString(), 3, MSSDUtils.cStrings.sMSSSEPACL)));
                        }
                        item_trans_detail.WarehouseOutgoing = (Int16)MSSDUtils.cConversions.sysStringToInt(MSSDUtils.cStrings.sysExtractString(drCurrentSalesman["USRACL"].ToString(), 3, MSSDUtils.cStrings.sMSSSEPACL));
                        stockTransConta.WarehouseOutgoing.WarehouseID = (Int16)MSSDUtils.cConversions.sysStringToInt(MSSDUtils.cStrings.sysExtractString(drCurrentSalesman["USRACL"].ToString(), 3, MSSDUtils.cStrings.sMSSSEPACL));
                        dsowar = dl_settings.DSOCache.WarehouseProvider;
                        nwar = (Int16)MSSDUtils.cConversions.sysStringToInt(MSSDUtils.cStrings.sysExtractString(drCurrentSalesman["USRACL"].ToString(), 4, MSSDUtils.cStrings.sMSSSEPACL));
                        description = null;
                        if (!dsowar.WarehouseExists(nwar, ref description))
                        {
                            throw new Exception(String.Format("O Armazém de destino {0} não existe no ERP",
                                    MSSDUtils.cStrings.sysExtractString(drCurrentSalesman["USRACL"].ToString(), 4, MSSDUtils.cStrings.sMSSSEPACL)));
                        }
                        item_trans_detail.WarehouseID = (Int16)MSSDUtils.cConversions.sysStringToInt(MSSDUtils.cStrings.sysExtractString(drCurrentSalesman["USRACL"].ToString(), 4, MSSDUtils.cStrings.sMSSSEPACL));
                        item_trans_detail.WarehouseReceipt = (Int16)MSSDUtils.cConversions.sysStringToInt(MSSDUtils.cStrings.sysExtractString(drCurrentSalesman["USRACL"].ToString(), 4, MSSDUtils.cStrings.sMSSSEPACL));
                        stockTransConta.WarehouseReceipt.WarehouseID = (Int16)MSSDUtils.cConversions.sysStringToInt(MSSDUtils.cStrings.sysExtractString(drCurrentSalesman["USRACL"].ToString(), 4, MSSDUtils.cStrings.sMSSSEPACL));
                    }

                    // For other directions a positive DCCARO sets the origin and DCCARD the
                    // destination; both write WarehouseID, so with DCCARO 1 and DCCARD 2 the line
                    // ends with WarehouseID 2, outgoing 1 and receipt 2.
                    if ((MSSDUtils.cConversions.sysStringToInt(dtDCC["DCCARO"].ToString()) > 0) && (MSSDUtils.cConversions.sysStringToInt(dtDocrow["DOCDirection"].ToString()) != 2) && (MSSDUtils.cConversions.sysStringToInt(dtDocrow["DOCDirection"].ToString()) != 3))
                    {
                        string description = null;
                        if (dl_settings.DSOCache.WarehouseProvider.WarehouseExists((Int16)MSSDUtils.cConversions.sysStringToInt(dtDCC["DCCARO"].ToString()), ref description))
                        {
                            item_trans_detail.WarehouseID = (Int16)MSSDUtils.cConversions.sysStringToInt(dtDCC["DCCARO"].ToString());
                            item_trans_detail.WarehouseOutgoing = (Int16)MSSDUtils.cConversions.sysStringToInt(dtDCC["DCCARO"].ToString());
                            stockTransConta.WarehouseOutgoing.WarehouseID = (Int16)MSSDUtils.cConversions.sysStringToInt(dtDCC["DCCARO"].ToString());
                        }
                        else
                        {
                            throw new Exception("O Armazém de origem " + dtDCC["DCCARO"].ToString() + " não existe no ERP");
                        }
                    }

                  
                    if ((MSSDUtils.cConversions.sysStringToInt(dtDCC["DCCARD"].ToString()) > 0) && (MSSDUtils.cConversions.sysStringToInt(dtDocrow["DOCDirection"].ToString()) != 2) && (MSSDUtils.cConversions.sysStringToInt(dtDocrow["DOCDirection"].ToString()) != 3))
                    {
                        string description = null;
                        if (dl_settings.DSOCache.WarehouseProvider.WarehouseExists((Int16)MSSDUtils.cConversions.sysStringToInt(dtDCC["DCCARD"].ToString()), ref description))
                        {
                            item_trans_detail.WarehouseID = (Int16)MSSDUtils.cConversions.sysStringToInt(dtDCC["DCCARD"].ToString());
                            item_trans_detail.WarehouseReceipt = (Int16)MSSDUtils.cConversions.sysStringToInt(dtDCC["DCCARD"].ToString());
                            stockTransConta.WarehouseReceipt.WarehouseID = (Int16)MSSDUtils.cConversions.sysStringToInt(dtDCC["DCCARD"].ToString());
                        }
                        else
                        {
                            throw new Exception("O Armazém de destino " + dtDCC["DCCARD"].ToString()  + " não existe no ERP");
                        }
                    }

                    // Line currency and create date copy header values, so the header must be
                    // complete before this loop.
                    item_trans_detail.BaseCurrency = stockTransConta.BaseCurrency;
                    item_trans_detail.CreateDate = stockTransConta.CreateDate;

                    if (dtLinha["DCLDTE"].ToString() != "")
                    {
                        item_trans_detail.ActualDeliveryDate = MSSDUtils.cConversions.sysMSSDateToDateTime(dtLinha["DCLDTE"].ToString());
                    }
                    else
                    {
                        item_trans_detail.ActualDeliveryDate = stockTransConta.ActualDeliveryDate;
                    }

                    item_trans_detail.PartyID = stockTransConta.PartyID;
                    item_trans_detail.PartyTypeCode = stockTransConta.PartyTypeCode;

                    // DCLLIN becomes the line ID, and processa_lotes uses the same DCLLIN to find
                    // the line's lot.
                    item_trans_detail.LineItemID = MSSDUtils.cConversions.sysStringToDouble(dtLinha["DCLLIN"].ToString());

                    string t_artigo = dtLinha["DCLART"].ToString();

                    bool bItemMsg = false;
                    // bItemMsg is passed by reference and reset before the retry.
                    Item item = dl_settings.DSOCache.ItemProvider.GetItemForTransactionDetail(dtLinha["DCLART"].ToString(), item_trans_detail.BaseCurrency, "", ref bItemMsg);
                    
                    // When CFGChangeQuote is "1", the code has a backtick and the first lookup
                    // failed, the lookup is retried with backticks turned into apostrophes, e.g.
                    // "AB`C" becomes "AB'C".
                    if ((item == null) && (strConfig == "1") && (MSSDUtils.cStrings.sysStringCount(dtLinha["DCLART"].ToString(), "`") > 0))
                    {
                        t_artigo = dtLinha["DCLART"].ToString().Replace("`", "'");
                        bItemMsg = false;
                        item = dl_settings.DSOCache.ItemProvider.GetItemForTransactionDetail(t_artigo, item_trans_detail.BaseCurrency, "", ref bItemMsg);
                    }

                        if (item != null)
                        {
                            item_trans_detail.ItemID = item.ItemID;

                            item_trans_detail.Description = item.Description;

                            item_trans_detail.TaxableGroupID = item.TaxableGroupID;

                            item_trans_detail.ItemType = item.ItemType;

                            item_trans_detail.FamilyID = item.Family.FamilyID;

                            item_trans_detail.UnitList = item.UnitList.Clone();

                            item_trans_detail.WeightUnitOfMeasure = item.WeightUnitOfMeasure;

                            item_trans_detail.WeightMeasure = item.WeightMeasure;

                            item_trans_detail.ItemTax = item.ItemTax;

                            item_trans_detail.ItemTax2 = item.ItemTax2;

                            item_trans_detail.ItemTax3 = item.ItemTax3;

                            item_trans_detail.ItemExtraInfo.ItemQuantityCalcFormula = item.ItemQuantityCalcFormula;

                            item_trans_detail.ItemType = item.ItemType;

                            // DCLUND is used when the item knows that unit, otherwise the item's
                            // default unit for stock documents; the branch below may replace it
                            // with DCLUN2.
                            if (item.UnitList.IsInCollection(dtLinha["DCLUND"].ToString()))
                            {
                                item_trans_detail.UnitOfSaleID = dtLinha["DCLUND"].ToString();
                            }
                            else
                            {
                                item_trans_detail.UnitOfSaleID = item.GetDefaultUnitForTransaction(S50cSys18.DocumentTypeEnum.srpStockCategory);
                            }
                            item_trans_detail.Quantity = MSSDUtils.cConversions.sysStringToDouble(dtLinha["DCLQT2"].ToString());



                            // Same unit in DCLUND and DCLUN2: Units is DCLQTD. Different units:
                            // DCLUN2 becomes the unit and Units is Quantity divided by the item's
                            // UnitConversion, e.g. DCLQT2 24 with a conversion of 12 gives 2.
                            if (dtLinha["DCLUND"].ToString() == dtLinha["DCLUN2"].ToString())
                            {

                                item_trans_detail.Quantity = MSSDUtils.cConversions.sysStringToDouble(dtLinha["DCLQT2"].ToString());

                                item_trans_detail.SetUnitOfSaleID(dtLinha["DCLUND"].ToString());

                                item_trans_detail.Units = MSSDUtils.cConversions.sysStringToDouble(dtLinha["DCLQTD"].ToString());

                            }
                            else
                            {
                                item_trans_detail.SetUnitOfSaleID(dtLinha["DCLUN2"].ToString());

                                item_trans_detail.UnitOfSaleID = dtLinha["DCLUN2"].ToString();

                                item_trans_detail.Quantity = MSSDUtils.cConversions.sysStringToDouble(dtLinha["DCLQT2"].ToString());
                                item_trans_detail.Units = item_trans_detail.Quantity / item.UnitConversion;
                            }

                            //se for preco/quantidade tem que ir o valor do campo DVQTM e nao o valor DVQT2

                            if (dtLinha["DCLTCL"].ToString() == "Q")
                            {
                                item_trans_detail.Quantity = MSSDUtils.cConversions.sysStringToDouble(dtLinha["DCLQTM"].ToString());
                            }

                            // Derived once unit and quantity are final: Quantity 24, Units 2 and
                            // UnitConversion 12 give PackQuantity 12 and StockUnits 2. Being
                            // doubles, a Units or UnitConversion of 0 yields infinity or NaN
                            // rather than an exception.
                            item_trans_detail.PackQuantity = item_trans_detail.Quantity / item_trans_detail.Units;
                            item_trans_detail.StockUnits = item_trans_detail.Quantity / item.UnitConversion;
                            item_trans_detail.UnitConversion = item.UnitConversion;


                        }
                        else
                        {
                            // An item not found even after the retry fails the whole document;
                            // nothing has been saved yet.
                            throw new Exception("O Artigo " + dtLinha["DCLART"].ToString() + " não existe");
                        }

                        // The tax group copied from the item is replaced by the group matching the
                        // line rate DCLTXI for the header's country and tax region.
                        item_trans_detail.TaxableGroupID = dl_settings.DSOCache.TaxesProvider.GetTaxableGroupIDFromTaxRate(MSSDUtils.cConversions.sysStringToDouble(dtLinha["DCLTXI"].ToString()), countryid, taxregineid);
                        
                        item_trans_detail.Quantity1 = 0;
                        item_trans_detail.Quantity2 = 0;
                        item_trans_detail.Quantity3 = 0;
                        item_trans_detail.Quantity4 = 0;

                        if (dtLinha["DCLOBS"].ToString() != "")
                        {
                            item_trans_detail.Comments = dtLinha["DCLOBS"].ToString();
                        }


                        // The price field follows the tax-included flag set from CFGIVAInc; DCLVLD
                        // is the discount value either way.
                        if (bso_stock_transaction.TransactionTaxIncluded)
                        {
                            item_trans_detail.TaxIncludedPrice = MSSDUtils.cConversions.sysStringToDouble(dtLinha["DCLPRU"].ToString());
                        }
                        else
                        {
                            item_trans_detail.UnitPrice = MSSDUtils.cConversions.sysStringToDouble(dtLinha["DCLPRU"].ToString());
                        }

                        item_trans_detail.DiscountValue = MSSDUtils.cConversions.sysStringToDouble(dtLinha["DCLVLD"].ToString());

                    
                        /* processar lotes */
                        item_trans_detail = processa_lotes(item_trans_detail, item, dtLinha, dtLotes, out sMsg);


                        // AddDetail receives the finished line; bMsg starts true and is passed by
                        // reference for every line.
                        bso_stock_transaction.AddDetail(item_trans_detail, ref bMsg);

                        item = null;
                }

                // A failed validation aborts only when an event handler supplied text in
                // stransactionError; a failure with no message goes on to the save, whose result
                // is checked next.
                if (!bso_stock_transaction.ValidateForSave() && stransactionError != "")
                {
                    throw new Exception(String.Format("Erro ao validar o documento {0} da série {1} número {2}, erro: {3}", dtDCC["DCCTPD"].ToString(), dtDCC["DCCSER"].ToString(), dtDCC["DCCNDC"].ToString(),stransactionError));
                }

                // A false save result fails the document with its type, series and number.
                if (!bso_stock_transaction.SaveDocumentEx(true, ref bProcessado))
                {
                    throw new Exception(String.Format("Erro ao gravar o documento {0} {1} {2}", dtDCC["DCCTPD"].ToString(), dtDCC["DCCSER"].ToString(), dtDCC["DCCNDC"].ToString()));
                }

                // After saving, the type, series and number go in a one-item list to
                // SaveDocSeriesNumberList for that type and series.
                DocumentSeriesNumberList dsnlista = new DocumentSeriesNumberListClass();
                DocumentSeriesNumber dsn = new DocumentSeriesNumberClass();

                dsn.TransDocumentID = dtDCC["DCCTPD"].ToString();
                dsn.Series = dtDCC["DCCSER"].ToString();
                dsn.DocNumber = MSSDUtils.cConversions.sysStringToDouble(dtDCC["DCCNDC"].ToString());

                dsnlista.Add(dsn);

                dl_settings.DSOCache.DocumentSeriesProvider.SaveDocSeriesNumberList(dsnlista, dtDCC["DCCTPD"].ToString(), dtDCC["DCCSER"].ToString());

                // A WarningError raised during the save or the series update surfaces here even
                // when both calls reported success.
                if (transactionError)
                {
                    throw new Exception(stransactionError);
                }


                /* verificar anulado */
                if (dtDCC["DCCANU"].ToString() == "S")
                {
                    // A document imported as voided is first saved in full, then loaded back and
                    // deleted with the motive from piece 11 of DCCACL; if the reload fails the
                    // method returns false although the save already happened.
                    if (bso_stock_transaction.LoadStockTransaction(docType, dtDCC["DCCSER"].ToString(), dtDCC["DCCTPD"].ToString(), MSSDUtils.cConversions.sysStringToDouble(dtDCC["DCCNDC"].ToString())))
                    {
                        bso_stock_transaction.Transaction.VoidMotive = MSSDUtils.cStrings.sysExtractString(dtDCC["DCCACL"].ToString(), 11, MSSDUtils.cStrings.sMSSSEPACL).Replace(Convert.ToString(MSSDUtils.cStrings.sMSSETX), "");
                        if (!bso_stock_transaction.DeleteStockTransaction())
                        {
                            throw new Exception(String.Format("Não foi possível anular o documento de stock {0} da série {1} número {2}", dtDCC["DCCTPD"].ToString(), dtDCC["DCCSER"].ToString(), dtDCC["DCCNDC"].ToString()));
                        }
                    }
                    else
                    {
                        throw new Exception(String.Format("Não foi possível fazer o carregamento do documento de stock {0} da série {1} número {2}", dtDCC["DCCTPD"].ToString(), dtDCC["DCCSER"].ToString(), dtDCC["DCCNDC"].ToString()));
                    }
                }
            }
            catch (Exception erro)
            {
                sMsg = erro.Message;
                return false;
            }

            return true;
        }
     
        /// <summary>
        /// Builds the tender lines of an account transaction from payment rows dtRCP. With no rows,
        /// one line of amount 0 uses the first defined tender type; otherwise each row gives one
        /// line through pagamentoGeral, refined by pagamentoCheque or pagamentoTB for cheque and
        /// transfer tenders. Flag -1 makes the party type come from conta. Errors are rethrown with
        /// a prefix, not returned in sMsg.
        /// </summary>
        private static S50cBO18.TenderLineItemList pagamentos(S50cBO18.AccountTransaction conta, S50cBL18.AccountTransactionManager trans_manager_conta,
                            DataRow[] dtRCP, DataRow drCurrentSalesman, double partid,out string sMsg)
        {
            sMsg = "";
            S50cBO18.TenderLineItemList tendeList = new S50cBO18.TenderLineItemListClass();
            Tender tt = new TenderClass();

            transactionError = false;
            stransactionError = "";

            try
            {
                if (dtRCP == null || dtRCP.Length == 0)
                {
                    tt = dl_settings.DSOCache.TenderProvider.GetFirstTenderType(TenderTypeEnum.srpDefined, TenderUseEnum.srpTender);
                   
                    S50cBO18.TenderLineItem linha = new S50cBO18.TenderLineItemClass();
                     linha = pagamentoGeral(linha, tt, drCurrentSalesman["USRS50CCodCaixa"].ToString(), 0, -1, partid, conta.CreateDate,
                                conta.PartyTypeCode, trans_manager_conta, out sMsg);
                    tendeList.Add(linha);
                }
                else
                {
                    foreach (DataRow linharcp in dtRCP)
                    {
                        tt = dl_settings.DSOCache.TenderProvider.GetTender((short)MSSDUtils.cConversions.sysStringToInt(linharcp["RCPTIP"].ToString()), "");
                        S50cBO18.TenderLineItem linha = new S50cBO18.TenderLineItemClass();
                        // The line amount is RCPVLD plus RCPVLO, e.g. 100 and 5.5 give 105.5; the
                        // till is the salesman's USRS50CCodCaixa.
                        linha = pagamentoGeral(linha, tt, drCurrentSalesman["USRS50CCodCaixa"].ToString(), MSSDUtils.cConversions.sysStringToDouble(linharcp["RCPVLD"].ToString()) + MSSDUtils.cConversions.sysStringToDouble(linharcp["RCPVLO"].ToString()), -1, partid, conta.CreateDate,
                                conta.PartyTypeCode ,trans_manager_conta ,out sMsg);

                        // pagamentoCheque resets Amount to RCPVLC, so for cheques RCPVLC rather
                        // than the sum becomes the line amount.
                        if (tt.TenderType == TenderTypeEnum.srpCheque)
                        {
                            linha = pagamentoCheque(linha, linharcp["RCPNMC"].ToString(),linharcp["RCPBAN"].ToString(),drCurrentSalesman["USRS50CCodCaixa"].ToString() ,
                                 MSSDUtils.cConversions.sysStringToDouble(linharcp["RCPVLC"].ToString()),linharcp["RCPDTC"].ToString(),trans_manager_conta ,out sMsg );
                        }

                        if (tt.TenderType == TenderTypeEnum.srpTransVirtual)
                        {
                            linha = pagamentoTB(linha, drCurrentSalesman, drCurrentSalesman["USRS50CCodCaixa"].ToString(), out sMsg);
                        }
                        tendeList.Add(linha);
                    }
                }
            }
            catch (Exception erro)
            {
                sMsg = erro.Message;
                // Helper errors arrive already prefixed, so messages nest, e.g. "Erro
                // Processamento pagamentos de recibos[Erro Processamento pagamento Cheque[...]]".
                throw new Exception("Erro Processamento pagamentos de recibos[" + sMsg + "]");
            }

            return tendeList;
        }

        /// <summary>
        /// Builds one tender line for a document payment of valor_pago. flag_cliente 1 makes it a
        /// customer line and 0 a supplier line; any other value passes the unchecked cast of -1 as
        /// party type. Cheque data comes from the DCPNMC, DCPBAN and DCPDTC columns of dtPag, with
        /// the cheque amount equal to valor_pago.
        /// </summary>
        private static S50cBO18.TenderLineItem pagamentos_documentos(S50cSys18.Tender Tender, DataRow dtPag, double valor_pago, DataRow drCurrentSalesman, DateTime CreateDate, double partyid, short flag_cliente ,out string sMsg)
        {
            sMsg = "";
            S50cBO18.TenderLineItem linha = new S50cBO18.TenderLineItemClass();

            transactionError = false;
            stransactionError = "";
            try
            {
                    linha = pagamentoGeral(linha, Tender, drCurrentSalesman["USRS50CCodCaixa"].ToString(), valor_pago, flag_cliente, partyid, CreateDate, unchecked((PartyTypeEnum)(-1)), null, out sMsg);
                    if (Tender.TenderType == TenderTypeEnum.srpCheque)
                    {
                        linha = pagamentoCheque(linha, dtPag["DCPNMC"].ToString(), dtPag["DCPBAN"].ToString(), drCurrentSalesman["USRS50CCodCaixa"].ToString() , valor_pago, dtPag["DCPDTC"].ToString(), null, out sMsg);
                    }

                    if (Tender.TenderType == TenderTypeEnum.srpTransVirtual)
                    {
                        linha = pagamentoTB(linha, drCurrentSalesman, drCurrentSalesman["USRS50CCodCaixa"].ToString() , out sMsg);
                    }
            }
            catch (Exception erro)
            {
                sMsg = erro.Message;
                throw new Exception("Erro Processamento pagamentos de documentos[" + sMsg + "]");
            }

            return linha;
        }

        /// <summary>
        /// Adds bank-transfer data to a line already filled by pagamentoGeral: bank and account
        /// numbers come from the salesman row, the account must be in the bank's account list, and
        /// the line's CreateDate becomes the transfer's accounting date.
        /// </summary>
        private static S50cBO18.TenderLineItem pagamentoTB(S50cBO18.TenderLineItem linha_pagamento, DataRow drCurrentSalesman, string caixa, out string sMsg)
        {
            sMsg = "";
            Int16 codbanco = (Int16)MSSDUtils.cConversions.sysStringToInt(drCurrentSalesman["USRS50CCodBanco"].ToString());
            Int16 conta = (Int16)MSSDUtils.cConversions.sysStringToInt(drCurrentSalesman["USRS50CCodigoConta"].ToString());

            Int16 flag = 0;
            S50cBO18.TenderWireTransfer linha_WireTransfer = new S50cBO18.TenderWireTransferClass();
           S50cBO18. Bank conta_bancario = new S50cBO18.BankClass();
            PartyBankAccount bank_account = new PartyBankAccountClass();

            transactionError = false;
            stransactionError = "";

            // These three checks run before the try, so their exceptions reach the caller without
            // the "pagamento TB" prefix.
            if (codbanco == 0)
            {
                throw new Exception("O parâmetro código do banco não foi preenchido!");
            }

            if (!dl_settings.DSOCache.BankProvider.BankExists(codbanco))
            {
                throw new Exception("Erro parâmetro código do banco não existe no ERP!");
            }

            if (conta == 0)
            {
                throw new Exception("O parâmetro código da conta não foi preenchido!");
            }

            try
            {

                conta_bancario = dl_settings.DSOCache.BankProvider.GetBank(codbanco);

                // Account lists are 1-based; the first account whose BankAccountID matches is
                // taken and flag records the hit.
                for (Int16 i = 1; i <= (conta_bancario.PartyInfo.AccountList.Count); i++)         
                {
                    if (conta_bancario.PartyInfo.AccountList[i].BankAccountID == conta)

                    {
                        flag = 1;
                        bank_account = conta_bancario.PartyInfo.AccountList[i];
                        break;
                    }
                }

                if (flag == 0)
                {
                    throw new Exception("Erro parâmetro código da conta não existe no ERP!");
                }

                linha_WireTransfer = linha_pagamento.TenderWireTransfer;
                linha_WireTransfer.AccountingDate = linha_pagamento.CreateDate;
                linha_WireTransfer.BankAccount = bank_account;
                // The same account object is set as both the bank account and the party bank
                // account of the transfer.
                linha_WireTransfer.PartyBankAccount = bank_account;
                linha_pagamento.TenderWireTransfer = linha_WireTransfer;

                // An empty till keeps whatever TillId pagamentoGeral set on the line.
                if (caixa != "")
                { 
                    linha_pagamento.TillId = caixa;
                }
            }
            catch (Exception erro)
            {
                sMsg = erro.Message;
                throw new Exception("Erro Processamento pagamento TB[" + sMsg + "]");
            }
            return linha_pagamento;

        }
        /// <summary>
        /// Fills the cheque part of a line and overwrites its Amount with valor_pago; unlike
        /// pagamentoGeral, a till is mandatory here.
        /// </summary>
        private static S50cBO18.TenderLineItem pagamentoCheque(S50cBO18.TenderLineItem linha_pagamento, string CheckSequenceNumber, string BankCode, string caixa, double valor_pago, string datacheque, S50cBL18.AccountTransactionManager accountTransactionManager ,out string sMsg)
        {
            sMsg = "";
            DataRow dtBanco = null;

            S50cBO18.TenderCheck check = new S50cBO18.TenderCheckClass();
           
            transactionError = false;
            stransactionError = "";

            try
            {
                // A bank code is resolved through the MSBAN table with single quotes doubled for
                // the SQL literal; if the query returns no row, Rows[0] throws and the cheque
                // fails with that message.
                if (BankCode != "")
                {
                    dtBanco = MSSDatabase.cDatabase.BO_RunQryWithResult("SELECT * FROM MSBAN WHERE BANCOD = '" + BankCode.Replace("'", "''") + "'", out sMsg).Rows[0];
                }

                check = linha_pagamento.TenderCheck;
                check.CheckSequenceNumber = CheckSequenceNumber;
                check.CheckAmount = valor_pago; 
                // datacheque is converted with sysMSSDateToDateTime into the deferred date.
                check.CheckDeferredDate = MSSDUtils.cConversions.sysMSSDateToDateTime(datacheque);

                if (BankCode != "")
                {
                    // The cheque's BankID receives the BANBSC-row column BANDSC of that row, not
                    // BankCode itself.
                    check.BankID = dtBanco["BANDSC"].ToString();
                }

                if (caixa != "")
                {
                    linha_pagamento.TillId = caixa;
                    check.TillId = caixa;
                }
                else
                {
                    throw new Exception("Erro parâmetro código de caixa não está preenchido!");
                }

                linha_pagamento.TenderCheck = check;

                linha_pagamento.Amount = valor_pago;
            }
            catch (Exception erro)
            {
                sMsg = erro.Message;
                throw new Exception("Erro Processamento pagamento Cheque[" + sMsg + "]");
            }

            return linha_pagamento;
        }

        /// <summary>
        /// Fills the common fields of a tender line: party type from flag_cliente (1 customer, 0
        /// supplier, otherwise the given PartyTypeCode), party ID, tender, currency from
        /// CFGS50CCoin, create date, amount, and till when given. Every payment path calls it
        /// first, so the later helpers can read CreateDate and TillId from the line.
        /// </summary>
        private static S50cBO18.TenderLineItem pagamentoGeral(S50cBO18.TenderLineItem linha_pagamento, S50cSys18.Tender Tender, string caixa, double valor_pago, short flag_cliente, double partyid, DateTime CreateDate, PartyTypeEnum PartyTypeCode, S50cBL18.AccountTransactionManager accountTransactionManager, out string sMsg)
        {
            sMsg = "";
            transactionError = false;
            stransactionError = "";
           
            try
            {
                if (flag_cliente == 1)
                {
                    linha_pagamento.PartyTypeCode = PartyTypeEnum.srpCustomer;
                }
                else if (flag_cliente == 0)
                {
                    linha_pagamento.PartyTypeCode = PartyTypeEnum.srpSupplier;
                }
                else
                {
                    linha_pagamento.PartyTypeCode = PartyTypeCode;
                }

                linha_pagamento.PartyID = partyid;
                
                linha_pagamento.Tender = Tender;
              
                // The tender currency is looked up for every line from the same parameter used as
                // the documents' base currency.
                linha_pagamento.TenderCurrency = dl_settings.DSOCache.CurrencyProvider.GetCurrency(MSSDatabase.cDatabase.pGetParValue("CFGS50CCoin"), "");

                linha_pagamento.CreateDate = CreateDate;

                linha_pagamento.Amount = valor_pago;
                if (caixa != "")
                {
                    linha_pagamento.TillId  = caixa;
                }

            }
           catch ( Exception erro )
           {
                sMsg = erro.Message;
                throw new Exception("Erro Processamento pagamento geral[" + sMsg + "]");
            }

            return linha_pagamento;
        }

        /// <summary>
        /// Fills lot data into a line's item properties, only when the system uses property items,
        /// the item has properties enabled and its PropertyID1 equals CFGS50CProprityLot ignoring
        /// case; otherwise the line comes back unchanged. Lot rows are matched on the line's
        /// DCLEXR, DCLTPD, DCLSER, DCLNDC and DCLLIN values. Errors are rethrown with a "lotes"
        /// prefix.
        /// </summary>
        private static S50cBO18.ItemTransactionDetail processa_lotes(S50cBO18.ItemTransactionDetail item_trans_detail, S50cBO18.Item item, DataRow dtLinha, DataTable dtLotes ,out string sMsg)
        {
            sMsg = "";
            string sProp = "";
            DataRow[] lote = null;
            DataRow row_lote = null;

            try
            {
                if (system_settings.SystemSettings.SystemInfo.UsePropertyItems && item.PropertyEnabled)
                {

                    sProp = MSSDatabase.cDatabase.pGetParValue("CFGS50CProprityLot");

                    if (item.PropertyID1.Equals(sProp, System.StringComparison.InvariantCultureIgnoreCase))
                    {
                        // resetar campos opcionais obrigatorios
                        item_trans_detail.ItemProperties.ResetValues();
                        
                        // fill in item properties identifiers
                        item_trans_detail.ItemProperties.PropertyID1 = item.PropertyID1;
                        item_trans_detail.ItemProperties.PropertyID2 = item.PropertyID2;
                        item_trans_detail.ItemProperties.PropertyID3 = item.PropertyID3;

                        // copy global settings
                        item_trans_detail.ItemProperties.ControlMode = item.PropertyControlMode;
                        item_trans_detail.ItemProperties.UseExpirationDate = item.PropertyUseExpirationDate;
                        item_trans_detail.ItemProperties.UseProductionDate = item.PropertyUseProductionDate;
                        item_trans_detail.ItemProperties.ExpirationDateControl = item.PropertyExpirationDateControl;
                        item_trans_detail.ItemProperties.MaximumQuantity = item.PropertyMaximumQuantity;
                        item_trans_detail.ItemProperties.UsePriceOnProp1 = item.UsePriceOnProp1;
                        item_trans_detail.ItemProperties.UsePriceOnProp2 = item.UsePriceOnProp2;
                        item_trans_detail.ItemProperties.UsePriceOnProp3 = item.UsePriceOnProp3;
                        item_trans_detail.ItemProperties.ControlType = item.PropertyControlType;

                        // The lot rows are found with DataTable.Select on the five key columns of
                        // the current line, each compared as quoted text.
                        string qry = "DCTEXR = '{0}' AND DCTTPD = '{1}' AND DCTSER = '{2}' AND DCTNDC = '{3}' AND DCTLIN = '{4}'";
                        if (dtLotes != null)
                        {
                            lote = dtLotes.Select(String.Format(qry, dtLinha["DCLEXR"].ToString(), dtLinha["DCLTPD"].ToString(),
                                dtLinha["DCLSER"].ToString(), dtLinha["DCLNDC"].ToString(), dtLinha["DCLLIN"].ToString()));

                            // No lot row leaves the reset properties without a lot value; one row
                            // fills them; more than one fails the line.
                            if (lote.Length != 0)
                            {
                                if (lote.Length == 1)
                                {
                                    row_lote = lote[0];

                                    
                                    item_trans_detail.ItemProperties.PropertyValue1 = row_lote["DCTLOT"].ToString();
                                    // "00000000" or an empty DCTDTL leaves the production date
                                    // unset, as does "99999999" or an empty DCTDVL for the
                                    // expiration date.
                                    if (row_lote["DCTDTL"].ToString() != "00000000" && row_lote["DCTDTL"].ToString()!="")
                                    {
                                        item_trans_detail.ItemProperties.ProductionDate =  MSSDUtils.cConversions.sysMSSDateToDateTime(row_lote["DCTDTL"].ToString());
                                    }
                                    if (row_lote["DCTDVL"].ToString() != "99999999" && row_lote["DCTDVL"].ToString() != "")
                                    {
                                        item_trans_detail.ItemProperties.ExpirationDate = MSSDUtils.cConversions.sysMSSDateToDateTime(row_lote["DCTDVL"].ToString());
                                    }
                                    // The lot quantity DCTQTD fills both physical quantity and
                                    // physical units.
                                    item_trans_detail.ItemProperties.PhysicalQty = MSSDUtils.cConversions.sysStringToDouble(row_lote["DCTQTD"].ToString());
                                    item_trans_detail.ItemProperties.PhysicalUnits = MSSDUtils.cConversions.sysStringToDouble(row_lote["DCTQTD"].ToString());
                                }
                                else if (lote.Length > 1)
                                {
                                    throw new Exception("Erro mais que um lote por linha no documento!");
                                }
                            }
                        }
                    }
                }
            }
            catch ( Exception erro)
            {
                sMsg = erro.Message;
                throw new Exception("Erro Processamento lotes [" + sMsg + "]");
            }

            return item_trans_detail;
        }

        /// <summary>
        /// Reads the field map for sTable and pairs each mapped ERP name with the value of the
        /// matching source column in linhadados. A map value FMDefValue such as "X.Name" yields the
        /// part after the first dot, with ´ removed; one holding several names separated by
        /// sMSSSEPACL is split piece by piece against the same pieces of the source value. Any
        /// exception gives null with the message in sMsg.
        /// </summary>
        private static List<camposUtilizador> pPreencheCamposUtilizador(DataRow linhadados, string sTable, string sMSSProductVersion, out string sMsg)
        {
            sMsg = "";


            List<camposUtilizador> camposextra = new List<camposUtilizador>();

            transactionError = false;
            stransactionError = "";


            try
            {
                // Salesman data and field maps are reloaded on every call, before the map rows for
                // sTable are read.
                MSSDriver.cDriver.pLoadSalesmanSync(out sMsg);
                MSSDriver.cDriver.pLoadFieldMaps(sMSSProductVersion, MSSDatabase.cDatabase.ERPs.YourWorkShop, true);

                DataRow[] dtCampos_Util = MSSDriver.cDriver.pGetCamposUtilizadorTable(sTable, out sMsg);

                if ((dtCampos_Util != null) && (dtCampos_Util.Length > 0))
                {
                    string sMSSField = "";
 
                    foreach (DataRow foundRow in dtCampos_Util)
                    {
                        sMSSField = MSSDriver.cDriver.pGetMSSField(foundRow, sTable);

                        string sERPField = foundRow["FMDefValue"].ToString();
                        string sNomeErp = "";

                        // Dotted definitions need a dot after the first character and a non-empty
                        // source value; with separators, "A.B<sep>C.D<sep>" counts two, so pieces
                        // 1 and 2 give names "B" and "D", each paired with the piece at the same
                        // position of the source value.
                        if ((sERPField != "") && (sERPField.IndexOf(".") > 0) && (linhadados[sMSSField].ToString()!=""))
                        {
                            int cNumCampos = sERPField.Count((char o) => o == MSSDUtils.cStrings.sMSSSEPACL);

                            if (cNumCampos > 0)
                            {
                                for (int c = 1; c <= cNumCampos; c++)
                                {
                                    sNomeErp = MSSDUtils.cStrings.sysExtractString(sERPField, c, MSSDUtils.cStrings.sMSSSEPACL);

                                    if ((sNomeErp != "") && (sNomeErp.IndexOf(".") > 0))
                                    {
                                        sNomeErp = sNomeErp.Substring(sNomeErp.IndexOf(".") + 1, sNomeErp.Length - (sNomeErp.IndexOf(".") + 1)).Replace("´","");
                                     
                                        camposextra.Add(new camposUtilizador(sNomeErp, MSSDUtils.cStrings.sysExtractString(linhadados[sMSSField].ToString(), c, MSSDUtils.cStrings.sMSSSEPACL)));
                                    }
                                }
                            }
                            else
                            {
                                // Single-name case: "A.B" gives "B" with the whole source value.
                                sERPField = sERPField.Substring(sERPField.IndexOf(".") + 1, sERPField.Length - (sERPField.IndexOf(".") + 1)).Replace("´", "");
                                camposextra.Add(new camposUtilizador(sERPField, linhadados[sMSSField].ToString()));
                            }

                        }
                        else if ((sERPField.Trim() != "") && (linhadados[sMSSField].ToString().Trim()!="") && (sERPField.Replace("\u0007", "").Replace("´","").Trim() != ""))
                        {
                            camposextra.Add(new camposUtilizador(sERPField, linhadados[sMSSField].ToString()));
                        }
                    }
                }
            }
            catch (Exception erro)
            {
                // Callers get null instead of a partial list; the extra-field methods then end in
                // their own catch and return null.
                camposextra = null;
                sMsg = erro.Message;
            }

            return camposextra;
        }
    }
}
