/*
 * Models one EtherCAT servo drive as a tree node, either bound to a live slave or simulated from a
 * drive model. Every constructor resolves a drive model and then builds one AxisNode child per
 * servo axis from that model's parameter configuration. Live nodes find their model from the name
 * the slave reports. Init later reads the version strings and the object dictionary over SDO, and
 * keeps the dictionary so repeated calls skip the bus. Changes are announced through
 * PropertyChanged, and Clone makes a simulated twin from copies of the current SDO entries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Bravevia.IMotion.Config;
using Bravevia.IMotion.Data;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.Servo
{
    public class SlaveNode : SoemNode, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared filter applied to every parameter before it joins an axis: a parameter is kept
        /// only if it is not useless, not read-only, not invisible and not research, so the axis
        /// lists hold only editable, visible entries.
        /// </summary>
        public static Func<IParameter, bool> Predicate { get; } = p => !ParameterUtil.IsUseless(p)
                                                                       && !ParameterUtil.IsReadOnly(p)
                                                                       && !ParameterUtil.IsInvisible(p)
                                                                       && !ParameterUtil.IsResearch(p);

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stays -1 for simulated nodes; live nodes hold the slave's zero-based position, which
        /// ToString shows one-based.
        /// </summary>
        public int Index { get; } = -1;

        public EC_Slave Slave { get; }

        public DriveConfigItem DriveModel { get; }

        /// <summary>
        /// 根据驱动器型号模拟的构造函数
        /// </summary>
        public SlaveNode(DriveConfigItem driveModel)
        {
            Simu = true;
            Index = -1;
            Slave = new EC_Slave { Name = driveModel.OriginalModel };
            DriveModel = driveModel;
            InitDriveModel();
        }

        /// <summary>
        /// 可自定义模拟的SDO的构造函数
        /// </summary>
        public SlaveNode(DriveConfigItem driveModel, IEnumerable<SdoInfo> sdoInfos)
        {
            Simu = true;
            Index = -1;
            DriveModel = driveModel;
            Slave = new EC_Slave { Name = driveModel.DisplayedModel };
            // Unlike the other constructors, the given SDO entries are not passed through
            // Predicate; they are only split by their Axis value.
            InitDriveModel(sdoInfos);
        }

        /// <summary>
        /// 有具体Slave的构造函数
        /// </summary>
        /// <param name="slave">Slave</param>
        /// <param name="index">Index</param>
        public SlaveNode(EC_Slave slave, int index)
        {
            Simu = false;
            Index = index;
            Slave = slave;
            // An empty or unknown slave name gives a null model, which leaves the node without
            // axis children because InitDriveModel returns early.
            DriveModel = GetDriveModel(slave.Name);
            InitDriveModel();
        }

        public override bool Init()
        {
            // Once a dictionary has been read, Init does nothing and returns true. After a failed
            // read the list stays default, so the next call retries everything, the version reads
            // included.
            if (!Equals(DescriptionList, default(ObjectDescriptionList)))
            {
                return true;
            }
            // One 7-byte buffer serves both version reads; each version changes only when its own
            // read succeeds, otherwise the earlier value is kept.
            var buf = new byte[7];
            if (SOEMHelper.SDOread(Slave, 0x1009, 0x00, false, buf.Length, buf))
            {
                FPGAVersion = Encoding.ASCII.GetString(buf);
            }
            if (SOEMHelper.SDOread(Slave, 0x100A, 0x00, false, buf.Length, buf))
            {
                DSPVersion = Encoding.ASCII.GetString(buf);
            }
            ObjectDescriptionList odList = default(ObjectDescriptionList);
            // Returning false leaves DescriptionList untouched, so callers can tell the node is
            // not ready.
            if (!SOEMHelper.ReadODlist(Slave, ref odList))
            {
                return false;
            }
            DescriptionList = odList;
            return true;
        }

        public override string ToString()
        {
            if (Simu)
            {
                return $"{Slave.Name}({Lang.GetText("simulated")})";
            }
            // The format is chosen by the key (has bus index, has DSP version). For Name "N",
            // Index 0 and DSPVersion "V", the key (true, true) yields "N V(1)"; with no version
            // the result is "N(1)".
            var format = new Dictionary<(bool, bool), string>
            {
                [(true, true)] = "{0} {2}({1})",
                [(true, false)] = "{0}({1})",
                [(false, true)] = "{0} {2}",
                [(false, false)] = "{0}",
            };
            return string.Format(format[(Index >= 0, !string.IsNullOrEmpty(DSPVersion))],
                                 Slave.Name,
                                 Index + 1, //从ec_slaves中获取Index应该加1
                                 DSPVersion);
        }

        private void InitDriveModel()
        {
            // Only EtherCAT drive models get axis children; a missing model or another bus type
            // leaves Nodes empty.
            if (DriveModel == null || DriveModel.Comm == null || DriveModel.Comm.Type != CommType.EtherCAT)
            {
                return;
            }
            var paraCfg = new ParameterConfig(DriveModel);
            paraCfg.Analyse();
            // Adds one AxisNode per servo axis, so ServoAxisNum 2 gives axes 0 and 1; PrCategories
            // is indexed by the same axis number.
            for (byte axis = 0; axis < DriveModel.ServoAxisNum; axis++)
            {
                var axisPrCfgItems = paraCfg.PrConfigs.Where(p => p.Axis == axis).ToArray();
                var axisEcCfgItems = paraCfg.EcConfigs.Where(p => p.Axis == axis).ToArray();
                // The axis's Pr and Ec items are merged into one sequence, Pr first, before each
                // is wrapped in an SdoInfo and filtered with Predicate.
                var axisParaCfgItems = axisPrCfgItems.Concat(axisEcCfgItems);
                var sdoInfos = axisParaCfgItems.Select(p => new SdoInfo(Slave, Simu, p)).Where(p => Predicate(p)).ToArray();
                Nodes.Add(new AxisNode(Slave, axis, paraCfg.PrCategories[axis], sdoInfos));
            }
        }
        private void InitDriveModel(IEnumerable<SdoInfo> sdoInfos)
        {
            if (DriveModel == null || DriveModel.Comm == null || DriveModel.Comm.Type != CommType.EtherCAT)
            {
                return;
            }
            var paraCfg = new ParameterConfig(DriveModel);
            paraCfg.Analyse();
            for (byte axis = 0; axis < DriveModel.ServoAxisNum; axis++)
            {
                Nodes.Add(new AxisNode(Slave, axis, paraCfg.PrCategories[axis], sdoInfos.Where(p => p.Axis == axis)));
            }
        }

        /// <summary>
        /// Translates the name the slave reports into a drive model code and loads that model;
        /// empty or unmapped names give null.
        /// </summary>
        private static DriveConfigItem GetDriveModel(string slaveName)
        {
            var dict = new Dictionary<string, string>
            {
                ["WSD_M2_EC"] = "WSDM20202BE",
                ["WSD_M3_EC"] = "WSDM30202BE",
                ["WSD_M4_EC"] = "WSDM40202BE",
                ["WSD_B1_EC"] = "WSDB102BE",
                ["WSDA_EC"] = "WSDA2R82ECSB",
            };
            string originalModel;
            return string.IsNullOrEmpty(slaveName) || !dict.TryGetValue(slaveName, out originalModel)
                ? null : DriveConfig.GetDriveModel(originalModel);
        }

        #region DSPVersion
        private string dspVersion;

        public string DSPVersion
        {
            get { return dspVersion; }
            private set
            {
                if (string.Equals(dspVersion, value, StringComparison.Ordinal))
                    return;
                dspVersion = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DSPVersion)));
            }
        }
        #endregion DSPVersion

        #region DescriptionList
        private ObjectDescriptionList descriptionList;

        public ObjectDescriptionList DescriptionList
        {
            get { return descriptionList; }
            private set
            {
                // An equal value raises nothing; otherwise the change is announced once through
                // OnPropertyChanged.
                if (EqualityComparer<ObjectDescriptionList>.Default.Equals(descriptionList, value))
                    return;
                descriptionList = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DescriptionList)));
            }
        }
        #endregion DescriptionList

        #region FPGAVersion
        private string fpgaVersion;

        public string FPGAVersion
        {
            get { return fpgaVersion; }
            private set
            {
                if (string.Equals(fpgaVersion, value, StringComparison.Ordinal))
                    return;
                fpgaVersion = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FPGAVersion)));
            }
        }
        #endregion


        /// <summary>
        /// The copy is always simulated and is built through the SdoInfo constructor, so its axes
        /// come from each clone's Axis without Predicate being applied again; OfType drops any
        /// clone that is not an SdoInfo.
        /// </summary>
        public SlaveNode Clone()
        {
            return new SlaveNode(DriveModel,
                (from p in SdoInfos
                 select p.Clone()).OfType<SdoInfo>());
        }

        /// <summary>
        /// Single raise point used by the DescriptionList setter and open to subclasses; it does
        /// nothing when no handler is subscribed.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
