using Xunit;

// The tests share fixed ports and pipe names of the stand-in servers: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
