// Stand-in for the Google Mobile Ads Unity plugin (legacy GoogleMobileAds.Api): every ad loads and is watched to the end.
using System;

namespace GoogleMobileAds.Api
{
    // The plugin raises its events from the ad SDK, outside the call that caused them: here on the next frame.
    internal static class AdEvents
    {
        internal static void Post(Action a) { UnityEngine.Engine.Later(1, a); }

        internal static void Print(string line) { Console.Out.WriteLine("[Ads] " + line); }
    }

    public static class MobileAds
    {
        public static void Initialize(string appId) { AdEvents.Print("initialise " + appId); }
    }

    public class AdRequest
    {
        private AdRequest() { }

        public class Builder
        {
            public AdRequest Build() { return new AdRequest(); }
        }
    }

    public class AdSize
    {
        public static readonly AdSize Banner = new AdSize(320, 50);

        public AdSize(int width, int height)
        {
            Width = width;
            Height = height;
        }

        // In density-independent pixels.
        public int Width { get; }
        public int Height { get; }
    }

    public enum AdPosition
    {
        Top,
    }

    public class Reward : EventArgs
    {
        public string Type { get; set; }
        public double Amount { get; set; }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; }
    }

    public class RewardBasedVideoAd
    {
        private static RewardBasedVideoAd instance;
        private bool loaded;

        private RewardBasedVideoAd() { }

        public static RewardBasedVideoAd Instance { get { return instance ?? (instance = new RewardBasedVideoAd()); } }

        internal static void Reset() { instance = null; }

        public event EventHandler<EventArgs> OnAdLoaded;
        /// <summary>
        /// No load fails in this stub, so this event is never raised, and neither is the banner's;
        /// the real plugin raises it when the ad SDK has no ad to give.
        /// </summary>
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<Reward> OnAdRewarded;
        public event EventHandler<EventArgs> OnAdClosed;

        public void LoadAd(AdRequest request, string adUnitId)
        {
            AdEvents.Print("rewarded video: load " + adUnitId);
            AdEvents.Post(() =>
            {
                loaded = true;
                AdEvents.Print("rewarded video: loaded");
                OnAdLoaded?.Invoke(this, EventArgs.Empty);
            });
        }

        public bool IsLoaded() { return loaded; }

        public void Show()
        {
            if (!loaded)
            {
                AdEvents.Print("rewarded video: show, nothing loaded");
                return;
            }
            loaded = false;
            AdEvents.Print("rewarded video: show");
            AdEvents.Post(() =>
            {
                AdEvents.Print("rewarded video: watched to the end, rewarded");
                // The reward is always one "reward", while the real plugin passes the type and
                // amount set for the ad unit.
                OnAdRewarded?.Invoke(this, new Reward { Type = "reward", Amount = 1 });
                AdEvents.Print("rewarded video: closed");
                OnAdClosed?.Invoke(this, EventArgs.Empty);
            });
        }
    }

    public class BannerView
    {
        private readonly string adUnitId;
        private bool destroyed;

        public BannerView(string adUnitId, AdSize adSize, AdPosition position)
        {
            this.adUnitId = adUnitId;
            AdEvents.Print("banner " + adUnitId + ": created, " + adSize.Width + "x" + adSize.Height + " dp at " + position);
        }

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        public void LoadAd(AdRequest request)
        {
            AdEvents.Print("banner " + adUnitId + ": load");
            AdEvents.Post(() =>
            {
                if (destroyed)
                    return;
                AdEvents.Print("banner " + adUnitId + ": loaded");
                OnAdLoaded?.Invoke(this, EventArgs.Empty);
            });
        }

        /// <summary>
        /// Show and Hide only print here, and no banner is drawn.
        /// </summary>
        public void Show() { AdEvents.Print("banner " + adUnitId + ": shown"); }
        public void Hide() { AdEvents.Print("banner " + adUnitId + ": hidden"); }

        public void Destroy()
        {
            destroyed = true;
            AdEvents.Print("banner " + adUnitId + ": destroyed");
        }
    }
}
