INSERT INTO pays VALUES (1, 'FRA', '{O}');
INSERT INTO adresses VALUES (1, '75001', 'Paris', 1, '{O}');
INSERT INTO familleclient VALUES (1, 1);
INSERT INTO membre VALUES (1, 1, '{R}'), (2, NULL, '{O}');
INSERT INTO typecarte VALUES (1, 'Fidélité', 0);
INSERT INTO carte VALUES (1, '{R}', 1, 1, '2025-01-15', NULL, '{J}', 3, 0, 120), (2, '{O}', 2, 1, '2019-03-01', '2020-03-01', NULL, 0, 0, 0);
INSERT INTO monnaies VALUES (1, 'EUR'), (2, 'USD');
INSERT INTO magasin VALUES (1, 'MAG1', 1), (2, 'MAG2', 1);
INSERT INTO fournisseur VALUES (1, '{R}', 'Tissus "Nord"', '3012345000017', '12345678900011'), (2, '{O}', 'Atelier Sud', NULL, NULL);
INSERT INTO marque VALUES (1, 'Marque X');
INSERT INTO lienfourmarque VALUES (2, 1), (1, 1);
INSERT INTO collection VALUES (1, 'Hiver');
INSERT INTO taxe VALUES (1, 1, 1949696), (2, 1, 2);
INSERT INTO tauxtaxe VALUES (1, 1, 20, '2000-01-01', '2099-12-31'), (2, 2, 5.5, '2000-01-01', '2099-12-31');
INSERT INTO classification VALUES (1, NULL, 0, 'Femme', 'F'), (2, 1, 1, 'Robe', 'FR');
INSERT INTO niveau1 VALUES (1, 'Coton');
INSERT INTO niveau2 VALUES (1, 'Rouge');
INSERT INTO niveau3 VALUES (1, 'Lin');
INSERT INTO niveau4 VALUES (1, 'XL');
INSERT INTO modele VALUES (1, 'MOD-1', 1, 1, 1, 2, '{O}');
INSERT INTO critmod VALUES (1, 1, 1, 1, 1, 1, '{R}'), (2, 1, 1, 1, 1, 1, '{O}');
INSERT INTO libtaille VALUES (1, 'M');
INSERT INTO code VALUES (1, '3760000000011', 0), (2, '03760000000011', 1);
INSERT INTO critcode VALUES (1, 1, 1), (2, 2, 1);
INSERT INTO article VALUES (1, '{R}', 1, 1, 1, 1, 5, 1, 10, 10.5, 1083.25, 1299.9), (2, '{R}', 1, 2, 1, 1, 4, 0, 10, 10.5, 25, 30),
    (3, '{O}', 2, 1, 1, 1, 0, 0, 11, 11, 20, 24);

INSERT INTO entvte VALUES (1, '{J}', 1), (2, '{J}', 2), (3, '{A}', 1);
INSERT INTO ligvte VALUES (1, '{R}', 1, 1, NULL, NULL, false, '', 81923, '{R}', 50, 60, 5),
    (2, '{O}', 1, NULL, NULL, 1, true, '69002', 16385, '{O}', -25, -30, 0),
    (3, '{R}', 1, NULL, 2, NULL, false, NULL, 32770, '{R}', 25, 30, 0),
    (4, '{R}', 2, NULL, NULL, NULL, false, '', 0, '{R}', 25, 30, 0),
    (5, '{R}', 3, NULL, NULL, NULL, false, '', 0, '{R}', 25, 30, 0);
INSERT INTO detvte VALUES (1, '{R}', 1, 1, 1, 2, 60, 50, 10.5, 1.2, 10, 1, 4, false),
    (2, '{O}', 2, 1, 1, -1, -30, -25, 10.5, 1.2, -5, 0, 0, true),
    (3, '{R}', 3, 1, 1, 1, 30, 25, 10.5, 1.2, 5, 0, 0, false),
    (4, '{R}', 4, 1, 1, 1, 30, 25, 10.5, 1.2, 5, 0, 0, false),
    (5, '{R}', 5, 1, 1, 1, 30, 25, 10.5, 1.2, 5, 0, 0, false);
INSERT INTO ligvtecdecli VALUES (1, 3);
INSERT INTO reglement VALUES (1, 'Carte bancaire'), (2, 'Espèces');
INSERT INTO modreg VALUES (1, '{R}', 1, NULL, 1, 60, 60), (2, '{O}', 2, 2, 2, -33, -30), (3, '{R}', 4, NULL, 1, 30, 30), (4, '{R}', 5, NULL, 1, 30, 30);

INSERT INTO entcde VALUES (1, '{R}', false, 1, 1, 2, '{J}', 'CDE-1', 10, 2, 100, 20, 300), (2, '{O}', true, 2, 1, 2, '{J}', 'CDE-2', 5, 0, 50, 0, 150),
    (3, '{R}', false, 1, 2, 2, '{J}', 'CDE-3', 1, 0, 10, 0, 30), (4, '{R}', false, 1, 1, 2, '{A}', 'CDE-4', 1, 0, 10, 0, 30);
INSERT INTO entmvt VALUES (1, '{R}', false, 1, 1, 1, 1, 2, '{J}', 'BL-1', 3, 30, 90), (2, '{O}', true, NULL, 2, 1, 2, 2, '{J}', 'BL-2', 1, 10, 30),
    (3, '{R}', false, NULL, 1, 1, 133, 2, '{J}', 'RET-1', 1, 10, 30), (4, '{R}', false, NULL, NULL, 1, 100, 2, '{J}', 'COS-1', 2, 20, 60),
    (5, '{R}', false, 1, 1, 2, 1, 2, '{J}', 'BL-5', 1, 10, 30), (6, '{R}', false, 1, 1, 1, 1, 1, '{J}', 'BL-6', 1, 10, 30);
INSERT INTO ligmvt VALUES (1, 1), (2, 2), (3, 3), (4, 4), (5, 5), (6, 6);
INSERT INTO detmvt VALUES (1, '{R}', 1, 1, 3, 10), (2, '{O}', 2, 1, 1, 10), (3, '{R}', 3, 1, -1, 10), (4, '{R}', 4, 1, -2, 10),
    (5, '{R}', 5, 1, 1, 10), (6, '{R}', 6, 1, 1, 10);
INSERT INTO mvtmagasin VALUES (1, 1, 64, 2, '{J}'), (2, 1, 32, 2, '{J}');
INSERT INTO mvtlig VALUES (1, 1), (2, 2);
INSERT INTO mvtdet VALUES (1, '{R}', 1, 1, 2, -1, 10), (2, '{R}', 2, 1, 1, 1, 10);
