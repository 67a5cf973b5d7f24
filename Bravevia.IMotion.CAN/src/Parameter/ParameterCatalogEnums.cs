/*
 * Enumerations describe where a catalog row came from, which of its columns have been read back
 * from the drive (as combinable bit flags), and which column a read reply is merged into.
 */
using System;

namespace Bravevia.IMotion.CAN.Parameter
{
    /// <summary>参数表行的来源：CAN PR 参数表或 EtherCAT CoE 对象字典。</summary>
    public enum ParameterCatalogKind
    {
        CanPr,
        EtherCat
    }

    /// <summary>参数行各列是否已从驱动器读回（按位组合）。</summary>
    [Flags]
    public enum ParameterCatalogReadedStatus : byte
    {
        None = 0,
        CurrentValueReaded = 1,
        DefaultReaded = 2,
        MinReaded = 4,
        MaxReaded = 8,
        AttributeReaded = 16,
        /// <summary>
        /// All five read flags combined, which is 0x1F.
        /// </summary>
        AllReadedForDisplay = CurrentValueReaded | DefaultReaded | MinReaded | MaxReaded | AttributeReaded
    }

    /// <summary>读参数回复合并到的目标列（0x1A1..0x1A5）。</summary>
    public enum ParameterReadMergeDestination
    {
        Value,
        Default,
        Min,
        Max,
        Attribute
    }
}
