// The stage player's life state.
public enum PlayerState { active, recovering, hurt, dead }
