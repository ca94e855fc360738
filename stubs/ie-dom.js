// Stand-in for the two parts of Internet Explorer's DOM that ImgScratcher's script uses, so a
// current browser runs that script unchanged: a truthy document.all whose members are found by
// element id, and style.posLeft / style.posTop, which set left / top in pixels.
// Load it before the control's script.
Object.defineProperty(document, 'all', {
	value: new Proxy({}, {
		get: function (target, id) { return document.getElementById(id); }
	})
});
Object.defineProperty(CSSStyleDeclaration.prototype, 'posLeft', {
	set: function (value) { this.left = value + 'px'; }
});
Object.defineProperty(CSSStyleDeclaration.prototype, 'posTop', {
	set: function (value) { this.top = value + 'px'; }
});
