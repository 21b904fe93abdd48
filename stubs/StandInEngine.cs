// Stand-in for the engine's COM server, which runs only on Windows with the engine installed.
// It is not the engine: plain in-memory state, every answer computed from what the caller gave it,
// no cameras, I/O hardware, display or image processing. It also plays the runtime's part for the
// COM class's events: it builds the event provider named on _IEngineEvents_Event and serves as its
// connection point, so the library's provider and sink helper run as they do against the engine.
namespace IpeEngCtrlLib.StandIn;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

public sealed class StandInEngine : Engine, IConnectionPointContainer, IConnectionPoint, IDisposable
{
    private const int CONNECT_E_NOCONNECTION = unchecked((int)0x80040200);
    private const I_ENG_ERROR OK = I_ENG_ERROR.I_OK;
    private const I_ENG_ERROR NotFound = I_ENG_ERROR.I_DOES_NOT_EXISTS;
    private static readonly Dictionary<Type, I_VAR_TYPE> VarTypes = new Dictionary<Type, I_VAR_TYPE>
    {
        [typeof(double)] = I_VAR_TYPE.I_VAR_DOUBLE, [typeof(bool)] = I_VAR_TYPE.I_VAR_BOOL,
        [typeof(string)] = I_VAR_TYPE.I_VAR_STRING, [typeof(I_POINT)] = I_VAR_TYPE.I_VAR_POINT,
        [typeof(I_LINE)] = I_VAR_TYPE.I_VAR_LINE, [typeof(double[])] = I_VAR_TYPE.I_VAR_DOUBLE_ARRAY,
        [typeof(bool[])] = I_VAR_TYPE.I_VAR_BOOL_ARRAY, [typeof(string[])] = I_VAR_TYPE.I_VAR_STRING_ARRAY,
        [typeof(I_POINT[])] = I_VAR_TYPE.I_VAR_POINT_ARRAY, [typeof(I_LINE[])] = I_VAR_TYPE.I_VAR_LINE_ARRAY,
    };
    private static long lastEngineObj;

    private sealed class Screen
    {
        public int Cam, Live, Trigger, Timeout, TilesX = 1, TilesY = 1, DisplayCallback, RemoteGraphics, Width, Height;
        public byte[] Pixels = new byte[0];
        public string Source;
    }

    private sealed class Roi
    {
        public List<(int X, int Y)> Points = new List<(int X, int Y)>();
        public int Flags;
        public double Rotation;
    }

    private readonly long engineObj = Interlocked.Increment(ref lastEngineObj);
    private readonly int camCount, camWidth, camHeight;
    private readonly int[] outputs;
    private readonly SortedDictionary<int, _IEngineEvents> sinks = new SortedDictionary<int, _IEngineEvents>();
    private readonly Dictionary<string, object> vars = new Dictionary<string, object>();
    private readonly Dictionary<string, Screen> screens = new Dictionary<string, Screen>();
    private readonly Dictionary<string, Roi> rois = new Dictionary<string, Roi>();
    private readonly Dictionary<string, string> scripts = new Dictionary<string, string>();
    private readonly Dictionary<(string, int), object> instrParams = new Dictionary<(string, int), object>();
    private readonly Dictionary<(string, int), object> instrCommands = new Dictionary<(string, int), object>();
    private _IEngineEvents_Event provider;
    private int lastCookie, runs, liveModeFps, remDispEnable, remDispLevel, remoteEvents, port;
    private bool initialized, remote;
    private I_MODE mode = I_MODE.I_EXE_MODE_HALT;
    private string lastLoaded, inspectionName, acqIni, systemName;

    public StandInEngine(int cameraCount, int cameraWidth, int cameraHeight, int ioChannelCount)
    {
        camCount = cameraCount;
        camWidth = cameraWidth;
        camHeight = cameraHeight;
        outputs = new int[ioChannelCount];
    }

    // ---- events: what the runtime does for the COM class ----

    private _IEngineEvents_Event Events
    {
        get
        {
            if (provider == null)
            {
                Type providerType = typeof(_IEngineEvents_Event).GetCustomAttribute<ComEventInterfaceAttribute>().EventProvider;
                provider = (_IEngineEvents_Event)Activator.CreateInstance(providerType, this);
            }
            return provider;
        }
    }

    public event _IEngineEvents_RunCompletedEventHandler RunCompleted { add => Events.RunCompleted += value; remove => Events.RunCompleted -= value; }
    public event _IEngineEvents_ReporterDisplayEventHandler ReporterDisplay { add => Events.ReporterDisplay += value; remove => Events.ReporterDisplay -= value; }
    public event _IEngineEvents_ReporterClearEventHandler ReporterClear { add => Events.ReporterClear += value; remove => Events.ReporterClear -= value; }
    public event _IEngineEvents_OnRunErrorEventHandler OnRunError { add => Events.OnRunError += value; remove => Events.OnRunError -= value; }
    public event _IEngineEvents_RunStopEventHandler RunStop { add => Events.RunStop += value; remove => Events.RunStop -= value; }
    public event _IEngineEvents_UserProgramEventEventHandler UserProgramEvent { add => Events.UserProgramEvent += value; remove => Events.UserProgramEvent -= value; }
    public event _IEngineEvents_BeforeLoadEventHandler BeforeLoad { add => Events.BeforeLoad += value; remove => Events.BeforeLoad -= value; }
    public event _IEngineEvents_AfterLoadEventHandler AfterLoad { add => Events.AfterLoad += value; remove => Events.AfterLoad -= value; }

    public void Dispose() => (provider as IDisposable)?.Dispose();

    public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
    {
        if (riid != typeof(_IEngineEvents).GUID)
        {
            throw new COMException("No such connection point", CONNECT_E_NOCONNECTION);
        }
        ppCP = this;
    }

    public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum) => throw new NotSupportedException();
    public void EnumConnections(out IEnumConnections ppEnum) => throw new NotSupportedException();
    public void GetConnectionInterface(out Guid pIID) => pIID = typeof(_IEngineEvents).GUID;
    public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC) => ppCPC = this;

    public void Advise(object pUnkSink, out int pdwCookie)
    {
        pdwCookie = ++lastCookie;
        // A sink that does not implement _IEngineEvents makes this cast throw InvalidCastException
        // before the sink is stored or a cookie is used. A COM connection point reports that case
        // by returning CONNECT_E_CANNOTCONNECT.
        sinks.Add(pdwCookie, (_IEngineEvents)pUnkSink);
    }

    public void Unadvise(int dwCookie)
    {
        if (!sinks.Remove(dwCookie))
        {
            throw new COMException("Unknown cookie", CONNECT_E_NOCONNECTION);
        }
    }

    private void Raise(Action<_IEngineEvents> callback)
    {
        foreach (_IEngineEvents sink in sinks.Values.ToList())
        {
            callback(sink);
        }
    }

    // ---- start and stop ----

    public long GetEngineObj() => engineObj;

    public I_ENG_ERROR EngInitialize()
    {
        initialized = true;
        return OK;
    }

    public I_ENG_ERROR EngTerminate()
    {
        initialized = false;
        mode = I_MODE.I_EXE_MODE_HALT;
        return OK;
    }

    // ---- inspection files ----

    public I_ENG_ERROR InvSave(string bstrFile) => Save(bstrFile, null);
    public I_ENG_ERROR InvSaveComp(string bstrFile, string bstrPwd) => Save(bstrFile, bstrPwd);
    public I_ENG_ERROR InvLoad(string bstrFile) => Load(bstrFile, null);
    public I_ENG_ERROR InvLoadComp(string bstrFile, string bstrPwd) => Load(bstrFile, bstrPwd);

    private I_ENG_ERROR Save(string file, string password)
    {
        StringBuilder text = new StringBuilder();
        if (password != null)
        {
            text.Append(password).Append('\n');
        }
        foreach (KeyValuePair<string, object> v in vars.Where(v => v.Value is double || v.Value is bool || v.Value is string))
        {
            text.Append(v.Key).Append('=').Append(Convert.ToString(v.Value, CultureInfo.InvariantCulture)).Append('\n');
        }
        File.WriteAllText(file, text.ToString());
        return OK;
    }

    private I_ENG_ERROR Load(string file, string password)
    {
        Raise(sink => sink.BeforeLoad());
        if (!File.Exists(file))
        {
            return NotFound;
        }
        string[] lines = File.ReadAllLines(file);
        if (password != null && (lines.Length == 0 || lines[0] != password))
        {
            return I_ENG_ERROR.I_ERROR;
        }
        foreach (string line in lines.Skip(password == null ? 0 : 1))
        {
            int eq = line.IndexOf('=');
            if (eq < 0)
            {
                continue;
            }
            string value = line.Substring(eq + 1);
            vars[line.Substring(0, eq)] = double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d
                : bool.TryParse(value, out bool b) ? b : value;
        }
        lastLoaded = file;
        inspectionName = Path.GetFileNameWithoutExtension(file);
        runs = 0;
        Raise(sink => sink.AfterLoad(file));
        return OK;
    }

    public I_ENG_ERROR InvGetLastLoaded(out string pbstrName)
    {
        pbstrName = lastLoaded;
        return OK;
    }

    public I_ENG_ERROR InvGetName(out string pbstrName)
    {
        pbstrName = inspectionName;
        return OK;
    }

    public I_ENG_ERROR EngSetAcqIni(string bstrFile)
    {
        if (!File.Exists(bstrFile))
        {
            return NotFound;
        }
        acqIni = bstrFile;
        return OK;
    }

    // ---- run control ----

    public I_ENG_ERROR InvModeSet(I_MODE nMode)
    {
        if (nMode == I_MODE.I_EXE_MODE_ONCE || nMode == I_MODE.I_EXE_MODE_CONT)
        {
            if (lastLoaded == null)
            {
                return I_ENG_ERROR.I_BAD_COND;
            }
            runs++;
            Raise(sink => sink.ReporterClear());
            Raise(sink => sink.ReporterDisplay(inspectionName + ": run " + runs));
            Raise(sink => sink.RunCompleted());
            mode = nMode == I_MODE.I_EXE_MODE_CONT ? nMode : I_MODE.I_EXE_MODE_HALT;
        }
        else if (nMode == I_MODE.I_EXE_MODE_HALT || nMode == I_MODE.I_EXE_MODE_HALT_AFTER_ITERATION)
        {
            mode = I_MODE.I_EXE_MODE_HALT;
            Raise(sink => sink.RunStop());
        }
        else
        {
            mode = nMode;
        }
        return OK;
    }

    public I_ENG_ERROR InvModeGet(out I_MODE pnMode)
    {
        pnMode = mode;
        return OK;
    }

    public I_ENG_ERROR InvModeWaitForHalt() => mode == I_MODE.I_EXE_MODE_CONT ? I_ENG_ERROR.I_ENG_RUNNIG : OK;

    public I_ENG_ERROR CamAcqAbort()
    {
        mode = I_MODE.I_EXE_MODE_HALT;
        Raise(sink => sink.OnRunError(I_EXEC_ERROR.I_EXEC_ABORT));
        return OK;
    }

    public I_ENG_ERROR EngSetSoLiveModeSleep(int nFps)
    {
        liveModeFps = nFps;
        return OK;
    }

    // ---- cameras ----

    public I_ENG_ERROR CamCountGet(out int pnVal)
    {
        pnVal = camCount;
        return OK;
    }

    public I_ENG_ERROR CamSizeGet(int nCam, out int pnWidth, out int pnHeight)
    {
        bool found = nCam >= 0 && nCam < camCount;
        pnWidth = found ? camWidth : 0;
        pnHeight = found ? camHeight : 0;
        return found ? OK : NotFound;
    }

    // ---- digital I/O: each input reads the output of its channel ----

    private bool IsChannel(int nChannel) => nChannel >= 0 && nChannel < outputs.Length;

    private void Pulse(int nChannel, int bHighPulse, int nPulseWidth)
    {
        Volatile.Write(ref outputs[nChannel], bHighPulse != 0 ? 1 : 0);
        Thread.Sleep(nPulseWidth);
        Volatile.Write(ref outputs[nChannel], bHighPulse != 0 ? 0 : 1);
    }

    private bool WaitForLevel(int nChannel, int level, Stopwatch clock, int nTimeout)
    {
        while (Volatile.Read(ref outputs[nChannel]) != level)
        {
            if (clock.ElapsedMilliseconds >= nTimeout)
            {
                return false;
            }
            Thread.Sleep(1);
        }
        return true;
    }

    public I_ENG_ERROR DigOutIOCountGet(out int pnVal)
    {
        pnVal = outputs.Length;
        return OK;
    }

    public I_ENG_ERROR DigInIOCountGet(out int pnVal) => DigOutIOCountGet(out pnVal);

    public I_ENG_ERROR DigOutIOSet(int nChannel, int nVal)
    {
        if (!IsChannel(nChannel))
        {
            return NotFound;
        }
        Volatile.Write(ref outputs[nChannel], nVal != 0 ? 1 : 0);
        return OK;
    }

    public I_ENG_ERROR DigOutIOGet(int nChannel, out int pnVal)
    {
        pnVal = IsChannel(nChannel) ? Volatile.Read(ref outputs[nChannel]) : 0;
        return IsChannel(nChannel) ? OK : NotFound;
    }

    public I_ENG_ERROR DigInIOGet(int nChannel, out int pnVal) => DigOutIOGet(nChannel, out pnVal);

    public I_ENG_ERROR DigOutIOPulse(int nChannel, int bHighPulse, int nPulseWidth)
    {
        if (!IsChannel(nChannel))
        {
            return NotFound;
        }
        Pulse(nChannel, bHighPulse, nPulseWidth);
        return OK;
    }

    public I_ENG_ERROR DigOutIOAsyncPulse(int nChannel, int bHighPulse, int nPulseWidth) =>
        DigOutIOScheduleAsyncPulse(nChannel, bHighPulse, 0, nPulseWidth);

    public I_ENG_ERROR DigOutIOScheduleAsyncPulse(int nChannel, int bHighPulse, int nDelay, int nPulseWidth)
    {
        if (!IsChannel(nChannel))
        {
            return NotFound;
        }
        Task.Delay(nDelay).ContinueWith(_ => Pulse(nChannel, bHighPulse, nPulseWidth));
        return OK;
    }

    public I_ENG_ERROR DigInIOWaitForState(int nChannel, int bVal, int nTimeout, out int bTimeoutDetected)
    {
        bTimeoutDetected = 0;
        if (!IsChannel(nChannel))
        {
            return NotFound;
        }
        bTimeoutDetected = WaitForLevel(nChannel, bVal != 0 ? 1 : 0, Stopwatch.StartNew(), nTimeout) ? 0 : 1;
        return OK;
    }

    public I_ENG_ERROR DigInIOWaitForPulse(int nChannel, int bHighPulse, int nTimeout, out int bTimeoutDetected)
    {
        bTimeoutDetected = 0;
        if (!IsChannel(nChannel))
        {
            return NotFound;
        }
        int level = bHighPulse != 0 ? 1 : 0;
        Stopwatch clock = Stopwatch.StartNew();
        bTimeoutDetected = WaitForLevel(nChannel, level, clock, nTimeout) && WaitForLevel(nChannel, 1 - level, clock, nTimeout) ? 0 : 1;
        return OK;
    }

    // ---- variables: one map for all types, arrays copied in and out ----

    private I_ENG_ERROR VarSet(string name, object val)
    {
        vars[name] = val is Array array ? array.Clone() : val;
        return OK;
    }

    private I_ENG_ERROR VarGet<T>(string name, out T val)
    {
        val = default(T);
        if (!vars.TryGetValue(name, out object stored))
        {
            return NotFound;
        }
        if (!(stored is T))
        {
            return I_ENG_ERROR.I_BAD_TYPE;
        }
        val = (T)(stored is Array array ? array.Clone() : stored);
        return OK;
    }

    public I_ENG_ERROR VarSetDouble(string bstrName, double val) => VarSet(bstrName, val);
    public I_ENG_ERROR VarGetDouble(string bstrName, out double pval) => VarGet(bstrName, out pval);
    public I_ENG_ERROR VarSetBool(string bstrName, bool val) => VarSet(bstrName, val);
    public I_ENG_ERROR VarGetBool(string bstrName, out bool pval) => VarGet(bstrName, out pval);
    public I_ENG_ERROR VarSetString(string bstrName, string val) => VarSet(bstrName, val);
    public I_ENG_ERROR VarGetString(string bstrName, out string pval) => VarGet(bstrName, out pval);
    public I_ENG_ERROR VarSetPoint(string bstrName, ref I_POINT pval) => VarSet(bstrName, pval);
    public I_ENG_ERROR VarGetPoint(string bstrName, out I_POINT pval) => VarGet(bstrName, out pval);
    public I_ENG_ERROR VarSetLine(string bstrName, ref I_LINE pval) => VarSet(bstrName, pval);
    public I_ENG_ERROR VarGetLine(string bstrName, out I_LINE pval) => VarGet(bstrName, out pval);
    public I_ENG_ERROR VarSetDoubleArray(string bstrName, ref double[] paval) => VarSet(bstrName, paval);
    public I_ENG_ERROR VarGetDoubleArray(string bstrName, out double[] paval) => VarGet(bstrName, out paval);
    public I_ENG_ERROR VarSetBoolArray(string bstrName, ref bool[] paval) => VarSet(bstrName, paval);
    public I_ENG_ERROR VarGetBoolArray(string bstrName, out bool[] paval) => VarGet(bstrName, out paval);
    public I_ENG_ERROR VarSetStringArray(string bstrName, ref string[] paval) => VarSet(bstrName, paval);
    public I_ENG_ERROR VarGetStringArray(string bstrName, out string[] paval) => VarGet(bstrName, out paval);
    public I_ENG_ERROR VarSetPointArray(string bstrName, ref I_POINT[] paval) => VarSet(bstrName, paval);
    public I_ENG_ERROR VarGetPointArray(string bstrName, out I_POINT[] paval) => VarGet(bstrName, out paval);
    public I_ENG_ERROR VarSetLineArray(string bstrName, ref I_LINE[] paval) => VarSet(bstrName, paval);
    public I_ENG_ERROR VarGetLineArray(string bstrName, out I_LINE[] paval) => VarGet(bstrName, out paval);

    public I_ENG_ERROR VarGetNames(out string[] paval)
    {
        paval = vars.Keys.ToArray();
        return OK;
    }

    public I_ENG_ERROR VarGetTypes(out I_VAR_TYPE[] paval)
    {
        paval = vars.Values.Select(v => VarTypes[v.GetType()]).ToArray();
        return OK;
    }

    // ---- screen objects: 8-bit gray images ----

    private static I_ENG_ERROR Found(object item) => item == null ? NotFound : OK;

    private static I_ENG_ERROR Store<T>(T item, Action<T> store) where T : class
    {
        if (item != null)
        {
            store(item);
        }
        return Found(item);
    }

    private static I_ENG_ERROR Read<T, TValue>(T item, Func<T, TValue> read, out TValue value) where T : class
    {
        value = item == null ? default(TValue) : read(item);
        return Found(item);
    }

    private Screen So(string name) => screens.GetValueOrDefault(name);

    public I_ENG_ERROR SoCameraSet(string bstrSo, int nCam)
    {
        if (nCam < 0 || nCam >= camCount)
        {
            return NotFound;
        }
        Screen so = So(bstrSo) ?? (screens[bstrSo] = new Screen());
        so.Cam = nCam;
        so.Source = "camera " + nCam;
        return OK;
    }

    public I_ENG_ERROR SoCamSnap(string bstrSo)
    {
        if (So(bstrSo) == null && SoCameraSet(bstrSo, 0) != OK)
        {
            return NotFound;
        }
        Screen so = So(bstrSo);
        so.Width = camWidth;
        so.Height = camHeight;
        so.Pixels = new byte[camWidth * camHeight];
        so.Source = "camera " + so.Cam;
        return OK;
    }

    public I_ENG_ERROR SoImageSave(string bstrSo, string bstrFile)
    {
        Screen so = So(bstrSo);
        if (so == null)
        {
            return NotFound;
        }
        byte[] header = Encoding.ASCII.GetBytes("P5\n" + so.Width + " " + so.Height + "\n255\n");
        File.WriteAllBytes(bstrFile, header.Concat(so.Pixels).ToArray());
        return OK;
    }

    public I_ENG_ERROR SoImageSaveWithGraphics(string bstrSo, string bstrFile) => SoImageSave(bstrSo, bstrFile);

    public I_ENG_ERROR SoImageLoad(string bstrSo, string bstrFile)
    {
        if (!File.Exists(bstrFile))
        {
            return NotFound;
        }
        byte[] data = File.ReadAllBytes(bstrFile);
        int pos = 0;
        string[] fields = new string[4];
        for (int i = 0; i < 4; i++)
        {
            while (pos < data.Length && (char.IsWhiteSpace((char)data[pos]) || data[pos] == '#'))
            {
                if (data[pos] == '#')
                {
                    int newline = Array.IndexOf(data, (byte)'\n', pos);
                    pos = newline < 0 ? data.Length : newline;
                }
                else
                {
                    pos++;
                }
            }
            int start = pos;
            while (pos < data.Length && !char.IsWhiteSpace((char)data[pos]))
            {
                pos++;
            }
            fields[i] = Encoding.ASCII.GetString(data, start, pos - start);
        }
        pos++;
        if (fields[0] != "P5" || !int.TryParse(fields[1], out int width) || !int.TryParse(fields[2], out int height)
            || fields[3] != "255" || width < 0 || height < 0 || data.Length - pos < (long)width * height)
        {
            return I_ENG_ERROR.I_CANNOT_LOAD_IMAGE;
        }
        Screen so = So(bstrSo) ?? (screens[bstrSo] = new Screen());
        so.Width = width;
        so.Height = height;
        so.Pixels = data.Skip(pos).Take(width * height).ToArray();
        so.Source = bstrFile;
        return OK;
    }

    public I_ENG_ERROR SoGetSize(string bstrSo, out int pnWidth, out int pnHeight)
    {
        Screen so = So(bstrSo);
        pnWidth = so?.Width ?? 0;
        pnHeight = so?.Height ?? 0;
        return Found(so);
    }

    public I_ENG_ERROR SoGetImagePixels(string bstrSo, int bWithGraphics, out int pnWidth, out int pnHeight, out int bytesPerPixel, ref byte[] psaPixels)
    {
        Screen so = So(bstrSo);
        pnWidth = so?.Width ?? 0;
        pnHeight = so?.Height ?? 0;
        bytesPerPixel = 1;
        psaPixels = (byte[])so?.Pixels.Clone() ?? psaPixels;
        return Found(so);
    }

    public I_ENG_ERROR SoSourceGet(string bstrSo, out string pbstrSource) =>
        Read(So(bstrSo), so => so.Source, out pbstrSource);

    public I_ENG_ERROR SoCameraGet(string bstrSo, out int pnCam) =>
        Read(So(bstrSo), so => so.Cam, out pnCam);

    public I_ENG_ERROR SoLiveSet(string bstrSo, int bEnable) => Store(So(bstrSo), so => so.Live = bEnable);
    public I_ENG_ERROR SoTriggerSet(string bstrSo, int bExtTrig) => Store(So(bstrSo), so => so.Trigger = bExtTrig);
    public I_ENG_ERROR SoTimeoutSet(string bstrSo, int nTimeoutMs) => Store(So(bstrSo), so => so.Timeout = nTimeoutMs);
    public I_ENG_ERROR SoEnableDisplayCallback(string bstrSo, int bEnable) => Store(So(bstrSo), so => so.DisplayCallback = bEnable);
    public I_ENG_ERROR SoSetRemDispGraphics(string bstrSo, int bEnable) => Store(So(bstrSo), so => so.RemoteGraphics = bEnable);
    public I_ENG_ERROR SoCameraTileSet(string bstrSo, int horizontal, int vertical) => Store(So(bstrSo), so => (so.TilesX, so.TilesY) = (horizontal, vertical));
    public I_ENG_ERROR SoImageUpdate(string bstrSo) => Found(So(bstrSo));
    public I_ENG_ERROR SoImageToClipboard(string bstrSo, int bGraphics) => Found(So(bstrSo));

    public I_ENG_ERROR SoTriggerGet(string bstrSo, out int pbExtTrig) =>
        Read(So(bstrSo), so => so.Trigger, out pbExtTrig);

    public I_ENG_ERROR SoTimeoutGet(string bstrSo, out int pnTimeoutMs) =>
        Read(So(bstrSo), so => so.Timeout, out pnTimeoutMs);

    public I_ENG_ERROR SoGetRemDispGraphics(string bstrSo, out int pbEnable) =>
        Read(So(bstrSo), so => so.RemoteGraphics, out pbEnable);

    public I_ENG_ERROR SoImageToWorld(string bstrSo, double dImageX, double dImageY, out double pdWorldX, out double pdWorldY)
    {
        pdWorldX = dImageX;
        pdWorldY = dImageY;
        return Found(So(bstrSo));
    }

    public I_ENG_ERROR SoGetNames(out string[] paval)
    {
        paval = screens.Keys.ToArray();
        return OK;
    }

    // ---- regions of interest ----

    private Roi R(string name) => rois.GetValueOrDefault(name);

    public I_ENG_ERROR RoiCoordArraySet(string bstrRoi, ref int[] psanCoordsX, ref int[] psanCoordsY)
    {
        Roi roi = R(bstrRoi) ?? (rois[bstrRoi] = new Roi());
        roi.Points = psanCoordsX.Zip(psanCoordsY).ToList();
        return OK;
    }

    public I_ENG_ERROR RoiCoordArrayGet(string bstrRoi, out int[] psanCoordsX, out int[] psanCoordsY)
    {
        Roi roi = R(bstrRoi);
        psanCoordsX = roi?.Points.Select(p => p.X).ToArray();
        psanCoordsY = roi?.Points.Select(p => p.Y).ToArray();
        return Found(roi);
    }

    public I_ENG_ERROR RoiCoordSet(string bstrRoi, int nCoordIndex, int nCoord0, int nCoord1)
    {
        Roi roi = R(bstrRoi) ?? (nCoordIndex == 0 ? rois[bstrRoi] = new Roi() : null);
        if (roi == null || nCoordIndex < 0 || nCoordIndex > roi.Points.Count)
        {
            return NotFound;
        }
        if (nCoordIndex == roi.Points.Count)
        {
            roi.Points.Add((nCoord0, nCoord1));
        }
        else
        {
            roi.Points[nCoordIndex] = (nCoord0, nCoord1);
        }
        return OK;
    }

    public I_ENG_ERROR RoiCoordGet(string bstrRoi, int nCoordIndex, out int pnCoord0, out int pnCoord1)
    {
        Roi roi = R(bstrRoi);
        bool found = roi != null && nCoordIndex >= 0 && nCoordIndex < roi.Points.Count;
        (pnCoord0, pnCoord1) = found ? roi.Points[nCoordIndex] : (0, 0);
        return found ? OK : NotFound;
    }

    public I_ENG_ERROR RoiCoordMove(string bstrRoi, int nCoordIndex, int nDx, int nDy)
    {
        I_ENG_ERROR result = RoiCoordGet(bstrRoi, nCoordIndex, out int x, out int y);
        return result == OK ? RoiCoordSet(bstrRoi, nCoordIndex, x + nDx, y + nDy) : result;
    }

    public I_ENG_ERROR RoiMove(string bstrRoi, int nDx, int nDy) =>
        Store(R(bstrRoi), roi => roi.Points = roi.Points.Select(p => (p.X + nDx, p.Y + nDy)).ToList());

    public I_ENG_ERROR RoiFlagsSet(string bstrRoi, int nFlag) =>
        Store(R(bstrRoi), roi => roi.Flags = nFlag);

    public I_ENG_ERROR RoiFlagsGet(string bstrRoi, out int pnFlag) =>
        Read(R(bstrRoi), roi => roi.Flags, out pnFlag);

    private I_ENG_ERROR RoiFlagGet(string bstrRoi, I_ROI_FLAGS flag, out int pbFlag)
    {
        I_ENG_ERROR result = RoiFlagsGet(bstrRoi, out int flags);
        pbFlag = (flags & (int)flag) != 0 ? 1 : 0;
        return result;
    }

    private I_ENG_ERROR RoiFlagSet(string bstrRoi, I_ROI_FLAGS flag, int bFlag)
    {
        I_ENG_ERROR result = RoiFlagsGet(bstrRoi, out int flags);
        return result == OK ? RoiFlagsSet(bstrRoi, bFlag != 0 ? flags | (int)flag : flags & ~(int)flag) : result;
    }

    public I_ENG_ERROR RoiShowAnnotGet(string bstrRoi, out int pbFlag) => RoiFlagGet(bstrRoi, I_ROI_FLAGS.I_ROI_SHOW_ANNOT, out pbFlag);
    public I_ENG_ERROR RoiShowAnnotSet(string bstrRoi, int bFlag) => RoiFlagSet(bstrRoi, I_ROI_FLAGS.I_ROI_SHOW_ANNOT, bFlag);
    public I_ENG_ERROR RoiShowOutlineGet(string bstrRoi, out int pbFlag) => RoiFlagGet(bstrRoi, I_ROI_FLAGS.I_ROI_SHOW_OUTLINE, out pbFlag);
    public I_ENG_ERROR RoiShowOutlineSet(string bstrRoi, int bFlag) => RoiFlagSet(bstrRoi, I_ROI_FLAGS.I_ROI_SHOW_OUTLINE, bFlag);
    public I_ENG_ERROR RoiSelectedGet(string bstrRoi, out int pbFlag) => RoiFlagGet(bstrRoi, I_ROI_FLAGS.I_ROI_SELECTED, out pbFlag);
    public I_ENG_ERROR RoiSelectedSet(string bstrRoi, int bFlag) => RoiFlagSet(bstrRoi, I_ROI_FLAGS.I_ROI_SELECTED, bFlag);

    public I_ENG_ERROR RoiBoundingBoxGet(string bstrRoi, out int pnX, out int pnY, out int pnWidth, out int pnHeight)
    {
        Roi roi = R(bstrRoi);
        bool found = roi != null && roi.Points.Count > 0;
        pnX = found ? roi.Points.Min(p => p.X) : 0;
        pnY = found ? roi.Points.Min(p => p.Y) : 0;
        pnWidth = found ? roi.Points.Max(p => p.X) - pnX : 0;
        pnHeight = found ? roi.Points.Max(p => p.Y) - pnY : 0;
        return Found(roi);
    }

    public I_ENG_ERROR RoiRotationSet(string bstrRoi, double dAngle) =>
        Store(R(bstrRoi), roi => roi.Rotation = dAngle);

    public I_ENG_ERROR RoiRotationGet(string bstrRoi, out double pdAngle) =>
        Read(R(bstrRoi), roi => roi.Rotation, out pdAngle);

    public I_ENG_ERROR RoiTypeGet(string bstrRoi, out string pbstrRoiType) =>
        Read(R(bstrRoi), roi => roi.Points.Count == 1 ? "Point" : roi.Points.Count == 2 ? "Line" : "Polygon", out pbstrRoiType);

    public I_ENG_ERROR RoiGetNames(string bstrSoName, out string[] paval)
    {
        paval = rois.Keys.Where(name => name.Split('.')[0] == bstrSoName).ToArray();
        return Found(So(bstrSoName));
    }

    public I_ENG_ERROR RoiGetProc(string bstrRoi, out string[] paval)
    {
        paval = new string[0];
        return Found(R(bstrRoi));
    }

    public I_ENG_ERROR RoiEvaluate(string bstrRoi) => Found(R(bstrRoi));

    // ---- scripts, instruments, alignment ----

    public I_ENG_ERROR ScriptSetCode(string bstrName, string bstrScript)
    {
        scripts[bstrName] = bstrScript;
        return OK;
    }

    public I_ENG_ERROR EngExecuteSub(string bstrSub)
    {
        if (!scripts.TryGetValue(bstrSub, out string code))
        {
            Raise(sink => sink.OnRunError(I_EXEC_ERROR.I_EXEC_SCRIPT_ERROR));
            return NotFound;
        }
        foreach (string line in code.Split('\n'))
        {
            if (int.TryParse(line.Trim(), out int eventId))
            {
                Raise(sink => sink.UserProgramEvent(eventId));
            }
        }
        return OK;
    }

    public I_ENG_ERROR InstrSetParam(string bstrName, int paramId, object val)
    {
        instrParams[(bstrName, paramId)] = val;
        return OK;
    }

    public I_ENG_ERROR InstrGetParam(string bstrName, int paramId, out object pval) =>
        instrParams.TryGetValue((bstrName, paramId), out pval) ? OK : NotFound;

    public I_ENG_ERROR InstrCommand(string bstrName, int cmd, object val)
    {
        instrCommands[(bstrName, cmd)] = val;
        return OK;
    }

    public I_ENG_ERROR InstrCmdExec(string bstrName, int cmd, ref object pval) =>
        instrCommands.TryGetValue((bstrName, cmd), out pval) ? OK : NotFound;

    public I_ENG_ERROR AlignResetHome(string bstrAlign) => OK;

    // ---- remote engine: settings are stored, nothing is opened ----

    public I_ENG_ERROR Connect(string bstrSystemName, int nIpPort)
    {
        if (string.IsNullOrEmpty(bstrSystemName) || nIpPort <= 0)
        {
            return I_ENG_ERROR.I_COMMUNICATION_ERROR;
        }
        systemName = bstrSystemName;
        port = nIpPort;
        return OK;
    }

    public void SetRemoteLocality() => remote = true;

    public I_ENG_ERROR SetRemDispCompression(int bEnable, int nCompLevel)
    {
        remDispEnable = bEnable;
        remDispLevel = nCompLevel;
        return OK;
    }

    public I_ENG_ERROR GetRemDispCompression(out int pbEnable, out int pnCompLevel)
    {
        pbEnable = remDispEnable;
        pnCompLevel = remDispLevel;
        return OK;
    }

    public I_ENG_ERROR EngEnableRemoteEvent(I_REMOTE_EVENT nEvent, int bEnable)
    {
        remoteEvents = bEnable != 0 ? remoteEvents | (int)nEvent : remoteEvents & ~(int)nEvent;
        return OK;
    }

    public I_ENG_ERROR EngIsEnabledRemoteEvent(I_REMOTE_EVENT nEvent, out int pbEnable)
    {
        pbEnable = (remoteEvents & (int)nEvent) == (int)nEvent ? 1 : 0;
        return OK;
    }
}
