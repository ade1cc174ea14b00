namespace jalriren.services.core.PayGo.Enums
{
    /// <summary>Operações da PGWebLib (PWOPER_xxx) que os serviços de TEF PayGo executam.</summary>
    public enum E_PWOPER : byte
    {
        PWOPER_SALE = 0x21,
        PWOPER_SALEVOID = 0x22
    }

    /// <summary>
    /// Códigos de informação da PGWebLib (PWINFO_xxx) que a transação envia (PW_iAddParam) ou lê do
    /// resultado (PW_iGetResult). O nome do membro é o nome com que o resultado é devolvido (PW_Parameter).
    /// </summary>
    public enum E_PWINFO : ushort
    {
        PWINFO_AUTNAME = 0x15,
        PWINFO_AUTVER = 0x16,
        PWINFO_AUTDEV = 0x17,
        PWINFO_MERCHCNPJCPF = 0x1C,
        PWINFO_AUTCAP = 0x24,
        PWINFO_TOTAMNT = 0x25,
        PWINFO_CURRENCY = 0x26,
        PWINFO_CURREXP = 0x27,
        PWINFO_FISCALREF = 0x28,
        PWINFO_CARDTYPE = 0x29,
        PWINFO_DATETIME = 0x31,
        PWINFO_REQNUM = 0x32,
        PWINFO_AUTHSYST = 0x35,
        PWINFO_VIRTMERCH = 0x36,
        PWINFO_FINTYPE = 0x3B,
        PWINFO_INSTALLMENTS = 0x3C,
        PWINFO_RESULTMSG = 0x42,
        PWINFO_CNFREQ = 0x43,
        PWINFO_AUTLOCREF = 0x44,
        PWINFO_AUTEXTREF = 0x45,
        PWINFO_AUTHCODE = 0x46,
        PWINFO_AUTRESPCODE = 0x47,
        PWINFO_CARDNAME = 0x4B,
        PWINFO_RCPTFULL = 0x52,
        PWINFO_RCPTMERCH = 0x53,
        PWINFO_RCPTCHOLDER = 0x54,
        PWINFO_RCPTCHSHORT = 0x55,
        PWINFO_TRNORIGDATE = 0x57,
        PWINFO_TRNORIGNSU = 0x58,
        PWINFO_TRNORIGAMNT = 0x60,
        PWINFO_TRNORIGAUTH = 0x62,
        PWINFO_TRNORIGTIME = 0x73,
        PWINFO_CARDPARCPAN = 0xC8,
        PWINFO_PNDAUTHSYST = 0x7F05,
        PWINFO_PNDVIRTMERCH = 0x7F06,
        PWINFO_PNDREQNUM = 0x7F07,
        PWINFO_PNDAUTLOCREF = 0x7F08,
        PWINFO_PNDAUTEXTREF = 0x7F09
    }

    /// <summary>Códigos de retorno da PGWebLib (PWRET_xxx) que o serviço trata.</summary>
    public enum E_PWRET : short
    {
        PWRET_OK = 0,
        PWRET_FROMHOSTPENDTRN = -2599,
        PWRET_MOREDATA = -2497,
        PWRET_NODATA = -2496,
        PWRET_DISPLAY = -2495,
        PWRET_NOTHING = -2493,
        PWRET_CANCEL = -2491
    }

    /// <summary>Status de confirmação da transação (PWCNF_xxx) para PW_iConfirmation.</summary>
    public enum E_PWCNF : uint
    {
        PWCNF_CNF_AUTO = 0x00000121,
        PWCNF_REV_MANU_AUT = 0x00003231,
        PWCNF_REV_OTHER_AUT = 0x00073131
    }

    /// <summary>Tipos de dado pedidos por PW_iExecTransac (PWDAT_xxx).</summary>
    public enum E_PWDAT : byte
    {
        PWDAT_MENU = 1,
        PWDAT_TYPED = 2,
        PWDAT_CARDINF = 3,
        PWDAT_PPENTRY = 5,
        PWDAT_PPENCPIN = 6,
        PWDAT_CARDOFF = 9,
        PWDAT_CARDONL = 10,
        PWDAT_PPCONF = 11,
        PWDAT_BARCODE = 12,
        PWDAT_PPREMCRD = 13,
        PWDAT_PPGENCMD = 14,
        PWDAT_PPDATAPOSCNF = 16,
        PWDAT_USERAUTH = 17
    }
}
