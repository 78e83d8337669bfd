// Stand-in for the ERP's .NET API, namespace S50cData18 (data layer): only the members the
// project calls. The stand-in raises the events below where it refuses something.
using S50cSys18;

namespace S50cData18
{
    public delegate void __DataManagerEvents_MessageEventHandler(string Prompt, int Flags, string Title, ref int Result);
    public delegate void __DataManagerEvents_WarningMessageEventHandler(int MessageID, ref string[] MessageParams);
    public delegate void __DataManagerEvents_WarningErrorEventHandler(int Number, string Source, string Description);

    public class GlobalSettings
    {
        public DataManager DataManager { get; } = new DataManager();

        // Releasing the data layer drops the open company's event sinks.
        public void Dispose()
        {
            SystemManager.Open.EventSinks.Clear();
        }
    }

    public class DataManager
    {
        public void CloseConnections() { }
    }

    public class DataManagerEventsClass
    {
        public event __DataManagerEvents_MessageEventHandler __DataManagerEvents_Event_Message;
        public event __DataManagerEvents_WarningMessageEventHandler __DataManagerEvents_Event_WarningMessage;
        public event __DataManagerEvents_WarningErrorEventHandler __DataManagerEvents_Event_WarningError;

        public DataManagerEventsClass()
        {
            SystemManager.Open.EventSinks.Add(this);
        }

        internal static void RaiseMessage(string Prompt)
        {
            foreach (DataManagerEventsClass sink in SystemManager.Open.EventSinks)
            {
                int result = 0;
                sink.__DataManagerEvents_Event_Message?.Invoke(Prompt, 0, "", ref result);
            }
        }

        internal static void RaiseWarningMessage(string Text)
        {
            foreach (DataManagerEventsClass sink in SystemManager.Open.EventSinks)
            {
                string[] messageParams = { Text };
                sink.__DataManagerEvents_Event_WarningMessage?.Invoke(0, ref messageParams);
            }
        }

        internal static void RaiseWarningError(string Description)
        {
            foreach (DataManagerEventsClass sink in SystemManager.Open.EventSinks)
            {
                sink.__DataManagerEvents_Event_WarningError?.Invoke(0, "", Description);
            }
        }
    }
}
