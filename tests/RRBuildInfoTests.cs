/*
 * Tests the build-info record through its configuration, its binary and named round trips over the
 * shared stream singletons, loading of the stored asset, its native-bridge entry points and the
 * type factory. Configured builds one fixed record. Values lists its eleven properties in a single
 * order, so any two records compare as arrays. The binary and native tests go through the writer,
 * hand its bytes to the reader, then deserialize into a fresh record, the same order the example
 * program uses.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using RR_BuildInfo;
using UnityEngine.Internal;
using UnityEngine.Serialization;
using WinRTBridge;
using Xunit;

// The engine's streams are shared singletons, so the tests run one at a time.
public class RRBuildInfoTests
{
    /// <summary>
    /// The 26 seconds let the first test see that seconds are dropped.
    /// </summary>
    private static readonly DateTime Built = new DateTime(2026, 3, 14, 15, 9, 26);

    /// <summary>
    /// The arguments are the time, the version, six flags from debug to packages, the scenes, the
    /// content flag and revision 318.
    /// </summary>
    private static RRBuildInfo Configured(string[] scenes)
    {
        RRBuildInfo info = new RRBuildInfo();
        info.Configure(Built, "1.4.2", true, false, true, false, true, false, scenes, true, 318);
        return info;
    }

    /// <summary>
    /// The getters in the native test read the properties in this same order, so their results
    /// compare directly.
    /// </summary>
    private static object[] Values(RRBuildInfo info)
    {
        return new object[] { info.TimeOfBuild, info.GameVersion, info.Revision, info.DebugBuild, info.RunBuild, info.CheatBuild,
            info.AdTestBuild, info.SolutionBuild, info.BuildPackages, info.IsContentBuild, info.Scenes };
    }

    /// <summary>
    /// TakeBytes also empties the writer, so no bytes from one copy carry over into the next.
    /// </summary>
    private static RRBuildInfo BinaryCopy(RRBuildInfo source, int depth)
    {
        source.Unity_Serialize(depth);
        SerializedStateReader.Instance.SetBytes(SerializedStateWriter.Instance.TakeBytes());
        RRBuildInfo copy = new RRBuildInfo();
        copy.Unity_Deserialize(depth);
        return copy;
    }

    [Fact]
    public void ConfigureDropsSecondsAndDefaultsRevision()
    {
        RRBuildInfo info = new RRBuildInfo();
        // The call leaves out the revision, and the assertion below expects -1.
        info.Configure(Built, "1.0", false, false, false, false, false, false, null, false);

        // The time 15:09:26 is stored as 15:09:00.
        Assert.Equal(new DateTime(2026, 3, 14, 15, 9, 0), info.TimeOfBuild);
        Assert.Equal(-1, info.Revision);
    }

    [Fact]
    public void BinaryRoundTripRestoresEveryField()
    {
        RRBuildInfo source = Configured(new[] { "Boot", "Level1" });

        Assert.Equal(Values(source), Values(BinaryCopy(source, 7)));
    }

    [Fact]
    public void BinaryRoundTripSkipsScenesBeyondDepthSevenAndEmptiesNull()
    {
        // At depth 8 the scenes come back null. At depth 0 a null scene array comes back empty.
        Assert.Null(BinaryCopy(Configured(new[] { "Boot" }), 8).Scenes);
        Assert.Empty(BinaryCopy(Configured(null), 0).Scenes);
    }

    [Fact]
    public void NamedRoundTripWritesEachFieldUnderItsName()
    {
        Configured(new[] { "Boot", "Level1" }).Unity_NamedSerialize(0);
        string text = SerializedNamedStateWriter.Instance.TakeText();
        SerializedNamedStateReader.Instance.SetText(text);
        RRBuildInfo copy = new RRBuildInfo();
        copy.Unity_NamedDeserialize(0);

        // The time is written as five separate parts with no seconds. Fields appear in write
        // order, not in Values order. The scenes are a count line followed by one "- " line for
        // each scene.
        Assert.Equal("yearOfBuild: 2026\nmonthOfBuild: 3\ndayOfBuild: 14\nhourOfBuild: 15\nminuteOfBuild: 9\n" +
            "debugBuild: True\nrunBuild: False\ncheatBuild: True\nadTestBuild: False\nsolutionBuild: True\n" +
            "buildPackages: False\nrevision: 318\ngameVersion: 1.4.2\nisContentBuild: True\nscenes: 2\n- Boot\n- Level1\n", text);
        Assert.Equal(Values(Configured(new[] { "Boot", "Level1" })), Values(copy));
    }

    [Fact]
    public void GetInfoLoadsTheAssetOnceItExists()
    {
        // Resources.Load searches Assets/ under the current directory, so the test points that at
        // a temporary folder and restores it in finally.
        string previous = Directory.GetCurrentDirectory();
        string project = Directory.CreateTempSubdirectory().FullName;
        Directory.SetCurrentDirectory(project);
        try
        {
            // No asset exists yet. The Same check below passes only if this null result is not
            // kept.
            Assert.Null(RRBuildInfo.GetInfo());

            Configured(new[] { "Boot" }).Unity_NamedSerialize(0);
            Directory.CreateDirectory("Assets/" + RRBuildInfo.SAVE_PATH);
            File.WriteAllText("Assets/" + RRBuildInfo.SAVE_PATH + RRBuildInfo.SAVE_FILENAME + ".asset", SerializedNamedStateWriter.Instance.TakeText());

            RRBuildInfo info = RRBuildInfo.GetInfo();
            Assert.Equal(Values(Configured(new[] { "Boot" })), Values(info));
            // A second call gives the same instance.
            Assert.Same(info, RRBuildInfo.GetInfo());
        }
        finally
        {
            Directory.SetCurrentDirectory(previous);
            Directory.Delete(project, true);
        }
    }

    [Fact]
    public unsafe void NativeBridgeConfiguresReadsAndCopies()
    {
        string[] scenes = { "Boot", "Level1" };
        DateTime built = Built;
        // This is the same slot layout the example program fills.
        long* slots = stackalloc long[11];
        long record = GCHandledObjects.ObjectToGCHandle(new RRBuildInfo());
        fixed (char* gameVersion = "1.4.2")
        {
            slots[0] = (long)&built;
            slots[1] = (long)gameVersion;
            slots[2] = 1; slots[3] = 0; slots[4] = 1; slots[5] = 0; slots[6] = 1; slots[7] = 0;
            slots[8] = GCHandledObjects.ObjectToGCHandle(scenes);
            slots[9] = 1;
            slots[10] = 318;
            // ConfigureNative returns -1 when it succeeds here.
            Assert.Equal(-1, RRBuildInfo.ConfigureNative(record, slots));
        }

        object[] read = Array.ConvertAll(new NativeCall[] { RRBuildInfo.GetTimeOfBuildNative, RRBuildInfo.GetGameVersionNative,
            RRBuildInfo.GetRevisionNative, RRBuildInfo.GetDebugBuildNative, RRBuildInfo.GetRunBuildNative, RRBuildInfo.GetCheatBuildNative,
            RRBuildInfo.GetAdTestBuildNative, RRBuildInfo.GetSolutionBuildNative, RRBuildInfo.GetBuildPackagesNative,
            RRBuildInfo.GetIsContentBuildNative, RRBuildInfo.GetScenesNative }, get => GCHandledObjects.GCHandleToObject(get(record, null)));
        Assert.Equal(Values(Configured(scenes)), read);

        long copy = GCHandledObjects.ObjectToGCHandle(new RRBuildInfo());
        long depth = 0;
        RRBuildInfo.InvokeSerialize(record, &depth);
        SerializedStateReader.Instance.SetBytes(SerializedStateWriter.Instance.TakeBytes());
        RRBuildInfo.InvokeDeserialize(copy, &depth);
        Assert.Equal(read, Values((RRBuildInfo)GCHandledObjects.GCHandleToObject(copy)));

        // A handle to an object other than a record makes the getter throw on the cast.
        Assert.Throws<InvalidCastException>(() => RRBuildInfo.GetRevisionNative(GCHandledObjects.ObjectToGCHandle("other"), null));
    }

    [Fact]
    public unsafe void TypeFactoryCreatesRecordsForItsIdOnly()
    {
        __n0b3ddcca6940037450863792 factory = (__n0b3ddcca6940037450863792)GCHandle.FromIntPtr(UnityTypeResolver.GetUnityType(950)).Target;

        Assert.IsType<RRBuildInfo>(factory.CreateInstance(UIntPtr.Zero));
        Assert.IsType<RRBuildInfo>(factory.CreateInstanceAndInvokeDefaultConstructor(UIntPtr.Zero, null));
        // Any id other than 950 gives a zero pointer.
        Assert.Equal(IntPtr.Zero, UnityTypeResolver.GetUnityType(951));
    }

    private unsafe delegate long NativeCall(long instance, long* args);
}
