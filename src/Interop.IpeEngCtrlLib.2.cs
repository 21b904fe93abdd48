/*
 * Declares the managed side of a COM engine object in two parts: the Engine interface, which `new
 * Engine()` resolves through CoClass to EngineClass, and EngineClass itself. Every method and
 * event on EngineClass is extern, so the runtime carries each call over to the registered COM
 * object. On the way, strings become BSTRs, arrays become SAFEARRAYs and object parameters become
 * VARIANTs. All methods but GetEngineObj and SetRemoteLocality return an I_ENG_ERROR status and
 * hand results back through out or ref parameters. Events travel the other way: handlers attached
 * to the eight extern events are wired through the _IEngineEvents source interface named on the
 * class.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace IpeEngCtrlLib
{
    /// <summary>
    /// ComImport together with CoClass lets C# code write `new Engine()`, and the language maps
    /// that to creating EngineClass. The Guid is the interface identifier the runtime asks the COM
    /// object for, so it must stay equal to the type library's value. Because Engine inherits both
    /// IEngine and _IEngineEvents_Event, one reference exposes the methods and the events.
    /// </summary>
    [ComImport]
    [Guid("C63C2606-C18A-4B24-A7A6-05BB19E1AECD")]
    [CoClass(typeof(EngineClass))]
    public interface Engine : IEngine, _IEngineEvents_Event
    {
    }

    /// <summary>
    /// ClassInterfaceType.None adds no class interface of its own, so members are reached only
    /// through the interfaces listed. The Guid is the class identifier used when the runtime
    /// activates the COM object, and FCanCreate marks the class as creatable. The
    /// ComSourceInterfaces string is a null-separated list, ended by the double null, and it names
    /// _IEngineEvents as the only outgoing event interface.
    /// </summary>
    [ComImport]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("F8962A43-6147-4874-9C08-749462A5AC9B")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ComSourceInterfaces("IpeEngCtrlLib._IEngineEvents\0\0")]
    public class EngineClass : IEngine, Engine, _IEngineEvents_Event
    {
        /// <summary>
        /// InternalCall on an extern method means there is no managed body: the runtime forwards
        /// the call to the COM object. DispId 1 is the identifier late-bound callers use to reach
        /// this member. This method returns a raw long rather than an I_ENG_ERROR, so there is no
        /// status value to check.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        public virtual extern long GetEngineObj();

        /// <summary>
        /// The outcome is reported in the returned I_ENG_ERROR value, which the caller has to
        /// inspect after each call. The same holds for every later method except SetRemoteLocality.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        public virtual extern I_ENG_ERROR EngInitialize();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        public virtual extern I_ENG_ERROR EngTerminate();

        /// <summary>
        /// The file name is sent as a BSTR. The marshaler builds a length-prefixed UTF-16 copy for
        /// the call and frees it afterwards. For example, an 8-character name becomes a 4-byte
        /// length field holding 16, followed by 16 bytes of text.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(4)]
        public virtual extern I_ENG_ERROR InvSave([In, MarshalAs(UnmanagedType.BStr)] string bstrFile);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(5)]
        public virtual extern I_ENG_ERROR InvLoad([In, MarshalAs(UnmanagedType.BStr)] string bstrFile);

        /// <summary>
        /// I_MODE travels as its underlying integer, so a value outside the enum's named members
        /// still reaches the engine unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(6)]
        public virtual extern I_ENG_ERROR InvModeSet([In] I_MODE nMode);

        /// <summary>
        /// The mode arrives through the out parameter while the return value carries the status, so
        /// the two are read separately.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(7)]
        public virtual extern I_ENG_ERROR InvModeGet(out I_MODE pnMode);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(8)]
        public virtual extern I_ENG_ERROR CamCountGet(out int pnVal);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(9)]
        public virtual extern I_ENG_ERROR CamSizeGet(int nCam, out int pnWidth, out int pnHeight);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(10)]
        public virtual extern I_ENG_ERROR CamAcqAbort();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(11)]
        public virtual extern I_ENG_ERROR DigOutIOCountGet(out int pnVal);

        /// <summary>
        /// nChannel and nVal are plain ints with no managed body in between. Nothing here checks
        /// nChannel against DigOutIOCountGet, so any range checking is left to the engine.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(12)]
        public virtual extern I_ENG_ERROR DigOutIOSet(int nChannel, int nVal);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(13)]
        public virtual extern I_ENG_ERROR DigOutIOGet(int nChannel, out int pnVal);

        /// <summary>
        /// bHighPulse is an int used as a flag. It crosses as a 4-byte integer, without the
        /// VARIANT_BOOL conversion that the bool parameters further down receive.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(14)]
        public virtual extern I_ENG_ERROR DigOutIOPulse(int nChannel, int bHighPulse, int nPulseWidth);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(15)]
        public virtual extern I_ENG_ERROR DigOutIOAsyncPulse(int nChannel, int bHighPulse, int nPulseWidth);

        /// <summary>
        /// nDelay sits just before nPulseWidth and both are ints, so swapping the two arguments
        /// compiles without complaint.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(16)]
        public virtual extern I_ENG_ERROR DigOutIOScheduleAsyncPulse(int nChannel, int bHighPulse, int nDelay, int nPulseWidth);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(17)]
        public virtual extern I_ENG_ERROR DigInIOCountGet(out int pnVal);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(18)]
        public virtual extern I_ENG_ERROR DigInIOGet(int nChannel, out int pnVal);

        /// <summary>
        /// The result of the wait is split between the returned status and the bTimeoutDetected out
        /// flag, so callers read both.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(19)]
        public virtual extern I_ENG_ERROR DigInIOWaitForState(int nChannel, int bVal, int nTimeout, out int bTimeoutDetected);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(20)]
        public virtual extern I_ENG_ERROR DigInIOWaitForPulse(int nChannel, int bHighPulse, int nTimeout, out int bTimeoutDetected);

        /// <summary>
        /// The Var methods come in Set/Get pairs per value type, and each is keyed by the variable
        /// name passed as a BSTR.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(21)]
        public virtual extern I_ENG_ERROR VarSetDouble([In, MarshalAs(UnmanagedType.BStr)] string bstrName, [In] double val);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(22)]
        public virtual extern I_ENG_ERROR VarGetDouble([In, MarshalAs(UnmanagedType.BStr)] string bstrName, out double pval);

        /// <summary>
        /// A bool marshals by default as a 16-bit VARIANT_BOOL, where true is -1 (0xFFFF). The
        /// b-prefixed int flags elsewhere cross as 4-byte integers instead.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(23)]
        public virtual extern I_ENG_ERROR VarSetBool([In, MarshalAs(UnmanagedType.BStr)] string bstrName, [In] bool val);

        /// <summary>
        /// The VARIANT_BOOL the engine writes is turned back into a managed bool, with any nonzero
        /// 16-bit value read as true.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(24)]
        public virtual extern I_ENG_ERROR VarGetBool([In, MarshalAs(UnmanagedType.BStr)] string bstrName, out bool pval);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(25)]
        public virtual extern I_ENG_ERROR VarSetString([In, MarshalAs(UnmanagedType.BStr)] string bstrName, [In, MarshalAs(UnmanagedType.BStr)] string val);

        /// <summary>
        /// The returned BSTR is copied into a managed string and the marshaler releases the native
        /// copy, so nothing has to be freed by hand.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(26)]
        public virtual extern I_ENG_ERROR VarGetString([In, MarshalAs(UnmanagedType.BStr)] string bstrName, [MarshalAs(UnmanagedType.BStr)] out string pval);

        /// <summary>
        /// Even though this is a setter, [In, Out] ref means any change the engine makes to the
        /// struct is copied back into the caller's I_POINT after the call.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(27)]
        public virtual extern I_ENG_ERROR VarSetPoint([In, MarshalAs(UnmanagedType.BStr)] string bstrName, [In, Out] ref I_POINT pval);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(28)]
        public virtual extern I_ENG_ERROR VarGetPoint([In, MarshalAs(UnmanagedType.BStr)] string bstrName, out I_POINT pval);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(29)]
        public virtual extern I_ENG_ERROR VarSetLine([In, MarshalAs(UnmanagedType.BStr)] string bstrName, [In, Out] ref I_LINE pval);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(30)]
        public virtual extern I_ENG_ERROR VarGetLine([In, MarshalAs(UnmanagedType.BStr)] string bstrName, out I_LINE pval);

        /// <summary>
        /// Arrays here marshal as SAFEARRAYs by default. The ref array is marked only [In], which
        /// declares the direction as caller-to-engine alone.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(31)]
        public virtual extern I_ENG_ERROR VarSetDoubleArray([In, MarshalAs(UnmanagedType.BStr)] string bstrName, [In] ref double[] paval);

        /// <summary>
        /// The marshaler builds the managed array from the SAFEARRAY the engine returns, so the
        /// caller does not preallocate it and its length comes from the engine.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(32)]
        public virtual extern I_ENG_ERROR VarGetDoubleArray([In, MarshalAs(UnmanagedType.BStr)] string bstrName, out double[] paval);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(33)]
        public virtual extern I_ENG_ERROR VarSetBoolArray([In, MarshalAs(UnmanagedType.BStr)] string bstrName, [In] ref bool[] paval);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(34)]
        public virtual extern I_ENG_ERROR VarGetBoolArray([In, MarshalAs(UnmanagedType.BStr)] string bstrName, out bool[] paval);

        /// <summary>
        /// Inside the SAFEARRAY each string element crosses as its own BSTR.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(35)]
        public virtual extern I_ENG_ERROR VarSetStringArray([In, MarshalAs(UnmanagedType.BStr)] string bstrName, [In] ref string[] paval);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(36)]
        public virtual extern I_ENG_ERROR VarGetStringArray([In, MarshalAs(UnmanagedType.BStr)] string bstrName, out string[] paval);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(37)]
        public virtual extern I_ENG_ERROR VarSetPointArray([In, MarshalAs(UnmanagedType.BStr)] string bstrName, [In] ref I_POINT[] paval);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(38)]
        public virtual extern I_ENG_ERROR VarGetPointArray([In, MarshalAs(UnmanagedType.BStr)] string bstrName, out I_POINT[] paval);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(39)]
        public virtual extern I_ENG_ERROR VarSetLineArray([In, MarshalAs(UnmanagedType.BStr)] string bstrName, [In] ref I_LINE[] paval);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(40)]
        public virtual extern I_ENG_ERROR VarGetLineArray([In, MarshalAs(UnmanagedType.BStr)] string bstrName, out I_LINE[] paval);

        /// <summary>
        /// Every So method names its target by the string in bstrSo. There is no handle object in
        /// this API to keep between calls.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(41)]
        public virtual extern I_ENG_ERROR SoCamSnap([In, MarshalAs(UnmanagedType.BStr)] string bstrSo);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(42)]
        public virtual extern I_ENG_ERROR SoGetSize([In, MarshalAs(UnmanagedType.BStr)] string bstrSo, out int pnWidth, out int pnHeight);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(43)]
        public virtual extern I_ENG_ERROR SoLiveSet([In, MarshalAs(UnmanagedType.BStr)] string bstrSo, int bEnable);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(44)]
        public virtual extern I_ENG_ERROR SoCameraSet([In, MarshalAs(UnmanagedType.BStr)] string bstrSo, int nCam);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(45)]
        public virtual extern I_ENG_ERROR SoCameraGet([In, MarshalAs(UnmanagedType.BStr)] string bstrSo, out int pnCam);

        /// <summary>
        /// bstrFile has no explicit [In], but a by-value string marshals caller-to-engine by
        /// default, so it behaves like the marked parameters.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(46)]
        public virtual extern I_ENG_ERROR SoImageSave([In, MarshalAs(UnmanagedType.BStr)] string bstrSo, [MarshalAs(UnmanagedType.BStr)] string bstrFile);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(47)]
        public virtual extern I_ENG_ERROR SoImageLoad([In, MarshalAs(UnmanagedType.BStr)] string bstrSo, [MarshalAs(UnmanagedType.BStr)] string bstrFile);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(48)]
        public virtual extern I_ENG_ERROR SoSourceGet([In, MarshalAs(UnmanagedType.BStr)] string bstrSo, [MarshalAs(UnmanagedType.BStr)] out string pbstrSource);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(49)]
        public virtual extern I_ENG_ERROR SoTriggerSet([In, MarshalAs(UnmanagedType.BStr)] string bstrSo, int bExtTrig);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(50)]
        public virtual extern I_ENG_ERROR SoTriggerGet([In, MarshalAs(UnmanagedType.BStr)] string bstrSo, out int pbExtTrig);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(51)]
        public virtual extern I_ENG_ERROR SoTimeoutSet([In, MarshalAs(UnmanagedType.BStr)] string bstrSo, int nTimeoutMs);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(52)]
        public virtual extern I_ENG_ERROR SoTimeoutGet([MarshalAs(UnmanagedType.BStr)] string bstrSo, out int pnTimeoutMs);

        /// <summary>
        /// The Roi methods name their target by the bstrRoi string, in the same way the So methods
        /// use bstrSo.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(53)]
        public virtual extern I_ENG_ERROR RoiMove([In, MarshalAs(UnmanagedType.BStr)] string bstrRoi, int nDx, int nDy);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(54)]
        public virtual extern I_ENG_ERROR RoiCoordMove([In, MarshalAs(UnmanagedType.BStr)] string bstrRoi, int nCoordIndex, int nDx, int nDy);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(55)]
        public virtual extern I_ENG_ERROR RoiCoordGet([In, MarshalAs(UnmanagedType.BStr)] string bstrRoi, int nCoordIndex, out int pnCoord0, out int pnCoord1);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(56)]
        public virtual extern I_ENG_ERROR RoiCoordSet([In, MarshalAs(UnmanagedType.BStr)] string bstrRoi, int nCoordIndex, int nCoord0, int nCoord1);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(57)]
        public virtual extern I_ENG_ERROR RoiCoordArrayGet([In, MarshalAs(UnmanagedType.BStr)] string bstrRoi, out int[] psanCoordsX, out int[] psanCoordsY);

        /// <summary>
        /// Both arrays are [In, Out] ref, so whatever the engine passes back replaces the caller's
        /// references. Nothing on the managed side compares the lengths of the two arrays.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(58)]
        public virtual extern I_ENG_ERROR RoiCoordArraySet([In, MarshalAs(UnmanagedType.BStr)] string bstrRoi, [In, Out] ref int[] psanCoordsX, [In, Out] ref int[] psanCoordsY);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(59)]
        public virtual extern I_ENG_ERROR RoiShowAnnotGet([In, MarshalAs(UnmanagedType.BStr)] string bstrRoi, out int pbFlag);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(60)]
        public virtual extern I_ENG_ERROR RoiShowAnnotSet([In, MarshalAs(UnmanagedType.BStr)] string bstrRoi, int bFlag);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(61)]
        public virtual extern I_ENG_ERROR RoiShowOutlineGet([In, MarshalAs(UnmanagedType.BStr)] string bstrRoi, out int pbFlag);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(62)]
        public virtual extern I_ENG_ERROR RoiShowOutlineSet([In, MarshalAs(UnmanagedType.BStr)] string bstrRoi, int bFlag);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(63)]
        public virtual extern I_ENG_ERROR RoiSelectedGet([In, MarshalAs(UnmanagedType.BStr)] string bstrRoi, out int pbFlag);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(64)]
        public virtual extern I_ENG_ERROR RoiSelectedSet([In, MarshalAs(UnmanagedType.BStr)] string bstrRoi, int bFlag);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(65)]
        public virtual extern I_ENG_ERROR InvGetLastLoaded([MarshalAs(UnmanagedType.BStr)] out string pbstrName);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(66)]
        public virtual extern I_ENG_ERROR InvGetName([MarshalAs(UnmanagedType.BStr)] out string pbstrName);

        /// <summary>
        /// FHidden only hides the method from type browsers; it stays callable through this class
        /// like any other member.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(67)]
        [TypeLibFunc(TypeLibFuncFlags.FHidden)]
        public virtual extern I_ENG_ERROR SoEnableDisplayCallback([In, MarshalAs(UnmanagedType.BStr)] string bstrSo, int bEnable);

        /// <summary>
        /// nIpPort is a plain int with no check before the call, so a value outside 0–65535 reaches
        /// the engine as is.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(68)]
        public virtual extern I_ENG_ERROR Connect([In, MarshalAs(UnmanagedType.BStr)] string bstrSystemName, int nIpPort);

        /// <summary>
        /// This is the only method declared void, so its signature gives the caller no status to
        /// inspect. It is also hidden from type browsers.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(69)]
        [TypeLibFunc(TypeLibFuncFlags.FHidden)]
        public virtual extern void SetRemoteLocality();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(70)]
        public virtual extern I_ENG_ERROR SetRemDispCompression(int bEnable, int nCompLevel);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(71)]
        public virtual extern I_ENG_ERROR GetRemDispCompression(out int pbEnable, out int pnCompLevel);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(72)]
        public virtual extern I_ENG_ERROR SoSetRemDispGraphics([In, MarshalAs(UnmanagedType.BStr)] string bstrSo, [In] int bEnable);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(73)]
        public virtual extern I_ENG_ERROR InvModeWaitForHalt();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(74)]
        public virtual extern I_ENG_ERROR SoGetRemDispGraphics([In, MarshalAs(UnmanagedType.BStr)] string bstrSo, out int pbEnable);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(75)]
        public virtual extern I_ENG_ERROR EngExecuteSub([In, MarshalAs(UnmanagedType.BStr)] string bstrSub);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(76)]
        public virtual extern I_ENG_ERROR AlignResetHome([In, MarshalAs(UnmanagedType.BStr)] string bstrAlign);

        /// <summary>
        /// Names come back as a string array, while VarGetTypes returns I_VAR_TYPE values in a
        /// separate call. Nothing in these declarations ties the two arrays together by index.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(77)]
        public virtual extern I_ENG_ERROR VarGetNames(out string[] paval);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(78)]
        public virtual extern I_ENG_ERROR RoiGetNames([In, MarshalAs(UnmanagedType.BStr)] string bstrSoName, out string[] paval);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(79)]
        public virtual extern I_ENG_ERROR SoGetNames(out string[] paval);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(80)]
        public virtual extern I_ENG_ERROR VarGetTypes(out I_VAR_TYPE[] paval);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(81)]
        public virtual extern I_ENG_ERROR InvSaveComp([In, MarshalAs(UnmanagedType.BStr)] string bstrFile, [In, MarshalAs(UnmanagedType.BStr)] string bstrPwd);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(82)]
        public virtual extern I_ENG_ERROR InvLoadComp([In, MarshalAs(UnmanagedType.BStr)] string bstrFile, [In, MarshalAs(UnmanagedType.BStr)] string bstrPwd);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(83)]
        public virtual extern I_ENG_ERROR RoiGetProc([In, MarshalAs(UnmanagedType.BStr)] string bstrRoi, out string[] paval);

        /// <summary>
        /// UnmanagedType.Struct on an object means a VARIANT, and the engine picks its type. The
        /// returned object can therefore be any boxed value a VARIANT holds and has to be
        /// type-checked before use.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(84)]
        public virtual extern I_ENG_ERROR InstrGetParam([In, MarshalAs(UnmanagedType.BStr)] string bstrName, int paramId, [MarshalAs(UnmanagedType.Struct)] out object pval);

        /// <summary>
        /// val is packed into a VARIANT according to its runtime type; for example, a boxed int
        /// becomes VT_I4 and a boxed double becomes VT_R8. The caller's choice of C# type therefore
        /// decides what the engine receives.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(85)]
        public virtual extern I_ENG_ERROR InstrSetParam([In, MarshalAs(UnmanagedType.BStr)] string bstrName, int paramId, [In, MarshalAs(UnmanagedType.Struct)] object val);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(86)]
        public virtual extern I_ENG_ERROR InstrCommand([In, MarshalAs(UnmanagedType.BStr)] string bstrName, int cmd, [In, MarshalAs(UnmanagedType.Struct)] object val);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(87)]
        public virtual extern I_ENG_ERROR SoImageSaveWithGraphics([In, MarshalAs(UnmanagedType.BStr)] string bstrSo, [MarshalAs(UnmanagedType.BStr)] string bstrFile);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(88)]
        public virtual extern I_ENG_ERROR EngSetAcqIni([In, MarshalAs(UnmanagedType.BStr)] string bstrFile);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(89)]
        public virtual extern I_ENG_ERROR RoiFlagsGet([In, MarshalAs(UnmanagedType.BStr)] string bstrRoi, out int pnFlag);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(90)]
        public virtual extern I_ENG_ERROR RoiFlagsSet([In, MarshalAs(UnmanagedType.BStr)] string bstrRoi, int nFlag);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(91)]
        public virtual extern I_ENG_ERROR SoImageToClipboard([In, MarshalAs(UnmanagedType.BStr)] string bstrSo, int bGraphics);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(92)]
        public virtual extern I_ENG_ERROR EngEnableRemoteEvent(I_REMOTE_EVENT nEvent, int bEnable);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(93)]
        public virtual extern I_ENG_ERROR EngIsEnabledRemoteEvent(I_REMOTE_EVENT nEvent, out int pbEnable);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(94)]
        public virtual extern I_ENG_ERROR EngSetSoLiveModeSleep(int nFps);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(95)]
        public virtual extern I_ENG_ERROR RoiBoundingBoxGet([In, MarshalAs(UnmanagedType.BStr)] string bstrRoi, out int pnX, out int pnY,
                                                   out int pnWidth, out int pnHeight);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(96)]
        public virtual extern I_ENG_ERROR SoCameraTileSet([In, MarshalAs(UnmanagedType.BStr)] string bstrSo, int horizontal, int vertical);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(97)]
        public virtual extern I_ENG_ERROR SoImageUpdate([In, MarshalAs(UnmanagedType.BStr)] string bstrSo);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(98)]
        public virtual extern I_ENG_ERROR RoiRotationSet([In, MarshalAs(UnmanagedType.BStr)] string bstrRoi, [In] double dAngle);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(99)]
        public virtual extern I_ENG_ERROR RoiRotationGet([In, MarshalAs(UnmanagedType.BStr)] string bstrRoi, out double pdAngle);

        /// <summary>
        /// The pixel buffer is [In, Out] ref, so the caller's array reference goes in and is
        /// replaced on return by the array the engine sends back. Width, height and bytesPerPixel
        /// come back in the same call as that buffer.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(100)]
        public virtual extern I_ENG_ERROR SoGetImagePixels([In, MarshalAs(UnmanagedType.BStr)] string bstrSo, [In] int bWithGraphics, out int pnWidth, out int pnHeight,
                                              out int bytesPerPixel, [In, Out] ref byte[] psaPixels);

        /// <summary>
        /// Both the image coordinates going in and the world coordinates coming out are doubles, so
        /// fractional positions survive the conversion.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(101)]
        public virtual extern I_ENG_ERROR SoImageToWorld([In, MarshalAs(UnmanagedType.BStr)] string bstrSo, [In] double dImageX, [In] double dImageY,
                                            out double pdWorldX, out double pdWorldY);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(102)]
        public virtual extern I_ENG_ERROR RoiTypeGet([In, MarshalAs(UnmanagedType.BStr)] string bstrRoi, [MarshalAs(UnmanagedType.BStr)] out string pbstrRoiType);

        /// <summary>
        /// Unlike InstrCommand, which only sends val, this passes pval as an [In, Out] VARIANT, so
        /// whatever the engine writes into it is copied back to the caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(103)]
        public virtual extern I_ENG_ERROR InstrCmdExec([In, MarshalAs(UnmanagedType.BStr)] string bstrName, int cmd, [In, Out, MarshalAs(UnmanagedType.Struct)] ref object pval);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(104)]
        public virtual extern I_ENG_ERROR ScriptSetCode([In, MarshalAs(UnmanagedType.BStr)] string bstrName, [MarshalAs(UnmanagedType.BStr)] string bstrScript);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(105)]
        public virtual extern I_ENG_ERROR RoiEvaluate([In, MarshalAs(UnmanagedType.BStr)] string bstrRoi);

        /// <summary>
        /// Event accessors have no managed body. Adding or removing a handler is routed by the
        /// runtime through _IEngineEvents_Event and the source interface named in
        /// ComSourceInterfaces, and the handler runs when the COM object raises the matching event.
        /// </summary>
        public virtual extern event _IEngineEvents_RunCompletedEventHandler RunCompleted;

        public virtual extern event _IEngineEvents_ReporterDisplayEventHandler ReporterDisplay;

        public virtual extern event _IEngineEvents_ReporterClearEventHandler ReporterClear;

        public virtual extern event _IEngineEvents_OnRunErrorEventHandler OnRunError;

        public virtual extern event _IEngineEvents_RunStopEventHandler RunStop;

        public virtual extern event _IEngineEvents_UserProgramEventEventHandler UserProgramEvent;

        public virtual extern event _IEngineEvents_BeforeLoadEventHandler BeforeLoad;

        /// <summary>
        /// This is the last of the eight events, and it is wired the same way as RunCompleted
        /// above.
        /// </summary>
        public virtual extern event _IEngineEvents_AfterLoadEventHandler AfterLoad;
    }
}
