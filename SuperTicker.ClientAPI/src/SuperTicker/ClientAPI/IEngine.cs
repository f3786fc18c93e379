/*
 * Disposable engine contract, initialized with an IDataAccess, that opens projects by path and
 * raises OnGpi events.
 */
using System;

namespace SuperTicker.ClientAPI
{
    public interface IEngine : IDisposable
    {
        string Name { get; }
        string Version { get; }
        bool Initialize(IDataAccess dataAccess);
        IProject GetProject(string path);
        event EventHandler<GPIEventArgs> OnGpi;
    }
}
