// Asks InfiniteScrolling for more items (LoadMoreItems) whenever the marker after its last item
// comes into view.

export function initialize(lastItemIndicator, componentInstance) {
    const observer = new IntersectionObserver(async entries => {
        for (const entry of entries) {
            if (entry.isIntersecting) {
                observer.unobserve(lastItemIndicator);
                await componentInstance.invokeMethodAsync('LoadMoreItems');
                observer.observe(lastItemIndicator);
            }
        }
    });
    observer.observe(lastItemIndicator);

    return {
        dispose: () => observer.disconnect()
    };
}
