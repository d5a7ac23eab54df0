namespace GunStrider
{
    public enum EnemyType
    {
        Speed = 0,
        Balance = 1,
        Tanker = 2,
    }

    public enum ShotAnimType
    {
        Normal = 0,
        DoubleHand = 1,
        SkillShot = 2,
    }

    public enum ShopItemType
    {
        Gold = 0,
        Gun = 1,
        Muffler = 2,
        PC = 3,     // a player shape
        Ads = 4,    // a rewarded ad; its data is the cool-down in seconds
    }

    // One-time achievement conditions the client reports (C_AchieveFlag).
    public enum AchievementCondition
    {
        SeeCredit = 0,
        FBLike = 1,
        FBShare = 2,
    }

    public enum AchievementReward
    {
        None = 0,
        Gold = 1,
        Asset = 2,  // a background asset
    }

    // Member names are the ads' placement ids (zone.ToString()).
    public enum AdvertiseZone
    {
        shop_ads = 0,
        stage_prepare = 1,
        stage_result = 2,
    }

    public enum AdsProvider
    {
        None = 0,
        UnityAds = 1,
        AdColony = 2,
    }

    public enum StoreType
    {
        GooglePlayStore = 0,
        AppleAppStore = 1,
    }
}
