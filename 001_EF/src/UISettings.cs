/*
 * Loads the UI settings table from the path set in the constructor and fills list and dict with
 * one UISetting per data row, keyed by id; onComplete runs after parsing.
 */
using EF.Event;
using EF.Setting;

public class UISettings : SettingBase<UISetting>
{
    public static readonly UISettings Instance = new UISettings();
    

    public UISettings()
    {
        path = "external/100/Settings/UI.csv";
    }

    public void Initialize(Callback onComplete)
    {
        Load(path, delegate (string content)
        {
            table = new Table(content, ',');
            // Row 1 gives, for each column, the first argument ConvertCell receives with each
            // cell; rows 0 and 2 are skipped, and data starts at row 3.
            string[] tabs = table.lines[1];
            for (int i = 3; i < table.lines.Count; i++)
            {
                string[] line = table.lines[i];
                var t = new UISetting();
                t.id = (string)ConvertCell(tabs[0], line[0]);
                t.name = (string)ConvertCell(tabs[1], line[1]);
                t.layer = (int)ConvertCell(tabs[2], line[2]);

                list.Add(t);
                // Dictionary.Add throws on a repeated id, so ids must be unique.
                dict.Add(line[0], t);
            }

            



            if (onComplete != null)
            {
                onComplete();
                onComplete = null;
            }
        });
    }

    public bool Contains(string key)
    {
        return dict.ContainsKey(key);
    }

    public UISetting Get(string key)
    {
        dict.TryGetValue(key, out UISetting ret);
        return ret;
    }
    
}
