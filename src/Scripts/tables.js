/*
 * One server-side DataTable per <table data-url="..." data-columns="a,b,c">. Each request posts
 * DataTables' own fields (draw, start, length, search, columns, order), the page's filter
 * drop-downs (select[name$=_filter]) as Filters, and every element with data-context="Name" as
 * ContextData[Name], and the table's own data-filter-id (if any) as TableFilterID. A response
 * carrying the AJAX_REDIRECT header sends the browser there, with
 * [CurrentPage] replaced by this page.
 */
function minovexTable(table) {
    var $table = $(table);
    var columns = $table.data('columns').split(',').map(function (name) {
        return { data: name, name: name, defaultContent: '' };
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
