/*
 * Plain data types: a node with previous and next links plus single-byte flags, a 40-member
 * bit-flag enum, firmware download progress with two digest arrays, and a byte-per-field time
 * record.
 */
using System;

public struct _list
{
    public uint previuos;
    public uint next;
    public byte freeze_flag;
    public byte freeze_start;
    public byte freeze_end;
    public byte empty_flag;
}

/// <summary>
/// Each member is one distinct bit (0 to 39), so triggers combine with OR, e.g. Tr_0 | Tr_3 = 9.
/// </summary>
[Flags]
public enum errorTriggers : UInt64
{
    Tr_0 = (UInt64)1 << 0,
    Tr_1 = (UInt64)1 << 1,
    Tr_2 = (UInt64)1 << 2,
    Tr_3 = (UInt64)1 << 3,
    Tr_4 = (UInt64)1 << 4,
    Tr_5 = (UInt64)1 << 5,
    Tr_6 = (UInt64)1 << 6,
    Tr_7 = (UInt64)1 << 7,
    Tr_8 = (UInt64)1 << 8,
    Tr_9 = (UInt64)1 << 9,
    Tr_10 = (UInt64)1 << 10,
    Tr_11 = (UInt64)1 << 11,
    Tr_12 = (UInt64)1 << 12,
    Tr_13 = (UInt64)1 << 13,
    Tr_14 = (UInt64)1 << 14,
    Tr_15 = (UInt64)1 << 15,
    Tr_16 = (UInt64)1 << 16,
    Tr_17 = (UInt64)1 << 17,
    Tr_18 = (UInt64)1 << 18,
    Tr_19 = (UInt64)1 << 19,
    Tr_20 = (UInt64)1 << 20,
    Tr_21 = (UInt64)1 << 21,
    Tr_22 = (UInt64)1 << 22,
    Tr_23 = (UInt64)1 << 23,
    Tr_24 = (UInt64)1 << 24,
    Tr_25 = (UInt64)1 << 25,
    Tr_26 = (UInt64)1 << 26,
    Tr_27 = (UInt64)1 << 27,
    Tr_28 = (UInt64)1 << 28,
    Tr_29 = (UInt64)1 << 29,
    Tr_30 = (UInt64)1 << 30,
    Tr_31 = (UInt64)1 << 31,
    /// <summary>
    /// The shift operates on UInt64; an int 1 &lt;&lt; 32 would wrap back to 1 because int shift
    /// counts use only five bits.
    /// </summary>
    Tr_32 = (UInt64)1 << 32,
    Tr_33 = (UInt64)1 << 33,
    Tr_34 = (UInt64)1 << 34,
    Tr_35 = (UInt64)1 << 35,
    Tr_36 = (UInt64)1 << 36,
    Tr_37 = (UInt64)1 << 37,
    Tr_38 = (UInt64)1 << 38,
    Tr_39 = (UInt64)1 << 39,
}

public struct firmware
{
    public uint length;
    public uint full_length;
    public uint progress;
    public uint firmwareStartAddress;
    public bool DownloadingFirmware;
    /// <summary>
    /// Array fields are references, so copying this struct shares the same digest arrays.
    /// </summary>
    public byte[] BOTmd5;
    public byte[] TOPmd5;
}

/// <summary>
/// Every part fits one byte, so each value ranges 0 to 255.
/// </summary>
public struct quaderenTime
{
    public byte sec;
    public byte min;
    public byte hour;
    public byte month;
    public byte day;
    public byte year;
    public byte min_offset;
    public byte hour_offset;
}
