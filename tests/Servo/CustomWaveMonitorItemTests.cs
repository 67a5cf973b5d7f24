/*
 * Checks that when the hex address or the integer type of a custom wave monitor item changes,
 * every handler of its change notifications already sees the rebuilt wave item, so a bound view
 * never reads a stale address or width.
 */
using System.Collections.Generic;
using Bravevia.IMotion.Servo;
using Xunit;

namespace Bravevia.IMotion.Tests.Servo
{
    public class CustomWaveMonitorItemTests
    {
        [Fact]
        public void ViewsNotifiedOfAnAddressOrTypeChangeReadTheNewWaveItem()
        {
            var item = new CustomWaveMonitorItem { AddressHex = "10" };
            var seen = new List<string>();
            item.PropertyChanged += (s, e) => seen.Add($"{e.PropertyName}:{item.PickWaveItem.Address:X}/{item.PickWaveItem.DataBits}");

            item.AddressHex = "1A2B";
            item.IntegerType = IntegerTypeEnum.Int32;

            // Each setter raises three notifications, in this order: wave item, trigger address,
            // then the property itself; Int32 raises the data bits from 16 to 32.
            Assert.Equal(new[] { "PickWaveItem:1A2B/16", "TriggerAddress:1A2B/16", "AddressHex:1A2B/16",
                "PickWaveItem:1A2B/32", "TriggerAddress:1A2B/32", "IntegerType:1A2B/32" }, seen);
        }
    }
}
