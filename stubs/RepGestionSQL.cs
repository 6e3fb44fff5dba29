// Stand-in for the maker's framework (RepGestionSQL): the current row of a query, as the task reads it.
using System;
using System.Data.Common;
using System.Globalization;

namespace RepGestionSQL
{
    public class SQLReaderResult
    {
        public SQLReaderResult(DbDataReader lecteur)
        {
            DataReader = new SQLDataReader(lecteur);
        }

        public SQLDataReader DataReader { get; private set; }
    }

    public class SQLDataReader
    {
        private readonly DbDataReader lecteur;

        public SQLDataReader(DbDataReader lecteur)
        {
            this.lecteur = lecteur;
        }

        public string GetString(int i)
        {
            return lecteur.IsDBNull(i) ? null : Convert.ToString(lecteur.GetValue(i), CultureInfo.InvariantCulture);
        }

        public DateTime GetDateTime(int i)
        {
            return lecteur.GetDateTime(i);
        }

        public decimal GetDecimal(int i)
        {
            return Convert.ToDecimal(lecteur.GetValue(i), CultureInfo.InvariantCulture);
        }

        public bool GetBoolean(int i)
        {
            return lecteur.GetBoolean(i);
        }

        public bool IsDBNull(int i)
        {
            return lecteur.IsDBNull(i);
        }
    }
}
