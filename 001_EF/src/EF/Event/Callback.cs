namespace EF.Event
{
    public delegate void Callback();

    public delegate void Callback<T>(T arg);

    public delegate void Callback<T1, T2>(T1 arg1, T2 arg2);

    public delegate void VoidDelegate<T>(T arg);

    public delegate bool BoolDelegate<T>(T arg);
}
