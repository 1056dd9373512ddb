// Test collections run one at a time: on Arm, Mono's assembly loader crashed when two test
// threads loaded references at once.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
