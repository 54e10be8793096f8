// Page script of the recipe display: reports taps to the app through the "Paprika" interface.
function PaprikaLines() {
	return Array.prototype.slice.call(document.querySelectorAll('.line'));
}

function PaprikaSpecialClick(event) {
	var target = event.target;
	var timer = target.closest ? target.closest('.timer') : null;
	if (timer) {
		Paprika.timerClicked(timer.getAttribute('time'), event.clientX, event.clientY);
		return true;
	}
	var image = target.closest ? target.closest('.image-box') : null;
	if (image) {
		Paprika.imageClicked(image.getAttribute('uid'));
		return true;
	}
	return target.closest && target.closest('a') != null;
}

// Ingredients: each tapped line toggles; the app keeps the selection as comma-separated line numbers.
function PaprikaHandleIngredientsClick(event) {
	if (PaprikaSpecialClick(event)) {
		return;
	}
	var line = event.target.closest ? event.target.closest('.line') : null;
	if (!line) {
		return;
	}
	line.classList.toggle('selected');
	var selected = [];
	PaprikaLines().forEach(function (l, i) {
		if (l.classList.contains('selected')) {
			selected.push(i);
		}
	});
	Paprika.changeSelectedIngredients(selected.join(','));
}

// Directions: one line at a time is highlighted; tapping it again clears it (-1).
function PaprikaHandleDirectionsClick(event) {
	if (PaprikaSpecialClick(event)) {
		return;
	}
	var line = event.target.closest ? event.target.closest('.line') : null;
	if (!line) {
		return;
	}
	var lines = PaprikaLines();
	var index = lines.indexOf(line);
	var wasSelected = line.classList.contains('selected');
	lines.forEach(function (l) { l.classList.remove('selected'); });
	if (wasSelected) {
		index = -1;
	} else {
		line.classList.add('selected');
	}
	Paprika.changeSelectedDirection(index);
}

function PaprikaReselectIngredients(selected) {
	var lines = PaprikaLines();
	String(selected).split(',').forEach(function (s) {
		var line = lines[parseInt(s, 10)];
		if (line) {
			line.classList.add('selected');
		}
	});
}

function PaprikaReselectDirection(selected) {
	var line = PaprikaLines()[parseInt(selected, 10)];
	if (line) {
		line.classList.add('selected');
	}
}
