#pragma warning disable 1591, 0465

namespace WibuKeyLib
{
    /// <summary>
    /// Coclass interfaces: each names its I* interface and the creatable class behind it, so
    /// `new Wibukey()`-style code and casts reach the same COM object.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("00010001-0000-1010-8002-0000C06B5161")]
    [System.Runtime.InteropServices.CoClassAttribute(typeof(EncryptionClass))]
    public interface Encryption : IEncryption
    {
    }

    /// <summary>
    /// Adds no members of its own, so a BoxEntry offers what IBoxEntry declares, and new BoxEntry()
    /// yields a BoxEntryClass.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("00010002-0000-1010-8002-0000C06B5161")]
    [System.Runtime.InteropServices.CoClassAttribute(typeof(BoxEntryClass))]
    public interface BoxEntry : IBoxEntry
    {
    }

    /// <summary>
    /// Same shape as BoxEntry: new AddedEntry() yields an AddedEntryClass seen through IAddedEntry.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("00010003-0000-1010-8002-0000C06B5161")]
    [System.Runtime.InteropServices.CoClassAttribute(typeof(AddedEntryClass))]
    public interface AddedEntry : IAddedEntry
    {
    }

    /// <summary>
    /// Same shape again for RmtPgmObject and RmtPgmObjectClass; each coclass interface here has its
    /// own Guid, so COM can tell them apart.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("00010009-0000-1010-8002-0000C06B5161")]
    [System.Runtime.InteropServices.CoClassAttribute(typeof(RmtPgmObjectClass))]
    public interface RmtPgmObject : IRmtPgmObject
    {
    }

    /// <summary>
    /// The key's coclass interface. The properties set up an encryption (mode, firm and user code,
    /// the text to work on) and give its result (TextData, LastErrorCode).
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("00010000-0000-1010-8002-0000C06B5161")]
    [System.Runtime.InteropServices.CoClassAttribute(typeof(WibukeyClass))]
    public interface Wibukey : IWibukey, _WibukeyEvents_Event
    {
        /// <summary>
        /// Declared here with InternalCall accessors as well as on the class, so code that holds
        /// only a Wibukey still reads and writes this value on the COM object rather than in
        /// managed memory.
        /// </summary>
        int EncryptMode
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            set;
        }
        int FirmCode
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            set;
        }
        /// <summary>
        /// FirmCode and UserCode are plain ints, and nothing on the managed side checks their range
        /// before the COM object receives them.
        /// </summary>
        int UserCode
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            set;
        }
        string TextData
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            set;
        }
        /// <summary>
        /// LastErrorCode has a setter as well as a getter, so a caller can write it as well as read
        /// it.
        /// </summary>
        int LastErrorCode
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            set;
        }
    }

    /// <summary>
    /// The outgoing event interface of the key; its IID is the one _WibukeyEvents_EventProvider
    /// looks up.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("00060007-0000-1010-8002-0000C06B5161")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    public interface _WibukeyEvents
    {
        /// <summary>
        /// The COM object raises this event by invoking dispatch ID 1 through IDispatch on each
        /// advised sink, and the sink maps that ID to its handler, so the number must stay as it
        /// is.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        void WkNetResult();
    }

    /// <summary>
    /// When a handler is first added to WkNetResult on a COM object, the runtime reads this
    /// attribute, creates a _WibukeyEvents_EventProvider for the _WibukeyEvents source interface
    /// and routes add and remove to it.
    /// </summary>
    [System.Runtime.InteropServices.ComEventInterfaceAttribute(typeof(_WibukeyEvents), typeof(_WibukeyEvents_EventProvider))]
    public interface _WibukeyEvents_Event
    {
        event _WibukeyEvents_WkNetResultEventHandler WkNetResult;
    }

    /// <summary>
    /// Same pattern as EncryptionClass: every call goes to the COM object, so without the driver
    /// creating it fails.
    /// </summary>
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FCanCreate)]
    [System.Runtime.InteropServices.GuidAttribute("00010000-0000-1011-8002-0000C06B5161")]
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComSourceInterfacesAttribute("WibuKeyLib._WibukeyEvents")]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public class WibukeyClass : IWibukey, Wibukey, _WibukeyEvents_Event
    {
        /// <summary>
        /// The runtime supplies the body, so the call goes to the COM object, and a failure there
        /// comes back as an exception. DispIdAttribute gives the dispatch ID for late-bound calls;
        /// the IDs start at 38 here and rise by one to 55 on SetRemoteProgrammingObject.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(38)]
        public virtual extern void DecryptStockData([System.Runtime.InteropServices.In()] int Index);
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(39)]
        public virtual extern void CheckBox();
        /// <summary>
        /// Encrypt and Decrypt take no arguments and return nothing, so their input and output can
        /// pass only through the object's state, such as the properties declared below.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(40)]
        public virtual extern void Encrypt();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(41)]
        public virtual extern void Decrypt();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(42)]
        public virtual extern void DisplayErrorDialog();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(43)]
        public virtual extern void DisplaySubSystemDialog();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(44)]
        public virtual extern void DisplayMessageDialog([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.InteropServices.In()] string Message);
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(45)]
        public virtual extern void AccessSubsystem();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(46)]
        public virtual extern void AccessSimulation();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(47)]
        public virtual extern void UnAccess();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(48)]
        public virtual extern void InitEncryption();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(49)]
        public virtual extern void SetBoxEntryForEncryption();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(50)]
        public virtual extern void GetEncryptedAddedDataEntry();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(51)]
        public virtual extern void Purge();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(52)]
        public virtual extern void PurgeAll();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(53)]
        public virtual extern void AboutBox();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(54)]
        public virtual extern void SetRemoteProgrammingBox();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(55)]
        public virtual extern void SetRemoteProgrammingObject();
        /// <summary>
        /// Because it is public, this one property implements EncryptMode for every interface the
        /// class lists that declares it, Wibukey among them, so every route reaches the same COM
        /// property; the other properties below work the same way.
        /// </summary>
        public virtual extern int EncryptMode
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            set;
        }
        public virtual extern int FirmCode
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            set;
        }
        public virtual extern int UserCode
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            set;
        }
        public virtual extern string TextData
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            set;
        }
        public virtual extern int LastErrorCode
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            set;
        }
        /// <summary>
        /// The event is extern like the rest: the runtime handles adding and removing a handler
        /// through the event provider named on _WibukeyEvents_Event, and the class keeps no managed
        /// delegate field.
        /// </summary>
        public virtual extern event _WibukeyEvents_WkNetResultEventHandler WkNetResult;
    }

    internal sealed partial class _WibukeyEvents_EventProvider
    {
        /// <summary>
        /// This explicit implementation passes a handler added through _WibukeyEvents_Event to
        /// add_WkNetResult, and a removal to remove_WkNetResult.
        /// </summary>
        event _WibukeyEvents_WkNetResultEventHandler _WibukeyEvents_Event.WkNetResult
        {
            add { this.add_WkNetResult(value); }
            remove { this.remove_WkNetResult(value); }
        }

        /// <summary>
        /// Detaches every sink that is still advised; Dispose calls it.
        /// </summary>
        public new void Finalize()
        {
            // Locking the provider itself makes this teardown exclusive with any other code that
            // locks the same object, and the finally block releases the lock even if Unadvise
            // throws.
            System.Threading.Monitor.Enter(this);
            try
            {
                // The connection point is null before anything is advised and after a teardown,
                // because it is cleared below, so calling this again does nothing.
                if (this.m_ConnectionPoint != null)
                {
                    // Each helper holds the cookie the connection point returned when the helper
                    // was advised. If Unadvise throws partway through, the later helpers stay
                    // advised and neither field is cleared.
                    foreach (_WibukeyEvents_SinkHelper sinkHelper in this.m_aEventSinkHelpers)
                    {
                        // Unadvise with that cookie detaches one sink, so the COM object stops
                        // raising WkNetResult on it.
                        this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                    }
                    // Clearing both fields marks the teardown as done and drops the references to
                    // the connection point and to the helpers.
                    this.m_ConnectionPoint = null;
                    this.m_aEventSinkHelpers = null;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
    }
}
