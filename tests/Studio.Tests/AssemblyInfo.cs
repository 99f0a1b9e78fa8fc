using Xunit;

// The engine stand-in, the scenes and the path singletons are static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
