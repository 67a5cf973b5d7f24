/*
 * Keeps the waveform form's UI settings between runs as a JSON file in the user's local
 * application data folder. WaveFormUiState is the serialized shape. WaveFormUiPersistence reads
 * and writes it with DataContractJsonSerializer, and both of its methods catch every exception: a
 * missing or corrupt file yields no state, and a failed save is silent.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace Bravevia.IMotion.CAN.Wave
{
    [DataContract]
    internal sealed class WaveFormUiState
    {
        /// <summary>
        /// The initializers here only apply to instances created in code.
        /// DataContractJsonSerializer does not run them when reading, so a member missing from the
        /// file loads as 0, false or null.
        /// </summary>
        [DataMember]
        public int SchemaVersion { get; set; } = 5;

        [DataMember]
        public int DriveIndex { get; set; }

        [DataMember]
        public int SamplePeriod { get; set; } = 20;

        [DataMember]
        public int LimitAcquirePoints { get; set; } = 500000;

        [DataMember]
        public bool EnableTrigger { get; set; }

        /// <summary>
        /// This can load as null from a file that lacks it.
        /// </summary>
        [DataMember]
        public bool[] CapEnabled { get; set; }

        [DataMember]
        public string[] CapAddress { get; set; }

        [DataMember]
        public int[] CapFormatIndex { get; set; }

        [DataMember]
        public string Trig1Object { get; set; }

        [DataMember]
        public int Trig1WidthIndex { get; set; }

        [DataMember]
        public int Trig1Level { get; set; }

        [DataMember]
        public int TrigCommonPosition { get; set; }

        [DataMember]
        public int TrigCommonSingleIndex { get; set; }

        [DataMember]
        public int TrigCommonModeIndex { get; set; }

        [DataMember]
        public int Trig1Pos { get; set; }

        [DataMember]
        public bool Trig1Single { get; set; }

        [DataMember]
        public int Trig2Pos { get; set; }

        [DataMember]
        public bool Trig2Single { get; set; }

        [DataMember]
        public int Trig1CondIndex { get; set; }

        [DataMember]
        public int Trig1SlopeIndex { get; set; }

        [DataMember]
        public int Trig1FilterIndex { get; set; }

        [DataMember]
        public string Trig2Object { get; set; }

        [DataMember]
        public int Trig2WidthIndex { get; set; }

        [DataMember]
        public int Trig2Level { get; set; }

        [DataMember]
        public int Trig2CondIndex { get; set; }

        [DataMember]
        public int Trig2SlopeIndex { get; set; }

        [DataMember]
        public int Trig2FilterIndex { get; set; }

        [DataMember]
        public bool LimitAcquirePointsEnabled { get; set; }
    }

    internal static class WaveFormUiPersistence
    {
        /// <summary>
        /// One fixed file per user, shared by every load and save.
        /// </summary>
        private static readonly string FilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Bravevia.IMotion.CAN",
            "WaveForm.ui.json");

        /// <summary>
        /// Returns false when the file is missing, cannot be read or parsed, or deserializes to
        /// null; state is null in each of those cases.
        /// </summary>
        public static bool TryLoad(out WaveFormUiState state)
        {
            state = null;
            try
            {
                if (!File.Exists(FilePath))
                {
                    return false;
                }
                using (var fs = File.OpenRead(FilePath))
                {
                    var ser = new DataContractJsonSerializer(typeof(WaveFormUiState));
                    state = (WaveFormUiState)ser.ReadObject(fs);
                    return state != null;
                }
            }
            catch
            {
                state = null;
                return false;
            }
        }

        /// <summary>
        /// A null state is ignored. The directory is created if needed, and File.Create replaces
        /// any previous file's contents.
        /// </summary>
        public static void Save(WaveFormUiState state)
        {
            if (state == null)
            {
                return;
            }
            try
            {
                var dir = Path.GetDirectoryName(FilePath);
                if (!string.IsNullOrEmpty(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                using (var fs = File.Create(FilePath))
                {
                    var ser = new DataContractJsonSerializer(typeof(WaveFormUiState));
                    ser.WriteObject(fs, state);
                }
            }
            catch
            {
            }
        }
    }
}
