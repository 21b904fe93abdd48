// Loads an inspection file, runs it once and prints the engine's events and variables.
// Usage: dotnet run --project example -- <inspection file>
using System;
using IpeEngCtrlLib;
using IpeEngCtrlLib.StandIn;

// Exit code 2 means wrong usage, 1 means the load failed and 0 means success.
if (args.Length != 1)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- <inspection file>");
    return 2;
}

// On Windows with the engine installed this is: Engine engine = new Engine();
using StandInEngine standIn = new StandInEngine(1, 640, 480, 8);
Engine engine = standIn;

// Handlers are attached before InvLoad and InvModeSet so the load and run events raised by those
// calls get printed.
engine.RunCompleted += () => Console.WriteLine("RunCompleted");
engine.ReporterDisplay += text => Console.WriteLine($"ReporterDisplay: {text}");
engine.ReporterClear += () => Console.WriteLine("ReporterClear");
engine.OnRunError += error => Console.WriteLine($"OnRunError: {error}");
engine.RunStop += () => Console.WriteLine("RunStop");
engine.UserProgramEvent += id => Console.WriteLine($"UserProgramEvent: {id}");
engine.BeforeLoad += () => Console.WriteLine("BeforeLoad");
engine.AfterLoad += file => Console.WriteLine($"AfterLoad: {file}");

engine.EngInitialize();
I_ENG_ERROR result = engine.InvLoad(args[0]);
// Any result other than I_OK prints the error code and ends with exit code 1.
if (result != I_ENG_ERROR.I_OK)
{
    Console.WriteLine(result);
    return 1;
}
engine.InvModeSet(I_MODE.I_EXE_MODE_ONCE);

// Names and types come from separate calls and are paired by index, so both arrays must list the
// variables in the same order.
engine.VarGetNames(out string[] names);
engine.VarGetTypes(out I_VAR_TYPE[] types);
for (int i = 0; i < names.Length; i++)
{
    Console.WriteLine($"{names[i]} {types[i]} = {Value(engine, names[i], types[i])}");
}
engine.EngTerminate();
return 0;

// Only double, bool and string variables are read, each through its matching getter, and any other
// type gets placeholder text.
static string Value(Engine engine, string name, I_VAR_TYPE type)
{
    switch (type)
    {
        case I_VAR_TYPE.I_VAR_DOUBLE:
            engine.VarGetDouble(name, out double d);
            return d.ToString();
        case I_VAR_TYPE.I_VAR_BOOL:
            engine.VarGetBool(name, out bool b);
            return b.ToString();
        case I_VAR_TYPE.I_VAR_STRING:
            engine.VarGetString(name, out string s);
            return s;
        default:
            return "(not a type of inspection files)";
    }
}
