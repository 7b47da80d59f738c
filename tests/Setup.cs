using Xunit;

// The frame loop and the scene are global, as in Unity: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
