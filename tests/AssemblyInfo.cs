using Xunit;

// The program keeps process-wide state (Logger.DefaultLogger, the Translator, the Factory, the
// profile folder), so the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
