namespace IpeEngCtrlLib.Tests;

using System;
using System.Collections.Generic;
using System.IO;
using IpeEngCtrlLib.StandIn;
using Xunit;
using static IpeEngCtrlLib.I_ENG_ERROR;

// One test for each use of the library, through Engine as a caller uses it, on the stand-in engine.
public class EngineTests : IDisposable
{
    /// <summary>
    /// The arguments agree with what Cameras and DigitalIO assert: a camera count of 2, a frame
    /// size of 640 by 480, and 8 digital outputs and 8 digital inputs.
    /// </summary>
    private readonly StandInEngine standIn = new StandInEngine(2, 640, 480, 8);
    /// <summary>
    /// Tests call through the Engine type, as a caller would; standIn is kept so that Dispose can
    /// reach the concrete object.
    /// </summary>
    private readonly Engine engine;
    /// <summary>
    /// Created per test instance, so files written by one test never reach another; Dispose deletes
    /// it together with its contents.
    /// </summary>
    private readonly string dir = Directory.CreateTempSubdirectory().FullName;

    public EngineTests()
    {
        // The same object as standIn, seen through Engine.
        engine = standIn;
    }

    public void Dispose()
    {
        standIn.Dispose();
        Directory.Delete(dir, true);
    }

    /// <summary>
    /// Writes the text to a named file in the test directory and returns its full path, for use as
    /// an inspection file or as a file that is deliberately not an image.
    /// </summary>
    private string Inspection(string name, string text)
    {
        string file = Path.Combine(dir, name);
        File.WriteAllText(file, text);
        return file;
    }

    [Fact]
    public void StartAndStop()
    {
        Assert.Equal(I_OK, engine.EngInitialize());
        Engine other = new StandInEngine(1, 1, 1, 1);
        Assert.NotEqual(engine.GetEngineObj(), other.GetEngineObj());
        Assert.Equal(I_OK, engine.EngTerminate());
    }

    [Fact]
    public void InspectionFilesKeepTheVariables()
    {
        engine.VarSetDouble("gain", 2.5);
        engine.VarSetString("label", "top");
        string plain = Path.Combine(dir, "part.txt"), comp = Path.Combine(dir, "part.cmp");
        Assert.Equal(I_OK, engine.InvSave(plain));
        // The compressed save takes a password, and InvLoadComp has to be given the same one
        // later.
        Assert.Equal(I_OK, engine.InvSaveComp(comp, "secret"));

        Engine loaded = new StandInEngine(1, 1, 1, 1);
        // A missing file yields I_DOES_NOT_EXISTS rather than the general I_ERROR.
        Assert.Equal(I_DOES_NOT_EXISTS, loaded.InvLoad(Path.Combine(dir, "missing.txt")));
        Assert.Equal(I_OK, loaded.InvLoad(plain));
        loaded.VarGetDouble("gain", out double gain);
        loaded.VarGetString("label", out string label);
        Assert.Equal((2.5, "top"), (gain, label));
        loaded.InvGetLastLoaded(out string last);
        loaded.InvGetName(out string name);
        // The inspection name is the file name without its directory or extension, so part.txt
        // gives part.
        Assert.Equal((plain, "part"), (last, name));

        // A wrong password yields I_ERROR, and the right one then loads the file.
        Assert.Equal(I_ERROR, loaded.InvLoadComp(comp, "guess"));
        Assert.Equal(I_OK, loaded.InvLoadComp(comp, "secret"));
        // An inspection file is also accepted as the acquisition settings file.
        Assert.Equal(I_OK, loaded.EngSetAcqIni(plain));
    }

    [Fact]
    public void RunControl()
    {
        // Changing the mode before any inspection is loaded yields I_BAD_COND.
        Assert.Equal(I_BAD_COND, engine.InvModeSet(I_MODE.I_EXE_MODE_ONCE));
        engine.InvLoad(Inspection("run.txt", "gain=1"));
        Assert.Equal(I_OK, engine.InvModeSet(I_MODE.I_EXE_MODE_CONT));
        engine.InvModeGet(out I_MODE mode);
        Assert.Equal(I_MODE.I_EXE_MODE_CONT, mode);
        // While the engine is in continuous mode, waiting for halt yields I_ENG_RUNNIG instead of
        // I_OK.
        Assert.Equal(I_ENG_RUNNIG, engine.InvModeWaitForHalt());

        // Aborting acquisition puts the engine back into halt mode, and after that the wait for
        // halt yields I_OK.
        Assert.Equal(I_OK, engine.CamAcqAbort());
        engine.InvModeGet(out mode);
        Assert.Equal(I_MODE.I_EXE_MODE_HALT, mode);
        Assert.Equal(I_OK, engine.InvModeWaitForHalt());
        Assert.Equal(I_OK, engine.EngSetSoLiveModeSleep(10));
    }

    [Fact]
    public void Cameras()
    {
        engine.CamCountGet(out int count);
        // With two cameras, index 1 is valid and index 2 yields I_DOES_NOT_EXISTS.
        engine.CamSizeGet(1, out int width, out int height);
        Assert.Equal((2, 640, 480), (count, width, height));
        Assert.Equal(I_DOES_NOT_EXISTS, engine.CamSizeGet(2, out _, out _));
    }

    [Fact]
    public void DigitalIO()
    {
        engine.DigOutIOCountGet(out int outputs);
        engine.DigInIOCountGet(out int inputs);
        Assert.Equal((8, 8), (outputs, inputs));

        engine.DigOutIOSet(0, 1);
        engine.DigOutIOSet(1, 0);
        engine.DigOutIOGet(0, out int out0);
        engine.DigInIOGet(0, out int in0);
        engine.DigInIOGet(1, out int in1);
        Assert.Equal((1, 1, 0), (out0, in0, in1));

        // Once DigOutIOPulse(0, 0, 5) returns, input 0 reads 1 again, which is the level output 0
        // had before, so the pulse is expected to have finished within the call.
        Assert.Equal(I_OK, engine.DigOutIOPulse(0, 0, 5));
        engine.DigInIOGet(0, out in0);
        Assert.Equal(1, in0);

        // Each timed-out flag is 0 when the awaited pulse or state arrives within 5000 ms. Input 1
        // stays at 0, so waiting 20 ms for state 1 on it sets its flag to 1.
        engine.DigOutIOAsyncPulse(2, 1, 200);
        engine.DigInIOWaitForPulse(2, 1, 5000, out int pulseTimedOut);
        engine.DigOutIOScheduleAsyncPulse(3, 1, 50, 200);
        engine.DigInIOWaitForState(3, 1, 5000, out int stateTimedOut);
        engine.DigInIOWaitForState(1, 1, 20, out int neverTimedOut);
        Assert.Equal((0, 0, 1), (pulseTimedOut, stateTimedOut, neverTimedOut));
        // Eight lines means indexes 0 to 7, so index 8 yields I_DOES_NOT_EXISTS.
        Assert.Equal(I_DOES_NOT_EXISTS, engine.DigOutIOSet(8, 1));
    }

    [Fact]
    public void Variables()
    {
        I_POINT point = new I_POINT { x = 1, y = 2 };
        I_LINE line = new I_LINE { a = 0.5, d = 3 };
        double[] doubles = { 1, 2 };
        bool[] bools = { true, false };
        string[] strings = { "a", "b" };
        I_POINT[] points = { point, point };
        I_LINE[] lines = { line };
        engine.VarSetDouble("d", 2.5);
        engine.VarSetBool("b", true);
        engine.VarSetString("s", "top");
        // Structs and arrays are passed by ref, while plain values are passed by value.
        engine.VarSetPoint("p", ref point);
        engine.VarSetLine("l", ref line);
        engine.VarSetDoubleArray("da", ref doubles);
        engine.VarSetBoolArray("ba", ref bools);
        engine.VarSetStringArray("sa", ref strings);
        engine.VarSetPointArray("pa", ref points);
        engine.VarSetLineArray("la", ref lines);

        engine.VarGetDouble("d", out double d);
        engine.VarGetBool("b", out bool b);
        engine.VarGetString("s", out string s);
        engine.VarGetPoint("p", out I_POINT p);
        engine.VarGetLine("l", out I_LINE l);
        // Structs compare field by field, so p and l must equal point and line in every field.
        Assert.Equal((2.5, true, "top", point, line), (d, b, s, p, l));
        engine.VarGetDoubleArray("da", out double[] da);
        engine.VarGetBoolArray("ba", out bool[] ba);
        engine.VarGetStringArray("sa", out string[] sa);
        engine.VarGetPointArray("pa", out I_POINT[] pa);
        engine.VarGetLineArray("la", out I_LINE[] la);
        Assert.Equal(doubles, da);
        Assert.Equal(bools, ba);
        Assert.Equal(strings, sa);
        Assert.Equal(points, pa);
        Assert.Equal(lines, la);

        // Names and types come back in the order the variables were first set, and each type
        // matches the setter that was used.
        engine.VarGetNames(out string[] names);
        engine.VarGetTypes(out I_VAR_TYPE[] types);
        Assert.Equal(new[] { "d", "b", "s", "p", "l", "da", "ba", "sa", "pa", "la" }, names);
        Assert.Equal(new[] { I_VAR_TYPE.I_VAR_DOUBLE, I_VAR_TYPE.I_VAR_BOOL, I_VAR_TYPE.I_VAR_STRING, I_VAR_TYPE.I_VAR_POINT,
            I_VAR_TYPE.I_VAR_LINE, I_VAR_TYPE.I_VAR_DOUBLE_ARRAY, I_VAR_TYPE.I_VAR_BOOL_ARRAY, I_VAR_TYPE.I_VAR_STRING_ARRAY,
            I_VAR_TYPE.I_VAR_POINT_ARRAY, I_VAR_TYPE.I_VAR_LINE_ARRAY }, types);
        // Reading a string variable as a double yields I_BAD_TYPE, and an unknown name yields
        // I_DOES_NOT_EXISTS.
        Assert.Equal(I_BAD_TYPE, engine.VarGetDouble("s", out _));
        Assert.Equal(I_DOES_NOT_EXISTS, engine.VarGetDouble("none", out _));
    }

    [Fact]
    public void ScreenObjectsAndImages()
    {
        // After the camera is set and a snap is taken, main reports camera 1 and that camera's
        // size of 640 by 480.
        Assert.Equal(I_OK, engine.SoCameraSet("main", 1));
        Assert.Equal(I_OK, engine.SoCamSnap("main"));
        engine.SoCameraGet("main", out int cam);
        engine.SoGetSize("main", out int width, out int height);
        Assert.Equal((1, 640, 480), (cam, width, height));

        string image = Path.Combine(dir, "main.pgm");
        Assert.Equal(I_OK, engine.SoImageSave("main", image));
        Assert.Equal(I_OK, engine.SoImageSaveWithGraphics("main", Path.Combine(dir, "graphics.pgm")));
        // Loading the saved image under a new name creates copy. Its pixels come back with
        // bytesPerPixel 1, so the buffer that replaces the null array holds 640 * 480 = 307200
        // bytes.
        Assert.Equal(I_OK, engine.SoImageLoad("copy", image));
        byte[] pixels = null;
        engine.SoGetImagePixels("copy", 0, out width, out height, out int bytesPerPixel, ref pixels);
        Assert.Equal((640, 480, 1, 640 * 480), (width, height, bytesPerPixel, pixels.Length));
        engine.SoSourceGet("main", out string mainSource);
        engine.SoSourceGet("copy", out string copySource);
        // An object fed by a camera reports "camera" plus the camera number as its source, while a
        // loaded object reports the file path.
        Assert.Equal(("camera 1", image), (mainSource, copySource));
        Assert.Equal(I_DOES_NOT_EXISTS, engine.SoImageLoad("bad", Path.Combine(dir, "none.pgm")));
        // A file that exists but is not an image yields I_CANNOT_LOAD_IMAGE, which is distinct
        // from the I_DOES_NOT_EXISTS returned for a missing file.
        Assert.Equal(I_CANNOT_LOAD_IMAGE, engine.SoImageLoad("bad", Inspection("text.pgm", "gain=1")));

        engine.SoTriggerSet("main", 1);
        engine.SoTimeoutSet("main", 250);
        engine.SoTriggerGet("main", out int trigger);
        engine.SoTimeoutGet("main", out int timeout);
        engine.SoImageToWorld("main", 3, 4, out double x, out double y);
        Assert.Equal((1, 250, 3.0, 4.0), (trigger, timeout, x, y));
        Assert.Equal(I_OK, engine.SoLiveSet("main", 1));
        Assert.Equal(I_OK, engine.SoCameraTileSet("main", 2, 1));
        Assert.Equal(I_OK, engine.SoEnableDisplayCallback("main", 1));
        Assert.Equal(I_OK, engine.SoImageUpdate("main"));
        Assert.Equal(I_OK, engine.SoImageToClipboard("main", 0));
        engine.SoGetNames(out string[] names);
        // Only main and copy are listed, because neither failed load under the name bad created a
        // screen object.
        Assert.Equal(new[] { "main", "copy" }, names);
        Assert.Equal(I_DOES_NOT_EXISTS, engine.SoTimeoutGet("none", out _));
    }

    [Fact]
    public void RegionsOfInterest()
    {
        // ROI names carry the screen object as a prefix before a dot, and RoiGetNames("main")
        // later lists both ROIs.
        engine.SoCameraSet("main", 0);
        engine.RoiCoordSet("main.edge", 0, 10, 20);
        engine.RoiCoordSet("main.edge", 1, 30, 60);
        // The line ROI has points 0 and 1, and index 3 yields I_DOES_NOT_EXISTS.
        Assert.Equal(I_DOES_NOT_EXISTS, engine.RoiCoordSet("main.edge", 3, 0, 0));
        // RoiMove shifts every point by 1, 2, taking (10, 20) to (11, 22) and (30, 60) to (31,
        // 62). RoiCoordMove then shifts only point 1 by 5, 0, giving (36, 62).
        engine.RoiMove("main.edge", 1, 2);
        engine.RoiCoordMove("main.edge", 1, 5, 0);
        engine.RoiCoordGet("main.edge", 1, out int x1, out int y1);
        engine.RoiCoordArrayGet("main.edge", out int[] xs, out int[] ys);
        // The box spans x from 11 to 36 and y from 22 to 62, so the width is 36 - 11 = 25 and the
        // height is 62 - 22 = 40.
        engine.RoiBoundingBoxGet("main.edge", out int bx, out int by, out int bw, out int bh);
        engine.RoiTypeGet("main.edge", out string type);
        Assert.Equal((36, 62), (x1, y1));
        Assert.Equal(new[] { 11, 36 }, xs);
        Assert.Equal(new[] { 22, 62 }, ys);
        Assert.Equal((11, 22, 25, 40, "Line"), (bx, by, bw, bh, type));

        int[] px = { 0, 10, 5 }, py = { 0, 0, 8 };
        // Setting three points under a new name creates a Polygon ROI.
        engine.RoiCoordArraySet("main.area", ref px, ref py);
        engine.RoiTypeGet("main.area", out type);
        engine.RoiGetNames("main", out string[] names);
        Assert.Equal("Polygon", type);
        Assert.Equal(new[] { "main.edge", "main.area" }, names);

        // Flags combine as bits, and RoiFlagsSet replaces the whole set, so after only
        // I_ROI_SHOW_OUTLINE is set the annotation and selection flags read 0.
        engine.RoiShowAnnotSet("main.area", 1);
        engine.RoiSelectedSet("main.area", 1);
        engine.RoiFlagsGet("main.area", out int flags);
        Assert.Equal((int)(I_ROI_FLAGS.I_ROI_SHOW_ANNOT | I_ROI_FLAGS.I_ROI_SELECTED), flags);
        engine.RoiFlagsSet("main.area", (int)I_ROI_FLAGS.I_ROI_SHOW_OUTLINE);
        engine.RoiShowOutlineGet("main.area", out int outline);
        engine.RoiShowAnnotGet("main.area", out int annot);
        engine.RoiSelectedGet("main.area", out int selected);
        engine.RoiRotationSet("main.area", 45);
        engine.RoiRotationGet("main.area", out double angle);
        Assert.Equal((1, 0, 0, 45.0), (outline, annot, selected, angle));
        // A new ROI has no tools, yet evaluating it still yields I_OK.
        engine.RoiGetProc("main.area", out string[] tools);
        Assert.Empty(tools);
        Assert.Equal(I_OK, engine.RoiEvaluate("main.area"));
        Assert.Equal(I_DOES_NOT_EXISTS, engine.RoiEvaluate("main.none"));
    }

    [Fact]
    public void ScriptsInstrumentsAndAlignment()
    {
        List<int> userEvents = new List<int>();
        List<I_EXEC_ERROR> errors = new List<I_EXEC_ERROR>();
        engine.UserProgramEvent += userEvents.Add;
        engine.OnRunError += errors.Add;
        // Running this script is expected to raise user program events 3 and 7 in that order, plus
        // exactly one I_EXEC_SCRIPT_ERROR. The missing sub only returns I_DOES_NOT_EXISTS and
        // raises no run error.
        engine.ScriptSetCode("inspect", "3\ncount = 1\n7");
        Assert.Equal(I_OK, engine.EngExecuteSub("inspect"));
        Assert.Equal(I_DOES_NOT_EXISTS, engine.EngExecuteSub("missing"));
        Assert.Equal(new[] { 3, 7 }, userEvents);
        Assert.Equal(new[] { I_EXEC_ERROR.I_EXEC_SCRIPT_ERROR }, errors);

        // Parameters are keyed by instrument name and parameter number and hold any object, so a
        // double under 2 and a string under 3 come back unchanged.
        engine.InstrSetParam("blob", 2, 0.5);
        engine.InstrSetParam("blob", 3, "dark");
        engine.InstrGetParam("blob", 2, out object threshold);
        engine.InstrGetParam("blob", 3, out object polarity);
        Assert.Equal((0.5, "dark"), (threshold, polarity));
        // The command stored under number 9 comes back as the result when InstrCmdExec runs that
        // number.
        engine.InstrCommand("blob", 9, "teach");
        object result = null;
        Assert.Equal(I_OK, engine.InstrCmdExec("blob", 9, ref result));
        Assert.Equal("teach", result);
        Assert.Equal(I_OK, engine.AlignResetHome("align"));
    }

    [Fact]
    public void RemoteEngine()
    {
        // An empty host yields I_COMMUNICATION_ERROR, while a named host succeeds.
        Assert.Equal(I_COMMUNICATION_ERROR, engine.Connect("", 5000));
        Assert.Equal(I_OK, engine.Connect("localhost", 5000));
        engine.SetRemoteLocality();
        engine.SetRemDispCompression(1, 6);
        engine.GetRemDispCompression(out int enabled, out int level);
        engine.SoCameraSet("main", 0);
        engine.SoSetRemDispGraphics("main", 1);
        engine.SoGetRemDispGraphics("main", out int graphics);
        Assert.Equal((1, 6, 1), (enabled, level, graphics));

        // Each remote event is enabled on its own, so disabling AFTER_LOAD leaves RUNCOMPLETED
        // enabled.
        engine.EngEnableRemoteEvent(I_REMOTE_EVENT.IPE_REM_EVENT_RUNCOMPLETED, 1);
        engine.EngEnableRemoteEvent(I_REMOTE_EVENT.IPE_REM_EVENT_AFTER_LOAD, 1);
        engine.EngEnableRemoteEvent(I_REMOTE_EVENT.IPE_REM_EVENT_AFTER_LOAD, 0);
        engine.EngIsEnabledRemoteEvent(I_REMOTE_EVENT.IPE_REM_EVENT_RUNCOMPLETED, out int runCompleted);
        engine.EngIsEnabledRemoteEvent(I_REMOTE_EVENT.IPE_REM_EVENT_AFTER_LOAD, out int afterLoad);
        Assert.Equal((1, 0), (runCompleted, afterLoad));
    }

    [Fact]
    public void EachEventReachesItsOwnHandler()
    {
        List<string> calls = new List<string>();
        // Held in a variable so that the same delegate can be removed later.
        _IEngineEvents_AfterLoadEventHandler afterLoad = file => calls.Add("AfterLoad " + file);
        engine.RunCompleted += () => calls.Add("RunCompleted");
        engine.ReporterDisplay += text => calls.Add("ReporterDisplay " + text);
        engine.ReporterClear += () => calls.Add("ReporterClear");
        engine.OnRunError += error => calls.Add("OnRunError " + error);
        engine.RunStop += () => calls.Add("RunStop");
        engine.UserProgramEvent += id => calls.Add("UserProgramEvent " + id);
        engine.BeforeLoad += () => calls.Add("BeforeLoad");
        engine.AfterLoad += afterLoad;

        string file = Inspection("part.txt", "gain=1");
        // The expected order is as follows. The load raises BeforeLoad and then AfterLoad with the
        // path. The single run raises ReporterClear, a ReporterDisplay with the inspection name
        // and run count, and then RunCompleted. The switch to halt raises nothing. The abort
        // raises RunStop and then OnRunError with I_EXEC_ABORT. The sub raises UserProgramEvent 5.
        engine.InvLoad(file);
        engine.InvModeSet(I_MODE.I_EXE_MODE_ONCE);
        engine.InvModeSet(I_MODE.I_EXE_MODE_HALT);
        engine.CamAcqAbort();
        engine.ScriptSetCode("sub", "5");
        engine.EngExecuteSub("sub");
        Assert.Equal(new[] { "BeforeLoad", "AfterLoad " + file, "ReporterClear", "ReporterDisplay part: run 1", "RunCompleted",
            "RunStop", "OnRunError I_EXEC_ABORT", "UserProgramEvent 5" }, calls);

        calls.Clear();
        // Once its handler is removed, the next load raises only BeforeLoad.
        engine.AfterLoad -= afterLoad;
        engine.InvLoad(file);
        Assert.Equal(new[] { "BeforeLoad" }, calls);
    }

    [Fact]
    public void DisposeDetachesEveryHandler()
    {
        int calls = 0;
        engine.RunCompleted += () => calls++;
        engine.ReporterClear += () => calls++;
        engine.BeforeLoad += () => calls++;
        standIn.Dispose();
        engine.InvLoad(Inspection("part.txt", "gain=1"));
        engine.InvModeSet(I_MODE.I_EXE_MODE_ONCE);
        Assert.Equal(0, calls);
    }
}
