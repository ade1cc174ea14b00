/*
 * Stand-in for the SiTef client library (CliSiTef32I.dll) with its PIN-pad, which can't be had here.
 * It exports the functions that the TEF and TEFCancel services import and runs the interactive
 * dialogue of the library: ConfiguraIntSiTefInterativo(Ex), IniciaFuncaoSiTefInterativo (2 debit,
 * 3 credit, 210/211 cancellation of a credit/debit), ContinuaFuncaoSiTefInterativo until it returns 0
 * (10000 = go on: a command to show or collect, or command 0 with a result field) and
 * FinalizaFuncaoSiTefInterativo. What the terminal would ask (card, password) is answered here.
 * A sale is approved with its own NSU and authorisation code, counted up per transaction, the value
 * given and the receipt lines (fields 121/122). A cancellation asks the date (30/515) and the NSU
 * (30/516): a known NSU is approved, an unknown or already cancelled one refused (-40). Confirmed
 * transactions are kept in sitef-nsus.txt next to this library ("NSU V value" sale, "NSU C original"
 * cancellation). Mono maps CliSiTef32I.dll to this file with <dllmap> (jalriren.services.core.dll.config).
 *
 * Build: gcc -shared -fPIC -O2 -o bin/libsitefstub.so sitefstub.c
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

static int configurado, funcao, passo, nsu, nsu_original;
static char valor[32], data_fiscal[16], recibo_cliente[1024], recibo_loja[1024];

static const char *arquivo(void)
{
    static char caminho[4096];
    Dl_info esta;
    if (!dladdr((void *)arquivo, &esta)) return "sitef-nsus.txt";
    snprintf(caminho, sizeof caminho, "%s", esta.dli_fname);
    char *barra = strrchr(caminho, '/');
    snprintf(barra ? barra + 1 : caminho, sizeof caminho - (barra ? barra + 1 - caminho : 0), "sitef-nsus.txt");
    return caminho;
}

/* Next NSU (one past the last kept), and whether NSU n is an approved sale not cancelled. */
static int proximo_nsu(void)
{
    FILE *f = fopen(arquivo(), "r");
    int n, ultimo = 100000;
    char tipo;
    if (!f) return ultimo + 1;
    while (fscanf(f, "%d %c %*[^\n]", &n, &tipo) == 2) if (n > ultimo) ultimo = n;
    fclose(f);
    return ultimo + 1;
}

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

static void texto(char *destino, const char *origem, size_t tamanho)
{
    snprintf(destino, tamanho, "%s", origem ? origem : "");
}

int ConfiguraIntSiTefInterativoEx(const char *ip, const char *loja, const char *terminal, short reservado, const char *adicionais)
{
    if (!ip || !*ip) return 1;
    if (!loja || !*loja) return 2;
    if (!terminal || !*terminal) return 3;
    configurado = 1;
    return 0;
}

int ConfiguraIntSiTefInterativo(const char *ip, const char *loja, const char *terminal, short resultado)
{
    return ConfiguraIntSiTefInterativoEx(ip, loja, terminal, resultado, "");
}

int KeepAlivePinPad(void) { return configurado; }

int EscreveMensagemPermanentePinPad(const char *mensagem) { return configurado ? 0 : -1; }

/* A transaction started and not yet finished. */
int ObtemQuantidadeTransacoesPendentes(const char *data, const char *cupom) { return funcao && passo < 0 ? 1 : 0; }

int IniciaFuncaoSiTefInterativo(int f, const char *v, const char *cupom, const char *data, const char *hora, const char *operador, const char *restricoes)
{
    if (!configurado) return -1;
    if (f != 2 && f != 3 && f != 210 && f != 211) return -3;
    if (f < 200 && (!v || atof(v) <= 0)) return -20;
    funcao = f;
    passo = 0;
    nsu = nsu_original = 0;
    texto(valor, v, sizeof valor);
    texto(data_fiscal, data, sizeof data_fiscal);
    return 10000;
}

static int mostrar(int *comando, int *tipo, char *buffer, int c, int t, const char *conteudo)
{
    *comando = c;
    *tipo = t;
    strcpy(buffer, conteudo);
    return 10000;
}

int ContinuaFuncaoSiTefInterativo(int *comando, int *tipo, short *minimo, short *maximo, char *buffer, int tamanho, int continua)
{
    char agora[32], linha[64];
    time_t t = time(NULL);
    strftime(agora, sizeof agora, "%Y%m%d%H%M%S", localtime(&t));
    if (!funcao) return -9;
    if (continua == -1) { funcao = 0; return -2; }
    *minimo = 0;
    *maximo = 0;
    int venda = funcao < 200, p = passo++;
    if (!venda) {
        /* cancellation: date and NSU are asked first; the answer comes back in the buffer */
        if (p == 0) { *minimo = 6; *maximo = 8; return mostrar(comando, tipo, buffer, 30, 515, "Data da transacao (DDMMAAAA)"); }
        if (p == 1) { texto(data_fiscal, buffer, sizeof data_fiscal); *minimo = 1; *maximo = 12; return mostrar(comando, tipo, buffer, 30, 516, "Forneca o numero do documento a ser cancelado"); }
        if (p == 2) {
            nsu_original = atoi(buffer);
            if (!vendido(nsu_original)) { funcao = 0; strcpy(buffer, "Transacao nao localizada"); return -40; }
        }
        p -= 2;
    }
    switch (p) {
    case 0: return mostrar(comando, tipo, buffer, 3, -1, "Insira ou passe o cartao");
    case 1: return mostrar(comando, tipo, buffer, 3, -1, "Digite a senha");
    case 2: return mostrar(comando, tipo, buffer, 3, -1, "Aguarde, em processamento");
    case 3:
        nsu = proximo_nsu();
        snprintf(linha, sizeof linha, "%d", nsu);
        return mostrar(comando, tipo, buffer, 0, 133, linha);
    case 4:
        snprintf(linha, sizeof linha, "%d", nsu);
        return mostrar(comando, tipo, buffer, 0, 134, linha);
    case 5:
        if (!venda) passo++; /* a cancellation has no authorisation code: the date comes now, the card name next */
        else {
            snprintf(linha, sizeof linha, "%06d", nsu % 1000000);
            return mostrar(comando, tipo, buffer, 0, 135, linha);
        }
        /* fall through */
    case 6: return mostrar(comando, tipo, buffer, 0, 105, agora);
    case 7: return mostrar(comando, tipo, buffer, 0, 156, funcao == 3 || funcao == 210 ? "CREDITO" : "DEBITO");
    case 8:
    case 9: {
        char *recibo = p == 8 ? recibo_cliente : recibo_loja;
        snprintf(recibo, sizeof recibo_cliente,
                 "SITEF (STAND-IN)\n%s - VIA %s\n%s\nPDV\nVALOR: R$ %s\nNSU: %d\n%s %0*d\nDATA: %.8s %.6s\n%s\n",
                 venda ? "VENDA" : "CANCELAMENTO", p == 8 ? "CLIENTE" : "ESTABELECIMENTO",
                 funcao == 3 || funcao == 210 ? "CREDITO A VISTA" : "DEBITO A VISTA", valor, nsu,
                 venda ? "AUTORIZACAO:" : "NSU ORIGINAL:", venda ? 6 : 1, venda ? nsu % 1000000 : nsu_original,
                 agora, agora + 8, venda ? "TRANSACAO APROVADA" : "CANCELAMENTO APROVADO");
        return mostrar(comando, tipo, buffer, 0, p == 8 ? 121 : 122, recibo);
    }
    default:
        passo = -1; /* done, waiting for FinalizaFuncaoSiTefInterativo */
        *comando = 0;
        *tipo = 0;
        *buffer = 0;
        return 0;
    }
}

/* Confirma 1 keeps the transaction (sale or cancellation), 0 undoes it. */
int FinalizaFuncaoSiTefInterativo(int confirma, const char *cupom, const char *data, const char *hora, const char *adicionais)
{
    if (confirma && funcao && nsu) {
        FILE *f = fopen(arquivo(), "a");
        if (!f) return -30;
        if (funcao < 200) fprintf(f, "%d V %s\n", nsu, valor);
        else fprintf(f, "%d C %d\n", nsu, nsu_original);
        fclose(f);
    }
    funcao = 0;
    passo = 0;
    return 0;
}
