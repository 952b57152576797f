/// <summary>
/// Reference count of a cached object.
/// </summary>
public interface IRefCounter
{
    int refCount { get; }

    void Retain();

    void Release();
}
