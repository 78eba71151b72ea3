/// <summary>
/// A singleton that remembers the id passed to the latest EnterModule call, readable through
/// currentModule.
/// </summary>
public class ModuleManager
{
    public static readonly ModuleManager Instance = new ModuleManager();

    public string currentModule { get; private set; }

    private ModuleManager() { }

    public void EnterModule(string moduleId, bool record = true)
    {
        currentModule = moduleId;
    }
}
