/*
 * Writes drive parameter sets to XML files in two layouts and reads them back. The older layout
 * has one SystemParameterDt element per drive, with its header in attributes and ParameterEntry
 * children. The newer layout has Drive elements with child header elements, an Axis list and a
 * Parameters block. Export picks the writer from the file extension, and Deserialize tries the
 * newer layout first and then falls back to the older one. Reading rebuilds each manager, tags it
 * with its file origin when it supports that, and derives its axes from the parameters read.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Bravevia.IMotion.Data;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.Servo
{
    public static class ParameterHelper
    {
        /// <summary>
        /// The lowercased extension chooses the layout. The "2"-suffixed extensions also pass a
        /// filter to the writer. Excel extensions and any unlisted extension return false without
        /// writing anything. Exceptions thrown by a writer are logged and turned into false.
        /// </summary>
        public static bool Export(string filePath, params BaseParameterManagement[] managers)
        {
            try
            {
                var file = new FileInfo(filePath);
                switch (file.Extension.ToLower())
                {
                    // IMotion1
                    case ".opm":
                    case ".opma":
                        return Serialize1(filePath, managers);
                    // IMotion2
                    case ".pm":
                    case ".pma":
                        return Serialize2(filePath, managers);
                    // IMotion1 非默认值的可写参数
                    case ".opm2":
                    case ".opma2":
                        // The type check is exact, so objects of any class derived from Parameter
                        // are dropped. Only writable parameters whose EEPValue differs from
                        // DEFValue are kept.
                        return Serialize1(filePath, managers, p => p.GetType() == typeof(Parameter) && !p.IsReadOnly() && !Equals(p.EEPValue, p.DEFValue));
                    // IMotion2 非默认值的可写参数
                    case ".pm2":
                    case ".pma2":
                        return Serialize2(filePath, managers, p => p.GetType() == typeof(Parameter) && !p.IsReadOnly() && !Equals(p.EEPValue, p.DEFValue));
                    // Excel 格式
                    case ".xls":
                    case ".xlsx":
                    default:
                        return false;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("导出参数文件失败", ex.GetChainMessage(" => "));
                return false;
            }
        }

        /// <summary>
        /// A null or empty path returns false without writing. A null managers array still writes
        /// an empty ROOT element. The axes are written as comma-separated integers, for example
        /// axes 0 and 1 give "0,1". Parameters that pass the predicate are rendered by ToXmlNode2
        /// with a six-space indent and joined with "\n".
        /// </summary>
        public static bool Serialize2(string filePath, BaseParameterManagement[] managers,
            Func<IParameter, bool> predicate = null)
        {
            if (!string.IsNullOrEmpty(filePath))
            {
                var sb = new StringBuilder();
                sb.AppendLine("<?xml version=\"1.0\"?>");
                sb.AppendLine("<ROOT>");
                for (var j = 0; managers != null && j < managers.Length; j++)
                {
                    sb.AppendLine("  <Drive>");
                    sb.AppendLine($"    <{nameof(BaseParameterManagement.DateTime)}>{managers[j].DateTime}</{nameof(BaseParameterManagement.DateTime)}>");
                    sb.AppendLine($"    <{nameof(BaseParameterManagement.DriveModel)}>{managers[j].DriveModel}</{nameof(BaseParameterManagement.DriveModel)}>");
                    sb.AppendLine($"    <{nameof(BaseParameterManagement.DSPVersion)}>{managers[j].DSPVersion}</{nameof(BaseParameterManagement.DSPVersion)}>");
                    sb.AppendLine($"    <{nameof(BaseParameterManagement.FPGAVersion)}>{managers[j].FPGAVersion}</{nameof(BaseParameterManagement.FPGAVersion)}>");
                    sb.AppendLine($"    <Axis>{string.Join(",", managers[j].GetAxes().Select(p=>(int)p))}</Axis>");
                    sb.AppendLine("    <Parameters>");
                    sb.AppendLine(string.Join("\n", managers[j].GetParameters().Where(p => predicate == null || predicate(p)).Select(p => p.ToXmlNode2("      "))));
                    sb.AppendLine("    </Parameters>");
                    sb.AppendLine("  </Drive>");
                }
                sb.AppendLine("</ROOT>");
                // The file is overwritten. Encoding.UTF8 writes a byte-order mark, which the
                // readers strip.
                File.WriteAllText(filePath, sb.ToString(), Encoding.UTF8);
                return true;
            }
            return false;
        }

        /// <summary>
        /// This follows the same rules as Serialize2, but the header goes into attributes named
        /// DspVersionNo and FPGAVersionNo. No axis list is written, and each parameter is rendered
        /// by ToXmlNode1.
        /// </summary>
        public static bool Serialize1(string filePath, BaseParameterManagement[] managers,
            Func<IParameter, bool> predicate = null)
        {
            if (!string.IsNullOrEmpty(filePath))
            {
                var sb = new StringBuilder();
                sb.AppendLine("<?xml version=\"1.0\"?>");
                sb.AppendLine("<ROOT>");
                for (var j = 0; managers != null && j < managers.Length; j++)
                {
                    sb.AppendLine($"  <SystemParameterDt DateTime=\"{managers[j].DateTime}\" DriveModel=\"{managers[j].DriveModel}\" DspVersionNo=\"{managers[j].DSPVersion}\" FPGAVersionNo=\"{managers[j].FPGAVersion}\">");
                    sb.AppendLine(string.Join("\n", managers[j].GetParameters().Where(p => predicate == null || predicate(p)).Select(p => p.ToXmlNode1("      "))));
                    sb.AppendLine("  </SystemParameterDt>");
                }
                sb.AppendLine("</ROOT>");
                File.WriteAllText(filePath, sb.ToString(), Encoding.UTF8);
                return true;
            }
            return false;
        }

        public static T[] Deserialize<T>(string filePath, Func<IParameter, bool> predicate = null)
            where T : BaseParameterManagement, new()
        {
            try
            {
                // A null or empty path gives null. Deserialize2 returns null both when it finds no
                // drive and when anything throws, so a file that fails in the newer layout is
                // retried as the older one. The result is null if neither layout yields a drive.
                return string.IsNullOrEmpty(filePath) ? null : Deserialize2<T>(filePath, predicate) ?? Deserialize1<T>(filePath, predicate);
            }
            catch (Exception ex)
            {
                LogHelper.Error("解析参数文件失败", ex.GetChainMessage(" => "));
                return null;
            }
        }

        private static T[] Deserialize2<T>(string filePath, Func<IParameter, bool> predicate)
            where T : BaseParameterManagement, new()
        {
            try
            {
                var managers = new List<T>();
                // Any U+FEFF left at either end of the text is trimmed so that LoadXml does not
                // see it.
                var content = File.ReadAllText(filePath).Trim('\ufeff');
				var doc = new XmlDocument();
                // With no resolver, external entities and DTDs referenced by the file are not
                // fetched.
                doc.XmlResolver = null;
                doc.LoadXml(content);
                foreach (XmlNode driveElement in doc.GetElementsByTagNames("Drive", "IMotion.SystemParameterDt"))
                {
                    // A missing DateTime becomes 1900-01-01. An unparsable DateTime throws, which
                    // makes this layout return null. Each version field accepts either element
                    // name.
                    var manager = new T
                    {
                        DateTime = DateTime.Parse(driveElement["DateTime"]?.InnerText ?? "1900-01-01"),
                        DriveModel = driveElement.GetFieldsContent<string>("DriveModel"),
                        DSPVersion = driveElement.GetFieldsContent<string>("DSPVersion", "DSPVersionNo"),
                        FPGAVersion = driveElement.GetFieldsContent<string>("FPGAVersion", "FPGAVersionNo")
                    };
                    if (manager is IFileParameterManagement m)
                    {
                        m.Source = ParameterSource.FileSetting;
                        m.FilePath = filePath;
                    }

                    // The Type attribute of a parameter node selects its class. A node without
                    // that attribute is read as Parameter, and an unknown type name causes the
                    // node to be skipped.
                    var typeMap = new Dictionary<string, Type>
                    {
                        { nameof(Parameter), typeof(Parameter) },
                        { nameof(EtherCATParameter), typeof(EtherCATParameter) },
                        { nameof(SdoInfo), typeof(SdoInfo) }
                    };
                    var parameters = new List<IParameter>();
                    // If the drive has neither a Parameters nor a Parameter child, this
                    // dereference throws and the whole file yields null here.
                    foreach (XmlNode node in (driveElement["Parameters"] ?? driveElement["Parameter"]).ChildNodes)
                    {
                        var type = node.Attributes["Type"]?.Value ?? nameof(Parameter);
                        if (typeMap.TryGetValue(type, out var paraType))
                        {
                            // Passing true lets a non-public parameterless constructor be used.
                            var p = Activator.CreateInstance(paraType, true) as IParameter;
                            p.FromXmlNode2(node);
                            if (predicate == null || predicate(p))
                            {
                                parameters.Add(p);
                            }
                        }
                    }
                    manager.SetParameters(parameters);
                    // The axes are the distinct Axis values of the kept parameters in ascending
                    // order. For example, parameters on axes 2, 0 and 2 give axes 0 and 2. The
                    // written Axis element is not read, so an axis whose parameters were all
                    // filtered out disappears.
                    manager.SetAxes(parameters.GroupBy(p => p.Axis).Select(p => p.Key).OrderBy(p => p));

                    managers.Add(manager);
                }
                // An empty result is reported as null rather than as an empty array, so the caller
                // falls back to the other layout.
                return managers.Count > 0 ? managers.ToArray() : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static T[] Deserialize1<T>(string filePath, Func<IParameter, bool> predicate)
            where T : BaseParameterManagement, new()
        {
            try
            {
                var managers = new List<T>();
                var content = File.ReadAllText(filePath).Trim('\ufeff');
                var doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(content);
                // Only elements named SystemParameterDt are taken as drives in this layout.
                foreach (XmlElement driveElement in doc.GetElementsByTagNames("SystemParameterDt"))
                {
                    var manager = new T
                    {
                        DateTime = DateTime.Parse(driveElement.Attributes["DateTime"]?.Value ?? "1900-01-01"),
                        DriveModel = driveElement.Attributes["DriveModel"]?.Value,
                        DSPVersion = driveElement.Attributes["DSPVersion"]?.Value ?? driveElement.Attributes["DSPVersionNo"]?.Value ?? driveElement.Attributes["DspVersionNo"]?.Value,
                        FPGAVersion = driveElement.Attributes["FPGAVersion"]?.Value ?? driveElement.Attributes["FPGAVersionNo"]?.Value,
                    };
                    if (manager is IFileParameterManagement m)
                    {
                        m.Source = ParameterSource.FileSetting;
                        m.FilePath = filePath;
                    }

                    var parameters = new List<IParameter>();
                    // GetElementsByTagName searches all descendants of the drive element, not only
                    // its direct children.
                    foreach (XmlNode parameterElement in driveElement.GetElementsByTagName("ParameterEntry"))
                    {
                        // Every entry in this layout becomes a plain Parameter, and no type map is
                        // used.
                        var parameter = new Parameter().FromXmlNode1(parameterElement);
                        if (predicate == null || predicate(parameter))
                        {
                            parameters.Add(parameter);
                        }
                    }
                    manager.SetParameters(parameters);
                    manager.SetAxes(parameters.GroupBy(p => p.Axis).Select(p => p.Key).OrderBy(p => p));

                    managers.Add(manager);
                }
                return managers.Count > 0 ? managers.ToArray() : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        #region Convert
        /// <summary>
        /// Reads each older-layout file and writes all their drives together in the newer layout.
        /// </summary>
        public static void ConvertIMotion1FilesToIMotion2Files(string[] inputFilePaths, string outputFilePath)
        {
            // Deserialize tries the newer layout first, so files already in the newer layout are
            // accepted too. Inputs that yield nothing contribute no drives. Nothing is filtered,
            // and the boolean result of Serialize2 is ignored.
            var managers = inputFilePaths.SelectMany(p => Deserialize<ParameterManagement>(p) ?? new ParameterManagement[0]).ToArray();
            Serialize2(outputFilePath, managers);
        }
        #endregion
    }
}
