// The tests share one database, one forms folder and one display, so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
