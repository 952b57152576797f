using EF.Event;

namespace EF.Loader
{
    /// <summary>
    /// A loader whose result of type T goes to onComplete.
    /// </summary>
    public interface IResLoader<T>
    {
        Callback<T> onComplete { get; set; }
    }
}
