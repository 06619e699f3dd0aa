// Enemies a magic pot may spawn; each name is a prefab of the PrefabInventory.
public enum MagicPotCanSpawnEnemy { enemy_walnut }
