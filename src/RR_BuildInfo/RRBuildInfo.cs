/*
 * Holds the settings recorded for one build (time to the minute, version text, revision, a set of
 * flags and a scene list) as a Unity asset, and moves them between managed fields and native code.
 * Configure fills the fields, GetInfo loads and caches one asset from Resources, and read-only
 * properties expose the values. Four serialization methods write and read the fields in one fixed
 * order, with or without names taken from NamedStateBuffer, and past depth 7 they leave out the
 * scene list. Static bridge methods turn a GC handle into the object, call these members and hand
 * results back as handles.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Internal;
using UnityEngine.Serialization;
using WinRTBridge;

namespace RR_BuildInfo
{
    /// <summary>
    /// Any field added here has to be written and read at the same position in all four
    /// serialization methods, or every later field lands in the wrong slot.
    /// </summary>
    public class RRBuildInfo : ScriptableObject, IUnitySerializable
    {
        /// <summary>
        /// Ends in a folder named Resources, which Resources.Load searches, so an asset saved there
        /// is found by SAVE_FILENAME alone.
        /// </summary>
        public const string SAVE_PATH = "RR_Toolbox/Resources/";
        public const string SAVE_FILENAME = "BuildInfo";


        /// <summary>
        /// Build time is kept as separate integer parts with no seconds, and TimeOfBuild rebuilds
        /// it. Configure fills them from one DateTime, so they form a valid date unless they are
        /// still zero.
        /// </summary>
        [SerializeField] protected internal int yearOfBuild;
        [SerializeField] protected internal int monthOfBuild;
        [SerializeField] protected internal int dayOfBuild;
        [SerializeField] protected internal int hourOfBuild;
        [SerializeField] protected internal int minuteOfBuild;
        [SerializeField] protected internal bool debugBuild;
        [SerializeField] protected internal bool runBuild;
        [SerializeField] protected internal bool cheatBuild;
        [SerializeField] protected internal bool adTestBuild;
        [SerializeField] protected internal bool solutionBuild;
        [SerializeField] protected internal bool buildPackages;
        /// <summary>
        /// Set to -1 when Configure is called without a revision.
        /// </summary>
        [SerializeField] protected internal int revision;
        [SerializeField] protected internal string gameVersion;
        [SerializeField] protected internal bool isContentBuild;
        /// <summary>
        /// May be null after Configure. Unity_Deserialize turns a null list written by
        /// Unity_Serialize into an empty array.
        /// </summary>
        [SerializeField] protected internal string[] scenes;

        /// <summary>
        /// Seconds are always 0, so a build at 14:07:59 reads back as 14:07:00. While the parts are
        /// still zero, as on an unconfigured instance, year 0 makes the DateTime constructor throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public DateTime TimeOfBuild => new DateTime(yearOfBuild, monthOfBuild, dayOfBuild, hourOfBuild, minuteOfBuild, 0);
        public bool DebugBuild => debugBuild;
        public bool RunBuild => runBuild;
        public bool CheatBuild => cheatBuild;
        public bool AdTestBuild => adTestBuild;
        public bool SolutionBuild => solutionBuild;
        public bool BuildPackages => buildPackages;
        public int Revision => revision;
        public string GameVersion => gameVersion;
        public bool IsContentBuild => isContentBuild;
        public string[] Scenes => scenes;


        /// <summary>
        /// Cache filled by GetInfo and shared by every caller in the process.
        /// </summary>
        private static RRBuildInfo instance;


        public RRBuildInfo()
        {
        }

        /// <summary>
        /// Used by RRBuildInfoType to wrap an object that already exists on the native side, and
        /// the base class receives the pointer.
        /// </summary>
        protected internal RRBuildInfo(UIntPtr nativePointer) : base(nativePointer)
        {
        }


        #region Configuration


        /// <summary>
        /// Copies the time down to the minute. The scenes array is stored by reference, so later
        /// changes by the caller show through Scenes.
        /// </summary>
        public void Configure(DateTime aTimeOfBuild, string aGameVersion, bool aDebugBuild, bool aRunBuild, bool aCheatBuild, bool aAdTestBuild, bool aSolutionBuild, bool aBuildPackages, string[] aScenes, bool contentBuild, int aRevision = -1)
        {
            yearOfBuild = aTimeOfBuild.Year;
            monthOfBuild = aTimeOfBuild.Month;
            dayOfBuild = aTimeOfBuild.Day;
            hourOfBuild = aTimeOfBuild.Hour;
            minuteOfBuild = aTimeOfBuild.Minute;
            gameVersion = aGameVersion;

            debugBuild = aDebugBuild;
            runBuild = aRunBuild;
            cheatBuild = aCheatBuild;
            adTestBuild = aAdTestBuild;
            solutionBuild = aSolutionBuild;
            buildPackages = aBuildPackages;
            scenes = aScenes;
            isContentBuild = contentBuild;
            revision = aRevision;
        }


        #endregion


        #region Static Functions


        public static RRBuildInfo GetInfo()
        {
            // Unity's overloaded null check also treats a destroyed asset as null, so it is loaded
            // again. If no asset named BuildInfo exists, Resources.Load returns null, nothing is
            // cached and the next call tries again.
            if (instance == null)
            {
                instance = Resources.Load<RRBuildInfo>(SAVE_FILENAME);
            }
            return instance;
        }


        #endregion


        #region Serialization


        /// <summary>
        /// Writes every field in declaration order to the shared writer. Unity_Deserialize reads
        /// the same sequence, so the order and each Align must match there exactly.
        /// </summary>
        public override void Unity_Serialize(int depth)
        {
            SerializedStateWriter writer = SerializedStateWriter.Instance;

            writer.WriteInt32(yearOfBuild);
            writer.WriteInt32(monthOfBuild);
            writer.WriteInt32(dayOfBuild);
            writer.WriteInt32(hourOfBuild);
            writer.WriteInt32(minuteOfBuild);

            writer.WriteBoolean(debugBuild);
            // Pads after each one-byte boolean so the next value starts on the writer's alignment
            // boundary. The reader calls Align at the same points.
            writer.Align();
            writer.WriteBoolean(runBuild);
            writer.Align();
            writer.WriteBoolean(cheatBuild);
            writer.Align();
            writer.WriteBoolean(adTestBuild);
            writer.Align();
            writer.WriteBoolean(solutionBuild);
            writer.Align();
            writer.WriteBoolean(buildPackages);
            writer.Align();

            writer.WriteInt32(revision);
            writer.WriteString(gameVersion);
            writer.WriteBoolean(isContentBuild);
            writer.Align();

            // Past nesting depth 7 the scene list is left out entirely, count included. The reader
            // applies the same test, so both stay in step.
            if (depth > 7)
            {
                return;
            }

            // A null list is written as count 0, so it reads back as an empty array rather than
            // null.
            if (scenes == null)
            {
                writer.WriteInt32(0);
                return;
            }

            writer.WriteInt32(scenes.Length);
            foreach (string scene in scenes)
            {
                writer.WriteString(scene);
            }
        }

        /// <summary>
        /// Reads the fields in the exact order Unity_Serialize writes them.
        /// </summary>
        public override void Unity_Deserialize(int depth)
        {
            SerializedStateReader reader = SerializedStateReader.Instance;

            yearOfBuild = reader.ReadInt32();
            monthOfBuild = reader.ReadInt32();
            dayOfBuild = reader.ReadInt32();
            hourOfBuild = reader.ReadInt32();
            minuteOfBuild = reader.ReadInt32();

            debugBuild = reader.ReadBoolean();
            reader.Align();
            runBuild = reader.ReadBoolean();
            reader.Align();
            cheatBuild = reader.ReadBoolean();
            reader.Align();
            adTestBuild = reader.ReadBoolean();
            reader.Align();
            solutionBuild = reader.ReadBoolean();
            reader.Align();
            buildPackages = reader.ReadBoolean();
            reader.Align();

            revision = reader.ReadInt32();
            // The as cast gives null if the reader returns something that is not a string.
            gameVersion = reader.ReadString() as string;
            isContentBuild = reader.ReadBoolean();
            reader.Align();

            // When this branch returns, scenes keeps whatever it held before.
            if (depth > 7)
            {
                return;
            }

            int sceneCount = reader.ReadInt32();
            // A count of 0 gives an empty array, never null.
            scenes = new string[sceneCount];
            for (int index = 0; index < sceneCount; index++)
            {
                scenes[index] = reader.ReadString() as string;
            }
        }

        public override void Unity_RemapPPtrs(int depth)
        {
        }

        /// <summary>
        /// Same order as Unity_Serialize, but each value is tagged with a pointer to its
        /// zero-terminated name inside NamedStateBuffer.Bytes.
        /// </summary>
        public override unsafe void Unity_NamedSerialize(int depth)
        {
            SerializedNamedStateWriter writer = SerializedNamedStateWriter.Instance;

            // fixed pins the byte array so the name pointers stay valid while the writer uses
            // them. They are valid only inside this block.
            fixed (byte* names = &NamedStateBuffer.Bytes[0])
            {
                writer.WriteInt32(yearOfBuild, (IntPtr)names);
                // Each offset is where a name starts in the buffer. yearOfBuild is 11 characters
                // plus its terminator, so monthOfBuild starts at 12, and 12 + 13 puts dayOfBuild
                // at 25. Renaming or reordering a name in the buffer shifts every later offset.
                writer.WriteInt32(monthOfBuild, (IntPtr)(names + 12));
                writer.WriteInt32(dayOfBuild, (IntPtr)(names + 25));
                writer.WriteInt32(hourOfBuild, (IntPtr)(names + 36));
                writer.WriteInt32(minuteOfBuild, (IntPtr)(names + 48));

                writer.WriteBoolean(debugBuild, (IntPtr)(names + 62));
                writer.Align();
                writer.WriteBoolean(runBuild, (IntPtr)(names + 73));
                writer.Align();
                writer.WriteBoolean(cheatBuild, (IntPtr)(names + 82));
                writer.Align();
                writer.WriteBoolean(adTestBuild, (IntPtr)(names + 93));
                writer.Align();
                writer.WriteBoolean(solutionBuild, (IntPtr)(names + 105));
                writer.Align();
                writer.WriteBoolean(buildPackages, (IntPtr)(names + 119));
                writer.Align();

                writer.WriteInt32(revision, (IntPtr)(names + 133));
                writer.WriteString(gameVersion, (IntPtr)(names + 142));
                writer.WriteBoolean(isContentBuild, (IntPtr)(names + 154));
                writer.Align();

                if (depth <= 7)
                {
                    // Null scenes gives an empty sequence.
                    int sceneCount = scenes == null ? 0 : scenes.Length;
                    // The scene list becomes one sequence named scenes. Its elements carry no name
                    // of their own, hence IntPtr.Zero, and EndMetaGroup closes the sequence.
                    writer.BeginSequenceGroup((IntPtr)(names + 169), sceneCount);
                    for (int index = 0; index < sceneCount; index++)
                    {
                        writer.WriteString(scenes[index], IntPtr.Zero);
                    }
                    writer.EndMetaGroup();
                }
            }
        }

        /// <summary>
        /// Mirrors Unity_NamedSerialize, with the same name offsets and Align points.
        /// </summary>
        public override unsafe void Unity_NamedDeserialize(int depth)
        {
            SerializedNamedStateReader reader = SerializedNamedStateReader.Instance;

            fixed (byte* names = &NamedStateBuffer.Bytes[0])
            {
                yearOfBuild = reader.ReadInt32((IntPtr)names);
                monthOfBuild = reader.ReadInt32((IntPtr)(names + 12));
                dayOfBuild = reader.ReadInt32((IntPtr)(names + 25));
                hourOfBuild = reader.ReadInt32((IntPtr)(names + 36));
                minuteOfBuild = reader.ReadInt32((IntPtr)(names + 48));

                debugBuild = reader.ReadBoolean((IntPtr)(names + 62));
                reader.Align();
                runBuild = reader.ReadBoolean((IntPtr)(names + 73));
                reader.Align();
                cheatBuild = reader.ReadBoolean((IntPtr)(names + 82));
                reader.Align();
                adTestBuild = reader.ReadBoolean((IntPtr)(names + 93));
                reader.Align();
                solutionBuild = reader.ReadBoolean((IntPtr)(names + 105));
                reader.Align();
                buildPackages = reader.ReadBoolean((IntPtr)(names + 119));
                reader.Align();

                revision = reader.ReadInt32((IntPtr)(names + 133));
                gameVersion = reader.ReadString((IntPtr)(names + 142)) as string;
                isContentBuild = reader.ReadBoolean((IntPtr)(names + 154));
                reader.Align();

                if (depth <= 7)
                {
                    // The element count comes from the sequence header, not from a separate
                    // integer.
                    int sceneCount = reader.BeginSequenceGroup((IntPtr)(names + 169));
                    scenes = new string[sceneCount];
                    for (int index = 0; index < sceneCount; index++)
                    {
                        scenes[index] = reader.ReadString(IntPtr.Zero) as string;
                    }
                    reader.EndMetaGroup();
                }
            }
        }


        #endregion


        #region Native Bridge


        /// <summary>
        /// Casts the object behind a GC handle. The cast throws InvalidCastException if the handle
        /// holds another type.
        /// </summary>
        private static RRBuildInfo FromHandle(long handle)
        {
            return (RRBuildInfo)GCHandledObjects.GCHandleToObject(handle);
        }

        /// <summary>
        /// Unpacks one 64-bit slot per parameter of Configure. Slot 0 holds a pointer to a DateTime
        /// and slot 1 a pointer to a UTF-16 string. Slots 2 to 7 and slot 9 are read only through
        /// their first byte as booleans, where nonzero is true. Slot 8 is a handle to the scene
        /// array, and slot 10 is read as an int for the revision. Returns -1 because Configure has
        /// no result.
        /// </summary>
        public static unsafe long ConfigureNative(long instance, long* args)
        {
            FromHandle(instance).Configure(*(DateTime*)args[0],
                                Marshal.PtrToStringUni((IntPtr)args[1]),
                                *(sbyte*)(args + 2) != 0,
                                *(sbyte*)(args + 3) != 0,
                                *(sbyte*)(args + 4) != 0,
                                *(sbyte*)(args + 5) != 0,
                                *(sbyte*)(args + 6) != 0,
                                *(sbyte*)(args + 7) != 0,
                                (string[])GCHandledObjects.GCHandleToPinnedArrayObject(args[8]),
                                *(sbyte*)(args + 9) != 0,
                                *(int*)(args + 10));
            return -1;
        }

        /// <summary>
        /// Each getter reads one property and returns a new GC handle to the value, boxing bools,
        /// ints and the DateTime. args is not read.
        /// </summary>
        public static unsafe long GetAdTestBuildNative(long instance, long* args)
        {
            return GCHandledObjects.ObjectToGCHandle(FromHandle(instance).AdTestBuild);
        }

        public static unsafe long GetBuildPackagesNative(long instance, long* args)
        {
            return GCHandledObjects.ObjectToGCHandle(FromHandle(instance).BuildPackages);
        }

        public static unsafe long GetCheatBuildNative(long instance, long* args)
        {
            return GCHandledObjects.ObjectToGCHandle(FromHandle(instance).CheatBuild);
        }

        public static unsafe long GetDebugBuildNative(long instance, long* args)
        {
            return GCHandledObjects.ObjectToGCHandle(FromHandle(instance).DebugBuild);
        }

        public static unsafe long GetGameVersionNative(long instance, long* args)
        {
            return GCHandledObjects.ObjectToGCHandle(FromHandle(instance).GameVersion);
        }

        public static unsafe long GetIsContentBuildNative(long instance, long* args)
        {
            return GCHandledObjects.ObjectToGCHandle(FromHandle(instance).IsContentBuild);
        }

        public static unsafe long GetRevisionNative(long instance, long* args)
        {
            return GCHandledObjects.ObjectToGCHandle(FromHandle(instance).Revision);
        }

        public static unsafe long GetRunBuildNative(long instance, long* args)
        {
            return GCHandledObjects.ObjectToGCHandle(FromHandle(instance).RunBuild);
        }

        public static unsafe long GetScenesNative(long instance, long* args)
        {
            return GCHandledObjects.ObjectToGCHandle(FromHandle(instance).Scenes);
        }

        public static unsafe long GetSolutionBuildNative(long instance, long* args)
        {
            return GCHandledObjects.ObjectToGCHandle(FromHandle(instance).SolutionBuild);
        }

        public static unsafe long GetTimeOfBuildNative(long instance, long* args)
        {
            return GCHandledObjects.ObjectToGCHandle(FromHandle(instance).TimeOfBuild);
        }

        /// <summary>
        /// Ignores both arguments and returns a handle to whatever GetInfo gives.
        /// </summary>
        public static unsafe long GetBuildInfoHandle(long instance, long* args)
        {
            return GCHandledObjects.ObjectToGCHandle(GetInfo());
        }

        /// <summary>
        /// Each Invoke method reads the depth from the first 4 bytes of args, forwards it to the
        /// matching serialization method and returns -1 because there is no result.
        /// </summary>
        public static unsafe long InvokeDeserialize(long instance, long* args)
        {
            FromHandle(instance).Unity_Deserialize(*(int*)args);
            return -1;
        }

        public static unsafe long InvokeNamedDeserialize(long instance, long* args)
        {
            FromHandle(instance).Unity_NamedDeserialize(*(int*)args);
            return -1;
        }

        public static unsafe long InvokeNamedSerialize(long instance, long* args)
        {
            FromHandle(instance).Unity_NamedSerialize(*(int*)args);
            return -1;
        }

        public static unsafe long InvokeRemapPPtrs(long instance, long* args)
        {
            FromHandle(instance).Unity_RemapPPtrs(*(int*)args);
            return -1;
        }

        public static unsafe long InvokeSerialize(long instance, long* args)
        {
            FromHandle(instance).Unity_Serialize(*(int*)args);
            return -1;
        }


        #endregion

    }
}
