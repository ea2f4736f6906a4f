/// <summary>
/// Plain callbacks handed between the game's components.
/// </summary>
public delegate void Callback();
public delegate void Callback<T>(T arg);
