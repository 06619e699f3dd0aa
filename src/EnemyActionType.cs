// What an enemy's contact does.
public enum EnemyActionType { none, killEnemy, killPlayer, throwEnemy }
