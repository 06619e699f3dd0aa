// What the stage player is doing; normal until its first move.
public enum PlayerMoveState { normal, idle, walk, run, jump, doubleJump, wallJump, climb, climbJump }
