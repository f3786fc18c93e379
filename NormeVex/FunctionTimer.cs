using System;
using System.Diagnostics;
using BLSoft;

namespace NormeVex
{
    /// <summary>
    /// Logs how long the block it guards took, as a Performance entry.
    /// </summary>
    public sealed class FunctionTimer : IDisposable
    {
        private readonly string name;
        private readonly Stopwatch watch = Stopwatch.StartNew();

        public FunctionTimer(string name)
        {
            this.name = name;
        }

        public void Dispose()
        {
            ErrorLog.Log(ErrorLogType.Performance, name, $"{watch.ElapsedMilliseconds} ms");
        }
    }
}
