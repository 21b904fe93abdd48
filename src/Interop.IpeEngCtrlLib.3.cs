/*
 * Declares the managed side of a COM type library: integer enums for engine error codes, run
 * results, run modes, remote event flags, ROI flags and variable types, plus two blittable structs
 * of doubles. The dispatch interface _IEngineEvents lists the callbacks the engine raises, each
 * bound to a fixed DispId. Each callback has a matching delegate, and _IEngineEvents_Event exposes
 * them as .NET events. Its ComEventInterface attribute names the source interface and an event
 * provider type, which the runtime uses to connect subscribers to the COM object's connection
 * point.
 */
namespace IpeEngCtrlLib {
    /// <summary>
    /// I_OK is zero and every other code is nonzero, so success is tested by comparing with I_OK.
    /// The int values cross the COM boundary unchanged, so they must stay exactly as declared.
    /// </summary>
    public enum I_ENG_ERROR : int {
        I_OK = 0,
        I_ERROR = 131073,
        I_CANNOT_LOAD_DLL = 131074,
        I_NOT_VALID_DLL = 131075,
        I_BAD_COND = 131076,
        I_CANNOT_LOAD_IMAGE = 131077,
        I_NAME_NOT_UNIQUE = 131078,
        I_BAD_IMG_TYPE = 131079,
        I_ALREADY_CREATED = 131080,
        I_ENG_RUNNIG = 131081,
        I_NULL_PTR = 131084,
        I_DOES_NOT_EXISTS = 1179648,
        I_BAD_TYPE = 1179649,
        I_COMMUNICATION_ERROR = 1179650,
        I_NOT_IMPLEMENTED_IN_REMOTE = 1179651,
        I_NOT_SUPPORTED_IN_REMOTE = 1179652,
    }
    
    /// <summary>
    /// Run results use small consecutive codes, with zero for success. OnRunError delivers one of
    /// these values to its handlers.
    /// </summary>
    public enum I_EXEC_ERROR : int {
        I_EXEC_OK = 0,
        I_EXEC_TIMEOUT = 1,
        I_EXEC_ROI_OUTSIDE = 2,
        I_EXEC_UNKNOWN_ERROR = 3,
        I_EXEC_ABORT = 4,
        I_EXEC_IO_NOT_CONNECTED = 5,
        I_EXEC_STOP = 6,
        I_EXEC_SCRIPT_ERROR = 7,
    }
    
    /// <summary>
    /// The single command value is passed to the native side as is, so it must keep exactly this
    /// value.
    /// </summary>
    public enum I_INSTR_COMMANDS : int {
        INSTR_SHOW_PARMS_DLG = -268435455,
    }
    
    /// <summary>
    /// Sequential layout with Pack=8 places the two doubles in declaration order with no padding,
    /// giving 16 bytes. Reordering the fields changes the binary layout the native side reads.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack=8)]
    [System.Runtime.InteropServices.GuidAttribute("DE2F0127-2F4C-4E65-A95F-8446C0BB0983")]
    public struct I_LINE {
        
        public double a;
        
        public double d;
    }
    
    /// <summary>
    /// These modes are consecutive values, not bit flags, so they cannot be combined:
    /// I_EXE_MODE_CONT | I_EXE_MODE_CALIB is 1 | 2 = 3, which equals I_EXE_MODE_HALT.
    /// </summary>
    public enum I_MODE : int {
        I_EXE_MODE_ONCE = 0,
        I_EXE_MODE_CONT = 1,
        I_EXE_MODE_CALIB = 2,
        I_EXE_MODE_HALT = 3,
        I_EXE_MODE_HALT_AFTER_ITERATION = 4,
    }
    
    /// <summary>
    /// Same layout rule as I_LINE: two doubles in declaration order, 16 bytes, no padding.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack=8)]
    [System.Runtime.InteropServices.GuidAttribute("A33E5FAA-59D6-4A2C-A5EE-653D14A6AE79")]
    public struct I_POINT {
        
        public double x;
        
        public double y;
    }
    
    /// <summary>
    /// Each value is a distinct power of two, so several events can be OR-ed into one mask. For
    /// example, IPE_REM_EVENT_RUNCOMPLETED | IPE_REM_EVENT_RUNSTOP is 1 | 16 = 17. These values are
    /// a separate numbering from the DispIds: REPORTERCLEAR is 4 here but DispId 3 below.
    /// </summary>
    public enum I_REMOTE_EVENT : int {
        IPE_REM_EVENT_RUNCOMPLETED = 1,
        IPE_REM_EVENT_REPORTERDISPLAY = 2,
        IPE_REM_EVENT_REPORTERCLEAR = 4,
        IPE_REM_EVENT_ONRUNERROR = 8,
        IPE_REM_EVENT_RUNSTOP = 16,
        IPE_REM_EVENT_DISPLAYUPDATE = 32,
        IPE_REM_EVENT_USER_PROGRAM_EVENT = 64,
        IPE_REM_EVENT_BEFORE_LOAD = 128,
        IPE_REM_EVENT_AFTER_LOAD = 256,
    }
    
    /// <summary>
    /// The flags are distinct powers of two and combine by OR. For example, I_ROI_SHOW_ANNOT |
    /// I_ROI_SHOW_OUTLINE is 3, and testing a mask with &amp; isolates each flag.
    /// </summary>
    public enum I_ROI_FLAGS : int {
        I_ROI_SHOW_ANNOT = 1,
        I_ROI_SHOW_OUTLINE = 2,
        I_ROI_MODIFY_IMG = 4,
        I_ROI_INTERPOLATE = 8,
        I_ROI_SELECTED = 16,
    }
    
    /// <summary>
    /// Scalar types run from 256 to 263 and array types from 512 to 517. For bool through line, the
    /// array code is the scalar code plus 256: I_VAR_POINT is 260 and I_VAR_POINT_ARRAY is 516.
    /// Image and enum have no array counterpart.
    /// </summary>
    public enum I_VAR_TYPE : int {
        I_VAR_EMPTY = 0,
        I_VAR_BOOL = 256,
        I_VAR_INT = 257,
        I_VAR_DOUBLE = 258,
        I_VAR_STRING = 259,
        I_VAR_POINT = 260,
        I_VAR_LINE = 261,
        I_VAR_IMAGE = 262,
        I_VAR_ENUM = 263,
        I_VAR_BOOL_ARRAY = 512,
        I_VAR_INT_ARRAY = 513,
        I_VAR_DOUBLE_ARRAY = 514,
        I_VAR_STRING_ARRAY = 515,
        I_VAR_POINT_ARRAY = 516,
        I_VAR_LINE_ARRAY = 517,
    }
    
    /// <summary>
    /// InterfaceIsIDispatch means the engine invokes these methods through IDispatch by DispId, not
    /// by vtable slot. Each DispId must therefore match the type library, while the order of the
    /// methods does not matter.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("541F0E4C-A356-442F-8B9C-36A34A4B9F0F")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    public interface _IEngineEvents {
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        void RunCompleted();
        
        /// <summary>
        /// The message arrives as a BSTR and is marshaled to a managed string for the duration of
        /// the call.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        void ReporterDisplay([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrMsg);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        void ReporterClear();
        
        /// <summary>
        /// The error travels as its int value and arrives as the matching I_EXEC_ERROR member.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        void OnRunError(IpeEngCtrlLib.I_EXEC_ERROR nError);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(5)]
        void RunStop();
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(6)]
        void UserProgramEvent(int nEventId);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(7)]
        void BeforeLoad();
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(8)]
        void AfterLoad([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrMsg);
    }
    
    /// <summary>
    /// ComVisible(false) keeps these delegates out of COM. Each signature must match its
    /// _IEngineEvents method so that a callback can be forwarded to the handlers with the same
    /// arguments.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void _IEngineEvents_AfterLoadEventHandler([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrMsg);
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void _IEngineEvents_BeforeLoadEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void _IEngineEvents_OnRunErrorEventHandler(IpeEngCtrlLib.I_EXEC_ERROR nError);
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void _IEngineEvents_ReporterClearEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void _IEngineEvents_ReporterDisplayEventHandler([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrMsg);
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void _IEngineEvents_RunCompletedEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void _IEngineEvents_RunStopEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void _IEngineEvents_UserProgramEventEventHandler(int nEventId);
    
    /// <summary>
    /// The runtime uses the provider type named in this attribute to implement each event's add and
    /// remove. Subscribing hooks the handler to the COM connection point for _IEngineEvents, and
    /// each event name mirrors a method of that interface.
    /// </summary>
    [System.Runtime.InteropServices.ComEventInterfaceAttribute(typeof(IpeEngCtrlLib._IEngineEvents), typeof(IpeEngCtrlLib._IEngineEvents_EventProvider))]
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public interface _IEngineEvents_Event {
        
        event IpeEngCtrlLib._IEngineEvents_RunCompletedEventHandler RunCompleted;
        
        event IpeEngCtrlLib._IEngineEvents_ReporterDisplayEventHandler ReporterDisplay;
        
        event IpeEngCtrlLib._IEngineEvents_ReporterClearEventHandler ReporterClear;
        
        event IpeEngCtrlLib._IEngineEvents_OnRunErrorEventHandler OnRunError;
        
        event IpeEngCtrlLib._IEngineEvents_RunStopEventHandler RunStop;
        
        event IpeEngCtrlLib._IEngineEvents_UserProgramEventEventHandler UserProgramEvent;
        
        event IpeEngCtrlLib._IEngineEvents_BeforeLoadEventHandler BeforeLoad;
        
        event IpeEngCtrlLib._IEngineEvents_AfterLoadEventHandler AfterLoad;
    }
}
