/*
 * Compares two parameter lists by address (axis, index, sub-index), takes over the second list's
 * versions, and checks value limits. Uses ParameterFileTests.NewParameter, whose limits are -10 to
 * 100.
 */
using System.Linq;
using Bravevia.IMotion.Data;
using Bravevia.IMotion.Servo;
using Xunit;
using static Bravevia.IMotion.Tests.Servo.ParameterFileTests;

namespace Bravevia.IMotion.Tests.Servo
{
    /// <summary>
    /// Comparing two parameter sets, taking over the newer one, and the value limits.
    /// </summary>
    public class ParameterUtilTests
    {
        [Fact]
        public void DifferencesPairByAddressInAddressOrder()
        {
            // The drive list is out of address order; the file list lacks 1:2.0 and adds 0:3.0.
            var drive = new[] { NewParameter(1, 2, 0, 5, 0), NewParameter(0, 1, 0, 5, 0), NewParameter(0, 1, 1, 5, 0) };
            var file = new[] { NewParameter(0, 1, 1, 5, 0), NewParameter(0, 1, 0, 6, 0), NewParameter(0, 3, 0, 5, 0) };

            var changed = ParameterUtil.GetDifferences(drive, file);
            var all = ParameterUtil.GetDifferences(drive, file, true);

            // Without the flag only the pairs that differ appear: 0:1.0 modified (5 to 6), 0:3.0
            // added, 1:2.0 removed; the equal 0:1.1 is left out.
            Assert.Equal(new[] { "Modified", "Added", "Removed" }, changed.Select(p => p.DiffType.ToString()));
            // With true, the equal pair 0:1.1 is listed too, and each entry is named by whichever
            // side exists.
            Assert.Equal(new[] { "0:1.0", "0:1.1", "0:3.0", "1:2.0" }, all.Select(p => p.Parameter1 ?? p.Parameter2).Select(p => $"{p.Axis}:{p.Index}.{p.SubIndex}"));
            // With no first list, every entry of the second counts as added.
            Assert.Equal(ParameterDifferenceType.Added, ParameterUtil.GetDifferences(null, file).First().DiffType);
        }

        [Fact]
        public void AdaptedParametersTakeTheNewerValuesAndLimits()
        {
            var newer = NewParameter(0, 1, 0, 8, 2);
            newer.Max = 50;
            newer.Name = "new";

            var adapted = ParameterUtil.AdaptDifferences(ParameterUtil.GetDifferences(new[] { NewParameter(0, 1, 0, 5, 0) }, new[] { newer, NewParameter(0, 2, 0, 1, 0) }))
                .Cast<Parameter>().ToArray();

            // The newer parameter brings its name, values and Max 50, not only its value; 0:2.0 is
            // added unchanged.
            Assert.Equal(new[] { "0:1.0 new 8/2 -10~50", "0:2.0 P2.0 1/0 -10~100" },
                adapted.Select(p => $"{p.Axis}:{p.Index}.{p.SubIndex} {p.Name} {p.EEPValue}/{p.DEFValue} {p.Min}~{p.Max}"));
        }

        [Theory]
        [InlineData("100", true)]
        [InlineData("-11", false)]
        [InlineData("101", false)]
        [InlineData("1.5", false)]
        public void IntegerValuesMustLieWithinTheLimits(string value, bool legal)
        {
            // The limits are inclusive (100 passes, 101 fails), and 1.5 is refused because it is
            // not an integer.
            Assert.Equal(legal, NewParameter(0, 1, 0, 5, 0).IsValueLegal(value));
        }

        [Fact]
        public void SettingIsRefusedOnReadOnlyAndAllowedForTheCurrentValue()
        {
            var outOfRange = NewParameter(0, 1, 0, 500, 0);
            var readOnly = NewParameter(0, 1, 0, 5, 0, (ushort)(ParameterAttribute.Readonly | ParameterAttribute.Shared));
            var real = new Parameter { DataType = EC_DataType.REAL32, Max = 1 };

            // 500 lies outside the limits but is the current value, so setting it again is
            // allowed; 501 is refused.
            Assert.True(outOfRange.CanSetValue(500));
            Assert.False(outOfRange.CanSetValue(501));
            // A read-only parameter refuses even its current value.
            Assert.False(readOnly.CanSetValue(5));
            // A REAL32 parameter accepts 7.5 given as text, although its Max is 1.
            Assert.True(real.CanSetValue("7.5"));
        }
    }
}
