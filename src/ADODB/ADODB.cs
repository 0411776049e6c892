/*
 * Declares the COM interop interfaces used to read and write ADO recordsets. A recordset exposes
 * its Fields collection. That collection can be enumerated or indexed to reach a Field, which has
 * a Name and a Value. Each interface carries its COM Guid and the TypeIdentifier attribute, so the
 * runtime treats it as the same type as any other declaration with that Guid. DispId 0 marks each
 * default member, matching the DefaultMember attribute on the interface.
 */
namespace ADODB
{
    using System;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Extends Field20 with the field's name and defined size, and redeclares Value.
    /// </summary>
    [ComImport, DefaultMember("Value"), Guid("00000569-0000-0010-8000-00AA006D2EA4"), TypeIdentifier]
    public interface Field : Field20
    {
        /// <summary>
        /// Declared as settable; the setter takes the new size as an in parameter.
        /// </summary>
        [DispId(1103)]
        int DefinedSize { [MethodImpl(MethodImplOptions.InternalCall), DispId(1103)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(1103)] [param: In] set; }

        /// <summary>
        /// The name comes back as a BSTR and is converted to a .NET string.
        /// GeneralHelper.ADODBFieldExists compares it against a wanted field name.
        /// </summary>
        [DispId(1100)]
        string Name { [MethodImpl(MethodImplOptions.InternalCall), DispId(1100)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        /// <summary>
        /// UnmanagedType.Struct marshals the value as a VARIANT, and it is exposed as dynamic.
        /// Reads and writes therefore take whatever type the VARIANT holds.
        /// </summary>
        [DispId(0)]
        dynamic Value { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }
    }

    [ComImport, Guid("0000054C-0000-0010-8000-00AA006D2EA4"), DefaultMember("Value"), TypeIdentifier]
    public interface Field20 : _ADO
    {
        [DispId(0)]
        dynamic Value { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }
    }

    /// <summary>
    /// A collection of Field objects, reachable by enumeration or by index.
    /// </summary>
    [ComImport, Guid("00000564-0000-0010-8000-00AA006D2EA4"), TypeIdentifier]
    public interface Fields : Fields20

    {
        /// <summary>
        /// DispId -4 is the standard COM new-enumerator id. The custom marshaler wraps the returned
        /// COM enumerator as an IEnumerator, which is what lets foreach walk the fields.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        System.Collections.IEnumerator GetEnumerator();

        /// <summary>
        /// The index is passed as a VARIANT, so the caller supplies it as a plain object.
        /// </summary>
        [DispId(0)]
        Field this[[In, MarshalAs(UnmanagedType.Struct)] object Index] { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    /// <summary>
    /// Root of the recordset chain. Recordset20, Recordset21 and _Recordset each redeclare Fields
    /// with the same DispId 0.
    /// </summary>
    [ComImport, DefaultMember("Fields"), Guid("0000050E-0000-0010-8000-00AA006D2EA4"), TypeIdentifier]
    public interface Recordset15 : _ADO
    {
        [DispId(0)]
        Fields Fields { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    [ComImport, Guid("0000054F-0000-0010-8000-00AA006D2EA4"), DefaultMember("Fields"), TypeIdentifier]
    public interface Recordset20 : Recordset15
    {
        [DispId(0)]
        Fields Fields { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    [ComImport, Guid("00000555-0000-0010-8000-00AA006D2EA4"), DefaultMember("Fields"), TypeIdentifier]
    public interface Recordset21 : Recordset20
    {
        [DispId(0)]
        Fields Fields { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    /// <summary>
    /// The recordset members in use: navigation (MoveFirst, MoveNext, EOF), RecordCount, adding and
    /// saving rows (AddNew, Update), and Filter and Sort.
    /// </summary>
    [ComImport, DefaultMember("Fields"), Guid("00000556-0000-0010-8000-00AA006D2EA4"), TypeIdentifier]
    public interface _Recordset : Recordset21
    {
        [DispId(1006)]
        bool EOF { [MethodImpl(MethodImplOptions.InternalCall), DispId(1006)] get; }

        [DispId(0)]
        Fields Fields { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(1010)]
        int RecordCount { [MethodImpl(MethodImplOptions.InternalCall), DispId(1010)] get; }

        /// <summary>
        /// Both parameters are optional, so a call can omit them.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1012)]
        void AddNew([In, Optional, MarshalAs(UnmanagedType.Struct)] object FieldList, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Values);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1018)]
        void MoveNext();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1020)]
        void MoveFirst();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1025)]
        void Update([In, Optional, MarshalAs(UnmanagedType.Struct)] object Fields, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Values);

        /// <summary>
        /// The filter is a VARIANT, exposed here as object.
        /// </summary>
        [DispId(1030)]
        object Filter { [MethodImpl(MethodImplOptions.InternalCall), DispId(1030)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(1030)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }

        [DispId(1031)]
        string Sort { [MethodImpl(MethodImplOptions.InternalCall), DispId(1031)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(1031)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
    }

    /// <summary>
    /// Empty base interface shared by the field, fields and recordset interfaces.
    /// </summary>
    [ComImport, Guid("00000534-0000-0010-8000-00AA006D2EA4"), TypeIdentifier]
    public interface _ADO
    {
    }

    [ComImport, Guid("0000054D-0000-0010-8000-00AA006D2EA4"), TypeIdentifier]
    public interface Fields20 : _ADO
    {
    }

    /// <summary>
    /// The coclass interface; <c>new Recordset()</c> creates the class named by CoClass.
    /// </summary>
    [ComImport, Guid("00000535-0000-0010-8000-00AA006D2EA4"), CoClass(typeof(RecordsetClass)), TypeIdentifier]
    public interface Recordset : _Recordset
    {
    }
}
