/*
 * Round-trips parameter sets through the file helper: Export picks the format from the extension,
 * and Deserialize returns a list of managers, or null on failure. Covers the older and newer
 * formats, converting several old files into one file of the new layout, a changed-only format
 * that drops parameters still at their default and read-only ones, legacy element names, and
 * unsupported or unreadable files. NewParameter is shared with the utility tests.
 */
using System.IO;
using System.Linq;
using Bravevia.IMotion.Data;
using Bravevia.IMotion.Servo;
using Xunit;

namespace Bravevia.IMotion.Tests.Servo
{
    /// <summary>
    /// Parameter sets written to and read back from the older (.opm) and newer (.pm) parameter files.
    /// </summary>
    public class ParameterFileTests
    {
        /// <summary>
        /// Every parameter gets limits of -10 to 100, unit rpm and the name P{index}.{subIndex};
        /// EEPValue is assigned after the initializer has set the limits and the default.
        /// </summary>
        internal static Parameter NewParameter(byte axis, int index, int subIndex, object value, object def, ushort attribute = 0)
        {
            var p = new Parameter { Axis = axis, PrIndex = index, PrSubIndex = subIndex, Min = -10, Max = 100, DEFValue = def, Attribute = attribute, Name = $"P{index}.{subIndex}", Unit = "rpm" };
            p.EEPValue = value;
            return p;
        }

        private static ParameterManagement NewManager(params Parameter[] parameters)
        {
            var manager = new ParameterManagement { DriveModel = "CDA042", DSPVersion = "1.2.3", FPGAVersion = "4.5.6" };
            // The axes are the distinct axes of the parameters, in the order they first appear.
            manager.SetAxes(parameters.Select(p => p.Axis).Distinct());
            manager.SetParameters(parameters);
            return manager;
        }

        private static string TempFile(string extension) => Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + extension);

        [Theory]
        [InlineData(".pm")]
        [InlineData(".opm")]
        public void ExportedFileReadsBackTheSameParameters(string extension)
        {
            var speed = NewParameter(1, 3, 7, 20, 5);
            // The name holds markup characters, so the round trip also checks that they are
            // escaped on write and restored on read.
            speed.Name = "Speed <limit> & \"gain\"";
            var path = TempFile(extension);

            Assert.True(ParameterHelper.Export(path, NewManager(NewParameter(0, 1, 2, -3, 0), speed)));
            // Single throws unless the file yields exactly one manager.
            var read = ParameterHelper.Deserialize<ParameterManagement>(path).Single();

            Assert.Equal(("CDA042", "1.2.3", "4.5.6"), (read.DriveModel, read.DSPVersion, read.FPGAVersion));
            // A manager that is read back records that it came from a file, and from which path.
            Assert.Equal((ParameterSource.FileSetting, path), (read.Source, read.FilePath));
            Assert.Equal(new byte[] { 0, 1 }, read.GetAxes());
            var p = read.GetParameters().Last();
            // InitialValue reads back as 20, the saved EEP value, not the default 5.
            Assert.Equal("1:3.7 Speed <limit> & \"gain\" rpm 20/5/20 -10~100", $"{p.Axis}:{p.PrIndex}.{p.PrSubIndex} {p.Name} {p.Unit} {p.EEPValue}/{p.DEFValue}/{p.InitialValue} {p.Min}~{p.Max}");
            Assert.Equal("-3", read.GetParameters().First().EEPValue.ToString());
        }

        [Fact]
        public void OldFilesConvertIntoOneFileOfTheNewLayout()
        {
            string oldPath1 = TempFile(".opm"), oldPath2 = TempFile(".opm"), newPath = TempFile(".pm");
            // The first old file holds two axes and the second holds one, so the merge must keep
            // them apart.
            ParameterHelper.Export(oldPath1, NewManager(NewParameter(0, 1, 2, 30, 0), NewParameter(1, 4, 0, 7, 7)));
            ParameterHelper.Export(oldPath2, NewManager(NewParameter(0, 2, 1, -5, 0)));

            ParameterHelper.ConvertIMotion1FilesToIMotion2Files(new[] { oldPath1, oldPath2 }, newPath);

            // Only the new layout has a Drive element, so its presence shows which writer was
            // used.
            Assert.Contains("<Drive>", File.ReadAllText(newPath));
            var read = ParameterHelper.Deserialize<ParameterManagement>(newPath);
            // Each old file becomes one manager in the new file, in input order, keeping its own
            // parameters and axes.
            Assert.Equal(new[] { "0:1.2=30 1:4.0=7", "0:2.1=-5" }, read.Select(m => string.Join(" ", m.GetParameters().Select(p => $"{p.Axis}:{p.Index}.{p.SubIndex}={p.EEPValue}"))));
        }

        [Fact]
        public void ChangedOnlyFileKeepsWritableParametersOffTheirDefault()
        {
            // The .pm2 extension selects the format that stores only changed parameters.
            var path = TempFile(".pm2");
            // Sub-index 0 is writable and off its default (9 against 0), sub-index 1 sits at its
            // default, and sub-index 2 is off its default but read-only.
            var manager = NewManager(NewParameter(0, 1, 0, 9, 0), NewParameter(0, 1, 1, 0, 0), NewParameter(0, 1, 2, 9, 0, (ushort)ParameterAttribute.Readonly));

            Assert.True(ParameterHelper.Export(path, manager));

            // Only sub-index 0 is written.
            Assert.Equal(new[] { 0 }, ParameterHelper.Deserialize<ParameterManagement>(path).Single().GetParameters().Select(p => p.SubIndex));
        }

        [Fact]
        public void LegacyElementNamesAndAxisNamesAreRead()
        {
            var path = TempFile(".pm");
            // The file starts with a byte-order mark and uses the legacy names: DSPVersionNo,
            // Assortment and No for index and sub-index, DefautValue, and the axis written as
            // AxisB.
            File.WriteAllText(path, "\ufeff<ROOT><IMotion.SystemParameterDt><DriveModel>CDB044</DriveModel><DSPVersionNo>2.0</DSPVersionNo><Parameter>"
                + "<P><Axis>AxisB</Axis><Assortment>5</Assortment><No>3</No><ValueType>INTEGER16</ValueType><Value>-2</Value><DefautValue>4</DefautValue><Max>9</Max></P>"
                + "<P Type=\"Unknown\"><Axis>0</Axis></P></Parameter></IMotion.SystemParameterDt></ROOT>");

            var read = ParameterHelper.Deserialize<ParameterManagement>(path).Single();

            Assert.Equal(("CDB044", "2.0"), (read.DriveModel, read.DSPVersion));
            // The second P element, with Type Unknown, is dropped, so exactly one parameter
            // remains.
            var p = read.GetParameters().Single();
            // AxisB reads as axis 1, Assortment 5 as the index and No 3 as the sub-index.
            Assert.Equal("1:5.3 INTEGER16 ~9", $"{p.Axis}:{p.Index}.{p.SubIndex} {p.DataType} ~{p.Max}");
            // ValueType INTEGER16 makes both the value and the default read back as Int16.
            Assert.Equal((short)-2, p.EEPValue);
            Assert.Equal((short)4, p.DEFValue);
        }

        [Fact]
        public void UnsupportedOrUnreadableFilesFail()
        {
            var path = TempFile(".pm");
            File.WriteAllText(path, "not xml");

            Assert.False(ParameterHelper.Export(TempFile(".xlsx"), NewManager(NewParameter(0, 1, 0, 1, 0))));
            // Text that is not XML and a file that does not exist both give null rather than an
            // exception.
            Assert.Null(ParameterHelper.Deserialize<ParameterManagement>(path));
            Assert.Null(ParameterHelper.Deserialize<ParameterManagement>(TempFile(".pm")));
        }
    }
}
