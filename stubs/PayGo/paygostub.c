/*
 * Stand-in for the PayGo Web library (PGWebLib.dll) with its PIN-pad, which can't be had here. It
 * exports the functions of jalriren.services.core's PayGo/Interop.cs: PW_iInit, PW_iNewTransac with
 * PW_iAddParam, PW_iExecTransac (asks the card and, for a sale, the password as PIN-pad captures,
 * which it answers itself through PW_iPPGetCard / PW_iPPGetPIN and PW_iPPEventLoop), PW_iGetResult
 * and PW_iConfirmation. A sale (PWOPER_SALE) is approved with its own NSU (PWINFO_AUTLOCREF and
 * PWINFO_AUTEXTREF) and authorisation code, counted up per transaction, the value given
 * (PWINFO_TOTAMNT, in cents) and the receipts (RCPTCHOLDER, RCPTMERCH, RCPTFULL), and asks for
 * confirmation. A cancellation (PWOPER_SALEVOID) of a known NSU (PWINFO_TRNORIGNSU) is approved, of
 * an unknown or cancelled one refused (PWRET_FROMHOSTTRNNFOUND). Confirmed transactions are kept in
 * paygo-nsus.txt next to this library ("NSU V cents" sale, "NSU C original" cancellation).
 * Mono maps PGWebLib.dll to this file with <dllmap> (jalriren.services.core.dll.config).
 *
 * Build: gcc -shared -fPIC -O2 -o bin/libpaygostub.so paygostub.c
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define PWRET_OK 0
#define PWRET_INTERNALERR -2591
#define PWRET_FROMHOSTTRNNFOUND -2589
#define PWRET_REQPARAM -2593
#define PWRET_MOREDATA -2497
#define PWRET_NODATA -2496
#define PWRET_DISPLAY -2495
#define PWRET_NOTHING -2493
#define PWOPER_SALE 0x21
#define PWOPER_SALEVOID 0x22
#define PWCNF_CNF_AUTO 0x121
#define PWDAT_CARDINF 3
#define PWDAT_PPENCPIN 6
#define PWINFO_TOTAMNT 0x25
#define PWINFO_CARDTYPE 0x29
#define PWINFO_TRNORIGNSU 0x58

/* The structure PW_iExecTransac fills (PW_GetData of the PayGo Web specification). */
typedef struct {
    uint16_t wIdentificador;
    uint8_t bTipoDeDado;
    char szPrompt[84];
    uint8_t bNumOpcoesMenu;
    char vszTextoMenu[40][41];
    char vszValorMenu[40][256];
    char szMascaraDeCaptura[41];
    uint8_t bTiposEntradaPermitidos, bTamanhoMinimo, bTamanhoMaximo;
    uint32_t ulValorMinimo, ulValorMaximo;
    uint8_t bOcultarDadosDigitados, bValidacaoDado, bAceitaNulo;
    char szValorInicial[41];
    uint8_t bTeclasDeAtalho;
    char szMsgValidacao[84], szMsgConfirmacao[84], szMsgDadoMaior[84], szMsgDadoMenor[84];
    uint8_t bCapturarDataVencCartao;
    uint32_t ulTipoEntradaCartao;
    uint8_t bItemInicial, bNumeroCapturas;
    char szMsgPrevia[84];
    uint8_t bTipoEntradaCodigoBarras, bOmiteMsgAlerta, bIniciaPelaEsquerda, bNotificarCancelamento, bAlinhaPelaDireita;
} PW_GetData;

#define INFOS 64
static struct { uint16_t id; char valor[2048]; } parametros[INFOS], resultados[INFOS];
static int nparametros, nresultados, iniciada, operacao, passo, pinpad, nsu, nsu_original;
static char valor_transacao[32];

static const char *arquivo(void)
{
    static char caminho[4096];
    Dl_info esta;
    if (!dladdr((void *)arquivo, &esta)) return "paygo-nsus.txt";
    snprintf(caminho, sizeof caminho, "%s", esta.dli_fname);
    char *barra = strrchr(caminho, '/');
    snprintf(barra ? barra + 1 : caminho, sizeof caminho - (barra ? barra + 1 - caminho : 0), "paygo-nsus.txt");
    return caminho;
}

static int proximo_nsu(void)
{
    FILE *f = fopen(arquivo(), "r");
    int n, ultimo = 200000;
    if (!f) return ultimo + 1;
    while (fscanf(f, "%d %*[^\n]", &n) == 1) if (n > ultimo) ultimo = n;
    fclose(f);
    return ultimo + 1;
}

/* Whether NSU alvo is a confirmed sale not cancelled. */
static int vendido(int alvo)
{
    FILE *f = fopen(arquivo(), "r");
    int n, original, venda = 0;
    char tipo;
    if (!f) return 0;
    while (fscanf(f, "%d %c %d%*[^\n]", &n, &tipo, &original) == 3) {
        if (tipo == 'V' && n == alvo) venda = 1;
        if (tipo == 'C' && original == alvo) venda = 0;
    }
    fclose(f);
    return venda;
}

static const char *parametro(uint16_t id)
{
    for (int i = 0; i < nparametros; i++) if (parametros[i].id == id) return parametros[i].valor;
    return NULL;
}

static void resultado(uint16_t id, const char *fmt, ...)
{
    __builtin_va_list a;
    __builtin_va_start(a, fmt);
    vsnprintf(resultados[nresultados].valor, sizeof resultados[0].valor, fmt, a);
    __builtin_va_end(a);
    resultados[nresultados++].id = id;
}

short PW_iInit(const char *diretorio) { iniciada = 1; return PWRET_OK; }

short PW_iNewTransac(uint8_t oper)
{
    if (!iniciada || (oper != PWOPER_SALE && oper != PWOPER_SALEVOID)) return PWRET_INTERNALERR;
    operacao = oper;
    nparametros = nresultados = passo = pinpad = nsu = nsu_original = 0;
    return PWRET_OK;
}

short PW_iAddParam(uint16_t id, const char *valor)
{
    if (!operacao) return PWRET_INTERNALERR;
    int i = 0;
    while (i < nparametros && parametros[i].id != id) i++;
    if (i == INFOS) return PWRET_INTERNALERR;
    if (i == nparametros) nparametros++;
    parametros[i].id = id;
    snprintf(parametros[i].valor, sizeof parametros[i].valor, "%s", valor ? valor : "");
    return PWRET_OK;
}

static short pedir(PW_GetData *dados, short *quantidade, uint8_t tipo, const char *prompt)
{
    memset(dados, 0, sizeof *dados);
    dados->bTipoDeDado = tipo;
    snprintf(dados->szPrompt, sizeof dados->szPrompt, "%s", prompt);
    *quantidade = 1;
    return PWRET_MOREDATA;
}

short PW_iExecTransac(PW_GetData *dados, short *quantidade)
{
    if (!operacao) return PWRET_INTERNALERR;
    int venda = operacao == PWOPER_SALE;
    if (passo == 0) return pedir(dados, quantidade, PWDAT_CARDINF, "INSIRA OU PASSE O CARTAO");
    if (passo == 1 && venda) return pedir(dados, quantidade, PWDAT_PPENCPIN, "SENHA");
    *quantidade = 0;

    const char *total = parametro(PWINFO_TOTAMNT), *original = parametro(PWINFO_TRNORIGNSU);
    long centavos = 0;
    for (const char *c = total ? total : ""; *c; c++) /* the digits of the value (cents), past any currency sign */
        if (*c >= '0' && *c <= '9') centavos = centavos * 10 + (*c - '0');
    nresultados = 0;
    if (centavos <= 0 || (!venda && !original)) {
        resultado(0x42, "FALTA PARAMETRO OBRIGATORIO");
        return PWRET_REQPARAM;
    }
    if (!venda && !vendido(atoi(original))) {
        resultado(0x42, "TRANSACAO NAO ENCONTRADA");
        return PWRET_FROMHOSTTRNNFOUND;
    }

    char agora[16], data[32], recibo[1024];
    time_t t = time(NULL);
    strftime(agora, sizeof agora, "%Y%m%d%H%M%S", localtime(&t));
    const char *tipo = parametro(PWINFO_CARDTYPE);
    snprintf(valor_transacao, sizeof valor_transacao, "%ld", centavos);
    nsu = proximo_nsu();
    nsu_original = venda ? 0 : atoi(original);
    snprintf(data, sizeof data, "%.2s/%.2s/%.4s %.2s:%.2s", agora + 6, agora + 4, agora, agora + 8, agora + 10);
    snprintf(recibo, sizeof recibo, "PAYGO (STAND-IN)\n%s\n%s\nPDV\nVALOR: R$ %ld,%02ld\nNSU: %d\n%s %0*d\n%s\n%s\n",
             venda ? "VENDA" : "CANCELAMENTO", tipo && *tipo == '2' ? "DEBITO A VISTA" : "CREDITO A VISTA",
             centavos / 100, centavos % 100, nsu, venda ? "AUTORIZACAO:" : "NSU ORIGINAL:", venda ? 6 : 1,
             venda ? nsu % 1000000 : nsu_original, data, venda ? "TRANSACAO APROVADA" : "CANCELAMENTO APROVADO");

    resultado(0x42, venda ? "TRANSACAO APROVADA" : "CANCELAMENTO APROVADO");
    resultado(PWINFO_TOTAMNT, "%ld", centavos);
    resultado(0x31, "%s", agora);                          /* DATETIME */
    resultado(0x32, "%d", nsu);                            /* REQNUM */
    resultado(0x35, "PAYGO STAND-IN");                     /* AUTHSYST */
    resultado(0x36, "1");                                  /* VIRTMERCH */
    resultado(0x43, "1");                                  /* CNFREQ */
    resultado(0x44, "%d", nsu);                            /* AUTLOCREF */
    resultado(0x45, "%d", nsu);                            /* AUTEXTREF */
    resultado(0x46, "%06d", nsu % 1000000);                /* AUTHCODE */
    resultado(0x47, "00");                                 /* AUTRESPCODE */
    resultado(0x4B, tipo && *tipo == '2' ? "DEBITO" : "CREDITO"); /* CARDNAME */
    resultado(0x52, "%s", recibo);                         /* RCPTFULL */
    resultado(0x53, "%s(VIA ESTABELECIMENTO)\n", recibo);  /* RCPTMERCH */
    resultado(0x54, "%s(VIA CLIENTE)\n", recibo);          /* RCPTCHOLDER */
    if (!venda) resultado(PWINFO_TRNORIGNSU, "%d", nsu_original);
    return PWRET_OK;
}

short PW_iGetResult(short info, char *dados, uint32_t tamanho)
{
    for (int i = 0; i < nresultados; i++)
        if (resultados[i].id == (uint16_t)info) {
            if (strlen(resultados[i].valor) >= tamanho) return PWRET_INTERNALERR;
            strcpy(dados, resultados[i].valor);
            return PWRET_OK;
        }
    return PWRET_NODATA;
}

/* PWCNF_CNF_AUTO keeps the transaction whose NSU is pszLocRef; any other status undoes it. */
short PW_iConfirmation(uint32_t status, const char *reqnum, const char *locref, const char *extref, const char *virt, const char *authsyst)
{
    if (status == PWCNF_CNF_AUTO && nsu && locref && atoi(locref) == nsu) {
        FILE *f = fopen(arquivo(), "a");
        if (!f) return PWRET_INTERNALERR;
        if (operacao == PWOPER_SALE) fprintf(f, "%d V %s\n", nsu, valor_transacao);
        else fprintf(f, "%d C %d\n", nsu, nsu_original);
        fclose(f);
    }
    nsu = 0;
    return PWRET_OK;
}

/* The PIN-pad: a capture shows its message once, then is done (the card is read, the password typed). */
static const char *mensagem_pinpad;

static short capturar(const char *mensagem)
{
    if (!operacao) return PWRET_INTERNALERR;
    mensagem_pinpad = mensagem;
    pinpad = 2;
    return PWRET_OK;
}

short PW_iPPEventLoop(char *display, uint32_t tamanho)
{
    if (pinpad == 2) {
        snprintf(display, tamanho, "%s OK", mensagem_pinpad);
        pinpad = 1;
        return PWRET_DISPLAY;
    }
    if (pinpad == 1) {
        pinpad = 0;
        passo++;
        return PWRET_OK;
    }
    return PWRET_OK;
}

short PW_iPPAbort(void) { pinpad = 0; return PWRET_OK; }
short PW_iPPGetCard(uint16_t indice) { return capturar("CARTAO"); }
short PW_iPPGetPIN(uint16_t indice) { return capturar("SENHA"); }
short PW_iPPGetData(uint16_t indice) { return capturar("DADO"); }
short PW_iPPGoOnChip(uint16_t indice) { return capturar("CHIP"); }
short PW_iPPFinishChip(uint16_t indice) { return capturar("CHIP"); }
short PW_iPPConfirmData(uint16_t indice) { return capturar("CONFIRMA"); }
short PW_iPPRemoveCard(void) { return capturar("RETIRE O CARTAO"); }
short PW_iPPGenericCMD(uint16_t indice) { return capturar("COMANDO"); }
short PW_iPPPositiveConfirmation(uint16_t indice) { return capturar("CONFIRMA"); }
