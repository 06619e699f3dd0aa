// An enemy's state; anystate only matches any state.
public enum EnemyState { sleep, idle, move, attack, thrown, canThrow, hurt, transformed, dead, anystate }
