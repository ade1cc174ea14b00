/*
 * Declares the entry points of PGWebLib.dll that PGWLib calls through P/Invoke with the stdcall
 * convention. Every function returns a short status code, which PGWLib compares with E_PWRET
 * values. Strings go out as ANSI. Text results come back in a StringBuilder that the caller
 * allocates, with its capacity passed as the buffer size.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using jalriren.services.core.PayGo.CustomObjects;

namespace jalriren.services.core.PayGo
{
    /// <summary>Funções exportadas pela biblioteca PayGo Web (PGWebLib.dll).</summary>
    internal static class Interop
    {
        /// <summary>
        /// The DLL is looked up at the first call of one of these functions, not when the class
        /// loads. If it can't be found, that call throws DllNotFoundException.
        /// </summary>
        const string Biblioteca = "PGWebLib.dll";

        [DllImport(Biblioteca, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        internal static extern short PW_iInit(string pszWorkingDir);

        [DllImport(Biblioteca, CallingConvention = CallingConvention.StdCall)]
        internal static extern short PW_iNewTransac(byte bOper);

        [DllImport(Biblioteca, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        internal static extern short PW_iAddParam(ushort wParam, string pszValue);

        /// <summary>
        /// [In, Out] copies the structs back after the call, so the entries the library fills are
        /// visible to the caller. PGWLib passes the array length in piNumParam and reads back from
        /// it how many entries to answer.
        /// </summary>
        [DllImport(Biblioteca, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        internal static extern short PW_iExecTransac([In, Out] PW_GetData[] vstParam, ref short piNumParam);

        /// <summary>
        /// PGWLib passes the builder's capacity as ulDataSize and treats any return other than
        /// PWRET_OK as "no value".
        /// </summary>
        [DllImport(Biblioteca, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        internal static extern short PW_iGetResult(short iInfo, StringBuilder pszData, uint ulDataSize);

        /// <summary>
        /// The five strings identify the transaction that is being confirmed or undone. PGWLib
        /// takes them from the result (REQNUM, AUTLOCREF, AUTEXTREF, VIRTMERCH, AUTHSYST), or from
        /// the PND counterparts when a transaction is pending.
        /// </summary>
        [DllImport(Biblioteca, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        internal static extern short PW_iConfirmation(uint ulResult, string pszReqNum, string pszLocRef, string pszExtRef, string pszVirtMerch, string pszAuthSyst);

        /// <summary>
        /// PGWLib polls this after each PIN-pad capture starts. PWRET_DISPLAY means pszDisplay
        /// holds a message, PWRET_NOTHING means the capture is still running, and any other code
        /// ends the capture.
        /// </summary>
        [DllImport(Biblioteca, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        internal static extern short PW_iPPEventLoop(StringBuilder pszDisplay, uint ulDisplaySize);

        [DllImport(Biblioteca, CallingConvention = CallingConvention.StdCall)]
        internal static extern short PW_iPPAbort();

        /// <summary>
        /// These capture functions take the index of the entry in the array from the last
        /// PW_iExecTransac call. PGWLib only uses them to start a capture and then follows it
        /// through PW_iPPEventLoop.
        /// </summary>
        [DllImport(Biblioteca, CallingConvention = CallingConvention.StdCall)]
        internal static extern short PW_iPPGetCard(ushort uiIndex);

        [DllImport(Biblioteca, CallingConvention = CallingConvention.StdCall)]
        internal static extern short PW_iPPGetPIN(ushort uiIndex);

        [DllImport(Biblioteca, CallingConvention = CallingConvention.StdCall)]
        internal static extern short PW_iPPGetData(ushort uiIndex);

        [DllImport(Biblioteca, CallingConvention = CallingConvention.StdCall)]
        internal static extern short PW_iPPGoOnChip(ushort uiIndex);

        [DllImport(Biblioteca, CallingConvention = CallingConvention.StdCall)]
        internal static extern short PW_iPPFinishChip(ushort uiIndex);

        [DllImport(Biblioteca, CallingConvention = CallingConvention.StdCall)]
        internal static extern short PW_iPPConfirmData(ushort uiIndex);

        /// <summary>
        /// Unlike the other capture functions, this one takes no entry index.
        /// </summary>
        [DllImport(Biblioteca, CallingConvention = CallingConvention.StdCall)]
        internal static extern short PW_iPPRemoveCard();

        [DllImport(Biblioteca, CallingConvention = CallingConvention.StdCall)]
        internal static extern short PW_iPPGenericCMD(ushort uiIndex);

        [DllImport(Biblioteca, CallingConvention = CallingConvention.StdCall)]
        internal static extern short PW_iPPPositiveConfirmation(ushort uiIndex);
    }
}
