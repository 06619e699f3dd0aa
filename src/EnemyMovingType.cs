// How an enemy moves.
public enum EnemyMovingType { stop, walk, followPlayer, pingpongH, pingpongV, pingpongGround, throughGroundAndWalk, throughGroundAndGoback, fallDownAndWalk, fallDown, flyParabolic, flyParabolicReverse, jumpToPlayer }
