/*
 * Stand-in for the Windows print spooler (winspool.drv) that the services print through
 * (jalriren.services.core RawPrinterHelper: OpenPrinterA, StartDocPrinterA, StartPagePrinter,
 * WritePrinter, EndPagePrinter, EndDocPrinter, ClosePrinter), for slip, receipt and label printers
 * that can't be had here. Every printer name opens: each document sent to it becomes a file
 * NNNNNN.prn (numbered on) in a folder named after the printer, in the folder "impressoras" next to
 * this library. Mono maps winspool.Drv to this file with <dllmap> (jalriren.services.core.dll.config).
 *
 * Build: gcc -shared -fPIC -O2 -o bin/libwinspoolstub.so winspoolstub.c
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <dlfcn.h>
#include <libgen.h>
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

typedef struct { char *pDocName; char *pOutputFile; char *pDataType; } DOCINFOA;
typedef struct { char pasta[4096]; FILE *documento; } impressora;

static int criar(const char *caminho)
{
    char parcial[4096];
    size_t i, n = strlen(caminho);
    if (n >= sizeof parcial) return -1;
    for (i = 1; i <= n; i++)
        if (caminho[i] == '/' || caminho[i] == 0) {
            memcpy(parcial, caminho, i);
            parcial[i] = 0;
            if (mkdir(parcial, 0777) != 0 && errno != EEXIST) return -1;
        }
    return 0;
}

int OpenPrinterA(const char *nome, void **handle, void *padrao)
{
    Dl_info esta;
    char biblioteca[4096];
    impressora *p;
    char *c;
    if (!nome || !*nome || !handle || !dladdr((void *)OpenPrinterA, &esta)) return 0;
    snprintf(biblioteca, sizeof biblioteca, "%s", esta.dli_fname);
    p = calloc(1, sizeof *p);
    snprintf(p->pasta, sizeof p->pasta, "%s/impressoras/%s", dirname(biblioteca), nome);
    /* the printer name is one folder: path separators of a network name (\\server\printer) become '_' */
    for (c = p->pasta + strlen(p->pasta) - strlen(nome); *c; c++)
        if (*c == '/' || *c == '\\') *c = '_';
    if (criar(p->pasta) != 0) { free(p); return 0; }
    *handle = p;
    return 1;
}

int StartDocPrinterA(void *handle, int nivel, DOCINFOA *info)
{
    impressora *p = handle;
    char arquivo[4200];
    int numero = 0;
    struct dirent *e;
    DIR *d = opendir(p->pasta);
    if (!d || p->documento) { if (d) closedir(d); return 0; }
    while ((e = readdir(d)) != NULL) {
        int n;
        if (sscanf(e->d_name, "%d.prn", &n) == 1 && n > numero) numero = n;
    }
    closedir(d);
    snprintf(arquivo, sizeof arquivo, "%s/%06d.prn", p->pasta, numero + 1);
    p->documento = fopen(arquivo, "wb");
    return p->documento != NULL;
}

int StartPagePrinter(void *handle) { return ((impressora *)handle)->documento != NULL; }
int EndPagePrinter(void *handle) { return ((impressora *)handle)->documento != NULL; }

int WritePrinter(void *handle, const void *bytes, int quantos, int *escritos)
{
    impressora *p = handle;
    *escritos = p->documento ? (int)fwrite(bytes, 1, quantos, p->documento) : 0;
    return p->documento && *escritos == quantos;
}

int EndDocPrinter(void *handle)
{
    impressora *p = handle;
    int ok = p->documento && fclose(p->documento) == 0;
    p->documento = NULL;
    return ok;
}

int ClosePrinter(void *handle)
{
    impressora *p = handle;
    if (p->documento) fclose(p->documento);
    free(p);
    return 1;
}
