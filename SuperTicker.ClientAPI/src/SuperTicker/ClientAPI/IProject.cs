/*
 * Disposable project contract exposing an id and its scenes keyed by string.
 */
using System;
using System.Collections.Generic;

namespace SuperTicker.ClientAPI
{
    public interface IProject:IDisposable
    {
        string Id { get; }
        Dictionary<string, IScene> Scenes { get; }
    }
}
