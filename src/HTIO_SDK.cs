/*
 * Exposes a native library's functions as static P/Invoke methods, along with the int status codes
 * they return and the frame structs passed to them. Every call except hart_GetLibVer takes a port
 * handle, a module address, a checksum setting and a timeout. Each one returns a status for the
 * caller to compare against these constants, where NOERR is 0. Read calls return their data by
 * having the native side write into arrays that the caller allocates beforehand. HTSendFrame and
 * HTRecvFrame must hold arrays of exactly HTADDR_SIZE and HTDATA_SIZE elements, which is what
 * HTFrame's constructor allocates.
 */
using System;
using System.Runtime.InteropServices;

namespace WELNERIO
{
    public class HTIO_SDK
    {
        /// <summary>
        /// The runtime loads this library the first time any of the methods below is called, so a
        /// missing DLL shows up as a DllNotFoundException at that call rather than at startup.
        /// </summary>
        const string DLLName = "winpachart.dll";

        public const int NOERR = 0;
        public const int _FORMATERROR = 50;
        public const int _FORMATNOTMATCH = 51;

        //ResultStr check error
        public const int _ResultStrCheckError = 12;

        //Input Range
        public const int _UnderInputRange = 19;
        public const int _ExceedInputRange = 20;

        public const int impossible_er = (-99);
        public const int para_mismatch_er = (-98);
        public const int response_er = (-8);
        public const int check_sum_er = (-7);
        public const int rece_cmd_er = (-6);
        public const int addr_burst_er = (-5);
        public const int addr_master_er = (-4);
        public const int delimiter_er = (-3);
        public const int rdata_tooshort_er = (-2);
        public const int timeout_er = (-1);
        /// <summary>
        /// RECEIVEING has the same value, 51, as _FORMATNOTMATCH, so a return of 51 cannot by
        /// itself tell these two apart.
        /// </summary>
        public const int RECEIVEING = 51;

        public const int _CmdError = 13;
        public const int CheckSumError = 7;

        /// <summary>
        /// SLOT0 through SLOT7 are the consecutive values 256 to 263, so SLOTn equals 256 + n; for
        /// example, SLOT3 is 259.
        /// </summary>
        public const int SLOT0 = 256;
        public const int SLOT1 = 257;
        public const int SLOT2 = 258;
        public const int SLOT3 = 259;
        public const int SLOT4 = 260;
        public const int SLOT5 = 261;
        public const int SLOT6 = 262;
        public const int SLOT7 = 263;

        /// <summary>
        /// These repeat HTFrame's sizes and must stay equal to the SizeConst values 5 and 255 on
        /// the addr and data fields of both frame structs, because the marshaller copies exactly
        /// that many elements inline.
        /// </summary>
        public static readonly ushort HTADDR_SIZE = 5;
        public static readonly ushort HTDATA_SIZE = 255;

        /// <summary>
        /// The name is written back into InBuf. With the default ANSI marshalling, each char
        /// crosses the boundary as one byte, so the caller must size the array for the whole reply
        /// before the call.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "hart_GetModuleName")]
        public static extern int hart_GetModuleName(IntPtr bComPort
                                    , Int16 iAddr
                                    ,
                                    [Out] [In] char[] InBuf
                                    , Int16 iCheckSum
                                    , UInt16 wTimeout);

        /// <summary>
        /// This has the same calling pattern as hart_GetModuleName; only the entry point differs,
        /// and the result again comes back through the caller's char buffer.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "hart_GetFwVersion")]
        public static extern int hart_GetFwVersion(IntPtr bComPort
                                    , Int16 iAddr
                                    ,
                                    [Out] [In] char[] InBuf
                                    , Int16 iCheckSum
                                    , UInt16 wTimeout);

        /// <summary>
        /// The frames go over as an in/out array of structs, so each element's addr and data must
        /// already be arrays of length 5 and 255 before the call. Elements built with
        /// default(HTSendFrame) have null arrays.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "hart_Send")]
        public static extern int hart_Send(IntPtr bComPort
                                           , Int16 iAddr
                                           ,
                                           [Out] [In] HTSendFrame[] HTFrame
                                           , Byte ch
                                           , Int16 iCheckSum
                                           , UInt16 wTimeout);

        /// <summary>
        /// After the call, the native side's writes to the HTRecvFrame elements, including Rdatalen
        /// and response_code, are copied back into the managed array because it is marked [Out].
        /// </summary>
        [DllImport(DLLName, EntryPoint = "hart_Recv")]
        public static extern int hart_Recv(IntPtr bComPort
                                           , Int16 iAddr
                                           ,
                                           [Out] [In] HTRecvFrame[] HTFrame
                                           , Byte ch
                                           , Int16 iCheckSum
                                           , UInt16 wTimeout);

        /// <summary>
        /// The status value is delivered by writing into the caller's UInt16 array rather than
        /// through the return value, which carries only the error code.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "hart_GetWDTStatus")]
        public static extern int hart_GetWDTStatus(IntPtr bComPort
                                           , Int16 iAddr
                           ,
                           [Out] [In] UInt16[] status
                                           , Int16 iCheckSum
                                           , UInt16 wTimeout);

        /// <summary>
        /// Only scalar values are passed and nothing is written back, so the returned code is the
        /// only result. The Set and Clr calls further down work the same way.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "hart_RstWDTStatus")]
        public static extern int hart_RstWDTStatus(IntPtr bComPort
                                           , Int16 iAddr
                                           , Int16 iCheckSum
                                           , UInt16 wTimeout);

        /// <summary>
        /// The two byte arrays here pair with the two byte parameters of hart_SetWDTConfig, so a
        /// value read here can be sent back unchanged with that call.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "hart_GetWDTConfig")]
        public static extern int hart_GetWDTConfig(IntPtr bComPort
                                           , Int16 iAddr
                                  ,
                                   [Out] [In] Byte[] Enwdt
                               ,
                                   [Out] [In] Byte[] times
                                           , Int16 iCheckSum
                                           , UInt16 wTimeout);

        [DllImport(DLLName, EntryPoint = "hart_SetWDTConfig")]
        public static extern int hart_SetWDTConfig(IntPtr bComPort
                                           , Int16 iAddr
                                           , Byte Enwdt
                                           , Byte times
                                           , Int16 iCheckSum
                                           , UInt16 wTimeout);

        /// <summary>
        /// hart_SetZeroCal and hart_SetFullCal have identical signatures and differ only in their
        /// entry point, so swapping one for the other still compiles.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "hart_SetZeroCal")]
        public static extern int hart_SetZeroCal(IntPtr bComPort
                                           , Int16 iAddr
                                           , Byte ch
                                           , Int16 iCheckSum
                                           , UInt16 wTimeout);

        [DllImport(DLLName, EntryPoint = "hart_SetFullCal")]
        public static extern int hart_SetFullCal(IntPtr bComPort
                                           , Int16 iAddr
                                           , Byte ch
                                           , Int16 iCheckSum
                                           , UInt16 wTimeout);

        /// <summary>
        /// This is the form without a ch parameter. The per-channel version, hart_ClrChHLVal, takes
        /// the same HLState byte and adds ch.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "hart_ClrAllChHLVal")]
        public static extern int hart_ClrAllChHLVal(IntPtr bComPort
                                        , Int16 iAddr
                                        , Byte HLState
                                        , Int16 iCheckSum
                                        , UInt16 wTimeout);

        [DllImport(DLLName, EntryPoint = "hart_ClrChHLVal")]
        public static extern int hart_ClrChHLVal(IntPtr bComPort
                                              , Int16 iAddr
                                              , Byte HLState
                                              , Byte ch
                                              , Int16 iCheckSum
                                              , UInt16 wTimeout);

        /// <summary>
        /// In the read calls, the f suffix fills a float array and the h suffix fills a UInt16
        /// array. The ch-less All forms write values for more than one channel, so the caller's
        /// array must be large enough for all of them, and that size is not defined here.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "hart_ReadChHLfVal")]
        public static extern int hart_ReadChHLfVal(IntPtr bComPort
                                              , Int16 iAddr
                                              , Byte HLState
                                              , Byte ch
                                              ,
                                             [Out] [In] float[] fVal
                                              , Int16 iCheckSum
                                              , UInt16 wTimeout);

        [DllImport(DLLName, EntryPoint = "hart_ReadChHLhVal")]
        public static extern int hart_ReadChHLhVal(IntPtr bComPort
                                              , Int16 iAddr
                                              , Byte HLState
                                              , Byte ch
                                              ,
                                              [Out] [In] UInt16[] hVal
                                              , Int16 iCheckSum
                                              , UInt16 wTimeout);

        [DllImport(DLLName, EntryPoint = "hart_ReadAllChHLfVal")]
        public static extern int hart_ReadAllChHLfVal(IntPtr bComPort
                                                 , Int16 iAddr
                                                 , Byte HLState
                                                 ,
                                            [Out] [In] float[] fVal
                                                 , Int16 iCheckSum
                                                 , UInt16 wTimeout);

        [DllImport(DLLName, EntryPoint = "hart_ReadAllChHLhVal")]
        public static extern int hart_ReadAllChHLhVal(IntPtr bComPort
                                                 , Int16 iAddr
                                                 , Byte HLState
                                                 ,
                                              [Out] [In] UInt16[] hVal
                                                 , Int16 iCheckSum
                                                 , UInt16 wTimeout);

        /// <summary>
        /// These per-channel reads take no HLState byte, which is the only difference from the
        /// hart_ReadChHL pair above.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "hart_ReadChfVal")]
        public static extern int hart_ReadChfVal(IntPtr bComPort
                                     , Int16 iAddr
                                     , Byte ch
                                     ,
                                    [Out] [In] float[] fVal
                                     , Int16 iCheckSum
                                     , UInt16 wTimeout);

        [DllImport(DLLName, EntryPoint = "hart_ReadChhVal")]
        public static extern int hart_ReadChhVal(IntPtr bComPort
                                     , Int16 iAddr
                                     , Byte ch
                                     ,
                                      [Out] [In] UInt16[] hVal
                                     , Int16 iCheckSum
                                     , UInt16 wTimeout);

        [DllImport(DLLName, EntryPoint = "hart_ReadAllfVal")]
        public static extern int hart_ReadAllfVal(IntPtr bComPort
                                     , Int16 iAddr
                                          ,
                                   [Out] [In] float[] fVal
                                     , Int16 iCheckSum
                                     , UInt16 wTimeout);

        [DllImport(DLLName, EntryPoint = "hart_ReadAllhVal")]
        public static extern int hart_ReadAllhVal(IntPtr bComPort
                                     , Int16 iAddr
                                     ,
                                   [Out] [In] UInt16[] hVal
                                     , Int16 iCheckSum
                                     , UInt16 wTimeout);

        /// <summary>
        /// This takes no port, address or timeout and returns its value directly as the int result
        /// rather than through an array.
        /// </summary>
        [DllImport(DLLName, EntryPoint = "hart_GetLibVer")]
        public static extern int hart_GetLibVer();
    }

    /// <summary>
    /// C# structs default to sequential layout, so the field order here is the native layout:
    /// preamble, delimeter, 5 address bytes, cmd, 255 data bytes, then SdataLen. Reordering the
    /// fields changes what the library reads.
    /// </summary>
    public struct HTSendFrame
    {
        public byte preamble;
        public byte delimeter;

        /// <summary>
        /// ByValArray embeds the array inline in the struct instead of passing a pointer, so its
        /// managed length must match SizeConst.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public byte[] addr;

        public byte cmd;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
        public byte[] data;

        public ushort SdataLen;
    }

    /// <summary>
    /// This has the same layout as HTSendFrame up to data, followed by two ushort fields. hart_Recv
    /// fills all of these fields.
    /// </summary>
    public struct HTRecvFrame
    {
        public byte preamble;
        public byte delimeter;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public byte[] addr;

        public byte cmd;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
        public byte[] data;

        public ushort Rdatalen;
        public ushort response_code;
    }
}
