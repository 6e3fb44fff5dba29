/*
 * Integration tests that run TacheLORBEVIK against a fresh PostgreSQL database and check the zip
 * it leaves in the configured folder. BaseMagasin is an xUnit class fixture shared by the tests;
 * it builds the database from schema.sql and donnees.sql, with dates relative to today. Each test
 * gets its own daemon and output folder, which Dispose removes. Lancer runs the task, checks the
 * archive and its entry names, and returns each CSV's lines keyed by type. VerifierFichiers
 * compares those lines with Attendu after sorting the data rows, so the order of rows in the
 * export does not matter.
 */
using galreTo;
using MimeKit;
using NetworkLayer.Comm;
using Npgsql;
using RepGestionBase;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace LORBEVIK.Tests
{
    public class BaseMagasin
    {
        /// <summary>
        /// Recent is yesterday at 10:30 and Ancien is ten days ago. With the last run set to
        /// yesterday, the incremental test expects Recent rows kept and Ancien rows dropped. Jour
        /// is yesterday at midnight and fills date-only columns.
        /// </summary>
        public static readonly DateTime Recent = DateTime.Today.AddDays(-1).AddHours(10).AddMinutes(30);
        public static readonly DateTime Ancien = DateTime.Today.AddDays(-10).AddHours(9);
        public static readonly DateTime Jour = DateTime.Today.AddDays(-1);

        public BaseMagasin()
        {
            // LORBEVIK_TEST_DB must hold a connection string to a server where the user may create
            // databases. The random name keeps runs from sharing a database.
            var serveur = Environment.GetEnvironmentVariable("LORBEVIK_TEST_DB");
            var nom = "lorbevik_" + Guid.NewGuid().ToString("N");
            Executer(serveur, "CREATE DATABASE " + nom);
            ChaineConnexion = new NpgsqlConnectionStringBuilder(serveur) { Database = nom }.ConnectionString;
            // The placeholders {R}, {O} and {J} become Recent, Ancien and Jour; {A} becomes today
            // four years ago. The schema runs first, in the same batch as the data.
            var donnees = File.ReadAllText("donnees.sql")
                .Replace("{R}", Sql(Recent)).Replace("{O}", Sql(Ancien)).Replace("{J}", Sql(Jour)).Replace("{A}", Sql(DateTime.Today.AddYears(-4)));
            Executer(ChaineConnexion, File.ReadAllText("schema.sql") + donnees);
        }

        public string ChaineConnexion { get; private set; }

        private static string Sql(DateTime date) => date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

        /// <summary>
        /// Opens a connection for each call. CREATE DATABASE runs on the server's database from the
        /// variable, and the schema and data run on the new database.
        /// </summary>
        private static void Executer(string chaineConnexion, string sql)
        {
            using (var connexion = new NpgsqlConnection(chaineConnexion))
            using (var commande = new NpgsqlCommand(sql, connexion))
            {
                connexion.Open();
                commande.ExecuteNonQuery();
            }
        }
    }

    /// <summary>
    /// xUnit creates a new instance for each test, so the folder is per test while BaseMagasin's
    /// database is shared by the whole class.
    /// </summary>
    public class TacheLORBEVIKTests : IClassFixture<BaseMagasin>, IDisposable
    {
        /// <summary>
        /// The exact order the entries must have in the zip.
        /// </summary>
        private static readonly string[] Types = { "FOU", "MOD", "ART", "VEN", "LIG", "CCL", "PAI", "FLX", "COM", "LIV", "CLI" };
        /// <summary>
        /// r and o are how the export is expected to write the Recent and Ancien timestamps: day
        /// first, 24-hour clock. j is Jour as a date alone. The incremental test finds old rows by
        /// searching for o.
        /// </summary>
        private static readonly string r = Dh(BaseMagasin.Recent), o = Dh(BaseMagasin.Ancien), j = BaseMagasin.Jour.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
        private readonly BaseMagasin baseMagasin;
        /// <summary>
        /// Holds the daemon's tmp and mail folders and the depot folder. Dispose deletes it with
        /// all its contents.
        /// </summary>
        private readonly string dossier = Path.Combine(Path.GetTempPath(), "lorbevik-" + Guid.NewGuid().ToString("N"));

        public TacheLORBEVIKTests(BaseMagasin baseMagasin)
        {
            this.baseMagasin = baseMagasin;
        }

        public void Dispose()
        {
            Directory.Delete(dossier, true);
        }

        private static string Dh(DateTime date) => date.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);

        /// <summary>
        /// Expected file contents: a header, then one line per row. The empty defaults match
        /// options left at 0, as in the first test. The Options test passes the quoted values it
        /// expects.
        /// </summary>
        private static Dictionary<string, string[]> Attendu(string couleur = "", string matiere = "", string tailleBis = "")
        {
            // The four quoted values fill the first two classification pairs. The sixteen
            // semicolons leave the remaining columns empty.
            var classifications = "\"Femme\";\"F\";\"Robe\";\"FR\"" + new string(';', 16);
            var article = "\"MAG1-3760000000011\";\"3760000000011\";\"03760000000011\";\"MOD-1\"";
            return new Dictionary<string, string[]>
            {
                ["FOU"] = new[] { "id;date_modification;fournisseur;gln;code",
                    $"1;{r};\"Tissus \\\"Nord\\\"\";\"3012345000017\";\"12345678900011\"", $"2;{o};\"Atelier Sud\";\"\";\"\"" },
                ["MOD"] = new[] { "id;date_modification;produit;id_fournisseur;marque;collection;tva;couleur;matiere;classification_1_nom;classification_1_valeur;classification_2_nom;classification_2_valeur;classification_3_nom;classification_3_valeur;classification_4_nom;classification_4_valeur;classification_5_nom;classification_5_valeur;classification_6_nom;classification_6_valeur;classification_7_nom;classification_7_valeur;classification_8_nom;classification_8_valeur;classification_9_nom;classification_9_valeur;classification_10_nom;classification_10_valeur;",
                    $"1;{r};\"MOD-1\";1;\"Marque X\";\"Hiver\";20.0000;{couleur};{matiere};{classifications}",
                    $"2;{o};\"MOD-1\";1;\"Marque X\";\"Hiver\";20.0000;{couleur};{matiere};{classifications}" },
                ["ART"] = new[] { "id;date_modification;id_produit;sku;ean;gtin;article;quantite;reapro_auto;prix_achat_ht;prix_achat_moyen_pondere_ht;prix_vente_ht;prix_vente_ttc;taillle;taille_2",
                    $"1;{r};1;{article};5;true;10.00;10.50;1083.25;1299.90;\"M\";{tailleBis}", $"3;{o};2;{article};0;false;11.00;11.00;20.00;24.00;\"M\";{tailleBis}" },
                ["VEN"] = new[] { "id;date_modification;statut;id_client;code_postal;numero;date_vente;quantité;prix_vente_ht;prix_vente_ttc;prix_revient;montant_tva;montant_remise;marge;depuis_commande",
                    $"1;{r};VEN;1;\"75001\";5;{r};2;50.00;60.00;21.00;10.00;5.00;39.00;false",
                    $"2;{o};ANN;;\"69002\";1;{o};-1;-25.00;-30.00;-10.50;-5.00;0.00;-19.50;false",
                    $"3;{r};COMP;;\"\";2;{r};1;25.00;30.00;10.50;5.00;0.00;19.50;true" },
                ["LIG"] = new[] { "id;date_modification;statut;id_vente;id_article;numero;quantite;prix_vente_ttc;prix_vente_ht;prix_achat_ht;prix_achat_moyen_pondere_ht;taux_tva;montant_tva;montant_remise;marge;defectueux;retour",
                    $"1;{r};VEN;1;1;1;2;60.00;50.00;10.00;10.50;0.2000;10.00;5.00;39.00;false;false",
                    $"2;{o};COMP;2;1;1;-1;-30.00;-25.00;10.00;10.50;0.2000;-5.00;0.00;-19.50;true;true",
                    $"3;{r};ANN;3;1;1;1;30.00;25.00;10.00;10.50;0.2000;5.00;0.00;19.50;false;false" },
                ["CCL"] = new[] { "id;date_modification;id_client;type_carte;date_emission;date_fin_validite;date_dernière_utilisation;nb_utilisations;active;nb_points",
                    $"1;{r};1;\"Fidélité\";15/01/2025;;{j};3;true;\"120\"", $"2;{o};2;\"Fidélité\";01/03/2019;01/03/2020;;0;false;\"0\"" },
                ["PAI"] = new[] { "id;date_modification;id_vente;devise;montantdevise,;montant_euro;mode_reglement",
                    $"1;{r};1;EUR;60.00;60.00;\"Carte bancaire\"", $"2;{o};2;USD;-33.00;-30.00;\"Espèces\"" },
                ["FLX"] = new[] { "id;date_modification;type;date_mouvement;id_article;id_livraison;quantité;montant_ht;montant_ttc",
                    $"1;{r};RCF;{j};1;1;3;30.00;3899.70", $"2;{o};RCF;{j};1;2;1;10.00;1299.90", $"3;{r};RTF;{j};1;3;-1;-10.00;-1299.90",
                    $"4;{r};COS;{j};1;4;-2;-20.00;-2599.80", $"T1;{r};DEP;{j};1;T1;-2;-20.00;-2599.80" },
                ["COM"] = new[] { "id;date_modification;statut;id_fournisseur;date_commande;bon_commande;quantite;montant_achat_ht;montant_vente_ttc",
                    $"1;{r};ENV;1;{j};\"CDE-1\";8;80.00;300.00", $"2;{o};ANN;2;{j};\"CDE-2\";5;50.00;150.00" },
                ["LIV"] = new[] { "id;date_modification;statut;id_commande;id_fournisseur;date_livraison;bon_Reception;quantite;montant_achat_ht;montant_vente_ttc",
                    $"1;{r};REC;1;1;{j};BL-1;3;30.00;90.00", $"2;{o};ANN;;2;{j};BL-2;1;10.00;30.00" },
                ["CLI"] = new[] { "id;date_modification;code_postal;ville;pays", $"1;{r};\"75001\";\"Paris\";\"FRA\"", $"2;{o};\"\";\"\";\"\"" },
            };
        }

        private CronArgsLORBEVIK Configuration()
        {
            // The lowercase "ad42" must appear as AD42 in the file names. SynchroTotal set to now
            // gives the export checked by the first test. The depot folder does not exist before
            // the run.
            var configuration = new CronArgsLORBEVIK { NoAdherent = "ad42", URL = Path.Combine(dossier, "depot"), SynchroTotal = DateTime.Now };
            configuration.AdherentSync.Magasins.Add(1);
            return configuration;
        }

        private Dictionary<string, string[]> Lancer(CronArgsLORBEVIK configuration)
        {
            // Creating the VNWDaemon creates the tmp and mail folders under this test's folder.
            var ctx = new ContexteMetier(baseMagasin.ChaineConnexion, new VNWDaemon(dossier));
            // The last error-free run is yesterday. Any error reported by the task fails the test
            // before the archive is read.
            Assert.False(new TacheLORBEVIK().Executer(ctx, configuration, DateTime.Now.AddDays(-1)).IsError);

            // The depot folder must hold exactly one file, the zip.
            var zip = Assert.Single(Directory.GetFiles(configuration.URL));
            Assert.Matches(@"^VEGA-AD42-EXP-\d{14}\.zip$", Path.GetFileName(zip));
            // "VEGA-AD42-EXP-" is 14 characters long, so Substring(14, 14) takes the 14-digit
            // timestamp. Every CSV entry must carry that same timestamp.
            var horodatage = Path.GetFileName(zip).Substring(14, 14);
            using (var archive = ZipFile.OpenRead(zip))
            {
                Assert.Equal(Types.Select(t => $"VEGA-AD42-{t}-{horodatage}.csv"), archive.Entries.Select(e => e.FullName));
                // Splitting the name on '-' gives VEGA, AD42, the type and "timestamp.csv", so
                // index 2 is the type key.
                return archive.Entries.ToDictionary(e => e.Name.Split('-')[2], e =>
                {
                    using (var lecteur = new StreamReader(e.Open()))
                    {
                        // Splitting on '\n' drops the empty piece after a final newline. A '\r'
                        // would stay at the end of each line, and the comparison would fail,
                        // because no expected line ends in '\r'.
                        return Trier(lecteur.ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries));
                    }
                });
            }
        }

        /// <summary>
        /// Keeps the header first and sorts the rest ordinally; for example, rows "2;…" and "1;…"
        /// end up as "1;…" then "2;…".
        /// </summary>
        private static string[] Trier(IEnumerable<string> lignes) => lignes.Take(1).Concat(lignes.Skip(1).OrderBy(l => l, StringComparer.Ordinal)).ToArray();

        /// <summary>
        /// Only the listed types are compared. Expected lines are sorted the same way as the
        /// output.
        /// </summary>
        private static void VerifierFichiers(Dictionary<string, string[]> attendu, Dictionary<string, string[]> obtenu, params string[] types)
        {
            foreach (var type in types)
            {
                Assert.Equal(Trier(attendu[type]), obtenu[type]);
            }
        }

        [Fact]
        public void SynchroTotale_ExporteTroisAnsEtLesReferentielsEnEntier()
        {
            // SynchroTotal set to now: the expected files hold the old rows as well as the recent
            // ones.
            var obtenu = Lancer(Configuration());

            VerifierFichiers(Attendu(), obtenu, Types);
        }

        [Fact]
        public void ExecutionIncrementale_ExporteCeQuiAChangeDepuisTroisJoursAvantLaDerniere()
        {
            var configuration = Configuration();
            // SynchroTotal thirty days back, unlike one set to now, is expected to leave out every
            // row last changed on the Ancien date.
            configuration.SynchroTotal = DateTime.Now.AddDays(-30);

            var obtenu = Lancer(configuration);

            // Headers do not contain o, so they stay. For example, FOU keeps its header and row 1
            // but drops row 2.
            var attendu = Attendu().ToDictionary(f => f.Key, f => f.Value.Where(l => !l.Contains(o)).ToArray());
            VerifierFichiers(attendu, obtenu, Types);
        }

        /// <summary>
        /// Option numbers 3, 4 and 1 pick level values that fill the columns. 5, -1 and 9 match no
        /// level in the test data, so the columns stay empty.
        /// </summary>
        [Theory]
        [InlineData(3, 4, 1, "\"Lin\"", "\"XL\"", "\"Coton\"")]
        [InlineData(5, -1, 9, "", "", "")]
        public void Options_ChoisissentLaTableNiveauOuLaissentLaColonneVide(int couleur, int matiere, int tailleBis, string attenduCouleur, string attenduMatiere, string attenduTaille)
        {
            var configuration = Configuration();
            configuration.Couleur = couleur;
            configuration.Matiere = matiere;
            configuration.TailleBis = tailleBis;

            var obtenu = Lancer(configuration);

            // Only MOD and ART are compared, as they are the files that carry these columns.
            VerifierFichiers(Attendu(attenduCouleur, attenduMatiere, attenduTaille), obtenu, "MOD", "ART");
        }

        /// <summary>
        /// An empty subject falls back to the default text, which names the product given by
        /// LoadPack.ProductName. A non-empty subject is used as given.
        /// </summary>
        [Theory]
        [InlineData("", "Exportation de données Polaris terminée")]
        [InlineData("Export LORBEVIK", "Export LORBEVIK")]
        public void Envoi_DeposeLeZipParMailEtALUrl(string sujet, string sujetAttendu)
        {
            var configuration = Configuration();
            configuration.EmailAddress = "compta@exemple.fr";
            configuration.EmailSubject = sujet;

            Lancer(configuration);

            // The pickup-directory delivery writes the message as a single file in the mail
            // folder, and MimeKit parses it back.
            var message = MimeMessage.Load(Assert.Single(Directory.GetFiles(Path.Combine(dossier, "mail"))));
            Assert.Equal("compta@exemple.fr", Assert.Single(message.To.Mailboxes).Address);
            Assert.Equal(sujetAttendu, message.Subject);
            // The body is HTML, and this sentence from it must be present.
            Assert.Contains("d'une tâche automatisée Polaris consistant à produire un export de données.", message.HtmlBody);
            var piece = (MimePart)Assert.Single(message.Attachments);
            var zip = Assert.Single(Directory.GetFiles(configuration.URL));
            // The attachment carries the zip's own file name.
            Assert.Equal(Path.GetFileName(zip), piece.FileName);
            using (var contenu = new MemoryStream())
            {
                // Decoding the attachment's transfer encoding must give back the zip in the depot,
                // byte for byte.
                piece.Content.DecodeTo(contenu);
                Assert.Equal(File.ReadAllBytes(zip), contenu.ToArray());
            }
        }
    }
}
