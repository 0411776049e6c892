/*
 * Declares the COM types for an office-location query, which returns a status and one ADO
 * recordset inside LocationTransport. Location names the coclass that new Location() creates.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace lorneDex
{
    [Guid("B2DF7BAF-9FC1-4540-B612-1B3BBB5D0E7B")]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    [TypeIdentifier("83641455-2252-404c-9549-eb9de3441ab0", "lorneDex.LocationTransport")]
    public struct LocationTransport
    {
        public short CallStatus;

        [MarshalAs(UnmanagedType.Interface)]
        public ADODB.Recordset rsLocation;
    }

    [Guid("55718798-D9D6-4768-AAEB-387DA2D29BD9")]
    [ComImport]
    [TypeIdentifier]
    public interface _Location
    {
        /// <summary>
        /// Both arguments are optional, so calling GetOfficeLocations() with none passes LocationId
        /// 1 and LanguageId 1.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809344)]
        LocationTransport GetOfficeLocations([In] int LocationId = 1, [In] short LanguageId = 1);
    }

    [Guid("55718798-D9D6-4768-AAEB-387DA2D29BDA")]
    [ComImport]
    [CoClass(typeof(LocationClass))]
    [TypeIdentifier]
    public interface Location : _Location
    {
    }
}
