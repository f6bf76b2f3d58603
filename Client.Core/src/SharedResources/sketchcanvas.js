// The sketch editor's page, second part: the drawing, a fabric canvas of the field's size stretched over the page,
// with the page's background behind the field and the attachment (a photo, placed by the field's alignment) under
// it, both left out of the drawing's value (fabric's JSON of the canvas) and picture (the canvas's PNG); and the
// functions SketchHelper calls, all arguments as strings. The pointer calls take points on the page, as a touch
// there, which fabric hands to the same tools.
(function () {
    var modes = sketch.modes;
    var canvas, mode = modes.FREEDRAW, color = '#000000', size = 4;
    var background = '', attachment = '', align = '';
    var start, last, points, drawn, target;

    function showBackground() {
        canvas.wrapperEl.style.background = background ? 'url("' + background + '") 0 0 / 100% 100% no-repeat' : '';
        var style = canvas.lowerCanvasEl.style;
        style.backgroundImage = attachment ? 'url("' + attachment + '")' : '';
        style.backgroundPosition = align;
        style.backgroundSize = 'contain';
        style.backgroundRepeat = 'no-repeat';
    }

    function add(object) {
        object.selectable = mode === modes.NONE;
        canvas.add(object);
    }

    function objectAt(p) {
        var point = new fabric.Point(p.x, p.y);
        return canvas.getObjects().filter(function (o) { return o.containsPoint(point); }).pop();
    }

    function press(p) {
        start = last = p;
        points = [p];
        drawn = null;
        target = objectAt(p);
        if (mode === modes.TEXT) {
            var text = target && target.type === 'text' ? target : null;
            sketch.prompt(text ? text.text : '', function (value) {
                if (!text) {
                    if (value) add(new fabric.Text(value, { left: p.x, top: p.y, fill: color, fontSize: size * 4 }));
                } else if (value) {
                    text.set('text', value);
                } else {
                    canvas.remove(text);
                }
                canvas.renderAll();
            });
        } else if (target) {
            if (mode === modes.NONE) canvas.setActiveObject(target);
            else if (mode === modes.FILL) target.set('fill', color);
            else if (mode === modes.MOVEBEHIND) canvas.sendBackwards(target);
            else if (mode === modes.MOVEFRONT) canvas.bringForward(target);
            canvas.renderAll();
        }
    }

    function move(p) {
        if (!start) return;
        if (mode === modes.NONE && target) {
            target.set({ left: target.left + p.x - last.x, top: target.top + p.y - last.y }).setCoords();
            canvas.renderAll();
        }
        last = p;
        points.push(p);
        var shape = sketch.shape(mode, start, p, points, color, size);
        if (!shape) return;
        if (drawn) canvas.remove(drawn);
        add(drawn = shape);
    }

    function release() {
        start = null;
    }

    function at(x, y) {
        var bounds = canvas.upperCanvasEl.getBoundingClientRect();
        return { x: (x - bounds.left) * canvas.width / bounds.width, y: (y - bounds.top) * canvas.height / bounds.height };
    }

    function initialize(width, height, backgroundImage, fieldAlign) {
        if (!canvas) {
            var element = document.createElement('canvas');
            document.body.appendChild(element);
            canvas = new fabric.Canvas(element, { selection: false });
            // A touch on the page: fabric moves the objects itself when no tool is chosen.
            canvas.on('mouse:down', function (e) { if (mode !== modes.NONE) press(canvas.getPointer(e.e)); });
            canvas.on('mouse:move', function (e) { if (mode !== modes.NONE) move(canvas.getPointer(e.e)); });
            canvas.on('mouse:up', release);
        }
        canvas.setWidth(parseInt(width, 10));
        canvas.setHeight(parseInt(height, 10));
        [canvas.wrapperEl, canvas.lowerCanvasEl, canvas.upperCanvasEl].forEach(function (el) {
            el.style.width = '100vw';
            el.style.height = '100vh';
        });
        background = backgroundImage;
        align = fieldAlign;
        showBackground();
        sketch.reply('initialize');
    }

    function setAttachment(path) {
        attachment = path;
        showBackground();
        sketch.reply('setAttachment');
    }

    function setValue(value, attachmentPath) {
        attachment = attachmentPath;
        showBackground();
        canvas.loadFromJSON(value || '{"objects":[]}', function () {
            setCurrentMode(mode);
            sketch.reply('setValue');
        });
    }

    function getValue() {
        canvas.deactivateAll();
        var empty = canvas.getObjects().length === 0;
        sketch.reply('getValue', JSON.stringify({ Value: empty ? '' : JSON.stringify(canvas), DataImage: empty ? '' : canvas.toDataURL({ format: 'png' }) }));
    }

    function setCurrentMode(value) {
        mode = parseInt(value, 10);
        canvas.deactivateAll();
        canvas.forEachObject(function (o) { o.selectable = mode === modes.NONE; });
        canvas.renderAll();
    }

    var commands = {
        initialize: initialize,
        setAttachment: setAttachment,
        setValue: setValue,
        getValue: getValue,
        clear: function () { sketch.confirm(function () { canvas.clear(); }); },
        setCurrentMode: setCurrentMode,
        setStrokeColor: function (value) { color = value; },
        setObjectScale: function (value) { size = parseInt(value, 10); },
        pointerPressed: function (x, y) { press(at(+x, +y)); },
        pointerMoved: function (x, y) { move(at(+x, +y)); },
        pointerReleased: function (x, y) { move(at(+x, +y)); release(); },
        bringForward: function () { if (canvas.getActiveObject()) canvas.bringForward(canvas.getActiveObject()); },
        sendBackwards: function () { if (canvas.getActiveObject()) canvas.sendBackwards(canvas.getActiveObject()); }
    };

    // The host calls them as functions of the page.
    Object.assign(window, commands);
})();
