// Data grid pages in plain script (jQuery EasyUI is not served here): shows the toolbar, columns and
// rows that LoadData.ashx and the page emit, and calls SaveData.ashx for the toolbar's handlers.
var grid = { funcid: '', table: '', columns: [], rows: [], selected: null };

function gridInit(funcid, table, toolbar, columns) {
    grid.funcid = funcid;
    grid.table = table;
    grid.columns = columns[0];
    var bar = document.getElementById('toolbar');
    toolbar.forEach(function (b) {
        if (b === '-') return;
        var btn = bar.appendChild(document.createElement('button'));
        btn.type = 'button';
        btn.id = b.id;
        btn.textContent = b.text;
        btn.disabled = !!b.disabled;
        btn.onclick = b.handler;
    });
    var cols = document.getElementById('columns');
    grid.columns.forEach(function (c) {
        if (c.field === 'id') return;
        var label = cols.appendChild(document.createElement('label'));
        var box = label.appendChild(document.createElement('input'));
        box.type = 'checkbox';
        box.checked = !c.hidden;
        box.onchange = function () { gridDisplay(c, box.checked); };
        label.appendChild(document.createTextNode(c.title + ' '));
    });
    gridLoad();
}

// Answers that are script (a refused request) are run; others are JSON.
function gridGet(url, options) {
    return fetch(url, options || { credentials: 'same-origin' }).then(function (r) { return r.text(); }).then(function (text) {
        if (text.indexOf('location.href') === 0) { eval(text); throw new Error(text); }
        return text;
    });
}

function gridMessage(text) {
    document.getElementById('msg').textContent = text;
}

// All rows at once: pageNumber 0 is the request whose SQL MariaDB accepts.
function gridLoad() {
    gridGet('/Base/LoadData.ashx?type=pagedata&funcid=' + grid.funcid + '&pid=&order=&pageNumber=0&pageSize=0').then(function (text) {
        grid.rows = JSON.parse(text).data;
        grid.selected = null;
        var table = document.getElementById('grid');
        table.innerHTML = '';
        var head = table.createTHead().insertRow();
        grid.columns.forEach(function (c) { if (!c.hidden) head.appendChild(document.createElement('th')).textContent = c.title; });
        var body = table.createTBody();
        grid.rows.forEach(function (row) {
            var tr = body.insertRow();
            grid.columns.forEach(function (c) { if (!c.hidden) tr.insertCell().textContent = row[c.field] === undefined ? '' : row[c.field]; });
            tr.onclick = function () {
                Array.prototype.forEach.call(body.rows, function (r) { r.className = ''; });
                tr.className = 'selected';
                grid.selected = row;
            };
        });
    });
}

function gridSelected() {
    if (!grid.selected) gridMessage('请先选择一行');
    return grid.selected;
}

function gridDisplay(column, show) {
    gridGet('/Base/SaveData.ashx?type=datagrid_display&collectid=' + grid.table + '&fieldname=' + column.field + '&state=' + (show ? 'show' : 'hide')).then(function (text) {
        column.hidden = !show;
        gridMessage(text === 'true' ? '' : text);
        gridLoad();
    });
}

// Fills a select from the code tree of the url in its data-options, then sets its value.
function gridFillSelect(select, value) {
    var options = select.getAttribute('data-options');
    var url = /url:'([^']*)'/.exec(options)[1];
    select.multiple = options.indexOf('multiple:true') >= 0;
    return gridGet(url).then(function (text) {
        var add = function (nodes, depth) {
            nodes.forEach(function (n) {
                var o = select.appendChild(document.createElement('option'));
                o.value = n.id;
                o.textContent = new Array(depth + 1).join('\u3000') + n.text;
                if (n.children) add(n.children, depth + 1);
            });
        };
        if (!select.multiple) select.appendChild(document.createElement('option')).value = '';
        add(text ? JSON.parse(text) : [], 0);
        var values = (value || '').split(',');
        Array.prototype.forEach.call(select.options, function (o) { o.selected = values.indexOf(o.value) >= 0; });
    });
}

function gridForm(editType, id) {
    gridGet('/Base/LoadData.ashx?type=editform&funcid=' + grid.funcid + '&edittype=' + editType + '&id=' + id).then(function (text) {
        var d = JSON.parse(text);
        if (d.formstring === undefined) { gridMessage('无权限'); return; }
        var data = d.editdata ? JSON.parse(d.editdata) : {};
        var dlg = document.getElementById('dlg');
        dlg.innerHTML = '<form><table><tbody>' + d.formstring + '</tbody></table><button type="submit">保存</button> <button type="button">取消</button></form>';
        dlg.hidden = false;
        var form = dlg.firstChild;
        Array.prototype.forEach.call(form.elements, function (e) {
            // EasyUI's required:true: the browser keeps the form from being posted while it is empty.
            e.required = /required:true/.test(e.getAttribute('data-options'));
            if (e.tagName === 'SELECT') gridFillSelect(e, data[e.name]);
            else if (e.name && data[e.name] !== undefined) e.value = data[e.name];
        });
        form.querySelector('button[type=button]').onclick = function () { dlg.hidden = true; };
        form.onsubmit = function (ev) {
            ev.preventDefault();
            gridGet('/Base/SaveData.ashx?type=form_save&funcid=' + grid.funcid + '&edittype=' + editType + '&id=' + id + '&pid=', {
                method: 'POST', credentials: 'same-origin', body: new URLSearchParams(new FormData(form))
            }).then(function (answer) {
                gridMessage(answer === 'success' ? '保存成功' : answer);
                if (answer === 'success') { dlg.hidden = true; gridLoad(); }
            });
        };
    });
}

function gridAnswer(url) {
    gridGet(url).then(function (text) {
        var a = text.charAt(0) === '{' ? JSON.parse(text) : { info: text === 'true' ? '完成' : text };
        gridMessage(a.info || (a.succeed ? '完成' : '失败'));
        gridLoad();
    });
}

function gridSwap(step) {
    var row = gridSelected();
    var other = row && grid.rows[grid.rows.indexOf(row) + step];
    if (other) gridAnswer('/Base/SaveData.ashx?type=datagrid_sort&funcid=' + grid.funcid + '&table=' + grid.table + '&id1=' + row.Id + '&id2=' + other.Id);
}

// The toolbar handlers, named as in sys_Function.handler.
function append() { gridForm('append', -1); }
function edit() { var row = gridSelected(); if (row) gridForm('update', row.Id); }
function remove() {
    var row = gridSelected();
    if (row && confirm('确定删除选中的行？')) gridAnswer('/Base/SaveData.ashx?type=datagrid_remove&funcid=' + grid.funcid + '&id=' + row.Id);
}
function moveUp() { gridSwap(-1); }
function moveDown() { gridSwap(1); }
function inipwd() {
    var row = gridSelected();
    if (row) gridAnswer('/Base/SaveData.ashx?type=datagrid_inipwd&funcid=' + grid.funcid + '&id=' + row.Id);
}
