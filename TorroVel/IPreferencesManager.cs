/*
 * Contract for loading, holding and saving the app's Preferences object.
 */
namespace TorroVel
{
    public interface IPreferencesManager
    {
        Preferences Preferences { get; }

        void Load();

        void Save();
    }
}
