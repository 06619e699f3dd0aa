// When a stool starts moving.
public enum StoolMoveCondition { always, playerOnTop }
