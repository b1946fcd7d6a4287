using Xunit;

// The tests share the machine's registry, app-data folders and the installer's static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
