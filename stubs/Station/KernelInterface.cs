// Stand-in for the test station's kernel interface (QC.QTMDotNetKernelInterface): the attributes
// that mark test classes, steps and parameters, and the environment a test class is given.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace QC.QTMDotNetKernelInterface
{
    public enum ParameterIOType { Input, Output, In = Input, Out = Output, OUTPUT = Output }

    public enum DisplayHints { Choice, DropDownList }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter | AttributeTargets.Method, AllowMultiple = true)]
    public class QTMParameterAttribute : Attribute
    {
        public QTMParameterAttribute() { }
        public QTMParameterAttribute(ParameterIOType ioType) { IOType = ioType; }
        public ParameterIOType IOType { get; set; }
        public string TestList { get; set; }
        public string Description { get; set; }
        public string DefaultValue { get; set; }
        public int NumberOfElements { get; set; }
        public DisplayHints DisplayHint { get; set; }
        public string Constraints { get; set; }
        public string ArgumentName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class QTMTestAttribute : Attribute
    {
        public string Description { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class QTMTestClassAttribute : Attribute { }
}

namespace QC.QTMDotNetKernelInterface.Context
{
    /// <summary>Device settings read from XML; the plug-in reads none of its members.</summary>
    public class DeviceConfiguration { }
}

namespace QC.QTMDotNetKernelInterface.Environment
{
    public class QSPRTest
    {
        protected QSPRTest(QSPREnvironment env) { Env = env; }
        protected QSPREnvironment Env { get; private set; }
    }

    /// <summary>What the station hands a test class: its slot, global variables, debug output.</summary>
    public class QSPREnvironment
    {
        public int SchedulerID;
        public readonly GlobalVariables GlobalVariable = new GlobalVariables();
        public readonly DebugMessages DebugMessage = new DebugMessages();
        public readonly TestInfo QTMInfo = new TestInfo();
    }

    public class GlobalVariables
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public bool SetGlobalVariable(string name, string value)
        {
            lock (values) values[name] = value;
            return true;
        }

        public void GetGlobalVariable(string name, out string value)
        {
            lock (values) value = values.TryGetValue(name, out value) ? value : "";
        }
    }

    public class DebugMessages
    {
        public void Write(string window, string text)
        {
            Console.Out.WriteLine("[" + window + "] " + text);
        }

        public void Write(string window, string text, TraceLevel level)
        {
            Write(window, text);
        }
    }

    public class TestInfo
    {
        public void SetErrorCode(string errorCode)
        {
            Console.Out.WriteLine("[ErrorCode] " + errorCode);
        }
    }
}
