using Xunit;

// The program is built on static hubs (AppModel, AppViewModel, Locator, LogManager, EngineLoop...):
// tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
