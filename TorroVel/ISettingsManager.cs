using System;

namespace TorroVel
{
    /// <summary>
    /// Settings are read from DataManager by the response parser, so Load must have run before any
    /// reply is parsed.
    /// </summary>
    public interface ISettingsManager
    {
        Settings Settings { get; }

        void Load();

        // Nell'app android serve un func per recuperare le impostazioni
        // dalla core.md
        Func<string, string> AndroidGetSettings { set;}
    }
}
