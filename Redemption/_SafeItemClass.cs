/*
 * A COM-imported class with no managed method bodies: the runtime forwards each call to the COM
 * object registered under the class GUID, and the object is reached through the _ISafeItem and
 * _SafeItem interfaces it implements.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Redemption
{
    /// <summary>
    /// ClassInterfaceType.None generates no class interface, so COM clients see only the
    /// implemented interfaces.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ComImport]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("48E02FAA-1994-4FE1-AEB8-CE4BBB6AF8EC")]
    public class _SafeItemClass : _ISafeItem, _SafeItem
    {
        /// <summary>
        /// The ID argument is marshaled as a VARIANT, so any boxed value can be passed.
        /// </summary>
        [DispId(12245933)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern int GetIDsFromNames([In][MarshalAs(UnmanagedType.BStr)] string GUID, [In][MarshalAs(UnmanagedType.Struct)] object ID);

        [DispId(61557)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Send();

        /// <summary>
        /// When Type is omitted, the runtime passes 3.
        /// </summary>
        [DispId(12245936)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Import([In][MarshalAs(UnmanagedType.BStr)] string Path, [In][Optional][DefaultParameterValue(3)] int Type);

        /// <summary>
        /// Type is optional and marshaled as a VARIANT.
        /// </summary>
        [DispId(61521)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SaveAs([In][MarshalAs(UnmanagedType.BStr)] string Path, [In][Optional][MarshalAs(UnmanagedType.Struct)] object Type);

        [DispId(12245938)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void CopyTo([In][MarshalAs(UnmanagedType.Struct)] object Item);
    }
}
