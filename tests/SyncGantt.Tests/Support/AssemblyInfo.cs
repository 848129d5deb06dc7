// WinForms controls under Mono share one X display: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
