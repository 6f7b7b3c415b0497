/*
 * One server-side DataTable per <table data-url="..." data-columns="a,b,c">. Each request posts
 * DataTables' own fields (draw, start, length, search, columns, order), the page's filter
 * drop-downs (select[name$=_filter]) as Filters, and every element with data-context="Name" as
 * ContextData[Name], and the table's own data-filter-id (if any) as TableFilterID. A response
 * carrying the AJAX_REDIRECT header sends the browser there, with
 * [CurrentPage] replaced by this page. Columns sort ascending and descending only (every
 * request carries an order), dates (/Date(ms)/, UTC) show as "yyyy-MM-dd HH:mm" UTC, and a table
 * with data-details="<url>" links its Id column to <url><Id>.
 */
function minovexTable(table) {
    var $table = $(table);
    var details = $table.attr('data-details');
    var columns = $table.data('columns').split(',').map(function (name) {
        return {
            data: name, name: name, defaultContent: '', orderSequence: ['asc', 'desc'],
            render: function (value, type) {
                var date = /^\/Date\((-?\d+)\)\/$/.exec(value);
                if (type === 'display' && date)
                    return new Date(+date[1]).toISOString().substring(0, 16).replace('T', ' ');
                if (type === 'display' && details && name === 'Id' && value)
                    return $('<a>').attr('href', details + encodeURIComponent(value)).text(value)[0].outerHTML;
                return value;
            }
        };
    });
    // DataTables takes the table's data-* values as options too: give it the parsed columns.
    $table.data('columns', columns);
    var dataTable = $table.DataTable({
        serverSide: true,
        processing: true,
        columns: columns,
        ajax: {
            url: $table.data('url'),
            type: 'POST',
            data: function (d) {
                d.Filters = $('select[name$="_filter"]').map(function () {
                    return { Name: this.name, Value: $(this).val() };
                }).get();
                if ($table.is('[data-filter-id]'))
                    d.TableFilterID = $table.attr('data-filter-id');
                d.ContextData = {};
                $('[data-context]').each(function () {
                    d.ContextData[$(this).data('context')] = $(this).val() || $(this).data('value') || '';
                });
            },
            complete: function (xhr) {
                var target = xhr.getResponseHeader('AJAX_REDIRECT');
                if (target)
                    window.location = target.replace('[CurrentPage]', encodeURIComponent(window.location.pathname + window.location.search));
            }
        }
    });
    $('select[name$="_filter"], input[data-context]').on('change', function () { dataTable.ajax.reload(); });
    return dataTable;
}

$(function () {
    $('table[data-url]').each(function () { minovexTable(this); });
});

/*
 * Forms that post to an action answering JSON (all but the Account ones: sign-in, sign-out and
 * reset password) post by AJAX. The answer shows under the form: its warnings, errors or message
 * as text, else that it was done. A done answer reloads the page to show the new state, or opens
 * the routine it names (RoutineId) when it was saved from Routine/Create.
 */
$(document).on('submit', 'form[method=post]:not([action*="/Account/"])', function (e) {
    e.preventDefault();
    var form = $(this), button = e.originalEvent && e.originalEvent.submitter;
    var action = button && button.getAttribute('formaction') || form.attr('action');
    var show = function (text) {
        form.next('.form-answer').remove();
        $('<p class="form-answer">').text(text).insertAfter(form);
    };
    $.post(action, form.serialize()).done(function (answer) {
        var failures = typeof answer.success === 'number' ? answer.success : answer.failedUsers;
        var done = answer !== false && answer.success !== false && answer.Success !== false && !failures;
        var notes = [].concat(answer.Warnings || [], answer.errors || [], answer.message || []);
        show((done ? 'Done.' : 'Not done.') + (notes.length ? ' ' + notes.join(' ') : ''));
        if (done && answer.RoutineId && location.pathname.indexOf('/Routine/Create') === 0)
            location = '/Routine/Details/' + encodeURIComponent(answer.RoutineId);
        else if (done)
            setTimeout(function () { location.reload(); }, 1000);
    }).fail(function (xhr) {
        show('Not done: the server answered ' + xhr.status + ' ' + xhr.statusText + '.');
    });
});
