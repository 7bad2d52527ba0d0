using System;

namespace com.landalio.ISO8583
{
/// <summary>
/// Field numbers. Header fields come before the MTI, the footer after the last field.
/// </summary>
public class ISOBits
{
    /// <summary>
    /// Negative numbers keep the header fields and the MTI apart from fields 0 to 128; Config
    /// indexes its tables from -3.
    /// </summary>
    public const int FH_IDENT = -3;
    public const int FH_DCP = -2;
    /// <summary>
    /// F_MTI and MTI name the same field.
    /// </summary>
    public const int F_MTI = -1;
    public const int MTI = -1;
    public const int F0_BITMAP0 = 0;
    public const int F1_BITMAP1 = 1;
    public const int F2_PAN = 2;
    public const int F3_PROC_CODE = 3;
    public const int F4_AMOUNT_TR = 4;
    public const int F7_DATETIME_TR = 7;
    public const int F11_STAN = 11;
    /// <summary>
    /// F12_DATE_TIME and F12_DATE_TIME_LTR both name field 12.
    /// </summary>
    public const int F12_DATE_TIME = 12;
    public const int F12_DATE_TIME_LTR = 12;
    public const int F13_DATE_EFF = 13;
    public const int F14_DATE_EXP = 14;
    public const int F15_DATE_SETTL = 15;
    public const int F17_DATE_CAPTURE = 17;
    public const int F18_MCC = 18;
    public const int F19_COUNTRY_ACQID = 19;
    public const int F22_POSDATACODE = 22;
    public const int F25_MSGREASONCODE = 25;
    public const int F26_CARDACBUSCODE = 26;
    public const int F32_AQID = 32;
    public const int F35_TRACK2 = 35;
    public const int F37_RETR_REFNO = 37;
    public const int F38_APPR_CODE = 38;
    public const int F39_ACTION_CODE = 39;
    public const int F41_TERMINAL_ID = 41;
    public const int F42_CARDACC_ID = 42;
    public const int F43_CARDACC_NAMLOC = 43;
    public const int F44_ADD_RESPDATA = 44;
    public const int F48_ADD_DATA_PRIVATE = 48;
    public const int F49_CURRENCY_TR = 49;
    public const int F52_PIN_DATA = 52;
    public const int F53_SECURITY_CONTROLINFO = 53;
    public const int F59_TRANSPORT_DATA = 59;
    public const int F60 = 60;
    public const int F63 = 63;
    public const int F70_COUNTRY_AUTHAGID = 70;
    public const int F90_ORIG_MSG_ID_INFO = 90;
    public const int F95_CARD_ISSREFDATA = 95;
    public const int F127 = 127;
    public const int F128 = 128;
    /// <summary>
    /// The footer is 129, one past the last bit, so no bitmap bit selects it; only a max length in
    /// version 0 puts it on the wire.
    /// </summary>
    public const int FF_FOT = 129;
}
}
