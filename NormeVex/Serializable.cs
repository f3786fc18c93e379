using System;

namespace NormeVex
{
    /// <summary>
    /// Base of the classes saved with SettingsManager (XmlSerializer).
    /// </summary>
    [Serializable]
    public abstract class Serializable
    {
    }
}
