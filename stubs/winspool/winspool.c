/* Stand-in for the Windows print spooler (winspool.drv) on Linux: the raw-printing calls that
   PrinterLibrary.WinPrinter makes. Mono loads it beside the program as libwinspool.Drv.so.
   Each document's raw bytes are appended to the file "<queue>.prn" in the folder that the
   environment variable WINSPOOL_FOLDER names, else the current directory. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct { char *pDocName; char *pOutputFile; char *pDatatype; } DOC_INFO_1A;
typedef struct { char *name; FILE *job; } Printer;

int OpenPrinterA(const char *name, void **handle, void *defaults) {
    Printer *printer = calloc(1, sizeof(Printer));
    if (name == NULL || printer == NULL) return 0;
    printer->name = strdup(name);
    *handle = printer;
    return 1;
}

int StartDocPrinterA(void *handle, int level, DOC_INFO_1A *info) {
    Printer *printer = handle;
    const char *folder = getenv("WINSPOOL_FOLDER");
    char path[4096];
    snprintf(path, sizeof path, "%s/%s.prn", folder && *folder ? folder : ".", printer->name);
    printer->job = fopen(path, "ab");
    return printer->job != NULL;
}

int StartPagePrinter(void *handle) { return 1; }

int WritePrinter(void *handle, const void *bytes, int count, int *written) {
    Printer *printer = handle;
    if (printer->job == NULL) return 0;
    *written = (int)fwrite(bytes, 1, count, printer->job);
    return *written == count;
}

int EndPagePrinter(void *handle) { return 1; }

int EndDocPrinter(void *handle) {
    Printer *printer = handle;
    if (printer->job == NULL) return 0;
    fclose(printer->job);
    printer->job = NULL;
    return 1;
}

int ClosePrinter(void *handle) {
    Printer *printer = handle;
    if (printer->job != NULL) fclose(printer->job);
    free(printer->name);
    free(printer);
    return 1;
}
