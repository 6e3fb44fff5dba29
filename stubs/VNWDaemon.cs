// Stand-in for the maker's daemon (NetworkLayer.Comm): its temporary folder, and the mail folder
// and sender address that stand in for its mail server.
using System;
using System.IO;

namespace NetworkLayer.Comm
{
    public class VNWDaemon
    {
        public VNWDaemon(string dossier)
        {
            DossierTemporaire = Directory.CreateDirectory(Path.Combine(dossier, "tmp")).FullName;
            DossierMail = Directory.CreateDirectory(Path.Combine(dossier, "mail")).FullName;
        }

        public string DossierTemporaire { get; private set; }

        public string DossierMail { get; private set; }

        public string AdresseExpediteur { get; set; } = "robot@localhost";

        public string GetNewTmpFilename()
        {
            return Path.Combine(DossierTemporaire, Guid.NewGuid().ToString("N") + ".tmp");
        }
    }
}
