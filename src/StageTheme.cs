// A stage's look and music; the values start at 1 (bgm_stage[theme - 1]).
public enum StageTheme { mountain = 1, halloween, underground, sky }
