using Xunit;

// The tests start servers and change process-wide configuration: they run one class at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
