// Which kind of scene the player is in.
public enum WhereIsPlayer { title, world, stage }
