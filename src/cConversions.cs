using System;
using System.Globalization;

namespace MSSDUtils
{
    public class cConversions
    {
        /* Números guardados como texto; vazio ou sem número dá 0 */
        public static double sysStringToDouble(string sValue)
        {
            double nValue = 0;
            if (!double.TryParse(sValue, NumberStyles.Float, CultureInfo.InvariantCulture, out nValue))
            {
                nValue = 0;
            }
            return nValue;
        }

        public static int sysStringToInt(string sValue)
        {
            return (int)sysStringToDouble(sValue);
        }

        /* Datas guardadas como texto yyyyMMdd; uma data inválida dá DateTime.MinValue */
        public static DateTime sysMSSDateToDateTime(string sDate)
        {
            DateTime dDate = DateTime.MinValue;
            if (!DateTime.TryParseExact(sDate, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dDate))
            {
                dDate = DateTime.MinValue;
            }
            return dDate;
        }
    }
}
