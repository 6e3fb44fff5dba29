// Example host: runs TacheLORBEVIK once, as the daemon does.
// dotnet run --project example -- <connection string> <settings.json> <daemon folder> [last run without error]
using galreTo;
using NetworkLayer.Comm;
using RepGestionBase;
using System;
using System.Globalization;
using System.IO;
using System.Text.Json;

// Fewer than three arguments prints the usage text and exits with code 2. A fourth argument, the
// last run without error, is optional.
if (args.Length < 3)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- <chaîne de connexion> <réglages.json> <dossier du daemon> [dernière exécution sans erreur]");
    return 2;
}

var configuration = JsonSerializer.Deserialize<CronArgsLORBEVIK>(File.ReadAllText(args[1]));
// With no fourth argument, DateTime.MinValue is passed as the last error-free run. When given, the
// fourth argument is parsed with the invariant culture, so its format does not depend on the
// machine's settings.
var derniereExecution = args.Length > 3 ? DateTime.Parse(args[3], CultureInfo.InvariantCulture) : DateTime.MinValue;
var daemon = new VNWDaemon(args[2]);
// The start time is taken before the run, so the message reports when the run began, not when it
// ended.
var debut = DateTime.Now;

try
{
    var sortie = new TacheLORBEVIK().Executer(new ContexteMetier(args[0], daemon), configuration, derniereExecution);
    Console.WriteLine(sortie.IsError ? "Exécution en erreur" : "Exécution sans erreur du " + debut.ToString("s"));
    Console.WriteLine("Mail : " + daemon.DossierMail);
    Console.WriteLine("Zip : " + configuration.URL);
    // The exit code is 0 for success, 1 when the task reports an error or throws, and 2 for bad
    // usage.
    return sortie.IsError ? 1 : 0;
}
catch (Exception ex)
{
    Console.Error.WriteLine("Exécution en erreur : " + ex.Message);
    return 1;
}
