// The engine stand-in is single-threaded and global: tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
