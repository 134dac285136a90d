// Stand-in for CustomSysCursors.dll, the game's Windows library that replaces the system mouse cursor
// with one of the game's own (by name: POINTER, TAKE, INSPECT, TALK, PUZZLE, FROZEN, MOVEUP, MOVEDOWN,
// MOVELEFT, MOVERIGHT) at a size in pixels (16, 32 or 48). There is no system cursor to change here:
// it keeps the cursor last set, for the host's dump and the tests. Compiled into Assembly-CSharp, where
// CursorContainer calls it.
public static class CustomSysCursors
{
    public static string Name { get; private set; }

    public static int Size { get; private set; }

    public static void SetCustomCursor(string name, int size)
    {
        Name = name;
        Size = size;
    }
}
