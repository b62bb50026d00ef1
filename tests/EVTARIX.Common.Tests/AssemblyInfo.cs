// Trace listeners and the event log are process-wide: run the tests one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
