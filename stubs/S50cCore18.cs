// Stand-in for the ERP's .NET API, namespace S50cCore18: only the members the project calls.
namespace S50cCore18
{
    public class GlobalSettings
    {
        public void Dispose() { }
    }
}
