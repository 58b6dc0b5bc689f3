// Stand-in for BepInEx's log source: prints "[Level  :Source] text" lines to the console.
namespace BepInEx.Logging;

public class ManualLogSource(string sourceName)
{
    public void LogInfo(object data) => Log("Info", data);

    public void LogWarning(object data) => Log("Warning", data);

    public void LogError(object data) => Log("Error", data);

    void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{sourceName}] {data}");
}
