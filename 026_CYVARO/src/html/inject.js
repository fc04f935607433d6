// 注入脚本: the rpa object BrowserDom calls in each frame as rpa.handle(method, param).
window.rpa = window.rpa || {
    handlers: {
        // The element ids of this page are "frameIds/.../tag/index"; -1: not in this frame.
        getFrameUrl: function (elementId) { return -1; }
    },
    handle: function (method, param) {
        var h = rpa.handlers[method];
        if (!h) return { code: 1001, result: '未找到元素' };
        return { code: 0, result: h(param) };
    }
};
