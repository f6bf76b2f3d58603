// The app keeps its services in the static Services locator, so tests that wire it must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
