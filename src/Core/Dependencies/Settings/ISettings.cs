/*
 * Key-value settings store for strings, floats and ints. Callers can check IsExist, read or write
 * by key, delete one key or all keys, and call Save.
 */
namespace Assets.Core.Dependencies.Settings
{
    public interface ISettings
    {
        bool IsExist(string key);
        string GetString(string key);
        float GetFloat(string key);
        int GetInt(string key);

        void SetString(string key, string value);
        void SetFloat(string key, float value);
        void SetInt(string key, int value);

        void DeleteAll();
        void DeleteKey(string key);

        void Save();
    }
}
