/*
 * Stand-in for the event log functions of Windows' advapi32.dll that the event log step
 * (イベントログ) calls: OpenEventLog, BackupEventLog and CloseEventLog. The event log service is
 * part of the Windows host and is not rebuilt here: each log is a file <name>.evtx in the folder
 * that the environment variable EVENTLOG_DIR names.
 *
 * The build compiles it into libadvapi32.so beside the exe, where Mono finds it for
 * "advapi32.dll"; with CharSet.Auto, Mono passes the strings as UTF-8.
 */
#include <fcntl.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef struct
{
    char *path;
} EventLog;

/* Opens the log of the local machine; NULL when its file doesn't exist. */
void *OpenEventLog(const char *server, const char *source)
{
    const char *dir = getenv("EVENTLOG_DIR");
    if (server != NULL || source == NULL || dir == NULL)
        return NULL;

    size_t size = strlen(dir) + strlen(source) + sizeof("/.evtx");
    char *path = malloc(size);
    snprintf(path, size, "%s/%s.evtx", dir, source);
    if (access(path, R_OK) != 0)
    {
        free(path);
        return NULL;
    }

    EventLog *log = malloc(sizeof *log);
    log->path = path;
    return log;
}

/* Copies the log to backupFile; fails when that file already exists. */
int BackupEventLog(void *handle, const char *backupFile)
{
    EventLog *log = handle;
    if (log == NULL || backupFile == NULL)
        return 0;

    int in = open(log->path, O_RDONLY);
    if (in < 0)
        return 0;
    int out = open(backupFile, O_WRONLY | O_CREAT | O_EXCL, 0644);
    if (out < 0)
    {
        close(in);
        return 0;
    }

    char buffer[65536];
    ssize_t count;
    int ok = 1;
    while (ok && (count = read(in, buffer, sizeof buffer)) > 0)
        ok = write(out, buffer, count) == count;
    if (count < 0)
        ok = 0;
    close(in);
    if (close(out) != 0)
        ok = 0;
    return ok;
}

int CloseEventLog(void *handle)
{
    EventLog *log = handle;
    if (log == NULL)
        return 0;
    free(log->path);
    free(log);
    return 1;
}
