/*
 * Declares the COM types for a user lookup. _User.GetUser takes credentials, a flag and a client
 * version, and returns a UserTransport with a status, a version string and two ADO recordsets.
 * User adds only a CoClass attribute, so new User() creates the component.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace lanbeRia
{
    [Guid("3882006A-9630-4A03-B83E-2EEF5DC37350")]
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    [TypeIdentifier("a7fe2701-8794-4c32-96b3-88367637a4a4", "lanbeRia.UserTransport")]
    public struct UserTransport
    {
        public short CallStatus;

        [MarshalAs(UnmanagedType.BStr)]
        public string AppVersion;

        [MarshalAs(UnmanagedType.Interface)]
        public ADODB.Recordset rsLocations;

        [MarshalAs(UnmanagedType.Interface)]
        public ADODB.Recordset rsTaskPermissions;
    }

    [Guid("C5A07E3B-1F92-4D68-A4B0-3E8F6D2C9B01")]
    [ComImport]
    [TypeIdentifier]
    public interface _User
    {
        /// <summary>
        /// Only LanguageId is optional, so the four earlier arguments must always be passed.
        /// </summary>
        [DispId(1610809344)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        UserTransport GetUser([In][MarshalAs(UnmanagedType.BStr)] string UserName, [In][MarshalAs(UnmanagedType.BStr)] string Password, [In] bool IsADFSUser, [In][MarshalAs(UnmanagedType.BStr)] string ClientVersion, [In] short LanguageId = 1);
    }

    [Guid("C5A07E3B-1F92-4D68-A4B0-3E8F6D2C9B02")]
    [ComImport]
    [CoClass(typeof(UserClass))]
    [TypeIdentifier]
    public interface User : _User
    {
    }
}
