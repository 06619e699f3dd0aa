// The way the screen fader goes.
public enum FadeInOut { fadeIn, fadeOut }
