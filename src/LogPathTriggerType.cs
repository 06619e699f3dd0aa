// What a log path trigger does.
public enum LogPathTriggerType { connect, warp, exit }
