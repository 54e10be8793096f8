// Page script of the in-app browser: hands the page's HTML and its style rules to the app.
function PaprikaGetHtmlAndStyles() {
	var styles = [];
	Array.prototype.forEach.call(document.styleSheets, function (sheet) {
		try {
			Array.prototype.forEach.call(sheet.cssRules, function (rule) { styles.push(rule.cssText); });
		} catch (e) {
			// Rules of style sheets from other origins cannot be read.
		}
	});
	return { styles: styles.join('\n'), html: document.documentElement.outerHTML };
}
