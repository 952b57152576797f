/// <summary>
/// Counts Retain and Release calls; a Release that brings the count to exactly zero calls the
/// virtual OnZeroRef.
/// </summary>
public class RefCounter : IRefCounter
{
    public int refCount { get; private set; }

    public RefCounter()
    {
    }

    public void Retain()
    {
        refCount++;
    }

    public void Release()
    {
        refCount--;
        if (refCount == 0)
        {
            OnZeroRef();
        }
    }

    public virtual void OnZeroRef()
    {
    }
}
