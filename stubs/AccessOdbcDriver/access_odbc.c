/*
 * Stand-in for the Microsoft Access ODBC driver, "Microsoft Access Driver (*.mdb)".
 * unixODBC loads this library under that name; it hands every call on to Debian's SQLite ODBC
 * driver (libsqlite3odbc.so, linked with --no-as-needed so that unixODBC finds every other
 * function through it), so EnergyLog.mdb is a SQLite file here. Two calls are wrapped:
 *  - SQLDriverConnect: the Access key Dbq= becomes the SQLite driver's Database=, and the
 *    Windows '\' in the path becomes '/'.
 *  - SQLBindParameter: a SQL_C_DOUBLE parameter is rounded to the 15 significant digits the
 *    SQLite driver reads doubles back with, so that the WHERE of an update or delete, which
 *    compares every original value, finds the row that was written.
 */
#include <dlfcn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sql.h>
#include <sqlext.h>

static void *GetRealFunction(const char *strName)
{
    static void *objLibrary = NULL;
    if (objLibrary == NULL)
    {
        objLibrary = dlopen(SQLITE_ODBC_LIBRARY, RTLD_NOW);
    }
    return (objLibrary == NULL) ? NULL : dlsym(objLibrary, strName);
}

SQLRETURN SQL_API SQLDriverConnect(SQLHDBC hdbc, SQLHWND hwnd, SQLCHAR *connIn, SQLSMALLINT connInLength,
                                   SQLCHAR *connOut, SQLSMALLINT connOutMax, SQLSMALLINT *connOutLength,
                                   SQLUSMALLINT driverCompletion)
{
    typedef SQLRETURN (*DriverConnectFunction)(SQLHDBC, SQLHWND, SQLCHAR *, SQLSMALLINT, SQLCHAR *,
                                               SQLSMALLINT, SQLSMALLINT *, SQLUSMALLINT);
    DriverConnectFunction realDriverConnect = (DriverConnectFunction)GetRealFunction("SQLDriverConnect");
    size_t length = (connInLength == SQL_NTS) ? strlen((const char *)connIn) : (size_t)connInLength;
    char *strConn = malloc(length + 1);
    char *strRewritten = malloc(length + 16);
    size_t i = 0, j = 0;
    SQLRETURN result;

    if (realDriverConnect == NULL || strConn == NULL || strRewritten == NULL)
    {
        free(strConn);
        free(strRewritten);
        return SQL_ERROR;
    }
    memcpy(strConn, connIn, length);
    strConn[length] = '\0';

    while (i < length)
    {
        int blnKeyStart = (i == 0) || (strConn[i - 1] == ';');
        if (blnKeyStart && strncasecmp(strConn + i, "Dbq=", 4) == 0)
        {
            memcpy(strRewritten + j, "Database=", 9);
            j += 9;
            i += 4;
        }
        else
        {
            strRewritten[j++] = (strConn[i] == '\\') ? '/' : strConn[i];
            i++;
        }
    }
    strRewritten[j] = '\0';

    result = realDriverConnect(hdbc, hwnd, (SQLCHAR *)strRewritten, SQL_NTS, connOut, connOutMax,
                               connOutLength, driverCompletion);
    free(strConn);
    free(strRewritten);
    return result;
}

SQLRETURN SQL_API SQLBindParameter(SQLHSTMT hstmt, SQLUSMALLINT parameterNumber, SQLSMALLINT inputOutputType,
                                   SQLSMALLINT valueType, SQLSMALLINT parameterType, SQLULEN columnSize,
                                   SQLSMALLINT decimalDigits, SQLPOINTER parameterValue, SQLLEN bufferLength,
                                   SQLLEN *lengthOrIndicator)
{
    typedef SQLRETURN (*BindParameterFunction)(SQLHSTMT, SQLUSMALLINT, SQLSMALLINT, SQLSMALLINT, SQLSMALLINT,
                                               SQLULEN, SQLSMALLINT, SQLPOINTER, SQLLEN, SQLLEN *);
    BindParameterFunction realBindParameter = (BindParameterFunction)GetRealFunction("SQLBindParameter");

    if (realBindParameter == NULL)
    {
        return SQL_ERROR;
    }
    if (valueType == SQL_C_DOUBLE && parameterValue != NULL)
    {
        char strDouble[32];
        snprintf(strDouble, sizeof(strDouble), "%.15g", *(double *)parameterValue);
        *(double *)parameterValue = strtod(strDouble, NULL);
    }
    return realBindParameter(hstmt, parameterNumber, inputOutputType, valueType, parameterType, columnSize,
                             decimalDigits, parameterValue, bufferLength, lengthOrIndicator);
}
