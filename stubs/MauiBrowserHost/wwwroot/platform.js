// Part of the stand-in for the MAUI host of Mobile.UI (see Program.cs): the device around the
// app's web view. The back key (Escape here) and touches go to the activity, and the platform's
// dialogs (Android's AlertDialog, MAUI's action sheet) are shown over the page.
(function () {
    function call(method) {
        DotNet.invokeMethodAsync('MauiBrowserHost', method).catch(function () { });
    }

    document.addEventListener('keydown', function (e) {
        if (e.key === 'Escape') call('BackPressed');
    });
    ['pointerdown', 'keydown'].forEach(function (type) {
        document.addEventListener(type, function () { call('UserInteraction'); }, true);
    });

    // Shows a box over the page and resolves with the value of the pressed button, or with
    // dismissValue after a tap beside the box when it may be dismissed.
    function show(className, title, message, buttons, vertical, dismissible, dismissValue) {
        return new Promise(function (resolve) {
            var overlay = document.createElement('div');
            overlay.className = className;
            overlay.style.cssText = 'position:fixed;inset:0;z-index:3000;display:flex;align-items:center;justify-content:center;background:rgba(0,0,0,0.45)';
            var box = document.createElement('div');
            box.setAttribute('role', 'dialog');
            box.style.cssText = 'min-width:60%;max-width:85%;padding:20px 24px 12px;border-radius:4px;background:#fff;font-family:sans-serif';
            if (title) {
                var heading = document.createElement('h3');
                heading.style.margin = '0 0 12px';
                heading.textContent = title;
                box.appendChild(heading);
            }
            if (message) {
                var text = document.createElement('p');
                text.style.whiteSpace = 'pre-wrap';
                text.textContent = message;
                box.appendChild(text);
            }
            var row = document.createElement('div');
            row.style.cssText = vertical ? 'display:flex;flex-direction:column' : 'display:flex;justify-content:flex-end;gap:8px';
            function close(value) {
                overlay.remove();
                resolve(value);
            }
            buttons.forEach(function (b) {
                var button = document.createElement('button');
                button.textContent = b.text;
                button.style.cssText = 'padding:10px 12px;border:0;background:none;cursor:pointer;text-align:' + (vertical ? 'left' : 'center') +
                    ';color:' + (b.destructive ? '#d24d57' : '#0b99c2') + ';font-weight:600' + (vertical ? '' : ';text-transform:uppercase');
                button.addEventListener('click', function () { close(b.value); });
                row.appendChild(button);
            });
            box.appendChild(row);
            overlay.appendChild(box);
            overlay.addEventListener('click', function (e) {
                if (e.target === overlay && dismissible) close(dismissValue);
            });
            document.body.appendChild(overlay);
        });
    }

    // Android's AlertDialog: resolves with the pressed button's number (negative before
    // positive, as Android lays them out), or null when a cancelable dialog is dismissed.
    window.hostShowDialog = function (title, message, buttons, cancelable) {
        return show('host-dialog', title, message, buttons.map(function (b) { return { text: b.text, value: b.which }; }),
            false, cancelable, null);
    };

    // MAUI's action sheet: resolves with the chosen button's text; cancel, or a tap beside the
    // sheet, gives the cancel text.
    window.hostShowActionSheet = function (title, cancel, destruction, buttons) {
        var items = [];
        if (destruction) items.push({ text: destruction, value: destruction, destructive: true });
        (buttons || []).forEach(function (b) { items.push({ text: b, value: b }); });
        if (cancel) items.push({ text: cancel, value: cancel });
        return show('host-action-sheet', title, null, items, true, true, cancel || null);
    };

    // The web view's barcode detector, where this browser has none: the host reads the frame.
    if (!('BarcodeDetector' in window)) {
        window.BarcodeDetector = function () { };
        window.BarcodeDetector.prototype.detect = function (source) {
            var canvas = document.createElement('canvas');
            canvas.width = source.videoWidth || source.width;
            canvas.height = source.videoHeight || source.height;
            canvas.getContext('2d').drawImage(source, 0, 0);
            return new Promise(function (resolve) { canvas.toBlob(resolve, 'image/png'); })
                .then(function (frame) { return fetch('barcode', { method: 'POST', body: frame }); })
                .then(function (response) { return response.json(); });
        };
    }
})();
