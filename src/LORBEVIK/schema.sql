CREATE TABLE pays (no_pays integer PRIMARY KEY, iso_3166a3 varchar(3), t_lastmodif timestamp NOT NULL DEFAULT now());
CREATE TABLE adresses (no_adresses integer PRIMARY KEY, code_postal varchar(10), ville varchar(50), no_pays integer, t_lastmaj timestamp NOT NULL DEFAULT now());
CREATE TABLE familleclient (no_familleclient integer PRIMARY KEY, no_adresses integer);
CREATE TABLE membre (no_membre integer PRIMARY KEY, no_familleclient integer, t_lastmaj timestamp NOT NULL DEFAULT now());
CREATE TABLE typecarte (no_typecarte integer PRIMARY KEY, libelle varchar(50), quarantaine integer NOT NULL DEFAULT 0);
CREATE TABLE carte (no_carte integer PRIMARY KEY, t_lastmodif timestamp NOT NULL DEFAULT now(), no_membre integer, no_typecarte integer,
    date_emit date NOT NULL, date_validite date, date_passage date, total_passage integer NOT NULL DEFAULT 0, quarantaine integer NOT NULL DEFAULT 0, n_point integer NOT NULL DEFAULT 0);

CREATE TABLE monnaies (no_monnaies integer PRIMARY KEY, code_int_a varchar(3));
CREATE TABLE magasin (no_magasin integer PRIMARY KEY, code_magasin varchar(20), no_monnaies integer);
CREATE TABLE fournisseur (no_fournisseur integer PRIMARY KEY, t_lastmodif timestamp NOT NULL DEFAULT now(), nom varchar(100), gln varchar(13), siret varchar(14));
CREATE TABLE marque (no_marque integer PRIMARY KEY, nom varchar(100));
CREATE TABLE lienfourmarque (no_fournisseur integer, no_marque integer, PRIMARY KEY (no_fournisseur, no_marque));
CREATE TABLE collection (no_collection integer PRIMARY KEY, libelle varchar(100));
CREATE TABLE taxe (no_taxe integer PRIMARY KEY, no_groupe_taxe integer, no_pays integer);
CREATE TABLE tauxtaxe (no_tauxtaxe integer PRIMARY KEY, no_taxe integer, taux numeric(8,4) NOT NULL, date_debut date NOT NULL, date_fin date NOT NULL);
CREATE TABLE classification (no_classification integer PRIMARY KEY, no_classificationlien integer, t_niveau integer NOT NULL DEFAULT 0, libelle varchar(100), t_coderef varchar(20));
CREATE TABLE niveau1 (no_niveau1 integer PRIMARY KEY, libelle varchar(100));
CREATE TABLE niveau2 (no_niveau2 integer PRIMARY KEY, libelle varchar(100));
CREATE TABLE niveau3 (no_niveau3 integer PRIMARY KEY, libelle varchar(100));
CREATE TABLE niveau4 (no_niveau4 integer PRIMARY KEY, libelle varchar(100));
CREATE TABLE modele (no_modele integer PRIMARY KEY, code_modele varchar(50), no_marque integer, no_collection integer, no_groupe_taxe integer,
    no_classification integer, t_lastmaj timestamp NOT NULL DEFAULT now());
CREATE TABLE critmod (no_critmod integer PRIMARY KEY, no_modele integer, no_niveau1 integer, no_niveau2 integer, no_niveau3 integer, no_niveau4 integer,
    t_lastmaj timestamp NOT NULL DEFAULT now());
CREATE TABLE libtaille (no_libtaille integer PRIMARY KEY, libelle varchar(20));
CREATE TABLE code (no_code integer PRIMARY KEY, code varchar(20), type integer NOT NULL DEFAULT 0);
CREATE TABLE critcode (no_critcode integer PRIMARY KEY, no_code integer, no_dispotaille integer);
CREATE TABLE article (no_article integer PRIMARY KEY, t_lastmodif timestamp NOT NULL DEFAULT now(), no_critmod integer, no_magasin integer,
    no_libtaille integer, no_dispotaille integer, stock integer NOT NULL DEFAULT 0, qsm integer NOT NULL DEFAULT 0,
    pa numeric(12,2) NOT NULL DEFAULT 0, pamp numeric(12,2) NOT NULL DEFAULT 0, pvaht numeric(12,2) NOT NULL DEFAULT 0, pva numeric(12,2) NOT NULL DEFAULT 0);

CREATE TABLE entvte (no_entvte integer PRIMARY KEY, date_vte date NOT NULL, no_magasin integer);
CREATE TABLE ligvte (no_ligvte integer PRIMARY KEY, t_lastmodif timestamp NOT NULL DEFAULT now(), no_entvte integer, no_carte integer,
    no_ligvteann integer, no_ligvtemodif integer, annulation boolean NOT NULL DEFAULT false, code_postal varchar(10), n_debit bigint NOT NULL DEFAULT 0,
    heure timestamp NOT NULL, pvtht numeric(12,2) NOT NULL DEFAULT 0, pvtttc numeric(12,2) NOT NULL DEFAULT 0, remisettc numeric(12,2) NOT NULL DEFAULT 0);
CREATE TABLE detvte (no_detvte integer PRIMARY KEY, t_lastmodif timestamp NOT NULL DEFAULT now(), no_ligvte integer, no_article integer,
    code_ligne integer, qt_vte integer NOT NULL DEFAULT 0, pvtttc numeric(12,2) NOT NULL DEFAULT 0, pvtht numeric(12,2) NOT NULL DEFAULT 0,
    pamp numeric(12,2) NOT NULL DEFAULT 0, taxe1 numeric(8,4) NOT NULL DEFAULT 1, tva numeric(12,2) NOT NULL DEFAULT 0,
    remise numeric(12,2) NOT NULL DEFAULT 0, remiseartttc numeric(12,2) NOT NULL DEFAULT 0, defectueux boolean NOT NULL DEFAULT false);
CREATE TABLE ligvtecdecli (no_ligvtecdecli integer PRIMARY KEY, no_ligvte integer);
CREATE TABLE reglement (no_reglement integer PRIMARY KEY, libelle varchar(50));
CREATE TABLE modreg (no_modreg integer PRIMARY KEY, t_lastmodif timestamp NOT NULL DEFAULT now(), no_ligvte integer, no_monnaies integer,
    no_reglement integer, valeurdevise numeric(12,2) NOT NULL DEFAULT 0, rg numeric(12,2) NOT NULL DEFAULT 0);

CREATE TABLE entcde (no_entcde integer PRIMARY KEY, t_lastmodif timestamp NOT NULL DEFAULT now(), annulation boolean NOT NULL DEFAULT false,
    no_fournisseur integer, no_magasin integer, maj integer NOT NULL DEFAULT 0, date_ent date NOT NULL, libelle varchar(50),
    qt_cde integer NOT NULL DEFAULT 0, qt_ann integer NOT NULL DEFAULT 0, pa numeric(12,2) NOT NULL DEFAULT 0,
    patheo_ann numeric(12,2) NOT NULL DEFAULT 0, pv numeric(12,2) NOT NULL DEFAULT 0);
CREATE TABLE entmvt (no_entmvt integer PRIMARY KEY, t_lastmodif timestamp NOT NULL DEFAULT now(), annulation boolean NOT NULL DEFAULT false,
    no_entcde integer, no_fournisseur integer, no_magasin integer, flag_type integer NOT NULL, maj integer NOT NULL DEFAULT 0,
    date_ent date NOT NULL, libelle varchar(50), qt_liv integer NOT NULL DEFAULT 0, pa numeric(12,2) NOT NULL DEFAULT 0, pv numeric(12,2) NOT NULL DEFAULT 0);
CREATE TABLE ligmvt (no_ligmvt integer PRIMARY KEY, no_entmvt integer);
CREATE TABLE detmvt (no_detmvt integer PRIMARY KEY, t_lastmodif timestamp NOT NULL DEFAULT now(), no_ligmvt integer, no_article integer,
    qt_liv integer NOT NULL DEFAULT 0, pa numeric(12,2) NOT NULL DEFAULT 0);
CREATE TABLE mvtmagasin (no_mvtmagasin integer PRIMARY KEY, no_magasin integer, typeent integer NOT NULL, maj integer NOT NULL DEFAULT 0, datevaleur date NOT NULL);
CREATE TABLE mvtlig (no_mvtlig integer PRIMARY KEY, no_mvtmagasin integer);
CREATE TABLE mvtdet (no_mvtdet integer PRIMARY KEY, t_lastmodif timestamp NOT NULL DEFAULT now(), no_mvtlig integer, no_article integer,
    qt_mvt integer NOT NULL DEFAULT 0, t_sens integer NOT NULL DEFAULT 1, paht numeric(12,2) NOT NULL DEFAULT 0);
