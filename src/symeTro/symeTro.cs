/*
 * Declares the COM types for an inventory-check component. _Inventory fetches a check with
 * GetOpenCheck, saves one with Save and returns a transport from GetUpdateStructure. All three
 * return an InventoryCheckTransport holding a status, this namespace's UserData and four ADO
 * recordsets. Inventory adds a CoClass attribute so that new Inventory() creates the component.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace symeTro
{
    [Guid("55D7DF57-1864-47EE-AE6C-A8F6B494B188")]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    [TypeIdentifier("40a70234-02a6-4303-af56-7f5c53db5a8c", "symeTro.InventoryCheckTransport")]
    public struct InventoryCheckTransport
    {
        public short CallStatus;

        public UserData UserData;

        [MarshalAs(UnmanagedType.Interface)]
        public ADODB.Recordset rsInventoryCheck;

        [MarshalAs(UnmanagedType.Interface)]
        public ADODB.Recordset rsInventoryCheckItems;

        [MarshalAs(UnmanagedType.Interface)]
        public ADODB.Recordset rsVehicleStatus;

        [MarshalAs(UnmanagedType.Interface)]
        public ADODB.Recordset rsEquipmentStatus;
    }

    [Guid("F294590E-32F4-4114-8646-43B4FF8B8DD1")]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    [TypeIdentifier("40a70234-02a6-4303-af56-7f5c53db5a8c", "symeTro.UserData")]
    public struct UserData
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string UserId;

        public short UserGroupId;

        public int LocationId;

        public int OwningLocationId;

        public short LanguageId;

        public DateTime DateTimeStamp;

        [MarshalAs(UnmanagedType.BStr)]
        public string ClientApplication;
    }

    [Guid("C643BBE8-5036-4E55-879F-C291B7E4170B")]
    [ComImport]
    [TypeIdentifier]
    public interface _Inventory
    {
        /// <summary>
        /// LocationId, AutoCreate and UserId are required. When the five trailing arguments are
        /// omitted they take their declared defaults, so GetOpenCheck(5, true, id) passes GetLists
        /// false, LanguageId 1, Mode 6, CheckId -1 and the default ClientApplication.
        /// </summary>
        [DispId(1610809345)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        InventoryCheckTransport GetOpenCheck([In] int LocationId, [In] bool AutoCreate, [In][MarshalAs(UnmanagedType.BStr)] string UserId, [In] bool GetLists = false, [In] short LanguageId = 1, [In] short Mode = 6, [In] int CheckId = -1, [In][MarshalAs(UnmanagedType.BStr)] string ClientApplication = "");

        [DispId(1610809346)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        InventoryCheckTransport Save([In][Out] ref InventoryCheckTransport InputInventoryCheckTransport);

        /// <summary>
        /// GetUpdateStructure is declared last, so its vtable slot comes after Save's. This order
        /// must be kept even though the other components list GetUpdateStructure first.
        /// </summary>
        [DispId(1610809347)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        InventoryCheckTransport GetUpdateStructure();
    }

    [Guid("C643BBE8-5036-4E55-879F-C291B7E4170C")]
    [ComImport]
    [CoClass(typeof(InventoryClass))]
    [TypeIdentifier]
    public interface Inventory : _Inventory
    {
    }
}
