/*
 * Declares the COM types for an image component. GetUpdateStructure returns an ImageTransport
 * holding a status, UserData and two ADO recordsets. Save takes one by reference, copies the
 * server's changes back into the caller's variable and returns another.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace pririRio
{
    [Guid("85A5AFAB-006B-447A-9CA1-32D87F2DF3C2")]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    [TypeIdentifier("ef655aa2-be3d-4b87-b44f-913216813dbc", "pririRio.ImageTransport")]
    public struct ImageTransport
    {
        public short CallStatus;

        /// <summary>
        /// Resolves to pririRio.UserData, declared below. In the marshaled layout it is nested
        /// inline at offset 4, after CallStatus and two padding bytes.
        /// </summary>
        public UserData UserData;

        [MarshalAs(UnmanagedType.Interface)]
        public ADODB.Recordset rsDocumentItems;

        [MarshalAs(UnmanagedType.Interface)]
        public ADODB.Recordset rsDocumentKeys;
    }

    [Guid("BF27AC8D-E04E-4C55-9478-222C7DD23B5A")]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    [TypeIdentifier("ef655aa2-be3d-4b87-b44f-913216813dbc", "pririRio.UserData")]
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

    [Guid("E7F1A3C5-6D2B-4E08-9A4C-1B3D5F7E9A01")]
    [ComImport]
    [TypeIdentifier]
    public interface _Image
    {
        [DispId(1610809344)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        ImageTransport GetUpdateStructure();

        /// <summary>
        /// Because the parameter is [In][Out] ref, a struct obtained from GetUpdateStructure can be
        /// passed here for the server both to read and to update.
        /// </summary>
        [DispId(1610809345)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        ImageTransport Save([In][Out] ref ImageTransport InputImageTransport);
    }

    [Guid("E7F1A3C5-6D2B-4E08-9A4C-1B3D5F7E9A02")]
    [ComImport]
    [CoClass(typeof(ImageClass))]
    [TypeIdentifier]
    public interface Image : _Image
    {
    }
}
