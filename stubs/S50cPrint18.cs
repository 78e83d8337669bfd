// Stand-in for the ERP's .NET API, namespace S50cPrint18: only the members the project calls.
// Nothing is printed here.
namespace S50cPrint18
{
    public class GlobalSettings
    {
        public PrintingManager PrintingManager { get; } = new PrintingManager();

        public void Dispose() { }
    }

    public class PrintingManager { }
}
