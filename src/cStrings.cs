namespace MSSDUtils
{
    public class cStrings
    {
        /* Separador dos campos com vários valores (ACL) */
        public const char sMSSSEPACL = '\u0007';
        public const char sMSSETX = '\u0003';

        /* Campo nField (a contar de 1) do texto; vazio para lá do último */
        public static string sysExtractString(string sText, int nField, char cSeparator)
        {
            string[] aFields = sText.Split(cSeparator);
            if ((nField < 1) || (nField > aFields.Length))
            {
                return "";
            }
            return aFields[nField - 1];
        }

        /* Quantas vezes sPart aparece no texto */
        public static int sysStringCount(string sText, string sPart)
        {
            if (sPart == "")
            {
                return 0;
            }
            return (sText.Length - sText.Replace(sPart, "").Length) / sPart.Length;
        }
    }
}
