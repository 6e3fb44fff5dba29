// Stand-in for the maker's task framework (RepCommon): the context a daemon hands a task,
// and the base of a cron task with its settings, its run and the delivery of its files.
using System;
using System.IO;
using System.Net.Mail;
using System.Text;
using NetworkLayer.Comm;

namespace RepCommon
{
    public class ContexteReplicateur
    {
        public ContexteReplicateur(object daemon)
        {
            Daemon = daemon;
        }

        public object Daemon { get; private set; }
    }

    public class CronTacheRunOutArgs
    {
        public bool IsError { get; set; }
    }

    public abstract class CronTacheWithArgs<T>
    {
        protected T _Configuration;
        protected DateTime LastExecutionWithoutErrorBase;

        public int NoProfil { get; set; }

        protected abstract void Run(ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs);

        public CronTacheRunOutArgs Executer(ContexteReplicateur ctx, T configuration, DateTime derniereExecutionSansErreur)
        {
            _Configuration = configuration;
            LastExecutionWithoutErrorBase = derniereExecutionSansErreur;
            var OutArgs = new CronTacheRunOutArgs();
            Run(ctx, OutArgs);
            return OutArgs;
        }

        protected void SendFiles(ContexteReplicateur ctx, string url, string emailAddress, int noProfil, string complement, string subject, string body, string[] fichiers, string[] noms, bool isBodyHtml, bool option)
        {
            var daemon = (VNWDaemon)ctx.Daemon;
            if (!string.IsNullOrEmpty(emailAddress))
            {
                using (var message = new MailMessage(daemon.AdresseExpediteur, emailAddress, subject, body))
                {
                    message.IsBodyHtml = isBodyHtml;
                    message.BodyEncoding = Encoding.UTF8;
                    message.SubjectEncoding = Encoding.UTF8;
                    for (int i = 0; i < fichiers.Length; i++)
                    {
                        message.Attachments.Add(new Attachment(File.OpenRead(fichiers[i]), noms[i]));
                    }
                    using (var smtp = new SmtpClient())
                    {
                        smtp.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                        smtp.PickupDirectoryLocation = daemon.DossierMail;
                        smtp.Send(message);
                    }
                }
            }

            if (!string.IsNullOrEmpty(url))
            {
                var dossier = Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.IsFile ? uri.LocalPath : url;
                Directory.CreateDirectory(dossier);
                for (int i = 0; i < fichiers.Length; i++)
                {
                    File.Copy(fichiers[i], Path.Combine(dossier, noms[i]), true);
                }
            }
        }
    }
}
