/// <summary>
/// Names a view: the type name of the manager that shows it (System) and the view's label (Value),
/// the UPPER_SNAKE form of its prefab's name.
/// </summary>
public class ViewEnum {

    public string System { get; private set; }
    public string Value { get; private set; }

    public ViewEnum(string system, string value) {
        System = system;
        Value = value;
    }
}
