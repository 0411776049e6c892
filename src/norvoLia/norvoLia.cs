/*
 * Declares the COM types for a vehicle component. _Vehicle.GetUpdateStructure returns a
 * VehicleTransport, and Save takes one by reference and returns another, so a struct from the
 * first can be filled in and passed to the second. VehicleTransport embeds this namespace's own
 * UserData by value beside three ADO recordsets.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace norvoLia
{
    /// <summary>
    /// The scope GUID and identifier differ from the other UserData declarations in these files, so
    /// the CLR treats each one as a separate type. Values must be moved between them field by
    /// field.
    /// </summary>
    [Guid("56AAE2E3-2C0B-414B-AB9B-50B99D4671D8")]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    [TypeIdentifier("1b331ebd-41ad-4c2a-ab9d-a29b6c53cb71", "norvoLia.UserData")]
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

    [Guid("7EB8C10A-C747-4CD7-B1F6-96CC2D49AFBB")]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    [TypeIdentifier("1b331ebd-41ad-4c2a-ab9d-a29b6c53cb71", "norvoLia.VehicleTransport")]
    public struct VehicleTransport
    {
        public short CallStatus;

        public UserData UserData;

        [MarshalAs(UnmanagedType.Interface)]
        public ADODB.Recordset rsVehicleEvents;

        [MarshalAs(UnmanagedType.Interface)]
        public ADODB.Recordset rsVehicle;

        [MarshalAs(UnmanagedType.Interface)]
        public ADODB.Recordset rsDamage;
    }

    [Guid("9A3C5E71-2B4D-4F86-8C0E-7D1B3A5F9E01")]
    [ComImport]
    [TypeIdentifier]
    public interface _Vehicle
    {
        [DispId(1610809344)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        VehicleTransport GetUpdateStructure();

        [DispId(1610809345)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        VehicleTransport Save([In][Out] ref VehicleTransport InputVehicleTransport);
    }

    [Guid("9A3C5E71-2B4D-4F86-8C0E-7D1B3A5F9E02")]
    [ComImport]
    [CoClass(typeof(VehicleClass))]
    [TypeIdentifier]
    public interface Vehicle : _Vehicle
    {
    }
}
