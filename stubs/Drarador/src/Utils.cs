// Stand-in for the maker's platform library (Drarador.dll); not this product's code.
using System;
using System.Collections.Generic;
using System.IO;

namespace Drarador
{
    /// <summary>
    /// 通用帮助方法。
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// 路径帮助。
        /// </summary>
        public static class Path
        {
            public static string Combine(params string[] paths)
            {
                string result = string.Empty;
                foreach (string path in paths)
                {
                    result = System.IO.Path.Combine(result, path);
                }
                return result;
            }
        }

        /// <summary>
        /// 返回第一个元素；没有元素时返回默认值。
        /// </summary>
        public static T First<T>(IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                return item;
            }
            return default(T);
        }

        /// <summary>
        /// 所有元素都满足条件时为 true；没有元素时也为 true。
        /// </summary>
        public static bool TrueOfAll<T>(IEnumerable<T> items, Predicate<T> predicate)
        {
            foreach (T item in items)
            {
                if (!predicate(item))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 确保目录存在。
        /// </summary>
        public static void EnsureDirectory(string directory)
        {
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }
    }

    /// <summary>
    /// 参数检查。
    /// </summary>
    public static class ArgumentValidation
    {
        public static void CheckForNullReference(object value, string name)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }
    }

    /// <summary>
    /// 日期时间帮助。
    /// </summary>
    public static class DateTimeUtility
    {
        public static DateTime Now
        {
            get { return DateTime.Now; }
        }

        public static string Format(DateTime time)
        {
            return time.ToString("yyyy-MM-dd HH:mm:ss");
        }
    }

    /// <summary>
    /// XML 帮助。
    /// </summary>
    public static class XmlUtils
    {
        /// <summary>
        /// 读取 XPath 所指元素的内部文本；元素不存在时返回默认值。
        /// </summary>
        public static string ReadElementInnerText(System.Xml.XmlDocument document, string path, string @default)
        {
            System.Xml.XmlNode node = document.SelectSingleNode(path);
            return node == null ? @default : node.InnerText;
        }
    }

    /// <summary>
    /// 操作系统位数检查。
    /// </summary>
    public static class OSBitChecker
    {
        public static bool Is64BitOperatingSystem()
        {
            return Environment.Is64BitOperatingSystem;
        }
    }

    /// <summary>
    /// 平台异常基类。
    /// </summary>
    [Serializable]
    public class DraradorException : Exception
    {
        public DraradorException()
        {
        }

        public DraradorException(string message) : base(message)
        {
        }

        public DraradorException(string message, Exception inner) : base(message, inner)
        {
        }

        protected DraradorException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
