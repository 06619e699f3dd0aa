// The four sides.
public enum Directions { top, right, bottom, left }
