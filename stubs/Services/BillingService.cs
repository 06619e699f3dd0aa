// Stand-in for the app store's billing service that the game's IAPManager calls: it reaches no
// store and answers that nothing was bought. Only a test's own call to SucceedNextPurchase lets
// one purchase succeed.
using System;

namespace Services {
    public static class BillingService {
        static bool succeedNext;

        public static void SucceedNextPurchase() {
            succeedNext = true;
        }

        /// <summary>Engine.Reset calls this so a purchase set to succeed does not leak into the next run.</summary>
        public static void Reset() {
            succeedNext = false;
        }

        public static void Purchase(string productId, Action<bool> onDone) {
            bool bought = succeedNext;
            succeedNext = false;
            onDone(bought);
        }
    }
}
