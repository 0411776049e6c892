/*
 * Declares the COM types for an event component. BusinessEventTransport bundles a status, caller
 * details in UserData and ten ADO recordsets. _Event has methods that return that struct or take
 * it by reference. Event adds nothing to _Event except a CoClass attribute, which lets C# create
 * the component with new Event(). Update marshals the caller's struct in and copies the server's
 * changes back into the same variable, and it also returns a struct.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace cydaZa
{
    /// <summary>
    /// Pack = 4 caps field alignment at four bytes, so adding, removing or reordering fields shifts
    /// the offsets the COM side expects.
    /// </summary>
    [Guid("6DF6E84A-6B63-4F5C-9442-57586E618430")]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    [TypeIdentifier("e1bc7ffe-8f08-4c6f-b308-fcdfc458a0ea", "cydaZa.BusinessEventTransport")]
    public struct BusinessEventTransport
    {
        public short CallStatus;

        /// <summary>
        /// Held by value, so its fields are laid out inline here rather than behind a pointer.
        /// </summary>
        public UserData UserData;

        public short UpdateAction;

        public short CloseActions;

        public int EventId;

        [MarshalAs(UnmanagedType.Interface)]
        public ADODB.Recordset rsBusinessEvent;

        [MarshalAs(UnmanagedType.Interface)]
        public ADODB.Recordset rsRentalRoles;

        [MarshalAs(UnmanagedType.Interface)]
        public ADODB.Recordset rsEquipmentEvents;

        [MarshalAs(UnmanagedType.Interface)]
        public ADODB.Recordset rsVehicleEvents;

        [MarshalAs(UnmanagedType.Interface)]
        public ADODB.Recordset rsPayments;

        [MarshalAs(UnmanagedType.Interface)]
        public ADODB.Recordset rsCharges;

        [MarshalAs(UnmanagedType.Interface)]
        public ADODB.Recordset rsNotes;

        [MarshalAs(UnmanagedType.Interface)]
        public ADODB.Recordset rsDamage;

        [MarshalAs(UnmanagedType.Interface)]
        public ADODB.Recordset rsChargeBalance;

        [MarshalAs(UnmanagedType.Interface)]
        public ADODB.Recordset rsNotifications;
    }

    [Guid("76CE71F9-9A3F-4AB5-BA94-9D95BE1B2201")]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    [TypeIdentifier("e1bc7ffe-8f08-4c6f-b308-fcdfc458a0ea", "cydaZa.UserData")]
    public struct UserData
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string UserId;

        public short UserGroupId;

        public int LocationId;

        public int OwningLocationId;

        public short LanguageId;

        /// <summary>
        /// Marshaled as an OLE DATE, which is an 8-byte double. With Pack = 4 it needs only
        /// four-byte alignment, so in a 32-bit layout it sits at offset 20, right after LanguageId
        /// and two padding bytes, instead of moving to 24.
        /// </summary>
        public DateTime DateTimeStamp;

        [MarshalAs(UnmanagedType.BStr)]
        public string ClientApplication;
    }

    [Guid("8D1C2F6E-3A51-4B7E-9E0C-51C7A2B3D401")]
    [ComImport]
    [TypeIdentifier]
    public interface _Event
    {
        [DispId(1610809344)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetRounding([In][Out] ref short RoundingDP, [In] short RoundingMethod);

        [DispId(1610809345)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        BusinessEventTransport GetBusinessEventTransport();

        /// <summary>
        /// Declaration order fixes each method's vtable slot on this dual interface, so methods
        /// must not be reordered even though each also has a DispId.
        /// </summary>
        [DispId(1610809346)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        BusinessEventTransport Update([In][Out] ref BusinessEventTransport InputBusinessEventTransport);
    }

    [Guid("8D1C2F6E-3A51-4B7E-9E0C-51C7A2B3D402")]
    [ComImport]
    [CoClass(typeof(EventClass))]
    [TypeIdentifier]
    public interface Event : _Event
    {
    }
}
