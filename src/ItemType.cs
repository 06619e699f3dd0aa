// What a pickup gives the player.
public enum ItemType { coin, potion, carrot, mouse, acorn, star }
