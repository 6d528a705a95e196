/* Stand-in for the Microsoft Access ODBC driver (Windows-only): a unixODBC driver that opens the
 * Dbq file as an SQLite database holding the Access tables, maps the Access-only forms the app
 * uses (#date# literals, Format) and answers only the ODBC calls that System.Data.Odbc and the
 * driver manager make. Every value is returned as text; NULL stays NULL. */
#include <sqlite3.h>
#include <sql.h>
#include <sqlext.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef struct
{
    sqlite3 *db, *conn;
    sqlite3_stmt *st;
    char state[6], msg[512];
    int col, done;
} Handle;

static SQLRETURN fail(Handle *h, const char *state, const char *msg)
{
    strcpy(h->state, state);
    snprintf(h->msg, sizeof h->msg, "[AccessOdbc] %s", msg);
    return SQL_ERROR;
}

static void put_text(SQLCHAR *out, SQLSMALLINT size, SQLSMALLINT *len, const char *text)
{
    if (len)
        *len = strlen(text);
    if (out && size > 0)
        snprintf((char *)out, size, "%s", text);
}

/* Format(value, pattern) for a 'yyyy-mm-dd hh:nn:ss' value and the pattern parts yyyy mm dd hh nn ss. */
static void format_fn(sqlite3_context *c, int n, sqlite3_value **v)
{
    static const char *parts[] = { "yyyy", "mm", "dd", "hh", "nn", "ss" };
    const char *s = (const char *)sqlite3_value_text(v[0]), *p = (const char *)sqlite3_value_text(v[1]);
    int f[6] = { 0 }, o = 0, i;
    char out[256];
    if (!s || !p)
    {
        sqlite3_result_null(c);
        return;
    }
    sscanf(s, "%d-%d-%d %d:%d:%d", &f[0], &f[1], &f[2], &f[3], &f[4], &f[5]);
    while (*p && o < 240)
    {
        for (i = 0; i < 6 && strncasecmp(p, parts[i], strlen(parts[i])); i++)
            ;
        if (i < 6)
        {
            o += sprintf(out + o, i ? "%02d" : "%04d", f[i]);
            p += strlen(parts[i]);
        }
        else
            out[o++] = *p++;
    }
    sqlite3_result_text(c, out, o, SQLITE_TRANSIENT);
}

SQLRETURN SQL_API SQLAllocHandle(SQLSMALLINT type, SQLHANDLE in, SQLHANDLE *out)
{
    *out = calloc(1, sizeof(Handle));
    if (type == SQL_HANDLE_STMT)
        ((Handle *)*out)->conn = ((Handle *)in)->db;
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLFreeHandle(SQLSMALLINT type, SQLHANDLE h)
{
    sqlite3_finalize(((Handle *)h)->st);
    sqlite3_close(((Handle *)h)->db);
    free(h);
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLFreeStmt(SQLHSTMT h, SQLUSMALLINT option)
{
    if (option == SQL_CLOSE)
        sqlite3_reset(((Handle *)h)->st);
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLSetEnvAttr(SQLHENV h, SQLINTEGER attr, SQLPOINTER value, SQLINTEGER len)
{
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLSetConnectAttr(SQLHDBC h, SQLINTEGER attr, SQLPOINTER value, SQLINTEGER len)
{
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLSetStmtAttr(SQLHSTMT h, SQLINTEGER attr, SQLPOINTER value, SQLINTEGER len)
{
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLDriverConnect(SQLHDBC hdbc, SQLHWND wnd, SQLCHAR *in, SQLSMALLINT inlen, SQLCHAR *out,
    SQLSMALLINT outsize, SQLSMALLINT *outlen, SQLUSMALLINT completion)
{
    Handle *h = hdbc;
    char conn[1024], *p, *end;
    snprintf(conn, sizeof conn, "%.*s", inlen == SQL_NTS ? (int)strlen((char *)in) : inlen, (char *)in);
    put_text(out, outsize, outlen, conn);
    for (p = conn; *p && strncasecmp(p, "Dbq=", 4); p++)
        ;
    if (!*p)
        return fail(h, "HY000", "no Dbq in the connection string");
    if ((end = strchr(p += 4, ';')))
        *end = 0;
    if (sqlite3_open_v2(p, &h->db, SQLITE_OPEN_READWRITE, NULL) != SQLITE_OK)
    {
        fail(h, "HY000", "could not open the Dbq file");
        sqlite3_close(h->db);
        h->db = NULL;
        return SQL_ERROR;
    }
    sqlite3_create_function(h->db, "Format", 2, SQLITE_UTF8 | SQLITE_DETERMINISTIC, NULL, format_fn, NULL, NULL);
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLDisconnect(SQLHDBC h)
{
    sqlite3_close(((Handle *)h)->db);
    ((Handle *)h)->db = NULL;
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLGetInfo(SQLHDBC h, SQLUSMALLINT type, SQLPOINTER value, SQLSMALLINT size, SQLSMALLINT *len)
{
    if (type != SQL_DRIVER_ODBC_VER)
        return fail(h, "HY096", "information type not supported");
    put_text(value, size, len, "03.00");
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLExecDirect(SQLHSTMT hstmt, SQLCHAR *text, SQLINTEGER len)
{
    Handle *h = hstmt;
    char *sql = strndup((char *)text, len == SQL_NTS ? strlen((char *)text) : (size_t)len), *p;
    int quoted = 0, rc;
    for (p = sql; *p; p++)
    {
        if (*p == '\'')
            quoted = !quoted;
        else if (*p == '#' && !quoted)
            *p = '\'';
    }
    sqlite3_finalize(h->st);
    h->st = NULL;
    rc = sqlite3_prepare_v2(h->conn, sql, -1, &h->st, NULL);
    free(sql);
    return rc == SQLITE_OK ? SQL_SUCCESS : fail(h, "42000", sqlite3_errmsg(h->conn));
}

SQLRETURN SQL_API SQLNumResultCols(SQLHSTMT h, SQLSMALLINT *count)
{
    *count = sqlite3_column_count(((Handle *)h)->st);
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLRowCount(SQLHSTMT h, SQLLEN *count)
{
    *count = sqlite3_column_count(((Handle *)h)->st) ? -1 : sqlite3_changes(((Handle *)h)->conn);
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLColAttribute(SQLHSTMT h, SQLUSMALLINT col, SQLUSMALLINT field, SQLPOINTER text,
    SQLSMALLINT size, SQLSMALLINT *len, SQLLEN *number)
{
    put_text(text, size, len, field == SQL_DESC_NAME ? sqlite3_column_name(((Handle *)h)->st, col - 1) : "");
    if (number)
        *number = field == SQL_DESC_CONCISE_TYPE ? SQL_VARCHAR : 0;
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLFetch(SQLHSTMT hstmt)
{
    Handle *h = hstmt;
    int rc = sqlite3_step(h->st);
    h->col = 0;
    return rc == SQLITE_ROW ? SQL_SUCCESS : rc == SQLITE_DONE ? SQL_NO_DATA : fail(h, "HY000", sqlite3_errmsg(h->conn));
}

SQLRETURN SQL_API SQLMoreResults(SQLHSTMT h)
{
    return SQL_NO_DATA;
}

/* Returns the column as UTF-8 or, for SQL_C_WCHAR, UTF-16 text, in parts when the buffer is short. */
SQLRETURN SQL_API SQLGetData(SQLHSTMT hstmt, SQLUSMALLINT col, SQLSMALLINT ctype, SQLPOINTER value, SQLLEN size, SQLLEN *ind)
{
    Handle *h = hstmt;
    const unsigned char *s = sqlite3_column_text(h->st, col - 1);
    unsigned short wide[2048];
    const char *data = (const char *)s;
    SQLLEN total = s ? strlen(data) : 0, unit = 1, fit, n;
    if (h->col != col)
        h->col = col, h->done = 0;
    else if (h->done >= total)
        return SQL_NO_DATA;
    if (!s)
    {
        *ind = SQL_NULL_DATA;
        h->done = 1;
        return SQL_SUCCESS;
    }
    if (ctype == SQL_C_WCHAR)
    {
        int i = 0, extra;
        unsigned cp;
        for (total = 0; s[i] && total < 2046; total++)
        {
            extra = s[i] < 0x80 ? 0 : s[i] < 0xE0 ? 1 : s[i] < 0xF0 ? 2 : 3;
            cp = s[i++] & (0x7F >> extra);
            while (extra-- && (s[i] & 0xC0) == 0x80)
                cp = cp << 6 | (s[i++] & 0x3F);
            if (cp > 0xFFFF)
                wide[total++] = 0xD800 + ((cp - 0x10000) >> 10), cp = 0xDC00 + (cp & 0x3FF);
            wide[total] = cp;
        }
        data = (const char *)wide;
        unit = 2;
        total *= 2;
    }
    fit = size - unit < 0 ? 0 : size - unit;
    n = total - h->done < fit ? total - h->done : fit - fit % unit;
    if (ind)
        *ind = total - h->done;
    if (value && size >= unit)
    {
        memcpy(value, data + h->done, n);
        memset((char *)value + n, 0, unit);
    }
    h->done += n;
    if (h->done < total)
    {
        strcpy(h->state, "01004");
        strcpy(h->msg, "String data, right truncated");
        return SQL_SUCCESS_WITH_INFO;
    }
    h->done = total ? total : 1;
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLGetDiagRec(SQLSMALLINT type, SQLHANDLE handle, SQLSMALLINT rec, SQLCHAR *state, SQLINTEGER *native,
    SQLCHAR *msg, SQLSMALLINT size, SQLSMALLINT *len)
{
    Handle *h = handle;
    if (rec != 1 || !h->state[0])
        return SQL_NO_DATA;
    if (state)
        strcpy((char *)state, h->state);
    if (native)
        *native = 0;
    put_text(msg, size, len, h->msg);
    h->state[0] = 0;
    return SQL_SUCCESS;
}
