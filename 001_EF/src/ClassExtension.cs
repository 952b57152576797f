using Logger = Template.Logger;

/// <summary>
/// Base of the framework's plain classes: log methods that join their arguments into one line.
/// </summary>
public class ClassExtension
{
    public void Debug(params object[] args)
    {
        Logger.Debug(string.Concat(args));
    }

    public void LInfo(params object[] args)
    {
        Logger.Info(string.Concat(args));
    }

    public void Error(params object[] args)
    {
        Logger.Error(string.Concat(args));
    }
}
