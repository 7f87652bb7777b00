/*
 * Stand-in for the Windows spooler's raw printing calls (winspool.drv) and the printer behind
 * them, so that DirectPrinter runs here. Not the spooler: it implements only the calls that
 * DirectPrinter makes. A printer exists when a folder of its name is in the folder named by
 * the environment variable WINSPOOL_DIR (unset: no printer exists); each document is written
 * into that folder as one file, "<running number> <document name>", holding the bytes as sent.
 *
 * Build: gcc -shared -fPIC -o libwinspool.drv.so winspool.c
 * Mono finds libwinspool.drv.so for [DllImport("winspool.drv")] beside the program.
 */
#include <dirent.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

typedef struct {
    char *pDocName;
    char *pOutputFile;
    char *pDataType;
} DOC_INFO_1A;

typedef struct {
    char folder[4096];
    FILE *document;
} PRINTER;

int OpenPrinterA(const char *printerName, PRINTER **handle, void *defaults)
{
    const char *spool = getenv("WINSPOOL_DIR");
    struct stat st;
    PRINTER *printer;

    *handle = NULL;
    if (spool == NULL || printerName == NULL || printerName[0] == '\0' || strchr(printerName, '/') != NULL)
        return 0;
    printer = calloc(1, sizeof(PRINTER));
    snprintf(printer->folder, sizeof(printer->folder), "%s/%s", spool, printerName);
    if (stat(printer->folder, &st) != 0 || !S_ISDIR(st.st_mode)) {
        free(printer);
        return 0;
    }
    *handle = printer;
    return 1;
}

int ClosePrinter(PRINTER *printer)
{
    if (printer == NULL)
        return 0;
    if (printer->document != NULL)
        fclose(printer->document);
    free(printer);
    return 1;
}

/* The running number follows the documents already in the printer's folder. */
int StartDocPrinterA(PRINTER *printer, int level, DOC_INFO_1A *info)
{
    char path[8192], name[256];
    int number = 1;
    DIR *dir;
    struct dirent *entry;
    size_t i;

    if (printer == NULL || printer->document != NULL || info == NULL)
        return 0;
    dir = opendir(printer->folder);
    if (dir == NULL)
        return 0;
    while ((entry = readdir(dir)) != NULL)
        if (entry->d_name[0] != '.')
            number++;
    closedir(dir);

    snprintf(name, sizeof(name), "%s", info->pDocName != NULL ? info->pDocName : "");
    for (i = 0; name[i] != '\0'; i++)
        if (name[i] == '/')
            name[i] = '_';
    snprintf(path, sizeof(path), "%s/%04d %s", printer->folder, number, name);
    printer->document = fopen(path, "wb");
    return printer->document != NULL ? number : 0;
}

int StartPagePrinter(PRINTER *printer)
{
    return printer != NULL && printer->document != NULL;
}

int WritePrinter(PRINTER *printer, const void *bytes, int count, int *written)
{
    *written = 0;
    if (printer == NULL || printer->document == NULL)
        return 0;
    *written = (int)fwrite(bytes, 1, (size_t)count, printer->document);
    return *written == count;
}

int EndPagePrinter(PRINTER *printer)
{
    return printer != NULL && printer->document != NULL;
}

int EndDocPrinter(PRINTER *printer)
{
    int ok;

    if (printer == NULL || printer->document == NULL)
        return 0;
    ok = fclose(printer->document) == 0;
    printer->document = NULL;
    return ok;
}
