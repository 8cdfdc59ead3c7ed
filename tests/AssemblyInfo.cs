using Xunit;

// The stand-in engine is one global state, as a Unity player is: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
