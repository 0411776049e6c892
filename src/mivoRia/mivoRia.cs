/*
 * Declares the COM types for a request-processing component. OTATransport carries a status, a
 * Debug value, a RequestType and eighteen ADO recordsets. _OTA either returns a transport from
 * GetOTATransport or takes one by reference in Request, which sends the caller's struct, copies
 * the server's changes back into it and also returns a struct. OTA inherits _OTA and names the
 * coclass that new OTA() creates.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace mivoRia
{
    [Guid("8BC25B3E-B006-4A7B-ACA4-2F826394FF2A")]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    [TypeIdentifier("78c886c4-4a26-44b0-bed0-4c42fdec1ef5", "mivoRia.OTATransport")]
    public struct OTATransport
    {
        public short CallStatus;

        public short Debug;

        /// <summary>
        /// This enum field is marshaled as a four-byte int, and a default OTATransport holds
        /// reqUnknown, the zero value.
        /// </summary>
        public RequestType RequestType;

        /// <summary>
        /// Each Recordset field is marshaled as a COM interface pointer and stays null until it is
        /// set.
        /// </summary>
        [MarshalAs(UnmanagedType.Interface)]
        public ADODB.Recordset rsSource;

        [MarshalAs(UnmanagedType.Interface)]
        public ADODB.Recordset rsVehRentalCore;

        [MarshalAs(UnmanagedType.Interface)]
        public ADODB.Recordset rsVehPrefs;

        [MarshalAs(UnmanagedType.Interface)]
        public ADODB.Recordset rsDriverType;

        [MarshalAs(UnmanagedType.Interface)]
        public ADODB.Recordset rsRateQualifier;

        [MarshalAs(UnmanagedType.Interface)]
        public ADODB.Recordset rsErrors;

        [MarshalAs(UnmanagedType.Interface)]
        public ADODB.Recordset rsVehAvailCore;

        [MarshalAs(UnmanagedType.Interface)]
        public ADODB.Recordset rsVehicleCharges;

        [MarshalAs(UnmanagedType.Interface)]
        public ADODB.Recordset rsPricedEquips;

        [MarshalAs(UnmanagedType.Interface)]
        public ADODB.Recordset rsFees;

        [MarshalAs(UnmanagedType.Interface)]
        public ADODB.Recordset rsPricedCoverages;

        [MarshalAs(UnmanagedType.Interface)]
        public ADODB.Recordset rsCustomers;

        [MarshalAs(UnmanagedType.Interface)]
        public ADODB.Recordset rsTelephones;

        [MarshalAs(UnmanagedType.Interface)]
        public ADODB.Recordset rsEmails;

        [MarshalAs(UnmanagedType.Interface)]
        public ADODB.Recordset rsCalculations;

        [MarshalAs(UnmanagedType.Interface)]
        public ADODB.Recordset rsOffLocServices;

        [MarshalAs(UnmanagedType.Interface)]
        public ADODB.Recordset rsAddressLines;

        [MarshalAs(UnmanagedType.Interface)]
        public ADODB.Recordset rsDocuments;
    }

    /// <summary>
    /// Members are numbered implicitly from 0, so reqVehRetRes is 8. Inserting or reordering
    /// members renumbers the later ones and breaks agreement with the values the COM side uses.
    /// </summary>
    [Guid("3F9F7F2E-4AC4-49A1-BF60-3DFEAA537930")]
    [TypeIdentifier("78c886c4-4a26-44b0-bed0-4c42fdec1ef5", "mivoRia.RequestType")]
    public enum RequestType
    {
        reqUnknown,
        reqVehAvailRate,
        reqVehRes,
        reqVehModify,
        reqVehCancel,
        reqProfile,
        reqProfileCreate,
        reqProfileModify,
        reqVehRetRes
    }

    [Guid("4B8E2D6A-0C3F-4A95-B7D1-9F2E5C8A6B01")]
    [ComImport]
    [TypeIdentifier]
    public interface _OTA
    {
        [DispId(1610809344)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        OTATransport GetOTATransport();

        /// <summary>
        /// Request must stay second so it keeps its vtable slot. The [In][Out] ref struct is
        /// marshaled both ways.
        /// </summary>
        [DispId(1610809345)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        OTATransport Request([In][Out] ref OTATransport InputOTATransport);
    }

    [Guid("4B8E2D6A-0C3F-4A95-B7D1-9F2E5C8A6B02")]
    [ComImport]
    [CoClass(typeof(OTAClass))]
    [TypeIdentifier]
    public interface OTA : _OTA
    {
    }
}
