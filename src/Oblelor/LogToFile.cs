using Newtonsoft.Json;

namespace Oblelor
{
    /// <summary>A log of App_Data\Logs\{name}.log whose lines are objects in JSON.</summary>
    public class LogToFile
    {
        private readonly string _name;

        public LogToFile(string name)
        {
            _name = name;
        }

        public void Log(object obj) => Pos.LogFile.Log(_name, JsonConvert.SerializeObject(obj));
    }
}
