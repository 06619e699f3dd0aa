// How a map portal carries the player.
public enum StagePortalType { hole, canon, logpath, vineLadder, propellerCliff }
