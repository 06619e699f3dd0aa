// Stand-in for the ad service the game's AdManager calls: it shows nothing. Every ad reports that it
// was watched to the end and closed, unless a test sets NextResult to make the next one report a
// skipped or failed ad.
using System;

namespace Services {
    public enum AdResult { Finished, Skipped, Failed }

    public static class AdService {
        /// <summary>
        /// What the next ad reports; it goes back to Finished once used.
        /// </summary>
        public static AdResult NextResult = AdResult.Finished;

        public static void Show(string placement, Action<AdResult> onClosed) {
            AdResult result = NextResult;
            NextResult = AdResult.Finished;
            onClosed(result);
        }
    }
}
