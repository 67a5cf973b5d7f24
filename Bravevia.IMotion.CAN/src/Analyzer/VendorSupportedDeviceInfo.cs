/*
 * Immutable pair of a model name and an optional image path relative to the vendor support folder;
 * a null model name is stored as an empty string.
 */
namespace Bravevia.IMotion.CAN.Analyzer
{
    /// <summary>可用型号条目信息：型号名称与 AnalyzerVendorSupport 下的图片相对路径。</summary>
    public sealed class VendorSupportedDeviceInfo
    {
        public VendorSupportedDeviceInfo(string modelName, string? imageRelativeUnderAnalyzerVendorSupport)
        {
            ModelName = modelName ?? string.Empty;
            ImageRelativeUnderAnalyzerVendorSupport = imageRelativeUnderAnalyzerVendorSupport;
        }

        public string ModelName { get; }

        public string? ImageRelativeUnderAnalyzerVendorSupport { get; }
    }
}
