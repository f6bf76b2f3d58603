// While the missing-required-fields popover is open, a tap outside it and outside its button
// closes it through SetIsOpen(false).

export function initialize(dotNetReference) {
    function onDocumentClick(e) {
        if (e.target.closest('.required-fields-popover') || e.target.closest('.required-fields-button')) return;
        dotNetReference.invokeMethodAsync('SetIsOpen', false);
    }

    return {
        onOpen: () => {
            document.removeEventListener('click', onDocumentClick, true);
            document.addEventListener('click', onDocumentClick, true);
        },
        onClose: () => {
            document.removeEventListener('click', onDocumentClick, true);
        }
    };
}
