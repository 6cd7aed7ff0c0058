// Page glue for the add-in's WebView2 windows; registered after lannolia_native.js.
// - Passes LannoliaEvents that child frames post ({ lannoliaEvent: { type, data } }) on towards the
//   host, frame by frame, through window.lannoliaNative.postEvent.
// - Sends clicks on "lannolia://" app links to the add-in as "lannolia-asset-link" events instead of
//   letting the browser navigate to a scheme it cannot open.
(function () {
    'use strict';

    if (window.__lannoliaJsLoaded) {
        return;
    }
    window.__lannoliaJsLoaded = true;

    var knownTypes = ['assets-selected', 'lannolia-asset-link', 'lannolia-track-event', 'page-closed'];

    window.addEventListener('message', function (e) {
        var message = e.data;
        if (typeof message === 'string') {
            try {
                message = JSON.parse(message);
            } catch (err) {
                return;
            }
        }

        var lannoliaEvent = message && message.lannoliaEvent;
        if (!lannoliaEvent || knownTypes.indexOf(lannoliaEvent.type) === -1 || !window.lannoliaNative) {
            return;
        }

        window.lannoliaNative.postEvent(lannoliaEvent.type, lannoliaEvent.data);
    });

    document.addEventListener('click', function (e) {
        var element = e.target;
        while (element && element.tagName !== 'A') {
            element = element.parentElement;
        }

        var href = element && element.getAttribute('href');
        if (!href || href.indexOf('lannolia://') !== 0 || !window.lannoliaNative) {
            return;
        }

        e.preventDefault();
        window.lannoliaNative.openAssetLink(href);
    }, true);
})();
