using Xunit;

// Tests share the host session and the platform's singletons.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
