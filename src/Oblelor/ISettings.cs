namespace Oblelor
{
    public interface ISettings
    {
        string Get(string key, string defaultValue = null);
        void Update(string key, object value);
    }
}
