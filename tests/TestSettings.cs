using Xunit;

// The tests share servers and the licence managers' cached results: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
