/*
 * Declares the COM types for a lookup component. _Friday returns either a ListsTransport, holding
 * a status and a plain Array, or a SearchResultTransport, holding the search type, a status and
 * nine ADO recordsets. Both methods take their strings as BSTRs and a LanguageId that is 1 when a
 * C# caller omits it. Friday inherits _Friday and names the coclass that new Friday() creates.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace dravaLia
{
    [Guid("D91E5101-7DEB-4E57-826C-B98D60484145")]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    [TypeIdentifier("5c33cd96-f44f-4061-a157-01aff98d9a12", "dravaLia.ListsTransport")]
    public struct ListsTransport
    {
        public short CallStatus;

        /// <summary>
        /// Unlike the other collections, this is an Array with no MarshalAs, so it takes the
        /// default marshaling for System.Array rather than being a Recordset interface pointer.
        /// </summary>
        public Array rsLists;
    }

    [Guid("F7BF216F-7B3F-4669-ADFA-CB60AA7F5B05")]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    [TypeIdentifier("5c33cd96-f44f-4061-a157-01aff98d9a12", "dravaLia.SearchResultTransport")]
    public struct SearchResultTransport
    {
        /// <summary>
        /// SearchType comes before CallStatus here, and the marshaled layout depends on this exact
        /// field order.
        /// </summary>
        public short SearchType;

        public short CallStatus;

        [MarshalAs(UnmanagedType.Interface)]
        public ADODB.Recordset rsResults;

        [MarshalAs(UnmanagedType.Interface)]
        public ADODB.Recordset rsBusinessEvent;

        [MarshalAs(UnmanagedType.Interface)]
        public ADODB.Recordset rsRole;

        [MarshalAs(UnmanagedType.Interface)]
        public ADODB.Recordset rsCustomer;

        [MarshalAs(UnmanagedType.Interface)]
        public ADODB.Recordset rsId;

        [MarshalAs(UnmanagedType.Interface)]
        public ADODB.Recordset rsVehicleEvents;

        [MarshalAs(UnmanagedType.Interface)]
        public ADODB.Recordset rsEquipment;

        [MarshalAs(UnmanagedType.Interface)]
        public ADODB.Recordset rsVehicle;

        [MarshalAs(UnmanagedType.Interface)]
        public ADODB.Recordset rsDamage;

        [MarshalAs(UnmanagedType.Interface)]
        public ADODB.Recordset rsNotes;
    }

    [Guid("2E6B9A10-57C4-4F1D-8B3E-6A0D9C4E7F01")]
    [ComImport]
    [TypeIdentifier]
    public interface _Friday
    {
        [DispId(1610809344)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        ListsTransport GetLists([In][MarshalAs(UnmanagedType.BStr)] string ListTypeIds, [In] short LanguageId = 1);

        [DispId(1610809345)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        SearchResultTransport GetSearchResults([In] short SearchType, [In][MarshalAs(UnmanagedType.BStr)] string SearchParameter, [In][MarshalAs(UnmanagedType.BStr)] string UserName, [In] short LanguageId = 1);
    }

    [Guid("2E6B9A10-57C4-4F1D-8B3E-6A0D9C4E7F02")]
    [ComImport]
    [CoClass(typeof(FridayClass))]
    [TypeIdentifier]
    public interface Friday : _Friday
    {
    }
}
