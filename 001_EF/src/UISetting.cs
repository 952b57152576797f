/// <summary>
/// One UI settings row; ToString labels each field in brackets, with U+FEFF characters placed
/// before the labels.
/// </summary>
public class UISetting
{
    public string id;
    public string name;
    public int    layer;

    public override string ToString()
    {
        return "\uFEFF\uFEFFid [" + id + "] "
             + "\uFEFFname [" + name + "] "
             + "\uFEFFlayer [" + layer + "] "
            ;
    }
}
