using Xunit;

// The tests share the program's static settings and user folder, so they run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
