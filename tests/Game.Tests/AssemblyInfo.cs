using Xunit;

// The engine stand-in and the Nexus are static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
