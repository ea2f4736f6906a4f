/// <summary>
/// The kind of object a cube type spawns; miniCube is another name for cube.
/// </summary>
public enum ObjTypeEnum { cube, miniCube = cube, animal, special }
