using Services;

/// <summary>
/// Buys the donations through the store's billing service; a finished purchase thanks the player.
/// </summary>
public class IAPManager : MonoBehaviourExtend {
    public static IAPManager instance = null;

    public DonateManager donateManager;

    void Awake() {
        instance = this;
    }

    public void BuyConsumable(IAPConsumableType consumableType) {
        BillingService.Purchase(consumableType.ToString(), bought => {
            if (bought)
                donateManager.DonateCompleted();
        });
    }
}
