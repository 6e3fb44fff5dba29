/*
 * Settings of the LORBEVIK export task, which the example host reads from JSON and hands to
 * Executer. The initializers keep the strings and the store list non-null when a JSON key is
 * missing.
 */
using System;
using System.Collections.Generic;

namespace galreTo
{
    public class CronArgsLORBEVIK
    {
        public DateTime SynchroTotal { get; set; }
        public int Couleur { get; set; }
        public int Matiere { get; set; }
        public int TailleBis { get; set; }
        public string EmailSubject { get; set; } = string.Empty;
        public string URL { get; set; } = string.Empty;
        public string EmailAddress { get; set; } = string.Empty;
        public string NoAdherent { get; set; } = string.Empty;
        public AdherentSync AdherentSync { get; set; } = new AdherentSync();
    }

    public class AdherentSync
    {
        public List<int> Magasins { get; set; } = new List<int>();
    }
}
