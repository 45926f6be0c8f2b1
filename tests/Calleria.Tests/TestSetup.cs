using Xunit;

// The tests share one SQL Server stand-in and the static GlobalVariables settings: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
