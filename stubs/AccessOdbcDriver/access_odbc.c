/*
 * Stand-in for the Microsoft Access ODBC driver, "Microsoft Access Driver (*.mdb)".
 * unixODBC loads this library under that name; it hands every call on to Debian's SQLite ODBC
 * driver (libsqlite3odbc.so, linked with --no-as-needed so that unixODBC finds every other
 * function through it), so EnergyLog.mdb is a SQLite file here. Two calls are wrapped:
 *  - SQLDriverConnect: the Access key Dbq= becomes the SQLite driver's Database=, and the
 *    Windows '\' in the path becomes '/'.
 *  - SQLExecute and SQLExecDirect: each SQL_C_DOUBLE parameter bound to the statement is rounded
 *    to the 15 significant digits the SQLite driver reads doubles back with, so that the WHERE of
 *    an update or delete, which compares every original value, finds the row that was written.
 *    Mono writes a parameter's value into its buffer again after SQLBindParameter, so the
 *    rounding is done when the statement runs; SQLBindParameter only notes the double buffers,
 *    and SQLFreeStmt and SQLFreeHandle forget those of a statement that is reset or freed.
 */
#include <dlfcn.h>
#include <pthread.h>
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

/* the double parameters bound to each statement */
typedef struct
{
    SQLHSTMT hstmt;
    SQLUSMALLINT parameterNumber;
    double *parameterValue;
} BoundDouble;

static BoundDouble *boundDoubles = NULL;
static size_t boundDoubleCount = 0;
static pthread_mutex_t boundDoublesLock = PTHREAD_MUTEX_INITIALIZER;

/* forgets the statement's double parameters: all of them, or the one numbered parameterNumber */
static void ForgetBoundDoubles(SQLHSTMT hstmt, SQLUSMALLINT parameterNumber)
{
    size_t i = 0;
    pthread_mutex_lock(&boundDoublesLock);
    while (i < boundDoubleCount)
    {
        if (boundDoubles[i].hstmt == hstmt && (parameterNumber == 0 || boundDoubles[i].parameterNumber == parameterNumber))
        {
            boundDoubles[i] = boundDoubles[--boundDoubleCount];
        }
        else
        {
            i++;
        }
    }
    pthread_mutex_unlock(&boundDoublesLock);
}

static void RememberBoundDouble(SQLHSTMT hstmt, SQLUSMALLINT parameterNumber, double *parameterValue)
{
    BoundDouble *grown;
    ForgetBoundDoubles(hstmt, parameterNumber);
    pthread_mutex_lock(&boundDoublesLock);
    grown = realloc(boundDoubles, (boundDoubleCount + 1) * sizeof(BoundDouble));
    if (grown != NULL)
    {
        boundDoubles = grown;
        boundDoubles[boundDoubleCount].hstmt = hstmt;
        boundDoubles[boundDoubleCount].parameterNumber = parameterNumber;
        boundDoubles[boundDoubleCount].parameterValue = parameterValue;
        boundDoubleCount++;
    }
    pthread_mutex_unlock(&boundDoublesLock);
}

static void RoundBoundDoubles(SQLHSTMT hstmt)
{
    size_t i;
    char strDouble[32];
    pthread_mutex_lock(&boundDoublesLock);
    for (i = 0; i < boundDoubleCount; i++)
    {
        if (boundDoubles[i].hstmt == hstmt)
        {
            snprintf(strDouble, sizeof(strDouble), "%.15g", *boundDoubles[i].parameterValue);
            *boundDoubles[i].parameterValue = strtod(strDouble, NULL);
        }
    }
    pthread_mutex_unlock(&boundDoublesLock);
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
        RememberBoundDouble(hstmt, parameterNumber, (double *)parameterValue);
    }
    else
    {
        ForgetBoundDoubles(hstmt, parameterNumber);
    }
    return realBindParameter(hstmt, parameterNumber, inputOutputType, valueType, parameterType, columnSize,
                             decimalDigits, parameterValue, bufferLength, lengthOrIndicator);
}

SQLRETURN SQL_API SQLExecute(SQLHSTMT hstmt)
{
    typedef SQLRETURN (*ExecuteFunction)(SQLHSTMT);
    ExecuteFunction realExecute = (ExecuteFunction)GetRealFunction("SQLExecute");
    RoundBoundDoubles(hstmt);
    return (realExecute == NULL) ? SQL_ERROR : realExecute(hstmt);
}

SQLRETURN SQL_API SQLExecDirect(SQLHSTMT hstmt, SQLCHAR *statementText, SQLINTEGER textLength)
{
    typedef SQLRETURN (*ExecDirectFunction)(SQLHSTMT, SQLCHAR *, SQLINTEGER);
    ExecDirectFunction realExecDirect = (ExecDirectFunction)GetRealFunction("SQLExecDirect");
    RoundBoundDoubles(hstmt);
    return (realExecDirect == NULL) ? SQL_ERROR : realExecDirect(hstmt, statementText, textLength);
}

SQLRETURN SQL_API SQLFreeStmt(SQLHSTMT hstmt, SQLUSMALLINT option)
{
    typedef SQLRETURN (*FreeStmtFunction)(SQLHSTMT, SQLUSMALLINT);
    FreeStmtFunction realFreeStmt = (FreeStmtFunction)GetRealFunction("SQLFreeStmt");
    if (option == SQL_DROP || option == SQL_RESET_PARAMS)
    {
        ForgetBoundDoubles(hstmt, 0);
    }
    return (realFreeStmt == NULL) ? SQL_ERROR : realFreeStmt(hstmt, option);
}

SQLRETURN SQL_API SQLFreeHandle(SQLSMALLINT handleType, SQLHANDLE handle)
{
    typedef SQLRETURN (*FreeHandleFunction)(SQLSMALLINT, SQLHANDLE);
    FreeHandleFunction realFreeHandle = (FreeHandleFunction)GetRealFunction("SQLFreeHandle");
    if (handleType == SQL_HANDLE_STMT)
    {
        ForgetBoundDoubles(handle, 0);
    }
    return (realFreeHandle == NULL) ? SQL_ERROR : realFreeHandle(handleType, handle);
}
