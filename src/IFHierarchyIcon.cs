/// <summary>
/// Lets a type supply the path of an icon used in the editor.
/// </summary>
public interface IFHierarchyIcon
{
    string EditorIconPath { get; }
}
