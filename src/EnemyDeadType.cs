// What happens to an enemy when it is beaten.
public enum EnemyDeadType { notDead, knockBack, canThrow, destroyAtPos, transformer }
