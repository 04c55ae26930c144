namespace Syriren.Game.Actor.Objects
{
    /// <summary>
    /// Animation indexes of the door's animation set (Door.cs).
    /// </summary>
    public static class GfxEnums
    {
        public const int DOOR_SIDE_CLOSED = 0;
        public const int DOOR_SIDE_HALF_CLOSED = 1;
        public const int DOOR_SIDE_OPENING = 2;
        public const int DOOR_TOP_CLOSED = 3;
        public const int DOOR_TOP_HALF_CLOSED = 4;
        public const int DOOR_TOP_OPENING = 5;
    }
}
