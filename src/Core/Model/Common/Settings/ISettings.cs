/*
 * Key-value settings store with typed getters and setters for string, float and int, IsExist to
 * test a key, deletion of one key or all keys, and a separate Save.
 */
namespace Assets.Core.Model.Common.Settings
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
