/*
 * Builds a periodic export of retail data as one zip archive of semicolon-separated CSV entries,
 * then sends it by e-mail. Run sets the date windows from the last error-free execution and clamps
 * the three niveau selectors. It then calls eleven exporters in a fixed order on one
 * ZipOutputStream; each opens its own entry, runs one SQL query and writes one line per row
 * through the formatting helpers. All exporters read the fields date, RefDate, RefDateFull and
 * RefDateMax, so Run must set these before any exporter runs. Once the archive is closed, the
 * temporary file goes to SendFiles with an HTML body and a subject.
 */
using ICSharpCode.SharpZipLib.Zip;
using LoadResources;
using NetworkLayer.Comm;
using NetworkLayer.Utilitaires;
using ralrifen_Systeme.Utilitaire;
using RepCommon;
using RepGestionBase;
using RepGestionSQL;
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace galreTo
{
    /// <summary>
    /// Cron task whose Run drives the whole export; the private exporters depend on state that Run
    /// sets before calling them.
    /// </summary>
    public class TacheLORBEVIK : CronTacheWithArgs<CronArgsLORBEVIK>
    {
        /// <summary>
        /// Start time of the run, stamped into every entry name and into the attachment name, so
        /// they all share one timestamp.
        /// </summary>
        private DateTime date;
        /// <summary>
        /// Lower bound on modification stamps for products, articles, sales, sale lines, payments,
        /// stock movements, orders and receptions.
        /// </summary>
        private DateTime RefDate = DateTime.MinValue;
        /// <summary>
        /// Lower bound for suppliers, loyalty cards and clients. Run assigns it only on an
        /// incremental run; on a full run it keeps its current value (MinValue on a fresh
        /// instance), so those three exports then take every row.
        /// </summary>
        private DateTime RefDateFull = DateTime.MinValue;
        /// <summary>
        /// Floor on business dates (date_vte, date_ent, datevaleur), applied by the sale, sale
        /// line, payment, stock movement and order exports.
        /// </summary>
        private DateTime RefDateMax = DateTime.MinValue;

        public TacheLORBEVIK() : base()
        {

        }

        /// <summary>
        /// Computes the windows, normalises the configuration, writes the archive to a temporary
        /// file and mails it. An exception from any query or write leaves the method before
        /// SendFiles is reached.
        /// </summary>
        protected override void Run(ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs)
        {

            // GetNameFile reads this value, so it must be set before the first exporter names its
            // entry.
            date = DateTime.Now;
            RefDate = LastExecutionWithoutErrorBase;
            // Fixed at three years back on every run, whether full or incremental.
            RefDateMax = DateTime.Now.AddYears(-3);

            // A SynchroTotal later than the base date requests a full resend: RefDate goes back
            // three years, and RefDateFull is left untouched.
            if (_Configuration.SynchroTotal > RefDate)
            {
                RefDate = DateTime.Now.AddYears(-3);
            }
            else
            {
                // Incremental run with a three-day overlap, so rows changed shortly before the
                // base date are sent again. Example: a base date D gives RefDate = D minus 3 days,
                // and RefDateFull takes that same value.
                RefDate = RefDate.AddDays(-3);
                RefDateFull = RefDate;
            }



            // Set before any export work; nothing below sets it back to true.
            OutArgs.IsError = false;

            // Couleur, Matiere and TailleBis choose which niveau table feeds a column, and any
            // value outside 0..4 becomes 0. At 0 the queries still join a default table (2, 1 and
            // 4 respectively), but the exporters leave that column empty. Example: a Couleur of 7
            // becomes 0, so Produit joins niveau2 and writes an empty couleur field.
            if(_Configuration.Couleur < 0 || _Configuration.Couleur > 4)
            {
                _Configuration.Couleur = 0;
            }

            if (_Configuration.Matiere < 0 || _Configuration.Matiere > 4)
            {
                _Configuration.Matiere = 0;
            }

            if (_Configuration.TailleBis < 0 || _Configuration.TailleBis > 4)
            {
                _Configuration.TailleBis = 0;
            }

            // Temporary path from the daemon; the archive is built on disk there and later
            // attached by SendFiles.
            var tmp = ((VNWDaemon)ctx.Daemon).GetNewTmpFilename();

            // Both streams are disposed at the end of these blocks, which finishes the zip and
            // completes the file before SendFiles attaches it; that is why the mail step comes
            // after them.
            using(var stream = new FileStream(tmp, FileMode.Create))
            {
                using (ZipOutputStream zip = new ZipOutputStream(stream))
                {
                    // This call order fixes the order of entries inside the archive. Each exporter
                    // calls PutNextEntry and disposes its writer before returning, so its buffered
                    // text lands in its own entry before the next one starts.
                    Fournisseur(ctx, zip);
                    Produit(ctx, zip);
                    Article(ctx, zip);
                    Vte(ctx, zip);
                    DetVte(ctx, zip);
                    CarteFid(ctx, zip);
                    Payement(ctx, zip);
                    Stock(ctx, zip);
                    Commande(ctx, zip);
                    Reception(ctx, zip);
                    Client(ctx, zip);
                }
            }

            var MailBodyLines = new StringBuilder();
            // HTML body; each sentence goes through LoadPack for translation, while the markup and
            // class attributes stay fixed.
            MailBodyLines.AppendLine("<p class=\"hello\">");
            MailBodyLines.AppendLine(LoadPack.Translate("Bonjour,"));
            MailBodyLines.AppendLine("</p>");
            MailBodyLines.AppendLine("<p>");
            // StringFormat puts the product name into the translated sentence at {0}.
            MailBodyLines.AppendLine(LoadPack.StringFormat("Vous recevez ce message car vous êtes marqué comme étant le destinataire d'une tâche automatisée {0} consistant à produire un export de données.", LoadPack.ProductName));
            MailBodyLines.AppendLine("</p>");
            MailBodyLines.AppendLine("<p>");
            MailBodyLines.AppendLine(LoadPack.Translate("Cette exportation étant terminée, vous en trouverez, jointe à ce message électronique, une copie au format CSV."));
            MailBodyLines.AppendLine("</p>");
            MailBodyLines.AppendLine("<p class=\"sign\">");
            MailBodyLines.AppendLine(LoadPack.Translate("Le robot de tâches automatisées."));
            MailBodyLines.AppendLine("</p>");


            // An empty configured subject falls back to a translated default. Only string.Empty is
            // tested, so a null subject is passed on as null.
            var EmailSubject = _Configuration.EmailSubject;
            if (EmailSubject == string.Empty)
            {
                EmailSubject = LoadPack.Translate("Exportation de données Polaris terminée");
            }

            // Attaches the single temporary file under the name from GetNameFile("EXP", true),
            // shaped like VEGA-<NOADHERENT>-EXP-<yyyyMMddHHmmss>.zip.
            SendFiles(ctx, _Configuration.URL, _Configuration.EmailAddress, NoProfil, "", EmailSubject , MailBodyLines.ToString(), new[] { tmp }, new[] { GetNameFile("EXP", true) }, true, false);
        }

        /// <summary>
        /// Builds names as VEGA-{NoAdherent}-{type}-{timestamp}.{csv or zip}, with both text parts
        /// upper-cased and the timestamp taken from the date field. Example: NoAdherent "ab12",
        /// type "fou" and zip false give VEGA-AB12-FOU- followed by 14 digits and .csv. NoAdherent
        /// must not be null, because ToUpper is called on it.
        /// </summary>
        private string GetNameFile(string type, bool zip = false)
        {
            return string.Format("VEGA-{0}-{1}-{2:yyyyMMddHHmmss}.{3}", _Configuration.NoAdherent.ToUpper(), type.ToUpper(), date, zip ? "zip" : "csv");
        }

        /// <summary>
        /// Quotes a text field for the CSV. A null becomes an empty string, surrounding whitespace
        /// is trimmed, and each double quote gets a backslash before it. Example: the text  say
        /// "hi"  with spaces around becomes "say \"hi\"" with the outer quotes added. Semicolons
        /// inside the text stay as they are, enclosed by the quotes.
        /// </summary>
        private string GetChaine(string chaine)
        {
            if(chaine == null)
            {
                chaine = "";
            }

            return "\"" + chaine.Trim().Replace("\"", "\\\"") + "\"";
        }

        /// <summary>
        /// Day, month and year only. The custom format uses the current culture, so '/' becomes
        /// that culture's date separator.
        /// </summary>
        private string GetDate(DateTime date)
        {
            return string.Format("{0:dd/MM/yyyy}", date);
        }

        /// <summary>
        /// 24-hour time; ':' is replaced by the current culture's time separator.
        /// </summary>
        private string GetHeure(DateTime date)
        {
            return string.Format("{0:HH:mm:ss}", date);
        }

        /// <summary>
        /// Used for every date_modification column; the same culture rules as GetDate and GetHeure
        /// apply.
        /// </summary>
        private string GetDateHeure(DateTime date)
        {
            return string.Format("{0:dd/MM/yyyy HH:mm:ss}", date);
        }

        /// <summary>
        /// Two decimals in the invariant culture: a '.' separator and no digit grouping. Example:
        /// 1234.5 becomes 1234.50, and -3 becomes -3.00.
        /// </summary>
        private string GetMontant(decimal montant)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:F2}", montant);
        }

        /// <summary>
        /// Four decimals in the invariant culture. Unlike GetMontant, the n format adds comma
        /// grouping. Example: 0.2 becomes 0.2000, and 1234.5 becomes 1,234.5000.
        /// </summary>
        private string GetMontantTVA(decimal montant)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:n4}", montant);
        }

        /// <summary>
        /// Writes lower-case true or false; a null value is written as false.
        /// </summary>
        private string GetBoolean(bool? b)
        {
            if(b == null)
            {
                return "false";
            }

            // bool.ToString yields True or False, hence the lower-casing.
            return b.ToString().ToLower();
        }

        /// <summary>
        /// Supplier export (entry FOU). It is filtered on RefDateFull only, so a full run sends
        /// every supplier, and no store filter applies.
        /// </summary>
        private void Fournisseur(ContexteReplicateur ctx, ZipOutputStream zip)
        {
            zip.PutNextEntry(new ZipEntry(GetNameFile("FOU")));
            // The writer sits on a NonClosingStream around the zip. Disposing it at the end of the
            // block flushes its 512-character buffer into the current entry, and the zip must stay
            // open for the exporters that follow.
            using (StreamWriter file = new StreamWriter(new NonClosingStream(zip), Encoding.UTF8, 512))
            {
                // The five query columns map one to one onto these headers; the siret column fills
                // code.
                file.WriteLine("id;date_modification;fournisseur;gln;code");
                ((ContexteMetier)ctx).SQLReader(string.Format("SELECT no_fournisseur, t_lastmodif, nom,  gln, siret FROM fournisseur WHERE t_lastmodif >= '{0}'", StringSQL.FormatSQLDateTime(RefDateFull)), delegate (SQLReaderResult resultat)
                {
                    // Columns are read by position, and i advances once per column, so the write
                    // order must match the SELECT list. Only text columns pass through GetChaine;
                    // ids are written unquoted.
                    int i = 0;
                    file.Write(resultat.DataReader.GetString(i++));
                    file.Write(';');
                    file.Write(GetDateHeure(resultat.DataReader.GetDateTime(i++)));
                    file.Write(';');
                    file.Write(GetChaine(resultat.DataReader.GetString(i++)));
                    file.Write(';');
                    file.Write(GetChaine(resultat.DataReader.GetString(i++)));
                    file.Write(';');
                    file.WriteLine(GetChaine(resultat.DataReader.GetString(i++)));
                });
            }


        }

        /// <summary>
        /// Product export (entry MOD), one row per critmod. The subquery walks up to ten
        /// classification levels down from each root (t_niveau = 0). It is joined wherever any
        /// level equals the model's classification, so a model classified at a level that has
        /// children gets one row per descendant path. The row is due when the later of the model
        /// and critmod stamps reaches RefDate.
        /// </summary>
        private void Produit(ContexteReplicateur ctx, ZipOutputStream zip)
        {
            zip.PutNextEntry(new ZipEntry(GetNameFile("MOD")));
            using (StreamWriter file = new StreamWriter(new NonClosingStream(zip), Encoding.UTF8, 512))
            {
                // Twenty-nine named columns: nine fixed ones, then a name and a code for each of
                // the ten classification levels.
                file.WriteLine("id;date_modification;produit;id_fournisseur;marque;collection;tva;couleur;matiere;classification_1_nom;classification_1_valeur;classification_2_nom;classification_2_valeur;classification_3_nom;classification_3_valeur;classification_4_nom;classification_4_valeur;classification_5_nom;classification_5_valeur;classification_6_nom;classification_6_valeur;classification_7_nom;classification_7_valeur;classification_8_nom;classification_8_valeur;classification_9_nom;classification_9_valeur;classification_10_nom;classification_10_valeur;");
                ((ContexteMetier)ctx).SQLReader(string.Format(@"select c.no_critmod, GREATEST(m.t_lastmaj, c.t_lastmaj), code_modele, (SELECT min(no_fournisseur) FROM lienfourmarque as lfm WHERE lfm.no_marque = m.no_marque), ma.nom,
co.libelle, (SELECT taux FROM taxe as t LEFT JOIN tauxtaxe USING(no_taxe) WHERE t.no_groupe_taxe = m.no_groupe_taxe and t.no_pays = 1949696 and date_debut <= now() and date_fin >= now()),
nc.libelle, nm.libelle, cl1, cc1, cl2, cc2, cl3, cc3, cl4, cc4, cl5, cc5, cl6, cc6, cl7, cc7, cl8, cc8, cl9, cc9, cl10, cc10
FROM critmod as c
LEFT JOIN modele as m USING(no_modele)
LEFT JOIN marque as ma USING(no_marque)
LEFT JOIN collection as co USING(no_collection)
LEFT JOIN niveau{0} as nc USING(no_niveau{0})
LEFT JOIN niveau{1} as nm USING(no_niveau{1})
LEFT JOIN (SELECT c1.libelle as cl1, c1.t_coderef as cc1, 
c2.libelle as cl2, c2.t_coderef as cc2,
c3.libelle as cl3, c3.t_coderef as cc3,
c4.libelle as cl4, c4.t_coderef as cc4,
c5.libelle as cl5, c5.t_coderef as cc5,
c6.libelle as cl6, c6.t_coderef as cc6,
c7.libelle as cl7, c7.t_coderef as cc7,
c8.libelle as cl8, c8.t_coderef as cc8,
c9.libelle as cl9, c9.t_coderef as cc9,
c10.libelle as cl10, c10.t_coderef as cc10,
c1.no_classification as cn1,	
c2.no_classification as cn2,
c3.no_classification as cn3,
c4.no_classification as cn4,
c5.no_classification as cn5,		   
c6.no_classification as cn6,		   
c7.no_classification as cn7,		   
c8.no_classification as cn8,		   
c9.no_classification as cn9,	
c10.no_classification as cn10
FROM classification as c1 
LEFT JOIN classification as c2 ON(c1.no_classification = c2.no_classificationlien)
LEFT JOIN classification as c3 ON(c2.no_classification = c3.no_classificationlien)
LEFT JOIN classification as c4 ON(c3.no_classification = c4.no_classificationlien)
LEFT JOIN classification as c5 ON(c4.no_classification = c5.no_classificationlien)
LEFT JOIN classification as c6 ON(c5.no_classification = c6.no_classificationlien)
LEFT JOIN classification as c7 ON(c6.no_classification = c7.no_classificationlien)
LEFT JOIN classification as c8 ON(c7.no_classification = c8.no_classificationlien)
LEFT JOIN classification as c9 ON(c8.no_classification = c9.no_classificationlien)
LEFT JOIN classification as c10 ON(c9.no_classification = c10.no_classificationlien)
WHERE c1.t_niveau = 0) as cl 
ON(cn1 = m.no_classification or 
cn2 = m.no_classification or
cn3 = m.no_classification or
cn4 = m.no_classification or  
cn5 = m.no_classification or  
cn6 = m.no_classification or  
cn7 = m.no_classification or
cn8 = m.no_classification or  
cn9 = m.no_classification or  
cn10 = m.no_classification) WHERE GREATEST(m.t_lastmaj, c.t_lastmaj) >= '{2}'", _Configuration.Couleur == 0 ? 2 : _Configuration.Couleur, _Configuration.Matiere == 0 ? 1 : _Configuration.Matiere, StringSQL.FormatSQLDateTime(RefDate)), delegate (SQLReaderResult resultat)
                {
                    // id_fournisseur is the smallest no_fournisseur linked to the model's brand.
                    // tva is the taux whose date_debut and date_fin span now() for the model's tax
                    // group and the fixed no_pays, written with four decimals.
                    int i = 0;
                    file.Write(resultat.DataReader.GetString(i++));
                    file.Write(';');
                    file.Write(GetDateHeure(resultat.DataReader.GetDateTime(i++)));
                    file.Write(';');
                    file.Write(GetChaine(resultat.DataReader.GetString(i++)));
                    file.Write(';');
                    file.Write(resultat.DataReader.GetString(i++));
                    file.Write(';');
                    file.Write(GetChaine(resultat.DataReader.GetString(i++)));
                    file.Write(';');
                    file.Write(GetChaine(resultat.DataReader.GetString(i++)));
                    file.Write(';');
                    file.Write(GetMontantTVA(resultat.DataReader.GetDecimal(i++)));
                    file.Write(';');
                    // With Couleur at 0 the joined label is still selected. i is advanced without
                    // writing so later columns stay aligned, and the field stays empty between its
                    // separators.
                    if(_Configuration.Couleur > 0)
                    {
                        file.Write(GetChaine(resultat.DataReader.GetString(i++)));
                    } else
                    {
                        i++;
                    }
                    file.Write(';');
                    // Same skip rule for Matiere, whose default table is niveau1.
                    if (_Configuration.Matiere > 0)
                    {
                        file.Write(GetChaine(resultat.DataReader.GetString(i++)));
                    }
                    else
                    {
                        i++;
                    }
                    file.Write(';');
                    // Level 1 name and code, taken from the root row c1 of the subquery.
                    file.Write(GetChaine(resultat.DataReader.GetString(i++)));
                    file.Write(';');
                    file.Write(GetChaine(resultat.DataReader.GetString(i++)));

                    file.Write(';');
                    // Levels 2 to 10 come from LEFT JOINs and are NULL past the end of a path. The
                    // i++ inside the test moves past the column whether or not it is NULL, so the
                    // read uses i - 1; a NULL leaves the field empty.
                    if (!resultat.DataReader.IsDBNull(i++))
                    {
                        file.Write(GetChaine(resultat.DataReader.GetString(i - 1)));
                    }

                    file.Write(';');
                    if (!resultat.DataReader.IsDBNull(i++))
                    {
                        file.Write(GetChaine(resultat.DataReader.GetString(i - 1)));
                    }

                    file.Write(';');
                    if (!resultat.DataReader.IsDBNull(i++))
                    {
                        file.Write(GetChaine(resultat.DataReader.GetString(i - 1)));
                    }

                    file.Write(';');
                    if (!resultat.DataReader.IsDBNull(i++))
                    {
                        file.Write(GetChaine(resultat.DataReader.GetString(i - 1)));
                    }

                    file.Write(';');
                    if (!resultat.DataReader.IsDBNull(i++))
                    {
                        file.Write(GetChaine(resultat.DataReader.GetString(i - 1)));
                    }

                    file.Write(';');
                    if (!resultat.DataReader.IsDBNull(i++))
                    {
                        file.Write(GetChaine(resultat.DataReader.GetString(i - 1)));
                    }

                    file.Write(';');
                    if (!resultat.DataReader.IsDBNull(i++))
                    {
                        file.Write(GetChaine(resultat.DataReader.GetString(i - 1)));
                    }

                    file.Write(';');
                    if (!resultat.DataReader.IsDBNull(i++))
                    {
                        file.Write(GetChaine(resultat.DataReader.GetString(i - 1)));
                    }

                    file.Write(';');
                    if (!resultat.DataReader.IsDBNull(i++))
                    {
                        file.Write(GetChaine(resultat.DataReader.GetString(i - 1)));
                    }

                    file.Write(';');
                    if (!resultat.DataReader.IsDBNull(i++))
                    {
                        file.Write(GetChaine(resultat.DataReader.GetString(i - 1)));
                    }

                    file.Write(';');
                    if (!resultat.DataReader.IsDBNull(i++))
                    {
                        file.Write(GetChaine(resultat.DataReader.GetString(i - 1)));
                    }

                    file.Write(';');
                    if (!resultat.DataReader.IsDBNull(i++))
                    {
                        file.Write(GetChaine(resultat.DataReader.GetString(i - 1)));
                    }

                    file.Write(';');
                    if (!resultat.DataReader.IsDBNull(i++))
                    {
                        file.Write(GetChaine(resultat.DataReader.GetString(i - 1)));
                    }

                    file.Write(';');
                    if (!resultat.DataReader.IsDBNull(i++))
                    {
                        file.Write(GetChaine(resultat.DataReader.GetString(i - 1)));
                    }

                    file.Write(';');
                    if (!resultat.DataReader.IsDBNull(i++))
                    {
                        file.Write(GetChaine(resultat.DataReader.GetString(i - 1)));
                    }

                    file.Write(';');
                    if (!resultat.DataReader.IsDBNull(i++))
                    {
                        file.Write(GetChaine(resultat.DataReader.GetString(i - 1)));
                    }

                    file.Write(';');
                    if (!resultat.DataReader.IsDBNull(i++))
                    {
                        file.Write(GetChaine(resultat.DataReader.GetString(i - 1)));
                    }

                    file.Write(';');
                    if (!resultat.DataReader.IsDBNull(i++))
                    {
                        file.Write(GetChaine(resultat.DataReader.GetString(i - 1)));
                    }
                    // Ends the row after the level 10 code.
                    file.WriteLine();
                });
            }
        }

        /// <summary>
        /// Article export (entry ART), limited to RefDate and to the stores in
        /// AdherentSync.Magasins. Codes come through critcode rows sharing the article's
        /// no_dispotaille. The smallest type-0 code serves as ean and, prefixed with the store code
        /// and '-', as sku; the smallest type-1 code serves as gtin. Example: store code M01 with
        /// smallest type-0 code 123 gives sku M01-123.
        /// </summary>
        private void Article(ContexteReplicateur ctx, ZipOutputStream zip)
        {

            zip.PutNextEntry(new ZipEntry(GetNameFile("ART")));
            using (StreamWriter file = new StreamWriter(new NonClosingStream(zip), Encoding.UTF8, 512))
            {
                // The header follows the SELECT order: article is the model code, quantite is the
                // stock, and reapro_auto is true when qsm is not zero.
                file.WriteLine("id;date_modification;id_produit;sku;ean;gtin;article;quantite;reapro_auto;prix_achat_ht;prix_achat_moyen_pondere_ht;prix_vente_ht;prix_vente_ttc;taillle;taille_2");
                ((ContexteMetier)ctx).SQLReader(string.Format(@"select a.no_article, a.t_lastmodif, a.no_critmod, 
code_magasin || '-' || (SELECT min(code) FROM code LEFT JOIN critcode as cc USING(no_code) WHERE cc.no_dispotaille = a.no_dispotaille and type = 0),
(SELECT min(code) FROM code LEFT JOIN critcode as cc USING(no_code) WHERE cc.no_dispotaille = a.no_dispotaille and type = 0),
(SELECT min(code) FROM code LEFT JOIN critcode as cc USING(no_code) WHERE cc.no_dispotaille = a.no_dispotaille and type = 1), m.code_modele, a.stock, a.qsm != 0, a.pa, a.pamp, a.pvaht, a.pva, lt.libelle, n.libelle
FROM article as a
LEFT JOIN magasin USING(no_magasin)
LEFT JOIN libtaille as lt USING(no_libtaille)
LEFT JOIN critmod as c USING(no_critmod)
LEFT JOIN modele as m USING(no_modele)
LEFT JOIN niveau{0} as n USING(no_niveau{0}) WHERE a.t_lastmodif >= '{1}' and a.no_magasin IN({2})", _Configuration.TailleBis == 0 ? 4 : _Configuration.TailleBis, StringSQL.FormatSQLDateTime(RefDate), StringSQL.GenerationIN(_Configuration.AdherentSync.Magasins)), delegate (SQLReaderResult resultat)
                {
                    // Positional reading again: ids and stock unquoted, codes and labels quoted,
                    // and the four prices with two decimals.
                    int i = 0;
                    file.Write(resultat.DataReader.GetString(i++));
                    file.Write(';');
                    file.Write(GetDateHeure(resultat.DataReader.GetDateTime(i++)));
                    file.Write(';');
                    file.Write(resultat.DataReader.GetString(i++));
                    file.Write(';');
                    file.Write(GetChaine(resultat.DataReader.GetString(i++)));
                    file.Write(';');
                    file.Write(GetChaine(resultat.DataReader.GetString(i++)));
                    file.Write(';');
                    file.Write(GetChaine(resultat.DataReader.GetString(i++)));
                    file.Write(';');
                    file.Write(GetChaine(resultat.DataReader.GetString(i++)));
                    file.Write(';');
                    file.Write(resultat.DataReader.GetString(i++));
                    file.Write(';');
                    file.Write(GetBoolean(resultat.DataReader.GetBoolean(i++)));
                    file.Write(';');
                    file.Write(GetMontant(resultat.DataReader.GetDecimal(i++)));
                    file.Write(';');
                    file.Write(GetMontant(resultat.DataReader.GetDecimal(i++)));
                    file.Write(';');
                    file.Write(GetMontant(resultat.DataReader.GetDecimal(i++)));
                    file.Write(';');
                    file.Write(GetMontant(resultat.DataReader.GetDecimal(i++)));
                    file.Write(';');
                    file.Write(GetChaine(resultat.DataReader.GetString(i++)));
                    file.Write(';');
                    // With TailleBis at 0, niveau4 is joined but its label is skipped. taille_2 is
                    // left empty, and i++ keeps the count aligned.
                    if (_Configuration.TailleBis > 0)
                    {
                        file.Write(GetChaine(resultat.DataReader.GetString(i++)));
                    }
                    else
                    {
                        i++;
                    }
                    file.WriteLine();
                });
            }
        }

        /// <summary>
        /// Sale export (entry VEN), one row per ligvte. A row needs a t_lastmodif at or after
        /// RefDate, a sale date no older than RefDateMax, and a store in the configured list.
        /// Quantity, cost and margin are summed from the sale's detvte lines.
        /// </summary>
        private void Vte(ContexteReplicateur ctx, ZipOutputStream zip)
        {
            zip.PutNextEntry(new ZipEntry(GetNameFile("VEN")));
            using (StreamWriter file = new StreamWriter(new NonClosingStream(zip), Encoding.UTF8, 512))
            {
                // Status is COMP when no_ligvteann is set, ANN when annulation is true, and VEN
                // otherwise. The postal code is the sale's own unless it is NULL or empty, in
                // which case the member address's is used. numero is n_debit shifted right by 14
                // bits: 81920 gives 5. montant_tva is pvtttc minus pvtht, and marge is pvtttc
                // minus the sum of qt_vte * pamp.
                file.WriteLine("id;date_modification;statut;id_client;code_postal;numero;date_vente;quantité;prix_vente_ht;prix_vente_ttc;prix_revient;montant_tva;montant_remise;marge;depuis_commande");
                ((ContexteMetier)ctx).SQLReader(string.Format(@"SELECT l.no_ligvte, l.t_lastmodif, CASE WHEN l.no_ligvteann IS NOT NULL THEN 'COMP' ELSE CASE WHEN l.annulation  THEN 'ANN' ELSE 'VEN' END END,  c.no_membre, COALESCE(NULLIF(l.code_postal, ''), a.code_postal), n_debit >> 14, l.heure, (SELECT SUM(qt_vte) FROM detvte where no_ligvte = l.no_ligvte), l.pvtht, l.pvtttc, (SELECT SUM(qt_vte * pamp) FROM detvte where no_ligvte = l.no_ligvte), l.pvtttc - l.pvtht, l.remisettc  
, l.pvtttc - (SELECT SUM(qt_vte * pamp) FROM detvte where no_ligvte = l.no_ligvte), (SELECT count(*) FROM ligvtecdecli WHERE no_ligvte = l.no_ligvte) > 0
FROM ligvte as l
LEFT JOIN entvte as e USING(no_entvte)
LEFT JOIN carte as c USING(no_carte)
LEFT JOIN membre as m USING(no_membre)
LEFT JOIN familleclient USING(no_familleclient)
LEFT JOIN adresses as a USING(no_adresses) WHERE l.t_lastmodif >= '{0}' and e.date_vte >= '{2}' and e.no_magasin IN({1})", StringSQL.FormatSQLDateTime(RefDate), StringSQL.GenerationIN(_Configuration.AdherentSync.Magasins), StringSQL.FormatSQLDateTime(RefDateMax)), delegate (SQLReaderResult resultat)
{
    // In the query, {0} is RefDate, {1} the store list and {2} RefDateMax, following the
    // string.Format argument order rather than their order in the text.
    int i = 0;
    file.Write(resultat.DataReader.GetString(i++));
    file.Write(';');
    file.Write(GetDateHeure(resultat.DataReader.GetDateTime(i++)));
    file.Write(';');
    file.Write(resultat.DataReader.GetString(i++));
    file.Write(';');
    file.Write(resultat.DataReader.GetString(i++));
    file.Write(';');
    file.Write(GetChaine(resultat.DataReader.GetString(i++)));
    file.Write(';');
    file.Write(resultat.DataReader.GetString(i++));
    file.Write(';');
    file.Write(GetDateHeure(resultat.DataReader.GetDateTime(i++)));
    file.Write(';');
    file.Write(resultat.DataReader.GetString(i++));
    file.Write(';');
    file.Write(GetMontant(resultat.DataReader.GetDecimal(i++)));
    file.Write(';');
    file.Write(GetMontant(resultat.DataReader.GetDecimal(i++)));
    file.Write(';');
    file.Write(GetMontant(resultat.DataReader.GetDecimal(i++)));
    file.Write(';');
    file.Write(GetMontant(resultat.DataReader.GetDecimal(i++)));
    file.Write(';');
    file.Write(GetMontant(resultat.DataReader.GetDecimal(i++)));
    file.Write(';');
    file.Write(GetMontant(resultat.DataReader.GetDecimal(i++)));
    file.Write(';');
    // depuis_commande is true when at least one ligvtecdecli row references the sale.
    file.WriteLine(GetBoolean(resultat.DataReader.GetBoolean(i++)));
});
            }
        }


        /// <summary>
        /// Sale line export (entry LIG), one row per detvte. It uses the same RefDate window,
        /// RefDateMax floor on date_vte and store filter as Vte, applied through the parent ligvte
        /// and entvte.
        /// </summary>
        private void DetVte(ContexteReplicateur ctx, ZipOutputStream zip)
        {
            zip.PutNextEntry(new ZipEntry(GetNameFile("LIG")));
            using (StreamWriter file = new StreamWriter(new NonClosingStream(zip), Encoding.UTF8, 512))
            {
                // Status tests no_ligvtemodif first (COMP), then no_ligvteann (ANN), and is VEN
                // otherwise. prix_achat_ht is the article's current pa, montant_remise adds remise
                // and remiseartttc, marge is pvtttc minus qt_vte * pamp, and retour is true for a
                // negative quantity.
                file.WriteLine("id;date_modification;statut;id_vente;id_article;numero;quantite;prix_vente_ttc;prix_vente_ht;prix_achat_ht;prix_achat_moyen_pondere_ht;taux_tva;montant_tva;montant_remise;marge;defectueux;retour");
                ((ContexteMetier)ctx).SQLReader(string.Format(@"SELECT d.no_detvte, d.t_lastmodif, CASE WHEN l.no_ligvtemodif IS NOT NULL THEN 'COMP' ELSE CASE WHEN l.no_ligvteann IS NOT NULL  THEN 'ANN' ELSE 'VEN' END END, d.no_ligvte, d.no_article, d.code_ligne, 
d.qt_vte, d.pvtttc, d.pvtht, a.pa, d.pamp, d.taxe1, d.tva, d.remise + d.remiseartttc, d.pvtttc - (d.qt_vte * d.pamp), d.defectueux, d.qt_vte < 0
FROM detvte as d
LEFT JOIN ligvte as l USING(no_ligvte)
LEFT JOIN entvte as e USING(no_entvte)
LEFT JOIN article as a USING(no_article) WHERE d.t_lastmodif >= '{0}' and e.date_vte >= '{2}' and e.no_magasin IN({1})", StringSQL.FormatSQLDateTime(RefDate), StringSQL.GenerationIN(_Configuration.AdherentSync.Magasins), StringSQL.FormatSQLDateTime(RefDateMax)), delegate (SQLReaderResult resultat)
{
    int i = 0;
    file.Write(resultat.DataReader.GetString(i++));
    file.Write(';');
    file.Write(GetDateHeure(resultat.DataReader.GetDateTime(i++)));
    file.Write(';');
    file.Write(resultat.DataReader.GetString(i++));
    file.Write(';');
    file.Write(resultat.DataReader.GetString(i++));
    file.Write(';');
    file.Write(resultat.DataReader.GetString(i++));
    file.Write(';');
    file.Write(resultat.DataReader.GetString(i++));
    file.Write(';');
    file.Write(resultat.DataReader.GetString(i++));
    file.Write(';');
    file.Write(GetMontant(resultat.DataReader.GetDecimal(i++)));
    file.Write(';');
    file.Write(GetMontant(resultat.DataReader.GetDecimal(i++)));
    file.Write(';');
    file.Write(GetMontant(resultat.DataReader.GetDecimal(i++)));
    file.Write(';');
    file.Write(GetMontant(resultat.DataReader.GetDecimal(i++)));
    file.Write(';');
    // taux_tva is taxe1 minus 1, written with four decimals: a taxe1 of 1.2 gives 0.2000.
    file.Write(GetMontantTVA(resultat.DataReader.GetDecimal(i++) - 1.0M));
    file.Write(';');
    file.Write(GetMontant(resultat.DataReader.GetDecimal(i++)));
    file.Write(';');
    file.Write(GetMontant(resultat.DataReader.GetDecimal(i++)));
    file.Write(';');
    file.Write(GetMontant(resultat.DataReader.GetDecimal(i++)));
    file.Write(';');
    file.Write(GetBoolean(resultat.DataReader.GetBoolean(i++)));
    file.Write(';');
    file.WriteLine(GetBoolean(resultat.DataReader.GetBoolean(i++)));
});
            }
        }

        /// <summary>
        /// Client export (entry CLI), one row per member. A row is due when the latest of the
        /// member, address and country stamps reaches RefDateFull, so a change to a country resends
        /// every member linked to it. No store filter applies.
        /// </summary>
        private void Client(ContexteReplicateur ctx, ZipOutputStream zip)
        {
            zip.PutNextEntry(new ZipEntry(GetNameFile("CLI")));
            using (StreamWriter file = new StreamWriter(new NonClosingStream(zip), Encoding.UTF8, 512))
            {
                // pays is the country's iso_3166a3 code.
                file.WriteLine("id;date_modification;code_postal;ville;pays");
                ((ContexteMetier)ctx).SQLReader(string.Format(@"SELECT m.no_membre, GREATEST(m.t_lastmaj, a.t_lastmaj, p.t_lastmodif), a.code_postal, a.ville, p.iso_3166a3 FROM membre as m LEFT JOIN familleclient USING(no_familleclient) LEFT JOIN adresses as a USING(no_adresses) LEFT JOIN pays as p USING(no_pays) WHERE GREATEST(m.t_lastmaj, a.t_lastmaj, p.t_lastmodif) >= '{0}'", StringSQL.FormatSQLDateTime(RefDateFull)), delegate (SQLReaderResult resultat)
{
    // Postal code, city and country are written as quoted text.
    int i = 0;
    file.Write(resultat.DataReader.GetString(i++));
    file.Write(';');
    file.Write(GetDateHeure(resultat.DataReader.GetDateTime(i++)));
    file.Write(';');
    file.Write(GetChaine(resultat.DataReader.GetString(i++)));
    file.Write(';');
    file.Write(GetChaine(resultat.DataReader.GetString(i++)));
    file.Write(';');
    file.WriteLine(GetChaine(resultat.DataReader.GetString(i++)));
});
            }
        }


        /// <summary>
        /// Loyalty card export (entry CCL), filtered on RefDateFull only. active is computed in
        /// SQL: it is true when the card's and its type's quarantaine add up to zero and the card
        /// has either no validity date or one not yet passed. Example: quarantaine values 0 and 1
        /// sum to 1, so the card is exported as inactive.
        /// </summary>
        private void CarteFid(ContexteReplicateur ctx, ZipOutputStream zip)
        {
            zip.PutNextEntry(new ZipEntry(GetNameFile("CCL")));
            using (StreamWriter file = new StreamWriter(new NonClosingStream(zip), Encoding.UTF8, 512))
            {
                // date_emission is read without a null test, while date_fin_validite and
                // date_dernière_utilisation may be NULL and are then left empty.
                file.WriteLine("id;date_modification;id_client;type_carte;date_emission;date_fin_validite;date_dernière_utilisation;nb_utilisations;active;nb_points");
                ((ContexteMetier)ctx).SQLReader(string.Format(@"SELECT c.no_carte, c.t_lastmodif, c.no_membre, tc.libelle, c.date_emit, c.date_validite, c.date_passage, c.total_passage, (c.quarantaine + tc.quarantaine) = 0 and (c.date_validite is null or c.date_validite >= now()), c.n_point  FROM carte as c LEFT JOIN typecarte as tc USING(no_typecarte) WHERE c.t_lastmodif >= '{0}'", StringSQL.FormatSQLDateTime(RefDateFull)), delegate (SQLReaderResult resultat)
{
    int i = 0;
    file.Write(resultat.DataReader.GetString(i++));
    file.Write(';');
    file.Write(GetDateHeure(resultat.DataReader.GetDateTime(i++)));
    file.Write(';');
    file.Write(resultat.DataReader.GetString(i++));
    file.Write(';');
    file.Write(GetChaine(resultat.DataReader.GetString(i++)));
    file.Write(';');
    file.Write(GetDate(resultat.DataReader.GetDateTime(i++)));
    file.Write(';');
    // Same i++ then i - 1 pattern as in Produit, used for the two nullable dates.
    if (!resultat.DataReader.IsDBNull(i++))
    {
        file.Write(GetDate(resultat.DataReader.GetDateTime(i - 1)));
    }
    file.Write(';');
    if (!resultat.DataReader.IsDBNull(i++))
    {
        file.Write(GetDate(resultat.DataReader.GetDateTime(i - 1)));
    }
    file.Write(';');
    // nb_utilisations is total_passage, written unquoted.
    file.Write(resultat.DataReader.GetString(i++));
    file.Write(';');
    file.Write(GetBoolean(resultat.DataReader.GetBoolean(i++)));
    file.Write(';');
    // nb_points comes from n_point and goes through GetChaine, so it is written quoted.
    file.WriteLine(GetChaine(resultat.DataReader.GetString(i++)));
});
            }
        }

        /// <summary>
        /// Payment export (entry PAI), one row per modreg, with the RefDate window, the RefDateMax
        /// floor on the sale date and the store filter. The currency code is the payment's own when
        /// it has one, otherwise the store's; montant_euro is the rg column.
        /// </summary>
        private void Payement(ContexteReplicateur ctx, ZipOutputStream zip)
        {
            zip.PutNextEntry(new ZipEntry(GetNameFile("PAI")));
            using (StreamWriter file = new StreamWriter(new NonClosingStream(zip), Encoding.UTF8, 512))
            {
                // Seven headers for seven columns: id, modification, sale id, currency, amount in
                // currency, rg amount and the payment method label.
                file.WriteLine("id;date_modification;id_vente;devise;montantdevise,;montant_euro;mode_reglement");
                ((ContexteMetier)ctx).SQLReader(string.Format(@"SELECT mr.no_modreg, mr.t_lastmodif, mr.no_ligvte, COALESCE(mm.code_int_a, mma.code_int_a) , mr.valeurdevise, mr.rg, r.libelle
FROM modreg as mr
LEFT JOIN ligvte as l USING(no_ligvte)
LEFT JOIN entvte as e USING(no_entvte)
LEFT JOIN monnaies As mm USING(no_monnaies)
LEFT JOIN magasin as ma USING(no_magasin)
LEFT JOIN monnaies As mma on(ma.no_monnaies = mma.no_monnaies)
LEFT JOIN reglement as r USING(no_reglement) WHERE mr.t_lastmodif >= '{0}' and e.date_vte >= '{2}' and no_magasin IN({1})", StringSQL.FormatSQLDateTime(RefDate), StringSQL.GenerationIN(_Configuration.AdherentSync.Magasins), StringSQL.FormatSQLDateTime(RefDateMax)), delegate (SQLReaderResult resultat)
{
    int i = 0;
    file.Write(resultat.DataReader.GetString(i++));
    file.Write(';');
    file.Write(GetDateHeure(resultat.DataReader.GetDateTime(i++)));
    file.Write(';');
    file.Write(resultat.DataReader.GetString(i++));
    file.Write(';');
    file.Write(resultat.DataReader.GetString(i++));
    file.Write(';');
    file.Write(GetMontant(resultat.DataReader.GetDecimal(i++)));
    file.Write(';');
    file.Write(GetMontant(resultat.DataReader.GetDecimal(i++)));
    file.Write(';');
    file.WriteLine(GetChaine(resultat.DataReader.GetString(i++)));
});
            }
        }

        /// <summary>
        /// Stock movement export (entry FLX) built as a UNION of four sets tagged by type. From
        /// detmvt come RTF for flag_type 133 or 134, RCF for flag_type up to 63, and COS for 64 to
        /// 255 except 133 and 134, so each flag_type falls in at most one of these sets. For
        /// example, 40 gives RCF, 100 gives COS, 133 gives RTF, and 300 is not exported. DEP comes
        /// from mvtdet for typeent 64 or 128.
        /// </summary>
        private void Stock(ContexteReplicateur ctx, ZipOutputStream zip)
        {
            zip.PutNextEntry(new ZipEntry(GetNameFile("FLX")));
            using (StreamWriter file = new StreamWriter(new NonClosingStream(zip), Encoding.UTF8, 512))
            {
                // montant_ttc is the quantity times the article's current pva, not a price stored
                // on the movement. In the DEP set, quantity and both amounts are multiplied by
                // t_sens. The '' || and 'T' || prefixes turn ids into text so the UNION columns
                // agree, and the T keeps mvtdet ids apart from detmvt ids. UNION removes rows that
                // are identical in every column.
                file.WriteLine("id;date_modification;type;date_mouvement;id_article;id_livraison;quantité;montant_ht;montant_ttc");
                ((ContexteMetier)ctx).SQLReader(string.Format(@"SELECT '' || d.no_detmvt, d.t_lastmodif, 'RTF', e.date_ent, d.no_article, '' || e.no_entmvt, d.qt_liv, d.qt_liv*d.pa, d.qt_liv*(SELECT a.pva FROM article as a WHERE a.no_article = d.no_article)
FROM detmvt as d LEFT JOIN ligmvt USING(no_ligmvt) LEFT JOIN entmvt as e USING(no_entmvt) WHERE (e.flag_type = 133 or e.flag_type = 134) and maj = 2 and d.t_lastmodif >= '{0}' and e.no_magasin IN({1}) and e.date_ent >= '{2}'
UNION  
SELECT '' || d.no_detmvt, d.t_lastmodif, 'RCF', e.date_ent, d.no_article, '' || e.no_entmvt, d.qt_liv, d.qt_liv*d.pa, d.qt_liv*(SELECT a.pva FROM article as a WHERE a.no_article = d.no_article)
FROM detmvt as d LEFT JOIN ligmvt USING(no_ligmvt) LEFT JOIN entmvt as e USING(no_entmvt) WHERE e.flag_type <= 63 and maj = 2 and d.t_lastmodif >= '{0}' and e.no_magasin IN({1}) and e.date_ent >= '{2}'
UNION  
SELECT '' || d.no_detmvt, d.t_lastmodif, 'COS', e.date_ent, d.no_article, '' || e.no_entmvt, d.qt_liv, d.qt_liv*d.pa, d.qt_liv*(SELECT a.pva FROM article as a WHERE a.no_article = d.no_article) 
FROM detmvt as d LEFT JOIN ligmvt USING(no_ligmvt) LEFT JOIN entmvt as e USING(no_entmvt) WHERE e.flag_type >= 64 and e.flag_type < 256 and e.flag_type != 133 and e.flag_type != 134  and maj = 2 and d.t_lastmodif >= '{0}' and e.no_magasin IN({1}) and e.date_ent >= '{2}'
UNION 
SELECT 'T' || d.no_mvtdet, d.t_lastmodif, 'DEP', e.datevaleur, d.no_article, 'T' || e.no_mvtmagasin, d.qt_mvt * d.t_sens, d.qt_mvt*d.paht*d.t_sens, d.qt_mvt*(SELECT a.pva FROM article as a WHERE a.no_article = d.no_article)*d.t_sens 
FROM mvtdet as d LEFT JOIN mvtlig USING(no_mvtlig) LEFT JOIN mvtmagasin as e USING(no_mvtmagasin) WHERE (typeent = 64 or typeent = 128) and e.maj = 2 and d.t_lastmodif >= '{0}' and e.no_magasin IN({1}) and e.datevaleur >= '{2}'", StringSQL.FormatSQLDateTime(RefDate), StringSQL.GenerationIN(_Configuration.AdherentSync.Magasins), StringSQL.FormatSQLDateTime(RefDateMax)), delegate (SQLReaderResult resultat)
                {
                    // date_mouvement is written as a plain date, and the quantity is written
                    // unquoted as read.
                    int i = 0;
                    file.Write(resultat.DataReader.GetString(i++));
                    file.Write(';');
                    file.Write(GetDateHeure(resultat.DataReader.GetDateTime(i++)));
                    file.Write(';');
                    file.Write(resultat.DataReader.GetString(i++));
                    file.Write(';');
                    file.Write(GetDate(resultat.DataReader.GetDateTime(i++)));
                    file.Write(';');
                    file.Write(resultat.DataReader.GetString(i++));
                    file.Write(';');
                    file.Write(resultat.DataReader.GetString(i++));
                    file.Write(';');
                    file.Write(resultat.DataReader.GetString(i++));
                    file.Write(';');
                    file.Write(GetMontant(resultat.DataReader.GetDecimal(i++)));
                    file.Write(';');
                    file.WriteLine(GetMontant(resultat.DataReader.GetDecimal(i++)));
                });
            }


        }

        /// <summary>
        /// Order export (entry COM) from entcde rows with maj = 2, the RefDate window, the store
        /// list and a date_ent no older than RefDateMax. Quantity is qt_cde minus qt_ann, and the
        /// purchase amount is pa minus patheo_ann.
        /// </summary>
        private void Commande(ContexteReplicateur ctx, ZipOutputStream zip)
        {
            zip.PutNextEntry(new ZipEntry(GetNameFile("COM")));
            using (StreamWriter file = new StreamWriter(new NonClosingStream(zip), Encoding.UTF8, 512))
            {
                file.WriteLine("id;date_modification;statut;id_fournisseur;date_commande;bon_commande;quantite;montant_achat_ht;montant_vente_ttc");
                ((ContexteMetier)ctx).SQLReader(string.Format(@"SELECT e.no_entcde, e.t_lastmodif, e.annulation, no_fournisseur, e.date_ent, e.libelle, e.qt_cde - e.qt_ann, e.pa - e.patheo_ann, e.pv  FROM entcde as e where maj = 2 and e.t_lastmodif >= '{0}' and e.no_magasin IN({1}) and e.date_ent >= '{2}'", StringSQL.FormatSQLDateTime(RefDate), StringSQL.GenerationIN(_Configuration.AdherentSync.Magasins), StringSQL.FormatSQLDateTime(RefDateMax)), delegate (SQLReaderResult resultat)
                {
                    int i = 0;
                    file.Write(resultat.DataReader.GetString(i++));
                    file.Write(';');
                    file.Write(GetDateHeure(resultat.DataReader.GetDateTime(i++)));
                    file.Write(';');
                    // annulation maps to a status: false gives ENV, true gives ANN.
                    if (!resultat.DataReader.GetBoolean(i++))
                    {
                        file.Write("ENV");
                    }
                    else
                    {
                        file.Write("ANN");
                    }
                    file.Write(';');
                    file.Write(resultat.DataReader.GetString(i++));
                    file.Write(';');
                    file.Write(GetDate(resultat.DataReader.GetDateTime(i++)));
                    file.Write(';');
                    // bon_commande is the order's libelle, written quoted.
                    file.Write(GetChaine(resultat.DataReader.GetString(i++)));
                    file.Write(';');
                    file.Write(resultat.DataReader.GetString(i++));
                    file.Write(';');
                    file.Write(GetMontant(resultat.DataReader.GetDecimal(i++)));
                    file.Write(';');
                    file.WriteLine(GetMontant(resultat.DataReader.GetDecimal(i++)));
                });
            }
        }

        /// <summary>
        /// Reception export (entry LIV) from entmvt rows with flag_type up to 63, the same range
        /// that Stock tags RCF, plus maj = 2, the RefDate window and the store list. Unlike the
        /// other movement exports, this query puts no lower bound on date_ent.
        /// </summary>
        private void Reception(ContexteReplicateur ctx, ZipOutputStream zip)
        {
            zip.PutNextEntry(new ZipEntry(GetNameFile("LIV")));
            using (StreamWriter file = new StreamWriter(new NonClosingStream(zip), Encoding.UTF8, 512))
            {
                file.WriteLine("id;date_modification;statut;id_commande;id_fournisseur;date_livraison;bon_Reception;quantite;montant_achat_ht;montant_vente_ttc");
                ((ContexteMetier)ctx).SQLReader(string.Format(@"SELECT e.no_entmvt, e.t_lastmodif, e.annulation, e.no_entcde, no_fournisseur, e.date_ent, e.libelle, e.qt_liv, e.pa, e.pv  FROM entmvt as e WHERE flag_type <= 63 and maj = 2 and e.t_lastmodif >= '{0}' and e.no_magasin IN({1}) ", StringSQL.FormatSQLDateTime(RefDate), StringSQL.GenerationIN(_Configuration.AdherentSync.Magasins), RefDateMax), delegate (SQLReaderResult resultat)
            {
                int i = 0;
                file.Write(resultat.DataReader.GetString(i++));
                file.Write(';');
                file.Write(GetDateHeure(resultat.DataReader.GetDateTime(i++)));
                file.Write(';');
                // annulation false gives REC, true gives ANN.
                if (!resultat.DataReader.GetBoolean(i++))
                {
                    file.Write("REC");
                }
                else
                {
                    file.Write("ANN");
                }
                file.Write(';');
                // no_entcde may be NULL, and id_commande is then left empty.
                if (!resultat.DataReader.IsDBNull(i++))
                {
                    file.Write(resultat.DataReader.GetString(i - 1));
                }
                file.Write(';');
                file.Write(resultat.DataReader.GetString(i++));
                file.Write(';');
                file.Write(GetDate(resultat.DataReader.GetDateTime(i++)));
                file.Write(';');
                // bon_Reception is the libelle, written unquoted, unlike bon_commande in Commande.
                file.Write(resultat.DataReader.GetString(i++));
                file.Write(';');
                file.Write(resultat.DataReader.GetString(i++));
                file.Write(';');
                file.Write(GetMontant(resultat.DataReader.GetDecimal(i++)));
                file.Write(';');
                file.WriteLine(GetMontant(resultat.DataReader.GetDecimal(i++)));
            });
            }
        }
    }
}
