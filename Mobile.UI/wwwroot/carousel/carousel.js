// The slider behind Carousel and TourCarousel. It works on their Glide markup: the track with
// its list of .glide__slide items, and controls whose data-glide-dir is "<", ">" or "=n".
// Each move is reported to the component through OnRunAfter(index).

export function initialize(dotNetCarousel, selector, autoPlay, startAt, rewind) {
    const root = Array.from(document.querySelectorAll(selector)).find(x => !x.carouselStarted);
    if (!root) return;
    root.carouselStarted = true;

    const list = root.querySelector('[data-glide-el="track"] .glide__slides');
    const slides = () => Array.from(list.children).filter(x => x.classList.contains('glide__slide'));
    // Glide rewinds from the last slide to the first unless told otherwise.
    const wraps = rewind === undefined || rewind === null ? true : rewind;
    let index = 0;

    function go(target, report) {
        const count = slides().length;
        if (count === 0) return;
        if (target < 0) target = wraps ? count - 1 : 0;
        if (target >= count) target = wraps ? 0 : count - 1;
        index = target;
        list.style.transform = 'translateX(' + (-100 * index) + '%)';
        slides().forEach((slide, i) => slide.classList.toggle('glide__slide--active', i === index));
        root.querySelectorAll('.glide__bullet').forEach((bullet, i) => bullet.classList.toggle('glide__bullet--active', i === index));
        if (report) {
            dotNetCarousel.invokeMethodAsync('OnRunAfter', index).catch(() => { });
        }
    }

    function move(direction) {
        if (direction === '<') go(index - 1, true);
        else if (direction === '>') go(index + 1, true);
        else if (direction && direction[0] === '=') go(parseInt(direction.substring(1), 10), true);
    }

    root.addEventListener('click', e => {
        const control = e.target.closest('[data-glide-dir]');
        if (control && root.contains(control)) {
            move(control.getAttribute('data-glide-dir'));
            restartAutoPlay();
        }
    });

    // Swiping left or right by more than 40px changes the slide.
    let swipeStartX = null;
    list.addEventListener('pointerdown', e => { swipeStartX = e.clientX; });
    list.addEventListener('pointerup', e => {
        if (swipeStartX === null) return;
        const delta = e.clientX - swipeStartX;
        swipeStartX = null;
        if (Math.abs(delta) > 40) {
            move(delta < 0 ? '>' : '<');
            restartAutoPlay();
        }
    });

    let timer = null;
    function restartAutoPlay() {
        if (timer) clearInterval(timer);
        timer = null;
        if (autoPlay) {
            timer = setInterval(() => {
                if (!document.body.contains(root)) {
                    clearInterval(timer);
                    return;
                }
                go(index + 1, true);
            }, autoPlay);
        }
    }

    go(startAt || 0, false);
    restartAutoPlay();
}
