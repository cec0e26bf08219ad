// The tests share the host's one active canvas (Grasshopper.Instances), so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
