// The full-screen videos the game plays.
public enum VideoClipType { opening }
