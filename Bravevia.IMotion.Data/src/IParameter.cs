/*
 * Describes one drive parameter, with its addresses, axis, value slots and limits, and converts it
 * to and from two XML layouts. ToXmlNode1 and FromXmlNode1 handle the first layout, which has only
 * the Assortment/No pair and fixes the data type at a 4-byte INTEGER32. ToXmlNode2 and
 * FromXmlNode2 handle the second layout, which adds the EC address, data type and length. Both
 * readers write into the current instance and return it, so a caller creates a concrete parameter
 * and chains the read. The multi-set variant keeps name, description and unit per set index, and
 * its plain string properties read and write the slot of the current set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 参数基类
    /// </summary>
    public abstract class IParameter
    {
        /// <summary>
        /// Normal模式下对应的PR索引
        /// </summary>
        public virtual int PrIndex { get; set; }

        /// <summary>
        /// Normal模式下对应的PR子索引，PrIndex必须先赋值
        /// </summary>
        public virtual int PrSubIndex { get; set; }

        /// <summary>
        /// 物理索引
        /// </summary>
        public virtual int ECIndex { get; set; }

        /// <summary>
        /// 物理子索引
        /// </summary>
        public virtual int ECSubIndex { get; set; }

        /// <summary>
        /// 索引
        /// </summary>
        public virtual int Index { get; set; }

        /// <summary>
        /// 子索引
        /// </summary>
        public virtual int SubIndex { get; set; }

        /// <summary>
        /// EtherCAT地址
        /// </summary>
        public virtual string Address { get; set; }

        /// <summary>
        /// 参数名称
        /// </summary>
        public virtual string Name { get; set; }

        /// <summary>
        /// 参数描述
        /// </summary>
        public virtual string Description { get; set; }

        /// <summary>
        /// 参数单位
        /// </summary>
        public virtual string Unit { get; set; }

        /// <summary>
        /// 参数初值
        /// </summary>
        public virtual object InitialValue { get; set; }

        /// <summary>
        /// 参数RAM值
        /// </summary>
        public virtual object RAMValue { get; set; }

        /// <summary>
        /// 参数EEPROM值
        /// </summary>
        public virtual object EEPValue { get; set; }

        /// <summary>
        /// 参数缺省值
        /// </summary>
        public virtual object DEFValue { get; set; }

        /// <summary>
        /// 参数最大值
        /// </summary>
        public virtual object MaxValue { get; set; }

        /// <summary>
        /// 参数最小值
        /// </summary>
        public virtual object MinValue { get; set; }

        /// <summary>
        /// 参数所对应的轴号
        /// </summary>
        public virtual byte Axis { get; set; }

        /// <summary>
        /// 参数属性
        /// </summary>
        public virtual UInt16 Attribute { get; set; }

        /// <summary>
        /// 参数的数据类型
        /// </summary>
        public virtual EC_DataType DataType { get; set; } = EC_DataType.INTEGER32;

        /// <summary>
        /// 参数的数据长度
        /// </summary>
        public virtual Int32 DataLength { get; set; } = 4;

        /// <summary>
        /// 附加数据
        /// </summary>
        public virtual object Tag { get; set; }

        #region 构造函数
        /// <summary>
        /// IParameter类的构造函数
        /// </summary>
        public IParameter()
        { }
        #endregion

        /// <summary>
        /// 浅层复制
        /// </summary>
        public virtual IParameter Clone()
        {
            // Passing true lets CreateInstance use a non-public constructor, such as the protected
            // one of IMultipleSetsParameter.
            var parameter = (IParameter)Activator.CreateInstance(GetType(), true);
            parameter.Axis = Axis;
            parameter.PrIndex = PrIndex;
            parameter.PrSubIndex = PrSubIndex;
            parameter.ECIndex = ECIndex;
            parameter.ECSubIndex = ECSubIndex;
            parameter.MinValue = MinValue;
            parameter.MaxValue = MaxValue;
            parameter.DataType = DataType;
            parameter.DataLength = DataLength;
            parameter.Attribute = Attribute;
            parameter.Name = Name;
            parameter.Description = Description;
            parameter.Unit = Unit;
            parameter.DEFValue = DEFValue;
            parameter.EEPValue = EEPValue;
            parameter.InitialValue = InitialValue;
            parameter.RAMValue = RAMValue;
            return parameter;
        }

        /// <summary>
        /// 将当前对象序列化为XML字符串，使用物理数据Index(CIndex)和SubIndex(PSubIndex)
        /// </summary>
        /// <param name="padString">用于对齐的字符串</param>
        public virtual string ToXmlNode2(string padString = null)
        {
            var msgList = new List<string>();
            msgList.Add($"<Parameter Type=\"{GetType().Name}\">");

            msgList.Add($"  <{nameof(Axis)}>{Axis}</{nameof(Axis)}>");
            // The EC pair is written only when both values are non-negative, in hexadecimal with
            // an H suffix: ECIndex 0x2001 and ECSubIndex 3 give 2001H and 03H.
            if (ECIndex >= 0 && ECSubIndex >= 0)
            {
                msgList.Add($"  <{nameof(ECIndex)}>{ECIndex:X4}H</{nameof(ECIndex)}>");
                msgList.Add($"  <{nameof(ECSubIndex)}>{ECSubIndex:X2}H</{nameof(ECSubIndex)}>");
            }

            // The PR pair is written in decimal, and again only when both values are non-negative.
            if (PrIndex >= 0 && PrSubIndex >= 0)
            {
                msgList.Add($"  <{nameof(PrIndex)}>{PrIndex}</{nameof(PrIndex)}>");
                msgList.Add($"  <{nameof(PrSubIndex)}>{PrSubIndex}</{nameof(PrSubIndex)}>");
            }

            msgList.Add($"  <{nameof(Name)}>{TransferToXml(Name)}</{nameof(Name)}>");
            msgList.Add($"  <{nameof(Unit)}>{TransferToXml(Unit)}</{nameof(Unit)}>");
            // Only Name and Unit pass through TransferToXml. Values, limits and the other fields
            // are written as their ToString text.
            msgList.Add($"  <{nameof(EEPValue)}>{EEPValue}</{nameof(EEPValue)}>");
            msgList.Add($"  <{nameof(DEFValue)}>{DEFValue}</{nameof(DEFValue)}>");
            msgList.Add($"  <{nameof(MaxValue)}>{MaxValue}</{nameof(MaxValue)}>");
            msgList.Add($"  <{nameof(MinValue)}>{MinValue}</{nameof(MinValue)}>");
            msgList.Add($"  <{nameof(Attribute)}>{Attribute}</{nameof(Attribute)}>");
            msgList.Add($"  <{nameof(DataType)}>{DataType}</{nameof(DataType)}>");
            msgList.Add($"  <{nameof(DataLength)}>{DataLength}</{nameof(DataLength)}>");

            msgList.Add("</Parameter>");

            // Each line gets padString in front, so nested output can be indented; a null
            // padString adds nothing. Lines are joined with "\n" and there is no trailing newline.
            return string.Join("\n", msgList.Select(p => padString + p));
        }

        /// <summary>
        /// 将当前对象序列化为XML字符串，使用Assortment(PrIndex)和No(PrSubIndex)值
        /// </summary>
        /// <param name="padString">用于对齐的字符串</param>
        public virtual string ToXmlNode1(string padString = null)
        {
            var msgList = new List<string>();
            msgList.Add("<ParameterEntry>");

            // Axis is written as "Axis" plus its number, such as Axis2, which TransferToAxis turns
            // back into 2 on reading.
            msgList.Add($"  <{nameof(Axis)}>{"Axis" + Axis}</{nameof(Axis)}>");
            // AxinNo, InputType and Message are fixed literals in this layout.
            msgList.Add($"  <AxinNo>{1}</AxinNo>");
            msgList.Add($"  <Assortment>{PrIndex}</Assortment>");
            msgList.Add($"  <No>{PrSubIndex}</No>");
            msgList.Add($"  <ParameterName>{TransferToXml(Name)}</ParameterName>");
            msgList.Add($"  <{nameof(Unit)}>{TransferToXml(Unit)}</{nameof(Unit)}>");
            msgList.Add($"  <InputType>{"SPIN"}</InputType>");
            msgList.Add($"  <Message>{string.Empty}</Message>");
            msgList.Add($"  <Max>{MaxValue}</Max>");
            msgList.Add($"  <Min>{MinValue}</Min>");
            msgList.Add($"  <DefValue>{DEFValue}</DefValue>");
            msgList.Add($"  <Value>{EEPValue}</Value>");
            msgList.Add($"  <{nameof(Attribute)}>{Attribute}</{nameof(Attribute)}>");

            msgList.Add("</ParameterEntry>");

            return string.Join("\n", msgList.Select(p => padString + p));
        }

        /// <summary>
        /// 解析二代XmlNode对象
        /// </summary>
        public virtual IParameter FromXmlNode2(XmlNode root)
        {
            // Axis is read as text, so forms such as "AxisB" and "1" both map to a number.
            Axis = TransferToAxis(root.GetFieldsContent<String>(nameof(Axis)));

            // Each GetFieldsContent call lists alternative element names for the same value, so
            // several field spellings can load. PhysicalIndex appears both here and in the PrIndex
            // list below.
            ECIndex = root.GetFieldsContent<Int32>("ECIndex", "PhysicalIndex", "ActualAssortment");
            ECSubIndex = root.GetFieldsContent<Int32>("ECSubIndex", "PhysicalSubIndex", "ActualNo");

            PrIndex = root.GetFieldsContent<Int32>("PrIndex", "Assortment", "PhysicalIndex");
            PrSubIndex = root.GetFieldsContent<Int32>("PrSubIndex", "No", "PhysicalSubIndex");

            Name = root.GetFieldsContent<String>("Name", "ParameterName");
            Unit = root.GetFieldsContent<String>("Unit");
            // Read as Int64 and cast to UInt16. In the default unchecked context, only the low 16
            // bits are kept.
            Attribute = (UInt16)root.GetFieldsContent<Int64>("Attribute");
            DataType = root.GetFieldsContent<EC_DataType>(nameof(DataType), "ValueType");
            DataLength = root.GetFieldsContent<Int32>(nameof(DataLength), "ValueLength");
            // Limits are stored as Int64 here, and as Int32 in the first-layout reader.
            MinValue = root.GetFieldsContent<Int64>("MinValue", "Min");
            MaxValue = root.GetFieldsContent<Int64>("MaxValue", "Max");
            // One string read fills InitialValue, EEPValue and RAMValue, so a freshly loaded
            // parameter has all three equal.
            InitialValue = EEPValue = RAMValue = root.GetFieldsContent<String>("EEPValue", "Value");
            DEFValue = root.GetFieldsContent<String>("DEFValue", "DefaultValue", "DefautValue");
            return this;
        }

        /// <summary>
        /// 解析一代XmlNode对象
        /// </summary>
        public virtual IParameter FromXmlNode1(XmlNode root)
        {
            Axis = TransferToAxis(root.GetFieldsContent<String>(nameof(Axis)));

            PrIndex = root.GetFieldsContent<Int32>("Assortment", "PhysicalIndex", "PrIndex");
            PrSubIndex = root.GetFieldsContent<Int32>("No", "PhysicalSubIndex", "PrSubIndex");

            // In this layout the description comes from the Message element.
            String name = root.GetFieldsContent<String>("ParameterName"),
                description = root.GetFieldsContent<String>("Message"),
                unit = root.GetFieldsContent<String>("Unit");
            Name = name;
            Description = description;
            Unit = unit;

            Attribute = (UInt16)root.GetFieldsContent<Int64>("Attribute");
            // This layout carries no type information, so every parameter read from it becomes a
            // 4-byte INTEGER32.
            DataType = EC_DataType.INTEGER32;
            DataLength = 4;
            MinValue = root.GetFieldsContent<Int32>("Min");
            MaxValue = root.GetFieldsContent<Int32>("Max");
            // The value is stored as a string, so CanSetValue later compares it with new values as
            // text.
            InitialValue = EEPValue = RAMValue = root.GetFieldsContent<String>("Value", "EepValue");
            DEFValue = root.GetFieldsContent<String>("DefValue");
            return this;
        }

        /// <summary>
        /// 将轴字符串转换为编号
        /// </summary>
        protected static Byte TransferToAxis(String content)
        {
            // "axisB" becomes "AXISB" and then "B", index 1. "Common" becomes index 4. "Axis3"
            // becomes "3", which is not in names and so is parsed to 3.
            content = content.ToUpper().Replace("AXIS", String.Empty);
            var names = new String[] { "A", "B", "C", "D", "COMMON" };
            var index = Array.IndexOf(names, content);
            // Text that is neither a listed name nor a number gives 0, the same result as A.
            return (Byte)(index >= 0 || int.TryParse(content, out index) ? index : 0);
        }

        /// <summary>
        /// Xml里可能有一些特殊符号，需要做一些预处理，例如用CData包裹起来
        /// </summary>
        /// <param name="content">需要被转换的字符串</param>
        /// <returns></returns>
        protected static String TransferToXml(String content)
        {
            // Any text containing an XML special character is wrapped in a CDATA section rather
            // than escaped. Null content is returned as it is.
            if (content != null && (content.Contains("<") || content.Contains(">") || content.Contains("&") || content.Contains("\'") || content.Contains("\"")))
                return $"<![CDATA[{content}]]>";
            else
                return content;
        }
    }

    /// <summary>
    /// 多组参数基类
    /// </summary>
    public abstract class IMultipleSetsParameter : IParameter
    {
        /// <summary>
        /// 参数所对应的参数组索引
        /// </summary>
        public virtual Int32 SetIndex { get; set; }

        /// <summary>
        /// 参数名称
        /// </summary>
        public virtual String[] Names { get; set; }

        /// <summary>
        /// 参数名称，对Names属性的选择封装
        /// </summary>
        public override String Name
        {
            get => GetContentWithGroup(Names);
            // Assigning a value writes into the slot of the current SetIndex. The array is created
            // when none exists yet, and grown when SetIndex lies beyond its length.
            set => (Names = GrowToSetIndex(Names))[SetIndex] = value;
        }

        /// <summary>
        /// 参数描述
        /// </summary>
        public virtual String[] Descriptions { get; set; }

        /// <summary>
        /// 参数描述，对Descriptions属性的选择封装
        /// </summary>
        public override String Description
        {
            get => GetContentWithGroup(Descriptions);
            set => (Descriptions = GrowToSetIndex(Descriptions))[SetIndex] = value;
        }

        /// <summary>
        /// 参数单位
        /// </summary>
        public virtual String[] Units { get; set; }

        /// <summary>
        /// 参数单位，对Units属性的选择封装
        /// </summary>
        public override String Unit
        {
            get => GetContentWithGroup(Units);
            set => (Units = GrowToSetIndex(Units))[SetIndex] = value;
        }

        /// <summary>
        /// 通过参数组索引来选取相应的字符串
        /// </summary>
        /// <param name="array">需要选取字符串的数组</param>
        private String GetContentWithGroup(String[] array)
        {
            // A null or empty array gives null. A SetIndex past the end falls back to slot 0: with
            // Names {"x", "y"}, SetIndex 1 reads "y" and SetIndex 5 reads "x".
            return array?.Length > 0 ? array.Length > SetIndex ? array[SetIndex] : array[0] : null;
        }

        /// <summary>
        /// 确保数组长度足以容纳当前参数组索引
        /// </summary>
        /// <param name="array">需要扩展的数组</param>
        private String[] GrowToSetIndex(String[] array)
        {
            // Array.Resize creates the array when it is null, keeps existing entries and fills new
            // slots with null. With Names of length 1 and SetIndex 2, the array becomes length 3
            // and Names[1] stays null.
            if (array == null || array.Length <= SetIndex)
                Array.Resize(ref array, Math.Max(0, SetIndex) + 1);
            return array;
        }

        /// <summary>
        /// 浅层复制
        /// </summary>
        public override IParameter Clone()
        {
            // base.Clone assigns Name, Description and Unit through the overrides above, which
            // write into fresh arrays on the new object while its SetIndex is still the default.
            // The lines below then replace SetIndex and all three arrays, so they must come after
            // the base call.
            var parameter = (IMultipleSetsParameter)base.Clone();
            parameter.SetIndex = SetIndex;
            // ToArray gives the clone its own arrays, so writing a name for one set on either
            // object does not change the other.
            parameter.Names = Names?.ToArray();
            parameter.Descriptions = Descriptions?.ToArray();
            parameter.Units = Units?.ToArray();
            return parameter;
        }

        #region 构造函数
        /// <summary>
        /// IMultipleSetsParameter类的构造函数
        /// </summary>
        protected IMultipleSetsParameter()
        { }
        #endregion
    }
}
