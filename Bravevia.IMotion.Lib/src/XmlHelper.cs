/*
 * Reads typed values from XML child elements by trying several candidate names in turn, and
 * gathers elements across several tag names. Text is trimmed and converted through a Convert
 * extension with a fallback value.
 */
using System;
using System.Linq;
using System.Xml;

namespace Bravevia.IMotion.Lib
{
    /// <summary>
    ///     Xml辅助
    /// </summary>
    public static class XmlHelper
    {
        /// <summary>
        ///     按名称顺序取第一个存在的子节点内容（不区分大小写）
        /// </summary>
        public static T GetFieldsContent<T>(this XmlNode root, params string[] names) where T : IComparable
        {
            // Uses default(T) as the fallback, so an absent field gives null for strings and zero
            // for numbers.
            return GetFieldsContent(root, names, default(T));
        }

        /// <summary>
        ///     按名称顺序取第一个存在的子节点内容，无法转换时返回默认值
        /// </summary>
        public static T GetFieldsContent<T>(this XmlNode root, string[] names, T @default) where T : IComparable
        {
            foreach (string name in names)
            {
                // Only direct children are checked, and names are tried in the given order. For
                // example, with DSPVersion and DSPVersionNo both present, DSPVersion wins.
                XmlNode node = root.ChildNodes.Cast<XmlNode>().FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
                if (node != null)
                {
                    // Once a node is found, later names are not tried, even if this node's text
                    // fails to convert.
                    return node.InnerText.Trim().Convert(@default);
                }
            }
            return @default;
        }

        /// <summary>
        ///     按多个标签名查找元素
        /// </summary>
        public static XmlElement[] GetElementsByTagNames(this XmlDocument document, params string[] names)
        {
            // Results are grouped by name in the order given, and are in document order within
            // each name. An element matched by two listed names appears twice.
            return names.SelectMany(p => document.GetElementsByTagName(p).OfType<XmlElement>()).ToArray();
        }
    }
}
