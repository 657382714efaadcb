// Stand-in for the Blazorise chart script: draws the Blazorise.Charts stand-ins with Chart.js 2.
window.blazoriseCharts = {
    draw: function (canvas, type, labels, datasets, options) {
        var clean = function (value) {
            return JSON.parse(JSON.stringify(value || {}, function (key, item) { return item === null ? undefined : item; }));
        };
        if (canvas.chart) {
            canvas.chart.destroy();
        }
        canvas.chart = new Chart(canvas, { type: type, data: { labels: labels, datasets: clean(datasets) }, options: clean(options) });
    }
};
