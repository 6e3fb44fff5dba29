// Stand-in for the maker's framework (ralrifen_Systeme.Utilitaire): SQL text for dates and IN lists.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ralrifen_Systeme.Utilitaire
{
    public static class StringSQL
    {
        public static string FormatSQLDateTime(DateTime date)
        {
            return date.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }

        public static string GenerationIN(IEnumerable<int> valeurs)
        {
            return string.Join(",", valeurs);
        }
    }
}
