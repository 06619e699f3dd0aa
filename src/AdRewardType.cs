// What a rewarded video ad gives: one life or three.
public enum AdRewardType { life, life3 }
