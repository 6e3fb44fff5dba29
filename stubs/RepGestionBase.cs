// Stand-in for the maker's framework (RepGestionBase): the context on the store database,
// whose queries run on PostgreSQL through Npgsql.
using System;
using Npgsql;
using RepCommon;
using RepGestionSQL;

namespace RepGestionBase
{
    public class ContexteMetier : ContexteReplicateur
    {
        public ContexteMetier(string chaineConnexion, object daemon) : base(daemon)
        {
            ChaineConnexion = chaineConnexion;
        }

        public string ChaineConnexion { get; private set; }

        public void SQLReader(string sql, Action<SQLReaderResult> lecture)
        {
            using (var connexion = new NpgsqlConnection(ChaineConnexion))
            {
                connexion.Open();
                using (var commande = new NpgsqlCommand(sql, connexion))
                using (var lecteur = commande.ExecuteReader())
                {
                    var resultat = new SQLReaderResult(lecteur);
                    while (lecteur.Read())
                    {
                        lecture(resultat);
                    }
                }
            }
        }
    }
}
