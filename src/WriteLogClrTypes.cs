/*
 * COM interface declarations for the WriteLog automation objects used by MainForm: IWriteL creates
 * log entries and ISingleEntry fills and commits one QSO. Guid gives each interface ID and DispId
 * the dispatch numbers, while TypeIdentifier marks them for type equivalence, so they match
 * WriteLog's interfaces by GUID rather than by assembly.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Runtime.InteropServices.ComTypes;

namespace WriteLogClrTypes
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [DefaultMember("_Callsign")]
    [Guid("3DDE0CE0-2BC1-11D1-883A-3C8B00C10000")]
    [TypeIdentifier]
    public interface ISingleEntry
    {
        /// <summary>
        /// Dispatch id 0 makes this the default member, matching DefaultMember.
        /// </summary>
        [DispId(0)]
        string _Callsign { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [DispId(0)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [DispId(0)] set; }
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(5)]
        void ClearEntry();

        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(7)]
        void EnterQso();

        /// <summary>
        /// Field numbers are the ones GetAdifNameN reports; MainForm scans them from 1 upward.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(8)]
        int SetFieldN(short FieldNumber, [MarshalAs(UnmanagedType.BStr)] string value);

        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(13)]
        short SetLogFrequency(short Mode, int Frequency);

        /// <summary>
        /// MainForm passes kHz here and whole hertz to SetLogFrequency.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(17)]
        short SetLogFrequencyEx(short Mode, double ReceiveFrequency, double TransmitFrequency, short Split);

        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(34)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetAdifNameN(short FieldNumber);

        /// <summary>
        /// Set-only; the serial number cannot be read back.
        /// </summary>
        [DispId(52)]
        uint SerialNumber { [DispId(52)] [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] set; }

        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(53)]
        void SetDateTimeFromADIF([MarshalAs(UnmanagedType.BStr)] string AdifDate, [MarshalAs(UnmanagedType.BStr)] string AdifTime);

        /// <summary>
        /// Same signature as SetFieldN; MainForm probes for this name before calling it and falls
        /// back to SetFieldN when it is absent.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(54)]
        int SetFieldNnoValidate(short FieldNumber, [MarshalAs(UnmanagedType.BStr)] string value);
    }

    [ComImport]
    [Guid("220604AC-18FC-11D1-8419-00400534A64D")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [TypeIdentifier]
    public interface IWriteL
    {
        /// <summary>
        /// Returns the entry as a plain IDispatch object; MainForm casts it to ISingleEntry.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(4)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object CreateEntry();
    }

}
