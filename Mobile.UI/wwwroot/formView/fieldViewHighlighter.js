// Places the highlighter marker beside the highlighted field of the form view: the field is at
// x, y with height h in the units of the page element with id pageId. The marker follows the
// page while the form view scrolls or zooms; setHighlight with no page hides it.

export function initializeHighlighter(dotNetHighlighter, highlighterElement) {
    let highlight = null;
    const view = document.getElementById('panzoom-view');

    function place() {
        const page = highlight && document.getElementById(highlight.pageId);
        const container = highlighterElement.parentElement;
        if (!page || !container) {
            highlighterElement.style.display = 'none';
            return;
        }
        const pageRect = page.getBoundingClientRect();
        const containerRect = container.getBoundingClientRect();
        const scale = pageRect.width / (parseFloat(page.style.width) || pageRect.width);
        const markerWidth = highlighterElement.offsetWidth || 22;
        const markerHeight = highlighterElement.offsetHeight || 64;
        highlighterElement.style.display = 'block';
        highlighterElement.style.position = 'absolute';
        highlighterElement.style.left = (pageRect.left - containerRect.left + highlight.x * scale - markerWidth / 2) + 'px';
        highlighterElement.style.top = (pageRect.top - containerRect.top + highlight.y * scale - markerHeight) + 'px';
    }

    view?.addEventListener('scroll', place);
    window.addEventListener('resize', place);
    const observer = new MutationObserver(place);
    if (view) observer.observe(view, { attributes: true, subtree: true, attributeFilter: ['style'] });

    return {
        setHighlight: (pageId, x, y, h) => {
            highlight = pageId ? { pageId, x, y, h } : null;
            place();
        },
        dispose: () => {
            observer.disconnect();
            view?.removeEventListener('scroll', place);
            window.removeEventListener('resize', place);
        }
    };
}
