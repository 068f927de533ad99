using Xunit;

// The plug-ins keep state in static fields and the tests open windows: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
