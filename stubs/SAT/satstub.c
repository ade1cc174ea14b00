/*
 * Stand-in for the SAT fiscal device (CF-e-SAT) and its vendor libraries (Sweda, Dimep, Bematech,
 * SATCare and the Emulador SATDLL.dll / SAT.dll), which can't be had here. It exports the four
 * functions that jalriren.comm's vendor classes import and answers as a device in operation that
 * accepts every command: replies are the pipe-separated strings of the SAT specification
 * (numeroSessao|EEEEE|...). A sale gets an access key (cUF, AAMM, CNPJ, model 59, serial number,
 * CF-e number, cNF, check digit) and the CF-e comes back in base 64 with the fields the device
 * fills; the QR-code "signature" is not a real one (no certificate). The last replies are kept per
 * session number for ConsultarNumeroSessao. Mono maps the vendor library names to this file with
 * <dllmap> (jalriren.comm.dll.config).
 *
 * Build: gcc -shared -fPIC -O2 -o bin/libsatstub.so satstub.c
 */
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define NSERIE "900000001"
#define CUF "35"
#define SESSOES 64

static struct { int sessao; char *resposta; } guardadas[SESSOES];
static int proxima;
static int numero_cfe;

/* Keeps the reply of a session; the pointer stays valid until SESSOES later replies. */
static char *guardar(int sessao, char *resposta)
{
    free(guardadas[proxima].resposta);
    guardadas[proxima].sessao = sessao;
    guardadas[proxima].resposta = resposta;
    proxima = (proxima + 1) % SESSOES;
    return resposta;
}

static char *formatar(const char *fmt, ...)
{
    va_list a, b;
    va_start(a, fmt);
    va_copy(b, a);
    int n = vsnprintf(NULL, 0, fmt, a);
    va_end(a);
    char *s = malloc(n + 1);
    vsnprintf(s, n + 1, fmt, b);
    va_end(b);
    return s;
}

static char *base64(const char *dados)
{
    static const char t[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
    size_t n = strlen(dados), i, j = 0;
    char *s = malloc(4 * ((n + 2) / 3) + 1);
    const unsigned char *d = (const unsigned char *)dados;
    for (i = 0; i + 2 < n; i += 3) {
        s[j++] = t[d[i] >> 2];
        s[j++] = t[((d[i] & 3) << 4) | (d[i + 1] >> 4)];
        s[j++] = t[((d[i + 1] & 15) << 2) | (d[i + 2] >> 6)];
        s[j++] = t[d[i + 2] & 63];
    }
    if (i < n) {
        s[j++] = t[d[i] >> 2];
        s[j++] = t[((d[i] & 3) << 4) | (i + 1 < n ? d[i + 1] >> 4 : 0)];
        s[j++] = i + 1 < n ? t[(d[i + 1] & 15) << 2] : '=';
        s[j++] = '=';
    }
    s[j] = 0;
    return s;
}

/* Text of the first <tag> after inicio (before fim when given), into buf; "" when absent. */
static const char *campo(const char *inicio, const char *fim, const char *tag, char *buf, size_t tam)
{
    char abre[64], fecha[64];
    snprintf(abre, sizeof abre, "<%s>", tag);
    snprintf(fecha, sizeof fecha, "</%s>", tag);
    buf[0] = 0;
    const char *p = inicio ? strstr(inicio, abre) : NULL;
    if (!p || (fim && p > fim)) return buf;
    p += strlen(abre);
    const char *q = strstr(p, fecha);
    if (!q) return buf;
    size_t n = (size_t)(q - p) < tam - 1 ? (size_t)(q - p) : tam - 1;
    memcpy(buf, p, n);
    buf[n] = 0;
    return buf;
}

static double numero(const char *inicio, const char *fim, const char *tag)
{
    char buf[64];
    return atof(campo(inicio, fim, tag, buf, sizeof buf));
}

/* Value of the CF-e: the items (qCom x vUnCom - vDesc + vOutro). */
static double valor_cfe(const char *xml)
{
    double total = 0;
    const char *det = strstr(xml, "<det ");
    while (det) {
        const char *fim = strstr(det, "</det>");
        total += numero(det, fim, "qCom") * numero(det, fim, "vUnCom") - numero(det, fim, "vDesc") + numero(det, fim, "vOutro");
        det = fim ? strstr(fim, "<det ") : NULL;
    }
    return total;
}

/* Access key of 44 digits: cUF AAMM CNPJ(14) 59 nserieSAT(9) nCFe(6) cNF(6) DV. */
static void chave_acesso(const char *xml, const struct tm *agora, int ncfe, char *chave, char *cnf)
{
    char cnpj[32];
    const char *emit = strstr(xml, "<emit>");
    campo(emit, emit ? strstr(emit, "</emit>") : NULL, "CNPJ", cnpj, sizeof cnpj);
    static int semeado;
    if (!semeado) { srand((unsigned)time(NULL)); semeado = 1; }
    snprintf(cnf, 8, "%06d", rand() % 1000000);
    snprintf(chave, 64, "%s%02d%02d%014lld59%s%06d%s", CUF, agora->tm_year % 100, agora->tm_mon + 1,
             atoll(cnpj), NSERIE, ncfe, cnf);
    int soma = 0, peso = 2;
    for (int i = 42; i >= 0; i--) {
        soma += (chave[i] - '0') * peso;
        peso = peso == 9 ? 2 : peso + 1;
    }
    int dv = 11 - soma % 11;
    chave[43] = (char)('0' + (dv >= 10 ? 0 : dv));
    chave[44] = 0;
}

/* The CF-e as the device returns it: Id on infCFe and the fields of ide and total it fills. */
static char *cfe_emitido(const char *xml, const char *chave, const char *cnf, int ncfe,
                         const char *dEmi, const char *hEmi, double valor)
{
    const char *inf = strstr(xml, "<infCFe");
    const char *ide = strstr(xml, "<ide>");
    const char *total = strstr(xml, "<total>");
    char *idAttr = formatar(" Id=\"CFe%s\"", chave);
    char *ideCampos = formatar("<cUF>%s</cUF><cNF>%s</cNF><mod>59</mod><nserieSAT>%s</nserieSAT><nCFe>%06d</nCFe>"
                               "<dEmi>%s</dEmi><hEmi>%s</hEmi><cDV>%c</cDV>", CUF, cnf, NSERIE, ncfe, dEmi, hEmi, chave[43]);
    char *totalCampos = formatar("<vCFe>%.2f</vCFe>", valor);
    char *s = malloc(strlen(xml) + strlen(idAttr) + strlen(ideCampos) + strlen(totalCampos) + 1);
    const char *p = xml;
    char *o = s;
    struct { const char *pos; size_t pula; const char *texto; } ins[3] = {
        { inf, inf ? strlen("<infCFe") : 0, idAttr }, { ide, 5, ideCampos }, { total, 7, totalCampos } };
    for (int i = 0; i < 3; i++) {
        if (!ins[i].pos || ins[i].pos < p) continue;
        size_t n = (size_t)(ins[i].pos - p) + ins[i].pula;
        memcpy(o, p, n); o += n; p += n;
        strcpy(o, ins[i].texto); o += strlen(ins[i].texto);
    }
    strcpy(o, p);
    free(idAttr); free(ideCampos); free(totalCampos);
    return s;
}

/* Shared by sale and cancellation: numeroSessao|EEEEE|CCCC|mensagem|cod|mensagemSEFAZ|
 * arquivoCFeBase64|timeStamp|chaveConsulta|valorTotalCFe|CPFCNPJValue|assinaturaQRCODE */
static char *emitir(int sessao, const char *xml, const char *codigo, const char *mensagem)
{
    time_t t = time(NULL);
    struct tm agora;
    localtime_r(&t, &agora);
    char dEmi[16], hEmi[16], chave[64], cnf[8], doc[32];
    strftime(dEmi, sizeof dEmi, "%Y%m%d", &agora);
    strftime(hEmi, sizeof hEmi, "%H%M%S", &agora);
    int ncfe = numero_cfe = numero_cfe % 999999 + 1;
    chave_acesso(xml, &agora, ncfe, chave, cnf);
    double valor = valor_cfe(xml);
    const char *dest = strstr(xml, "<dest>");
    const char *fimDest = dest ? strstr(dest, "</dest>") : NULL;
    campo(dest, fimDest, "CPF", doc, sizeof doc);
    if (!doc[0]) campo(dest, fimDest, "CNPJ", doc, sizeof doc);

    char *cfe = cfe_emitido(xml, chave, cnf, ncfe, dEmi, hEmi, valor);
    char *arquivo = base64(cfe);
    char *qr = formatar("CFe%s|%s%s|%.2f|%s", chave, dEmi, hEmi, valor, doc);
    char *assinatura = base64(qr);
    char *r = formatar("%d|%s|0000|%s|||%s|%s%s|CFe%s|%.2f|%s|%s", sessao, codigo, mensagem, arquivo, dEmi, hEmi,
                       chave, valor, doc, assinatura);
    free(cfe); free(arquivo); free(qr); free(assinatura);
    return guardar(sessao, r);
}

char *EnviarDadosVenda(int sessao, const char *cod, const char *dados)
{
    if (!dados || !strstr(dados, "<infCFe"))
        return guardar(sessao, formatar("%d|06010|1999|Erro de validação do conteúdo.||", sessao));
    return emitir(sessao, dados, "06000", "Emitido com sucesso + conteúdo notas.");
}

char *CancelarUltimaVenda(int sessao, const char *cod, const char *chave, const char *dadoscancel)
{
    if (!dadoscancel || !strstr(dadoscancel, "<infCFe"))
        return guardar(sessao, formatar("%d|07007|1999|Erro de validação do conteúdo.||", sessao));
    return emitir(sessao, dadoscancel, "07000", "Cupom cancelado com sucesso + conteúdo CF-e-SAT cancelado.");
}

/* numeroSessao|10000|mensagem|cod|mensagemSEFAZ|NSERIE|TIPO_LAN|LAN_IP|LAN_MAC|LAN_MASK|LAN_GW|
 * LAN_DNS_1|LAN_DNS_2|STATUS_LAN|NIVEL_BATERIA|MT_TOTAL|MT_USADA|DH_ATUAL|VER_SB|VER_LAYOUT|
 * ULTIMO_CF-e-SAT|LISTA_INICIAL|LISTA_FINAL|DH_CFe|DH_ULTIMA|CERT_EMISSAO|CERT_VENCIMENTO|ESTADO_OPERACAO */
char *ConsultarStatusOperacional(int sessao, const char *cod)
{
    time_t t = time(NULL);
    struct tm agora;
    localtime_r(&t, &agora);
    char dh[16], hoje[16];
    strftime(dh, sizeof dh, "%Y%m%d%H%M%S", &agora);
    strftime(hoje, sizeof hoje, "%Y%m%d", &agora);
    return guardar(sessao, formatar("%d|10000|Resposta com Sucesso. SAT em operação.|||%s|DHCP|127.0.0.1|00:00:00:00:00:00|"
                                    "255.0.0.0|127.0.0.1|127.0.0.1|127.0.0.1|CONECTADO|ALTO|4 GB|0 MB|%s|01.00.00|0.08|"
                                    "%06d|000001|%06d|%s|%s|%s|20991231|0",
                                    sessao, NSERIE, dh, numero_cfe, numero_cfe, dh, dh, hoje));
}

char *ConsultarNumeroSessao(int sessao, const char *cod, int csessao)
{
    for (int i = 1; i <= SESSOES; i++) {
        int k = (proxima - i + SESSOES) % SESSOES;
        if (guardadas[k].resposta && guardadas[k].sessao == csessao)
            return guardadas[k].resposta;
    }
    return guardar(sessao, formatar("%d|11003|Sessão não existe.||", sessao));
}
