using Xunit;

// Le log (log4net, LogManager), le registre et les urls des proxies sont globaux au processus :
// les tests s'exécutent l'un après l'autre.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
