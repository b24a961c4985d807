// Plays the engine's part: creates the build-info record through the type factory, fills,
// stores and reads it through the record's native-bridge methods.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using RR_BuildInfo;
using UnityEngine.Internal;
using UnityEngine.Serialization;
using WinRTBridge;

// Acts as the engine for the build-info record. With "build" it creates a record through the type
// factory, fills it through ConfigureNative from the command line, and writes its named text to an
// asset file under Assets/. With "play" it gets the stored record and prints it. It then copies
// the record through the binary serialize and deserialize entry points and prints the copy. The
// record travels as a GC handle and never as an object reference.
unsafe
{
    // The resolver returns a GC handle for id 950, and the handle's target is the factory for the
    // record type.
    __n0b3ddcca6940037450863792 factory = (__n0b3ddcca6940037450863792)GCHandle.FromIntPtr(UnityTypeResolver.GetUnityType(950)).Target;
    // The serialize calls take this depth by pointer, so it has to be addressable on the stack.
    long depth = 0;

    if (args.Length >= 3 && args[0] == "build")
    {
        // The first six flags fill slots 2 to 7 in this order. "--content" fills slot 9. Every
        // flag is kept out of the scene list.
        string[] flags = { "--debug", "--run", "--cheat", "--adtest", "--solution", "--packages", "--content" };
        long record = GCHandledObjects.ObjectToGCHandle(factory.CreateInstance(UIntPtr.Zero));
        // A local, so that slot 0 can hold its address while ConfigureNative runs.
        DateTime now = DateTime.Now;
        // The slot layout: 0 is a pointer to the time, 1 is the version characters, 2 to 7 are the
        // flags as 0 or 1, 8 is a handle to the scene array, 9 is the content flag and 10 is the
        // revision.
        long* slots = stackalloc long[11];
        // Pinning keeps the character pointer in slot 1 valid, so ConfigureNative must run inside
        // this block.
        fixed (char* gameVersion = args[1])
        {
            slots[0] = (long)&now;
            slots[1] = (long)gameVersion;
            for (int index = 0; index < 6; index++)
            {
                slots[2 + index] = args.Contains(flags[index]) ? 1 : 0;
            }
            // "build 1.4.2 318 --debug Boot Level1" gives the scenes ["Boot", "Level1"], and an
            // empty array when no scenes are named.
            slots[8] = GCHandledObjects.ObjectToGCHandle(args.Skip(3).Where(arg => !flags.Contains(arg)).ToArray());
            slots[9] = args.Contains("--content") ? 1 : 0;
            slots[10] = int.Parse(args[2]);
            RRBuildInfo.ConfigureNative(record, slots);
        }

        // Fills the shared named writer, and TakeText then empties it.
        RRBuildInfo.InvokeNamedSerialize(record, &depth);
        string text = SerializedNamedStateWriter.Instance.TakeText();
        // "play" finds this file only when the path puts it in a folder named Resources.
        string path = "Assets/" + RRBuildInfo.SAVE_PATH + RRBuildInfo.SAVE_FILENAME + ".asset";
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
        Console.WriteLine("Wrote " + path);
        Console.Write(text);
    }
    else if (args.Length == 1 && args[0] == "play")
    {
        // Handle 0 stands for null, so no record was found.
        long record = RRBuildInfo.GetBuildInfoHandle(0, null);
        if (record == 0)
        {
            Console.WriteLine("No build info: no " + RRBuildInfo.SAVE_FILENAME + ".asset in a Resources folder under Assets/");
            return 1;
        }
        Print("Build info:", record);

        long copy = GCHandledObjects.ObjectToGCHandle(factory.CreateInstanceAndInvokeDefaultConstructor(UIntPtr.Zero, null));
        // The binary writer receives the record, its bytes move to the reader, and the copy reads
        // them at the same depth.
        RRBuildInfo.InvokeSerialize(record, &depth);
        SerializedStateReader.Instance.SetBytes(SerializedStateWriter.Instance.TakeBytes());
        RRBuildInfo.InvokeDeserialize(copy, &depth);
        Print("Copy:", copy);
    }
    else
    {
        Console.WriteLine("usage: build <gameVersion> <revision> [--debug] [--run] [--cheat] [--adtest] [--solution] [--packages] [--content] [scene ...]");
        Console.WriteLine("       play");
        return 2;
    }
    return 0;
}

// Calls each getter with no arguments and turns the returned handle back into an object, joining
// scene arrays with commas.
static unsafe void Print(string title, long record)
{
    Console.WriteLine(title);
    (string, NativeCall)[] getters =
    {
        ("TimeOfBuild", RRBuildInfo.GetTimeOfBuildNative),
        ("GameVersion", RRBuildInfo.GetGameVersionNative),
        ("Revision", RRBuildInfo.GetRevisionNative),
        ("DebugBuild", RRBuildInfo.GetDebugBuildNative),
        ("RunBuild", RRBuildInfo.GetRunBuildNative),
        ("CheatBuild", RRBuildInfo.GetCheatBuildNative),
        ("AdTestBuild", RRBuildInfo.GetAdTestBuildNative),
        ("SolutionBuild", RRBuildInfo.GetSolutionBuildNative),
        ("BuildPackages", RRBuildInfo.GetBuildPackagesNative),
        ("IsContentBuild", RRBuildInfo.GetIsContentBuildNative),
        ("Scenes", RRBuildInfo.GetScenesNative),
    };
    foreach ((string name, NativeCall getter) in getters)
    {
        object value = GCHandledObjects.GCHandleToObject(getter(record, null));
        Console.WriteLine("  " + name + ": " + (value is string[] scenes ? string.Join(", ", scenes) : value));
    }
}

/// <summary>
/// The signature that every native-bridge entry point shares: an instance handle and an argument
/// array.
/// </summary>
unsafe delegate long NativeCall(long instance, long* args);
