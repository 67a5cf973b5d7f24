namespace Bravevia.IMotion.CAN.Common
{
    /// <summary>工作区三列：左、中、右（数值即列序号）。</summary>
    internal enum WorkspacePane
    {
        Primary = 0,
        Middle = 1,
        Secondary = 2
    }
}
