using Xunit;

// The tests share the registry stand-in, Config.XML and the loopback ports: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
