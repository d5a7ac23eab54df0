using Xunit;

// The game keeps its services in static fields (Gun.*), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
