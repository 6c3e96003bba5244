// The game keeps its state in statics (MainBehaviour, DataManager), so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
