/// <summary>
/// Adds nothing to UIBase; all its behaviour comes from the base class.
/// </summary>
public class UIBlock : UIBase
{
}
