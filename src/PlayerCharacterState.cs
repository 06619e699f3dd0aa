// The player's forms; the mini is 0, the index saved as GameMngr.CurPlayerCharacter.
public enum PlayerCharacterState { mini, girl, rabbit, cat, squirrel }
