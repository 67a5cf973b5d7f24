/*
 * Compiles C# source text at run time with CodeDom and creates or calls classes from the result.
 * Compile and GetDynamicClassObjectFromString build the same options: four framework references,
 * in-memory DLL output, and extra references that AppendReferAssemblies reads from leading "//
 * import" comment lines. The source goes to the compiler verbatim as a snippet, so it must be a
 * complete compilation unit. Compile logs each error and returns null.
 * GetDynamicClassObjectFromString throws with the first error and otherwise instantiates the named
 * class. InvokeMethod calls a public parameterless method on a new instance, and
 * GetDynamicClassObjectFromFile reads the source from disk first.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using Microsoft.CSharp;

namespace Bravevia.IMotion.Lib
{
    public class DynamicCompilation
    {
        /// <summary> 
        /// 调用程序集中的一个类中的方法 
        /// </summary> 
        /// <param name="className">类名</param> 
        /// <param name="methodName">方法名</param> 
        public static object InvokeMethod(Assembly assembly, string className, string methodName)
        {
            // Uses the public parameterless constructor and a case-sensitive full class name;
            // CreateInstance returns null when the name is not in the assembly.
            object instance = assembly.CreateInstance(className, false, BindingFlags.Default, null, null, CultureInfo.CurrentCulture, null);
            var type = assembly.GetType(className);
            // GetMethod with only a name finds a public method and throws AmbiguousMatchException
            // when overloads share that name; Invoke passes no arguments, so the method must take
            // none.
            var minfo = type.GetMethod(methodName);
            return minfo.Invoke(instance, null);
        }

        /// <summary>
        ///     根据源字符串，编译程序集
        /// </summary>
        /// <param name="code">源字符串</param>
        /// <param name="className">全类名</param>
        /// <param name="assemblyName">程序集名,file=AssemblyName.Dll</param>
        /// <returns></returns>
        public static Assembly Compile(string code, string className, string assemblyName)
        {
            CSharpCodeProvider provider = new CSharpCodeProvider();
            // CodeBase is a file URI, and after GetDirectoryName it still starts with a
            // six-character scheme prefix, which Substring removes; the resulting directory is the
            // base for relative import paths.
            string folder = Path.GetDirectoryName(typeof(DynamicCompilation).Assembly.CodeBase).Substring(6);

            CompilerParameters options = new CompilerParameters();
            options.ReferencedAssemblies.Add("System.dll");
            options.ReferencedAssemblies.Add("System.Core.dll");
            options.ReferencedAssemblies.Add("System.Data.dll");
            options.ReferencedAssemblies.Add("System.Xml.dll");

            // 检查是否将程序集保存到内存
            options.GenerateInMemory = true;
            options.GenerateExecutable = false;

            // 设置输出程序集名称，若为空则默认保存到内存
            if (!string.IsNullOrEmpty(assemblyName))
            {
                options.OutputAssembly = assemblyName;
            }

            // 添加引用，从源码中查找需引用的程序集
            AppendReferAssemblies(options, code, folder);

            // If compilable the Source
            CodeSnippetCompileUnit compilableCode = new CodeSnippetCompileUnit(code);

            // Compile Assembly from Source Text
            CompilerResults results = provider.CompileAssemblyFromDom(options, compilableCode);

            // 获取编译消息
            if (results.Errors.Count == 0)
                return results.CompiledAssembly;

            // Each error text is logged at Medium level and null is returned, so callers must
            // check for null.
            for (int i = 0; i < results.Errors.Count; i++)
            {
                LogHelper.Info(results.Errors[i].ErrorText, LogLevel.Medium);
            }
            return null;
        }

        /// <summary>
        ///     从文件中的Code中创建类对象
        /// </summary>
        /// <param name="path">脚本路径</param>
        /// <param name="className">全类名</param>
        /// <param name="assemblyName">程序集名</param>
        /// <returns></returns>
        public static object GetDynamicClassObjectFromFile(string path, string className, string assemblyName)
        {
            // Relative paths resolve against the application base directory, not the current
            // directory.
            if (!Path.IsPathRooted(path))
            {
                path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
            }
            // The script file is decoded with code page 936, not UTF-8.
            string content = File.ReadAllText(path, Encoding.GetEncoding(936));
            return GetDynamicClassObjectFromString(content, className, assemblyName);
        }

        /// <summary>
        ///     从文件中的Code中创建类对象
        /// </summary>
        /// <param name="content">脚本内容</param>
        /// <param name="className">全类名</param>
        /// <param name="assemblyName">程序集名</param>
        /// <returns></returns>
        public static object GetDynamicClassObjectFromString(string content, string className, string assemblyName)
        {
            CSharpCodeProvider provider = new CSharpCodeProvider();
            string folder = Path.GetDirectoryName(typeof(DynamicCompilation).Assembly.CodeBase).Substring(6);

            CompilerParameters options = new CompilerParameters();
            options.ReferencedAssemblies.Add("System.dll");
            options.ReferencedAssemblies.Add("System.Core.dll");
            options.ReferencedAssemblies.Add("System.Data.dll");
            options.ReferencedAssemblies.Add("System.Xml.dll");

            // 检查是否将程序集保存到内存
            options.GenerateInMemory = true;
            options.GenerateExecutable = false;

            // 设置输出程序集名称，若为空则默认保存到内存
            if (!string.IsNullOrEmpty(assemblyName))
            {
                options.OutputAssembly = assemblyName;
            }

            // 添加引用，从源码中查找需引用的程序集
            AppendReferAssemblies(options, content, folder);

            // If compilable the Source
            CodeSnippetCompileUnit compilableCode = new CodeSnippetCompileUnit(content);

            // Compile Assembly from Source Text
            CompilerResults results = provider.CompileAssemblyFromDom(options, compilableCode);

            // 获取编译消息
            if (results.Errors.Count == 0)
                return results.CompiledAssembly.CreateInstance(className, false, BindingFlags.Default, null, null, CultureInfo.CurrentCulture, null);
            // Only the first compiler message is reported, as the exception message.
            throw new Exception(results.Errors[0].ErrorText);
        }

        /// <summary>
        ///     添加引用程序集
        /// </summary>
        /// <param name="compilerParameters">编译选项</param>
        /// <param name="code">脚本代码</param>
        /// <param name="folder">工作目录</param>
        private static void AppendReferAssemblies(CompilerParameters compilerParameters, string code, string folder)
        {
            if (!string.IsNullOrEmpty(code))
            {
                int pos = 0;
                int idx;
                // Scans from the top and stops at the first line that starts with using, so import
                // lines must come before the usings; a final line with no newline is never read.
                // Example: "// import Foo.dll" adds folder\Foo.dll, while an absolute path is
                // added unchanged.
                while ((idx = code.IndexOf('\n', pos)) >= 0)
                {
                    string line = code.Substring(pos, idx - pos).Trim();
                    pos = idx + 1;
                    if (line.StartsWith("using"))
                        break;
                    if (line.StartsWith("//"))
                    {
                        line = line.Substring(2).TrimStart();
                        // The word import is matched ignoring case, and the assembly name starts
                        // after its six letters.
                        if (line.StartsWith("import", StringComparison.CurrentCultureIgnoreCase))
                        {
                            line = line.Substring(6).TrimStart();
                            // Names starting with System stay bare and are resolved by the
                            // compiler; other relative names are joined to the library folder.
                            if (!Path.IsPathRooted(line) && !line.StartsWith("System", StringComparison.CurrentCultureIgnoreCase)) line = Path.Combine(folder, line);
                            compilerParameters.ReferencedAssemblies.Add(line);
                        }
                    }
                }
            }
        }
    }
}
