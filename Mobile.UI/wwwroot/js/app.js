// Global functions the components call through IJSRuntime, and the relay that hands messages
// posted by the signature and sketch frames to IFrameHelper.NotificationFromIFrame.

// Messages from the embedded frames (signature/signature.html, sketch/sketch.html) are strings;
// only those sent by a frame of this page are passed on.
window.addEventListener('message', function (e) {
    if (typeof e.data !== 'string') return;
    var fromFrame = Array.prototype.some.call(document.querySelectorAll('iframe'), function (f) {
        return f.contentWindow === e.source;
    });
    if (fromFrame) {
        DotNet.invokeMethodAsync('Mobile.UI', 'NotificationFromIFrame', e.data);
    }
});

// Sends a command to a frame by its element id; the frame runs the function named by action
// with the parameters as its arguments.
window.iframePostMessage = function (iframeId, action, parameters) {
    var frame = document.getElementById(iframeId);
    if (frame && frame.contentWindow) {
        frame.contentWindow.postMessage({ action: action, parameters: parameters || [] }, '*');
    }
};

window.scrollToElement = function (id) {
    var element = document.getElementById(id);
    if (element) element.scrollIntoView({ block: 'center', behavior: 'smooth' });
};

window.blurActiveElement = function () {
    document.activeElement.blur();
};

window.removeClass = function (element, className) {
    if (element) element.classList.remove(className);
};

// Rows marked use-clicked show that they were pressed until another row is pressed or the page
// removes the mark (removeClass).
document.addEventListener('click', function (e) {
    var row = e.target.closest && e.target.closest('.use-clicked');
    if (!row) return;
    document.querySelectorAll('.use-clicked.clicked').forEach(function (x) { x.classList.remove('clicked'); });
    row.classList.add('clicked');
}, true);

// Return (the keyboard's "next") moves focus to the field with the next tab index, or closes the
// keyboard when there is none.
function focusNextField(nextTabIndex, element) {
    var next = nextTabIndex === null || nextTabIndex === undefined
        ? null
        : document.querySelector('[tabindex="' + nextTabIndex + '"]');
    if (next) next.focus();
    else element.blur();
}

window.configureFormViewInput = function (input, nextTabIndex) {
    if (!input) return;
    input.addEventListener('keydown', function (e) {
        if (e.key === 'Enter') {
            e.preventDefault();
            focusNextField(nextTabIndex, input);
        }
    });
};

window.configureContentEditable = function (span, isTime, nextTabIndex, characterLimit) {
    if (!span) return;
    span.addEventListener('keydown', function (e) {
        if (e.key === 'Enter') {
            e.preventDefault();
            focusNextField(nextTabIndex, span);
        }
    });
    span.addEventListener('beforeinput', function (e) {
        if (!e.inputType.startsWith('insert')) return;
        var text = e.data || '';
        if (isTime && /[^0-9: apmAPM]/.test(text)) {
            e.preventDefault();
            return;
        }
        var selection = window.getSelection();
        var replacing = selection && !selection.isCollapsed ? selection.toString().length : 0;
        if (characterLimit > 0 && span.innerText.length - replacing + Math.max(text.length, 1) > characterLimit) {
            e.preventDefault();
        }
    });
    span.addEventListener('paste', function (e) {
        e.preventDefault();
        var text = (e.clipboardData.getData('text/plain') || '').replace(/\r?\n/g, ' ');
        if (characterLimit > 0) text = text.substring(0, Math.max(0, characterLimit - span.innerText.length));
        document.execCommand('insertText', false, text);
    });
};

window.setInnerTextForElement = function (element, text) {
    if (element) element.innerText = text;
};

window.getInnerTextForElementAndScrollToStart = function (element) {
    if (!element) return '';
    var text = element.innerText;
    element.scrollLeft = 0;
    return text;
};

// The header's side areas get the same width so the title stays centred.
window.setHeaderElementSizes = function (backButtonWrapper, titleElement, buttonWrapper) {
    if (!backButtonWrapper || !buttonWrapper) return;
    backButtonWrapper.style.minWidth = '';
    buttonWrapper.style.minWidth = '';
    var width = Math.max(backButtonWrapper.offsetWidth, buttonWrapper.offsetWidth);
    backButtonWrapper.style.minWidth = width + 'px';
    buttonWrapper.style.minWidth = width + 'px';
};

window.scrollViewKeyboardIsShown = function (dotNetScrollView, scrollView, keyboardArea, keyboardHeight) {
    if (keyboardArea) keyboardArea.style.height = keyboardHeight + 'px';
    var focused = document.activeElement;
    if (scrollView && focused && scrollView.contains(focused)) focused.scrollIntoView({ block: 'center' });
};

window.scrollViewKeyboardIsHidden = function (dotNetScrollView, scrollView, keyboardArea) {
    if (keyboardArea) keyboardArea.style.height = '0px';
};

// Images streamed from .NET become blob URLs; an element's previous URL is released when it gets
// a new one.
async function streamToObjectUrl(streamReference) {
    var buffer = await streamReference.arrayBuffer();
    return URL.createObjectURL(new Blob([buffer]));
}

window.setImage = async function (imageElementId, streamReference) {
    var url = await streamToObjectUrl(streamReference);
    var image = document.getElementById(imageElementId);
    if (!image) {
        URL.revokeObjectURL(url);
        return;
    }
    if (image.dataset.objectUrl) URL.revokeObjectURL(image.dataset.objectUrl);
    image.dataset.objectUrl = url;
    image.src = url;
};

window.loadImageIntoMemory = function (streamReference) {
    return streamToObjectUrl(streamReference);
};

window.cleanupImageFromMemory = function (url) {
    if (url) URL.revokeObjectURL(url);
    return url;
};

// The camera in the photo modal: the back camera first, switchable by device id; capture gives
// a JPEG data URL.
window.initalizeCamera = async function (video) {
    var stream = null;
    var deviceId = null;

    function stop() {
        if (stream) stream.getTracks().forEach(function (t) { t.stop(); });
        stream = null;
    }

    async function start(id) {
        stop();
        stream = await navigator.mediaDevices.getUserMedia({
            video: id ? { deviceId: { exact: id } } : { facingMode: 'environment' },
            audio: false
        });
        video.setAttribute('playsinline', '');
        video.srcObject = stream;
        await video.play();
        var track = stream.getVideoTracks()[0];
        deviceId = (track && track.getSettings().deviceId) || id;
    }

    try {
        await start(null);
    } catch (e) {
        console.warn('Camera not available', e);
    }

    return {
        getSelectedDeviceId: function () { return deviceId; },
        getCameras: async function () {
            var devices = navigator.mediaDevices ? await navigator.mediaDevices.enumerateDevices() : [];
            return devices.filter(function (d) { return d.kind === 'videoinput'; })
                .map(function (d) { return { deviceId: d.deviceId, friendlyName: d.label }; });
        },
        setDevice: function (id) { return start(id); },
        capture: function () {
            var canvas = document.createElement('canvas');
            canvas.width = video.videoWidth;
            canvas.height = video.videoHeight;
            canvas.getContext('2d').drawImage(video, 0, 0);
            return canvas.toDataURL('image/jpeg', 0.9);
        },
        stop: stop
    };
};

// The form view: pages (.page, sized in page units, 20px apart) are fitted to the view's width
// and can be zoomed; the ids of the pages in or near the visible area are reported so that only
// those draw their image and fields.
window.initializePanZoomView = function (dotNetPanZoomView, view, inner) {
    var fitScale = 1;
    var zoom = 1;
    var reported = null;
    var frameRequested = false;

    function pages() {
        return Array.prototype.filter.call(inner.children, function (x) { return x.classList.contains('page'); });
    }

    function contentWidth() {
        return Math.max.apply(null, [1].concat(pages().map(function (p) { return parseFloat(p.style.width) || p.offsetWidth; })));
    }

    function scale() {
        return fitScale * zoom;
    }

    function reportVisiblePages() {
        frameRequested = false;
        var viewRect = view.getBoundingClientRect();
        var margin = viewRect.height;
        var ids = pages().filter(function (p) {
            var r = p.getBoundingClientRect();
            return r.bottom >= viewRect.top - margin && r.top <= viewRect.bottom + margin;
        }).map(function (p) { return p.id; });
        var key = ids.join(',');
        if (key !== reported) {
            reported = key;
            dotNetPanZoomView.invokeMethodAsync('ChildrenThatShouldRenderChanged', ids);
        }
    }

    function requestReport() {
        if (frameRequested) return;
        frameRequested = true;
        requestAnimationFrame(reportVisiblePages);
    }

    function apply() {
        inner.style.zoom = scale();
        requestReport();
    }

    // Zooms around the centre of the view, so the part looked at stays in place.
    function setZoom(newZoom) {
        newZoom = Math.min(5, Math.max(1, newZoom));
        var oldScale = scale();
        var centerX = (view.scrollLeft + view.clientWidth / 2) / oldScale;
        var centerY = (view.scrollTop + view.clientHeight / 2) / oldScale;
        zoom = newZoom;
        apply();
        view.scrollLeft = centerX * scale() - view.clientWidth / 2;
        view.scrollTop = centerY * scale() - view.clientHeight / 2;
    }

    function updateDimensions() {
        fitScale = view.clientWidth / contentWidth();
        apply();
    }

    view.addEventListener('scroll', requestReport);
    view.addEventListener('wheel', function (e) {
        if (!e.ctrlKey) return;
        e.preventDefault();
        setZoom(zoom * (e.deltaY < 0 ? 1.1 : 1 / 1.1));
    }, { passive: false });

    // Two-finger pinch.
    var touches = {};
    var pinchStart = null;
    function distance() {
        var points = Object.keys(touches).map(function (k) { return touches[k]; });
        return points.length < 2 ? 0 : Math.hypot(points[0].x - points[1].x, points[0].y - points[1].y);
    }
    view.addEventListener('pointerdown', function (e) {
        touches[e.pointerId] = { x: e.clientX, y: e.clientY };
        if (Object.keys(touches).length === 2) pinchStart = { distance: distance(), zoom: zoom };
    });
    view.addEventListener('pointermove', function (e) {
        if (!touches[e.pointerId]) return;
        touches[e.pointerId] = { x: e.clientX, y: e.clientY };
        if (pinchStart && pinchStart.distance > 0) setZoom(pinchStart.zoom * distance() / pinchStart.distance);
    });
    function pointerEnd(e) {
        delete touches[e.pointerId];
        if (Object.keys(touches).length < 2) pinchStart = null;
    }
    view.addEventListener('pointerup', pointerEnd);
    view.addEventListener('pointercancel', pointerEnd);

    updateDimensions();

    return {
        updateDimensions: function () { updateDimensions(); },
        panZoomViewZoomIn: function () { setZoom(zoom * 1.25); },
        panZoomViewZoomOut: function () { setZoom(zoom / 1.25); },
        panZoonViewScrollToElement: function (containerId, containerOffsetY, x, y, w, h) {
            var s = scale();
            view.scrollTo({
                left: Math.max(0, (x + w / 2) * s - view.clientWidth / 2),
                top: Math.max(0, (containerOffsetY + y + h / 2) * s - view.clientHeight / 2),
                behavior: 'smooth'
            });
        },
        panZoomViewKeyboardIsShown: function (keyboardArea, keyboardHeight) {
            if (keyboardArea) keyboardArea.style.height = (keyboardHeight / scale()) + 'px';
            var focused = document.activeElement;
            if (focused && view.contains(focused)) focused.scrollIntoView({ block: 'center' });
        },
        panZoomViewKeyboardIsHidden: function (keyboardArea) {
            if (keyboardArea) keyboardArea.style.height = '0px';
        }
    };
};
