#pragma warning disable 1591

namespace WibuKeyLib
{

	/// <summary>
	/// COM-creatable class. Because it is ComImport with a Guid, `new EncryptionClass()` makes the
	/// runtime create the COM object with that class ID, and every extern member is dispatched to
	/// that object rather than to managed code. ClassInterfaceType.None means no extra class
	/// interface is generated, so callers reach the object only through the interfaces it lists.
	/// </summary>
	[System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FCanCreate)]
	[System.Runtime.InteropServices.GuidAttribute("00010001-0000-1011-8002-0000C06B5161")]
	[System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
	[System.Runtime.InteropServices.ComImportAttribute()]
	public class EncryptionClass : IEncryption, Encryption
	{
        /// <summary>
        /// InternalCall with extern means there is no managed body, and on a ComImport class the
        /// runtime forwards the call to the COM object. This DispId must stay equal to the one on
        /// IEncryption.Purge so that both declarations name the same dispatch member.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(26)]
        public virtual extern void Purge();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(27)]
        public virtual extern void Unselect();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(28)]
        public virtual extern void CancelEncryption();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(29)]
        public virtual extern void FindBoxEntry();
    }

    /// <summary>
    /// FDual with FDispatchable means the COM object can be called through this interface's vtable
    /// or by DispId through IDispatch. In a ComImport interface the declaration order fixes each
    /// method's vtable slot. Inserting, removing or reordering a member shifts every later slot,
    /// and early-bound calls then land on the wrong native method.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("00010001-0000-1010-8002-0000C06B5161")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    public interface IEncryption
    {
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(26)]
        void Purge();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(27)]
        void Unselect();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(28)]
        void CancelEncryption();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(29)]
        void FindBoxEntry();
    }

    /// <summary>
    /// Creatable COM class built the same way as EncryptionClass. It holds no managed state, and
    /// each call below goes straight to the COM object it wraps.
    /// </summary>
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FCanCreate)]
    [System.Runtime.InteropServices.GuidAttribute("00010002-0000-1011-8002-0000C06B5161")]
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComImportAttribute()]
	public class BoxEntryClass : IBoxEntry, BoxEntry
	{
        /// <summary>
        /// DispIds 12 through 20 on this class match IBoxEntry member for member. Change a number
        /// on both declarations or on neither.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(12)]
        public virtual extern void MoveFirst();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(13)]
        public virtual extern void MoveLast();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(14)]
        public virtual extern void MoveNext();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(15)]
        public virtual extern void MovePrevious();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(16)]
        public virtual extern void MoveToIndex();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(17)]
        public virtual extern void Add();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(18)]
        public virtual extern void Modify();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(19)]
        public virtual extern void Delete();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(20)]
        public virtual extern void Purge();
    }

    /// <summary>
    /// The declaration order sets the vtable layout, as it does on IEncryption. The methods take no
    /// arguments and return nothing, so any result has to be read through other members of the COM
    /// object.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("00010002-0000-1010-8002-0000C06B5161")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    public interface IBoxEntry
    {
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(12)]
        void MoveFirst();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(13)]
        void MoveLast();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(14)]
        void MoveNext();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(15)]
        void MovePrevious();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(16)]
        void MoveToIndex();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(17)]
        void Add();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(18)]
        void Modify();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(19)]
        void Delete();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(20)]
        void Purge();
    }

    /// <summary>
    /// Creatable COM class following the same pattern as EncryptionClass. Its members carry DispIds
    /// 22 through 30, in the same order as IAddedEntry.
    /// </summary>
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FCanCreate)]
    [System.Runtime.InteropServices.GuidAttribute("00010003-0000-1011-8002-0000C06B5161")]
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComImportAttribute()]
	public class AddedEntryClass : IAddedEntry, AddedEntry
	{
        /// <summary>
        /// Keep this DispId and the declaration order in step with IAddedEntry.MoveToMasterMask.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(22)]
        public virtual extern void MoveToMasterMask();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(23)]
        public virtual extern void MoveToLimitCounter();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(24)]
        public virtual extern void MoveToNetworkUserQuantity();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(25)]
        public virtual extern void MoveToExpirationDate();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(26)]
        public virtual extern void MoveToAddedDataEntry();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(27)]
        public virtual extern void Add();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(28)]
        public virtual extern void Modify();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(29)]
        public virtual extern void Delete();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(30)]
        public virtual extern void Purge();
    }

    /// <summary>
    /// Dual interface whose method order fixes its vtable slots. The five MoveTo members come
    /// before the edit members, and that sequence must not change.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("00010003-0000-1010-8002-0000C06B5161")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    public interface IAddedEntry
    {
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(22)]
        void MoveToMasterMask();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(23)]
        void MoveToLimitCounter();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(24)]
        void MoveToNetworkUserQuantity();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(25)]
        void MoveToExpirationDate();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(26)]
        void MoveToAddedDataEntry();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(27)]
        void Add();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(28)]
        void Modify();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(29)]
        void Delete();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(30)]
        void Purge();
    }

    /// <summary>
    /// To get this interface, cast a COM object reference to this type. The runtime then calls
    /// QueryInterface with this Guid, and the cast throws InvalidCastException when the object does
    /// not implement it.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("00010004-0000-1010-8002-0000C06B5161")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    public interface IWibuBox
    {
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(17)]
        void MoveFirst();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(18)]
        void MoveLast();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(19)]
        void MoveNext();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(20)]
        void MovePrevious();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(21)]
        void MoveToSerial();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(22)]
        void SetConfiguration();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(23)]
        void Purge();
    }

    /// <summary>
    /// Reached, like IWibuBox, by casting a COM object. The DispIds here are not in declaration
    /// order: the two members numbered 28 and 29 come before those numbered 26 and 27. The vtable
    /// follows declaration order, not DispId, so this layout has to be kept as written.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("00010005-0000-1010-8002-0000C06B5161")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    public interface ISubsystem
    {
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(18)]
        void ScanNetwork();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(19)]
        void Select();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(20)]
        void Unselect();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(21)]
        void MoveFirst();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(22)]
        void MoveLast();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(23)]
        void MoveNext();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(24)]
        void MovePrevious();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(25)]
        void CancelUsers();
        /// <summary>
        /// This member is declared ahead of Reset and Purge even though its DispId, 28, is higher
        /// than theirs. Moving it to sort by DispId would change the vtable slots of the last four
        /// methods.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(28)]
        void CompleteBoxModify();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(29)]
        void AbortBoxModify();
        /// <summary>
        /// ResetFlags is passed by value as a 32-bit integer. Nothing is returned to the caller
        /// through it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(26)]
        void Reset( int ResetFlags);
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(27)]
        void Purge();
    }

    /// <summary>
    /// Single-method dual interface, obtained by casting a COM object reference to this type.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("00010006-0000-1010-8002-0000C06B5161")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    public interface IVersion
    {
        /// <summary>
        /// Version goes across as a 32-bit integer. Dialog is an object marshalled as a VARIANT and
        /// marked Optional, so the COM side sees it as an optional VARIANT argument. Its runtime
        /// type decides the variant type: for example an int becomes VT_I4, and null becomes
        /// VT_EMPTY.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(7)]
        void Check( int Version,[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] [System.Runtime.InteropServices.Optional()] object Dialog);
    }

    /// <summary>
    /// Creatable COM class in the same pattern as the others. DispIds 17 to 19 are declared after
    /// 20 to 26, and that order must match IRmtPgmObject.
    /// </summary>
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FCanCreate)]
    [System.Runtime.InteropServices.GuidAttribute("00010009-0000-1011-8002-0000C06B5161")]
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComImportAttribute()]
	public class RmtPgmObjectClass : IRmtPgmObject, RmtPgmObject
	{
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(20)]
        public virtual extern void MoveFirst();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(21)]
        public virtual extern void MoveLast();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(22)]
        public virtual extern void MoveNext();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(23)]
        public virtual extern void MovePrevious();
        /// <summary>
        /// The string is marshalled as a BSTR. The marshaller allocates a BSTR copy of Name for the
        /// call and frees it when the call returns, and a null string goes across as a null BSTR.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(24)]
        public virtual extern void MoveToName( [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Name);
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(25)]
        public virtual extern void Create();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(26)]
        public virtual extern void Destroy();
        /// <summary>
        /// BoxCount is typed object and marshalled as a VARIANT, so the caller's runtime type sets
        /// the variant type. For example, passing 1 sends VT_I4 with value 1.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(17)]
        public virtual extern void AttachToWibuBox([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object BoxCount);
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(18)]
        public virtual extern void Modify();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(19)]
        public virtual extern void Detach();
    }

    /// <summary>
    /// The vtable order is the declaration order: seven members with DispIds 20 to 26, then three
    /// with DispIds 17 to 19. Keep this sequence identical to the class above.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("00010009-0000-1010-8002-0000C06B5161")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    public interface IRmtPgmObject
    {
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(20)]
        void MoveFirst();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(21)]
        void MoveLast();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(22)]
        void MoveNext();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(23)]
        void MovePrevious();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(24)]
        void MoveToName( [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Name);
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(25)]
        void Create();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(26)]
        void Destroy();
        /// <summary>
        /// Declared after Destroy although its DispId, 17, is the lowest in the interface.
        /// Early-bound calls depend on this position, not on the number.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(17)]
        void AttachToWibuBox([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object BoxCount);
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(18)]
        void Modify();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(19)]
        void Detach();
    }

    /// <summary>
    /// Widest interface in the library, obtained by casting a COM object. DispIds run from 38 to 55
    /// in declaration order, so here the vtable order and the DispId order agree.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("00010000-0000-1010-8002-0000C06B5161")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    public interface IWibukey
    {
        /// <summary>
        /// [In] on a by-value int is the default direction. Index is copied to the callee, and no
        /// value comes back through it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(38)]
        void DecryptStockData([System.Runtime.InteropServices.In()] int Index);
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(39)]
        void CheckBox();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(40)]
        void Encrypt();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(41)]
        void Decrypt();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(42)]
        void DisplayErrorDialog();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(43)]
        void DisplaySubSystemDialog();
        /// <summary>
        /// Message is passed in as a BSTR copy that the marshaller frees after the call. A null
        /// string arrives as a null BSTR.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(44)]
        void DisplayMessageDialog([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.In()] string Message);
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(45)]
        void AccessSubsystem();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(46)]
        void AccessSimulation();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(47)]
        void UnAccess();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(48)]
        void InitEncryption();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(49)]
        void SetBoxEntryForEncryption();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(50)]
        void GetEncryptedAddedDataEntry();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(51)]
        void Purge();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(52)]
        void PurgeAll();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(53)]
        void AboutBox();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(54)]
        void SetRemoteProgrammingBox();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(55)]
        void SetRemoteProgrammingObject();
    }

    /// <summary>
    /// The values are fixed explicitly, so reordering or adding members does not change the
    /// integers that existing names stand for.
    /// </summary>
    public enum RemoteProgramContextType
    {
        /// <summary>
        /// Value 0, the enum's default: an uninitialised field of this type reads as this member.
        /// </summary>
        wkRmtPgmReplace = 0,
        wkRmtPgmAppend = 1,
    }

    /// <summary>
    /// The three members are numbered 0 to 2, and wkRmtPgmWbcText is the default, at 0.
    /// </summary>
    public enum RemoteProgramFormatType
    {
        wkRmtPgmWbcText = 0,
        wkRmtPgmPlainText = 1,
        wkRmtPgmBinary = 2,
    }

    /// <summary>
    /// Handler type for the WkNetResult event. It takes no arguments, so a subscriber learns only
    /// that the notification fired.
    /// </summary>
    public delegate void _WibukeyEvents_WkNetResultEventHandler();

    /// <summary>
    /// COM sink object handed to the connection point. One instance is created for each subscribed
    /// handler. ClassInterfaceType.None means COM sees only the event interface it implements.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    internal sealed class _WibukeyEvents_SinkHelper : _WibukeyEvents
	{
		/// <summary>
		/// The delegate this sink forwards to. The provider sets it only after Advise has already
		/// registered the sink.
		/// </summary>
		public _WibukeyEvents_WkNetResultEventHandler m_WkNetResultDelegate;

		/// <summary>
		/// Cookie returned by Advise for this sink. remove_WkNetResult passes it to Unadvise so
		/// that exactly this registration is cancelled.
		/// </summary>
		public int m_dwCookie;

        /// <summary>
        /// Called by the COM object through the connection point when it raises the event. It
        /// invokes the stored handler on the thread that makes the COM call.
        /// </summary>
        public void WkNetResult()
        {
            // The provider sets the delegate only after Advise returns, so an event that arrives
            // in that window finds null here. The check turns that case into a no-op instead of a
            // NullReferenceException.
            if (this.m_WkNetResultDelegate != null)
            {
                this.m_WkNetResultDelegate();
            }
        }
        /// <summary>
        /// Starts with no cookie and no handler. The provider fills in both after Advise succeeds.
        /// </summary>
        internal _WibukeyEvents_SinkHelper()
        {
            this.m_dwCookie = 0;
            this.m_WkNetResultDelegate = null;
        }
    }

    internal sealed partial class _WibukeyEvents_EventProvider : _WibukeyEvents_Event, System.IDisposable
    {
        /// <summary>
        /// COM object that owns the event source, supplied to the constructor. Init uses it to look
        /// up the connection point.
        /// </summary>
        private System.Runtime.InteropServices.UCOMIConnectionPointContainer m_ConnectionPointContainer;

        /// <summary>
        /// Every sink registered through this provider, in the order of add. It is null before the
        /// first add and again after the last remove.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;

        /// <summary>
        /// Connection point for the event interface. It is null until the first add and reset to
        /// null when the last sink is removed, and add uses that null as its signal to call Init.
        /// </summary>
        private System.Runtime.InteropServices.UCOMIConnectionPoint m_ConnectionPoint;

        /// <summary>
        /// Lazy setup, run only from add_WkNetResult while the lock is held. It finds the
        /// connection point and starts a fresh, empty sink list.
        /// </summary>
        private void Init()
        {
            System.Runtime.InteropServices.UCOMIConnectionPoint connectionPoint = null;
            // The sixteen bytes form the interface ID passed to FindConnectionPoint. The
            // Guid(byte[]) constructor reads the first three groups in little-endian order, so the
            // bytes must not be rearranged as if they were text.
            System.Guid eventsGuid = new System.Guid(new byte[16] { 7
                                                            , 0
                                                            , 6
                                                            , 0
                                                            , 0
                                                            , 0
                                                            , 16
                                                            , 16
                                                            , 128
                                                            , 2
                                                            , 0
                                                            , 0
                                                            , 192
                                                            , 107
                                                            , 81
                                                            , 97 });
            // A failing result from the container surfaces as an exception here. The assignments
            // below are then skipped, so m_ConnectionPoint stays null and the next add tries
            // again.
            this.m_ConnectionPointContainer.FindConnectionPoint(ref eventsGuid, out connectionPoint);
            this.m_ConnectionPoint = connectionPoint;
            // The list is replaced with a new, empty one, because remove sets it to null when the
            // last sink goes.
            this.m_aEventSinkHelpers = new System.Collections.ArrayList();
        }

        /// <summary>
        /// Adds one sink per call, even when the same handler is passed more than once. Adding a
        /// handler twice makes it run twice per event, and it must then be removed twice.
        /// </summary>
        public void add_WkNetResult(_WibukeyEvents_WkNetResultEventHandler handler)
        {
            // Locks on the provider instance, so add, remove and the lazy Init never interleave.
            // The finally block below releases the lock even when Advise throws.
            System.Threading.Monitor.Enter(this);
            try
            {
                // A null connection point means either nothing has subscribed yet or the last sink
                // was removed. In both cases the lookup is done again.
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                _WibukeyEvents_SinkHelper sinkHelper = new _WibukeyEvents_SinkHelper();
                int cookie = 0;
                // Registers the sink with the COM object. If Advise throws, the sink is never
                // stored in the list, and the provider's state is unchanged.
                this.m_ConnectionPoint.Advise(sinkHelper, out cookie);
                // The cookie must be kept with its sink. Without it, Unadvise could not name this
                // registration.
                sinkHelper.m_dwCookie = cookie;
                sinkHelper.m_WkNetResultDelegate = handler;
                // Stored so that remove can find the sink by its handler. The list also keeps a
                // managed reference to the sink for as long as it is registered.
                this.m_aEventSinkHelpers.Add(sinkHelper);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Removes at most one sink whose handler equals the argument, scanning in add order. If no
        /// sink matches, or nothing was ever added, the call does nothing.
        /// </summary>
        public void remove_WkNetResult(_WibukeyEvents_WkNetResultEventHandler handler)
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                // m_aEventSinkHelpers is null before the first add and after the last remove. That
                // case counts as 0, and the loop is skipped.
                int count = this.m_aEventSinkHelpers == null ? 0 : this.m_aEventSinkHelpers.Count;
                int index = 0;
                // The guard stops the do-while from reading index 0 of an empty list.
                if (0 < count)
                {
                    do
                    {
                        // Every entry in the list is a sink helper, because add_WkNetResult is the
                        // only code that adds to it.
                        _WibukeyEvents_SinkHelper sinkHelper = (_WibukeyEvents_SinkHelper)this.m_aEventSinkHelpers[index];
                        // Delegate.Equals is true when the target and method match, or for
                        // multicast delegates when the invocation lists match. Passing a new
                        // delegate built from the same method therefore removes the earlier
                        // subscription.
                        if (sinkHelper.m_WkNetResultDelegate != null && sinkHelper.m_WkNetResultDelegate.Equals(handler))
                        {
                            // The entry is removed from the list before Unadvise. If Unadvise
                            // throws, the list no longer holds this sink, and a second remove call
                            // will not find it.
                            this.m_aEventSinkHelpers.RemoveAt(index);
                            // Cancels this sink's registration on the COM side, using the cookie
                            // that Advise returned.
                            this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            // count was taken before RemoveAt, so a value of 1 means the list is
                            // now empty. For example, with two handlers, the first removal sees
                            // count 2 and keeps the fields, and the second sees count 1 and clears
                            // them.
                            if (count <= 1)
                            {
                                // Clearing both fields returns the provider to its unsubscribed
                                // state, so the next add calls Init and gets a fresh connection
                                // point and list.
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                            }
                            // Leaving straight after the match means index is never used on the
                            // shortened list, and only the first equal handler is removed.
                            break;
                        }
                        // Reached only when this entry did not match. The loop ends once every
                        // entry from 0 to count minus 1 has been checked.
                        index++;
                    }
                    while (index < count);
                }
            }
            finally
            {
                // Releases the lock on every path, including when Unadvise throws.
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Only stores the container. The connection point is not looked up until a handler is
        /// added, so building a provider costs no COM call.
        /// </summary>
        public _WibukeyEvents_EventProvider(object container)
        {
            // The cast asks the object for IConnectionPointContainer. It throws
            // InvalidCastException here, at construction, when the object does not support it.
            this.m_ConnectionPointContainer = (System.Runtime.InteropServices.UCOMIConnectionPointContainer)container;
        }

        /// <summary>
        /// Disposal runs the finalization logic directly and then tells the garbage collector not
        /// to queue it again.
        /// </summary>
        public void Dispose()
        {
            this.Finalize();
            // SuppressFinalize keeps the garbage collector from running this object's finalizer a
            // second time after Dispose has already done the work.
            System.GC.SuppressFinalize(this);
        }
    }
}
