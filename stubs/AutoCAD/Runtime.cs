// Stand-in for AutoCAD's .NET API (not served here): plug-in entry points and the progress meter.
using System;

namespace Autodesk.AutoCAD.Runtime
{
    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class CommandMethodAttribute : Attribute
    {
        internal readonly string GlobalName;
        public CommandMethodAttribute(string globalName) { GlobalName = globalName; }
    }

    /// <summary>Prints its progress on the console.</summary>
    public class ProgressMeter : IDisposable
    {
        int limit, position;

        public void Start(string displayString) { Console.Write("\n" + displayString); }
        public void SetLimit(int max) { limit = max; }
        public void MeterProgress() { Console.Write(" {0}/{1}", ++position, limit); }
        public void Stop() { }
        public void Dispose() { }
    }
}
