/// <summary>
/// Where a spawned block comes from: placed by the user, generated with a new world, or loaded.
/// </summary>
public enum CubeSpawnEnum { user, generate, loading }
