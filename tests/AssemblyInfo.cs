using Xunit;

// The plug-ins keep their state in static classes, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
