// Native bridge for pages shown in the add-in's WebView2 windows (the experience viewer).
// Registered by WebBrowserHelper.InjectScript before the page's own scripts run, in every frame.
// Each call sends one LannoliaEvent { type, data } to the add-in, which hands it to
// LannoliaJsEventHandler.HandleLannoliaJSEvent. The types it understands:
//   "assets-selected"       data: array of { id, appLink } (the whole current selection)
//   "lannolia-asset-link"   data: { link }  (an app link such as "lannolia://asset/{id}?offset=0")
//   "lannolia-track-event"  data: { event } (an experience event, or an array of them, with a touchpoint)
//   "page-closed"           data: null
// In the top document the event goes to the host through window.chrome.webview.postMessage; in a
// child frame (where chrome.webview is not available) it goes to the parent window, whose copy of
// lannoliaJS.js passes it up.
(function () {
    'use strict';

    if (window.lannoliaNative) {
        return;
    }

    function postEvent(type, data) {
        var lannoliaEvent = { type: type, data: data === undefined ? null : data };

        if (window.top === window && window.chrome && window.chrome.webview) {
            window.chrome.webview.postMessage(lannoliaEvent);
        } else if (window.parent && window.parent !== window) {
            window.parent.postMessage({ lannoliaEvent: lannoliaEvent }, '*');
        }
    }

    window.lannoliaNative = {
        postEvent: postEvent,
        assetsSelected: function (assets) {
            postEvent('assets-selected', assets || []);
        },
        openAssetLink: function (link) {
            postEvent('lannolia-asset-link', { link: link });
        },
        trackEvent: function (event) {
            postEvent('lannolia-track-event', { event: event });
        },
        pageClosed: function () {
            postEvent('page-closed', null);
        }
    };
})();
