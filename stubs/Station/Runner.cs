// Stand-in for the test station's runner: loads SwDownload.dll from this program's folder and runs
// the steps of a text file, one line at a time, on one slot (scheduler ID 0).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using QC.QTMDotNetKernelInterface;
using QC.QTMDotNetKernelInterface.Environment;

namespace Station
{
    public class Runner
    {
        private readonly Assembly plugin;
        private readonly QSPREnvironment env = new QSPREnvironment { SchedulerID = 0 };
        private readonly Dictionary<string, object> instances = new Dictionary<string, object>();

        public Runner(Assembly plugin) { this.plugin = plugin; }

        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Station.exe STEPS");
                return 2;
            }
            string dir = Path.GetDirectoryName(typeof(Runner).Assembly.Location);
            Runner runner = new Runner(Assembly.LoadFrom(Path.Combine(dir, "SwDownload.dll")));
            return runner.Run(File.ReadAllLines(args[0]));
        }

        /// <summary>Runs the lines in order: 0 when every step passed, 1 otherwise, 2 on a line it cannot run.</summary>
        public int Run(IEnumerable<string> lines)
        {
            bool allPassed = true;
            int number = 0;
            foreach (string line in lines)
            {
                number++;
                List<string> words = Split(line);
                if (words.Count == 0 || words[0].StartsWith("#"))
                    continue;
                try
                {
                    if (words[0] == "gv" && words.Count == 3)
                        env.GlobalVariable.SetGlobalVariable(words[1], words[2]);
                    else if (words[0] == "set" && words.Count == 3)
                        SetProperty(words[1], words[2]);
                    else
                        allPassed &= RunStep(words);
                }
                catch (ArgumentException e)
                {
                    Console.Out.WriteLine("line " + number + ": cannot run \"" + line + "\": " + e.Message);
                    return 2;
                }
            }
            return allPassed ? 0 : 1;
        }

        private void SetProperty(string name, string value)
        {
            object test = Instance(name, out string member);
            PropertyInfo property = test.GetType().GetProperty(member);
            if (property == null || !property.CanWrite)
                throw new ArgumentException("no property " + name);
            property.SetValue(test, Convert(value, property.PropertyType));
        }

        private bool RunStep(List<string> words)
        {
            object test = Instance(words[0], out string step);
            List<string> args = words.Skip(1).ToList();
            MethodInfo method = test.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m.Name == step && m.ReturnType == typeof(bool))
                .OrderBy(m => m.GetParameters().Count(p => !p.IsOut) == args.Count ? 0 : 1)
                .FirstOrDefault();
            if (method == null)
                throw new ArgumentException("no step " + words[0]);
            ParameterInfo[] parameters = method.GetParameters();
            object[] values = new object[parameters.Length];
            int next = 0;
            for (int i = 0; i < parameters.Length; i++)
            {
                if (parameters[i].IsOut)
                    continue;
                if (next < args.Count)
                    values[i] = Convert(args[next++], parameters[i].ParameterType);
                else if (parameters[i].HasDefaultValue)
                    values[i] = parameters[i].DefaultValue;
                else
                    throw new ArgumentException("missing argument " + parameters[i].Name);
            }
            if (next < args.Count)
                throw new ArgumentException("too many arguments");

            bool passed;
            try
            {
                passed = (bool)method.Invoke(test, values);
            }
            catch (TargetInvocationException e)
            {
                Console.Out.WriteLine("[Station] " + e.InnerException.GetType().Name + ": " + e.InnerException.Message);
                passed = false;
            }
            Console.Out.WriteLine((passed ? "PASS " : "FAIL ") + words[0]);
            for (int i = 0; i < parameters.Length; i++)
                if (parameters[i].IsOut)
                    Console.Out.WriteLine("out " + parameters[i].Name + " = " + Format(values[i]));
            foreach (PropertyInfo property in test.GetType().GetProperties())
            {
                bool output = property.GetCustomAttributes<QTMParameterAttribute>().Any(a => a.IOType == ParameterIOType.Output);
                if (output && property.CanRead)
                    Console.Out.WriteLine("out " + property.Name + " = " + Format(property.GetValue(test)));
            }
            return passed;
        }

        private object Instance(string qualified, out string member)
        {
            int dot = qualified.IndexOf('.');
            if (dot < 1)
                throw new ArgumentException("expected Class.Member");
            string name = qualified.Substring(0, dot);
            member = qualified.Substring(dot + 1);
            if (!instances.TryGetValue(name, out object test))
            {
                Type type = plugin.GetTypes().FirstOrDefault(t => t.Name == name && typeof(QSPRTest).IsAssignableFrom(t));
                if (type == null)
                    throw new ArgumentException("no test class " + name);
                test = Activator.CreateInstance(type, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { env }, null);
                instances[name] = test;
            }
            return test;
        }

        private static object Convert(string text, Type type)
        {
            type = type.IsByRef ? type.GetElementType() : type;
            try
            {
                if (type == typeof(string))
                    return text;
                if (type.IsEnum)
                    return Enum.Parse(type, text);
                if (type == typeof(char))
                    return char.Parse(text);
                return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException || e is ArgumentException)
            {
                throw new ArgumentException("\"" + text + "\" is not a " + type.Name);
            }
        }

        private static string Format(object value)
        {
            return System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>Splits a line into words; double quotes hold a word with spaces, "" is an empty word.</summary>
        private static List<string> Split(string line)
        {
            List<string> words = new List<string>();
            int i = 0;
            while (i < line.Length)
            {
                if (char.IsWhiteSpace(line[i])) { i++; continue; }
                if (line[i] == '"')
                {
                    int end = line.IndexOf('"', i + 1);
                    if (end < 0) end = line.Length;
                    words.Add(line.Substring(i + 1, end - i - 1));
                    i = end + 1;
                }
                else
                {
                    int start = i;
                    while (i < line.Length && !char.IsWhiteSpace(line[i])) i++;
                    words.Add(line.Substring(start, i - start));
                }
            }
            return words;
        }
    }
}
