// The sketch editor's page (ResourceLoader.GetSketchHtml), first part: the talk with the host (SketchHelper) and
// the shapes of the tools. A reply to the host's call goes out as a navigation to
// "https://app.example/<method>?&<escaped value>" (and to the Android host's SynchJS.SetValue); the page asks the
// host for a text ("TextPrompt?id=<id>&currentText=<escaped text>") and for a yes ("Confirm?id=<id>"), and the host
// answers through invokeCallback(id, ...).
var sketch = (function () {
    // The tools, numbered as SketchHelper.SketchMode.
    var modes = { NONE: 0, FREEDRAW: 1, HIGHLIGHT: 2, FILL: 3, RECTANGLE: 4, CIRCLE: 5, LINE: 6, ARROW: 7, TEXT: 8, TRIANGLE: 9, MOVEBEHIND: 10, MOVEFRONT: 11 };
    var callbacks = {}, lastId = 0;

    function post(method, query) {
        window.location.href = 'https://app.example/' + method + '?' + query;
    }

    function reply(method, value) {
        value = value || '';
        if (window.SynchJS) SynchJS.SetValue(value);
        post(method, '&' + encodeURIComponent(value));
    }

    function ask(method, query, callback) {
        callbacks[++lastId] = callback;
        post(method, 'id=' + lastId + query);
    }

    // The tool's shape from the press a to the point b; the strokes take all their points.
    function shape(mode, a, b, points, color, size) {
        var box = { left: Math.min(a.x, b.x), top: Math.min(a.y, b.y), width: Math.abs(b.x - a.x), height: Math.abs(b.y - a.y), fill: '', stroke: color, strokeWidth: size };
        switch (mode) {
            case modes.FREEDRAW:
            case modes.HIGHLIGHT:
                var highlight = mode === modes.HIGHLIGHT;
                return new fabric.Polyline(points.map(function (p) { return { x: p.x, y: p.y }; }), {
                    left: Math.min.apply(null, points.map(function (p) { return p.x; })), top: Math.min.apply(null, points.map(function (p) { return p.y; })),
                    fill: '', stroke: color, strokeWidth: highlight ? size * 3 : size, opacity: highlight ? 0.4 : 1, strokeLineCap: 'round', strokeLineJoin: 'round'
                });
            case modes.RECTANGLE:
                return new fabric.Rect(box);
            case modes.CIRCLE:
                box.rx = box.width / 2;
                box.ry = box.height / 2;
                return new fabric.Ellipse(box);
            case modes.TRIANGLE:
                return new fabric.Triangle(box);
            case modes.LINE:
                return new fabric.Line([a.x, a.y, b.x, b.y], { stroke: color, strokeWidth: size });
            case modes.ARROW:
                var angle = Math.atan2(b.y - a.y, b.x - a.x), head = size * 4;
                var side = function (turn) { return (b.x - head * Math.cos(angle + turn)) + ' ' + (b.y - head * Math.sin(angle + turn)); };
                return new fabric.Path('M ' + a.x + ' ' + a.y + ' L ' + b.x + ' ' + b.y + ' M ' + side(0.5) + ' L ' + b.x + ' ' + b.y + ' L ' + side(-0.5),
                    { fill: '', stroke: color, strokeWidth: size, strokeLineCap: 'round', originX: 'center', originY: 'center' });
        }
        return null;
    }

    return {
        modes: modes,
        callbacks: callbacks,
        reply: reply,
        shape: shape,
        prompt: function (text, callback) { ask('TextPrompt', '&currentText=' + encodeURIComponent(text), callback); },
        confirm: function (callback) { ask('Confirm', '', callback); }
    };
})();

// The host's answer to a TextPrompt (the text URL-encoded, its \, ' and new lines escaped by hand where escaped is
// 'true') or to a Confirm.
function invokeCallback(id, text, escaped) {
    var callback = sketch.callbacks[id];
    delete sketch.callbacks[id];
    if (text !== undefined) {
        text = decodeURIComponent(text);
        if (escaped === 'true') text = text.replace(/\\([\\'n])/g, function (m, c) { return c === 'n' ? '\n' : c; });
    }
    if (callback) callback(text);
}
