using Xunit;

// The game keeps its state in statics, as a Unity game does: the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
