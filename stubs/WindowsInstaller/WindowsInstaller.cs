// Stand-in for Windows Installer (msiexec and its DTF API): only the members src/ calls. A Session
// writes its log lines and messages to a TextWriter, so what the installer would show can be read.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Deployment.WindowsInstaller
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CustomActionAttribute : Attribute
    {
    }

    public enum ActionResult { Success, Failure }

    public enum InstallMessage { ActionStart, Progress }

    public enum MessageResult { OK }

    public class Record
    {
        internal readonly object[] Fields;

        public Record(int fieldCount)
        {
            Fields = new object[fieldCount];
        }

        public object this[int field]
        {
            get { return Fields[field - 1]; }
            set { Fields[field - 1] = value; }
        }
    }

    /// <summary>
    /// The data Windows Installer hands a deferred action: key=value pairs split by ';'.
    /// </summary>
    public class CustomActionData : Dictionary<string, string>
    {
        public CustomActionData(string data)
        {
            foreach (var pair in data.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var at = pair.IndexOf('=');
                this[at < 0 ? pair : pair.Substring(0, at)] = at < 0 ? "" : pair.Substring(at + 1);
            }
        }
    }

    public class Session
    {
        private readonly TextWriter output;

        public Session(string customActionData, TextWriter output)
        {
            CustomActionData = new CustomActionData(customActionData);
            this.output = output;
        }

        public CustomActionData CustomActionData { get; }

        public void Log(string msg)
        {
            output.WriteLine(msg);
        }

        public MessageResult Message(InstallMessage messageType, Record record)
        {
            output.WriteLine($"{messageType}: {string.Join(" | ", record.Fields)}");
            return MessageResult.OK;
        }
    }
}
