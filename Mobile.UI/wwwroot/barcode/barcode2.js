// The in-page barcode scanner used by BrowserBarcode (and BarcodeModal): the back camera is
// shown in the #interactive element and its frames are read with the browser's BarcodeDetector
// where the browser has one. A read code is sent to OnDetected and scanning pauses until it is
// resumed or restarted; OnStart tells the component that the camera is running.

export function initializeBarcode(dotNetBarcode, startPaused) {
    const viewport = document.getElementById('interactive');
    const video = document.createElement('video');
    video.muted = true;
    video.setAttribute('playsinline', '');
    viewport?.appendChild(video);

    const detector = 'BarcodeDetector' in window ? new window.BarcodeDetector() : null;
    let stream = null;
    let paused = !!startPaused;
    let stopped = false;
    let timer = null;

    function stopCamera() {
        if (stream) stream.getTracks().forEach(t => t.stop());
        stream = null;
        clearTimeout(timer);
    }

    async function scan() {
        if (stopped) return;
        if (!paused && detector && video.readyState >= 2) {
            try {
                const codes = await detector.detect(video);
                if (codes.length > 0 && !paused && !stopped) {
                    paused = true;
                    dotNetBarcode.invokeMethodAsync('OnDetected', codes[0].rawValue).catch(() => { });
                }
            } catch (e) {
                console.warn('Barcode detection failed', e);
            }
        }
        timer = setTimeout(scan, 250);
    }

    async function start() {
        stopCamera();
        stopped = false;
        try {
            stream = await navigator.mediaDevices.getUserMedia({ video: { facingMode: 'environment' }, audio: false });
            video.srcObject = stream;
            await video.play();
        } catch (e) {
            console.warn('Camera not available', e);
        }
        // Only BarcodeModal has OnStart; the other component's refusal is ignored.
        dotNetBarcode.invokeMethodAsync('OnStart').catch(() => { });
        scan();
    }

    function stop() {
        stopped = true;
        stopCamera();
        video.remove();
    }

    start();

    return {
        pause: () => { paused = true; },
        resume: () => { paused = false; },
        restart: () => start(),
        stop: stop,
        restartBarcode: () => { paused = false; return start(); },
        stopBarcode: stop
    };
}
