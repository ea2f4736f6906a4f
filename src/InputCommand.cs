/// <summary>
/// What a tap on the world does.
/// </summary>
public enum InputCommand { BUILD, DESTROY }
