// The donations on sale.
public enum IAPConsumableType { donate1, donate10 }
