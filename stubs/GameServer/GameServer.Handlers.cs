// Stand-in for the game's server: the answers to the 17 paths, from the request, the account and the datasheet.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using GunStrider;
using IxriVo;

namespace GameServerStandIn
{
    public partial class GameServer
    {
        // Error codes the client acts on.
        public const int ErrLowGold = 2;        // BuyGun, BuyAdvance: the client's own code for too little gold
        public const int ErrNameTaken = 2;      // Rename
        public const int ErrLoginAgain = 1;     // Bind: the platform id belongs to another account

        const int DevResultOk = 123;
        const int LeaderBoardPage = 10;
        const int AddGoldAmount = 100000;
        // What a new account owns (the client's defaults, GunStageStarter).
        const string DefaultGunKey = "Default";
        const string DefaultShapeId = "PC_Male";

        class Run
        {
            public GunAccount Account;
            public StageStartInfo StartInfo;
            public int GoldBonus;
            public bool Finished;
            public int PureGold;
            public bool VideoGiven;
        }

        readonly Dictionary<string, GunAccount> mAccounts = new Dictionary<string, GunAccount>();
        // account id -> the platform ids of its friends (SocialInfo)
        readonly Dictionary<string, List<string>> mFriends = new Dictionary<string, List<string>>();
        readonly Dictionary<string, Run> mRuns = new Dictionary<string, Run>();

        GunGameData Data { get { return mData.Data; } }

        void RegisterHandlers()
        {
            On<C_Login>("Login", (s, req) => Login(req));
            On<C_SyncFlags>("SyncFlags", (s, req) => { s.Account.BitFlags = req.BitFlags; return new S_SyncFlags(); });
            On<C_Dev>("Dev", Dev);
            On<C_StageStart>("StageStart", StageStart);
            On<C_StageResult>("StageResult", StageResult);
            On<C_StageVideoAds>("StageVideo", StageVideo);
            On<C_LeaderBoard>("LeaderBoard", (s, req) => new S_LeaderBoard
            {
                AdditionalRank = req.AdditionalRank,
                Data = Board(s.Account, req.Difficulty, req.RankStart, req.RankStop),
            });
            On<C_PurchasePrepare>("PurchasePrepare", (s, req) => new S_PurchasePrepare { ServerKey = ShopItem(req.ProductId).productId + "_" + NewId() });
            On<C_Purchase>("Purchase", Purchase);
            On<C_BuyGun>("BuyGun", (s, req) => new S_BuyGun { Account = Buy(s.Account, req.GunId, Data.GunData, s.Account.Guns) });
            On<C_BuyAdvance>("BuyAdvance", (s, req) => new S_BuyAdvance { Account = Buy(s.Account, req.AdvanceId, Data.PlayerAdvanceData, s.Account.Advances) });
            On<C_Achieve>("Achieve", Achieve);
            On<C_AchieveFlag>("AchieveFlag", (s, req) =>
            {
                s.Account.AchieveMeasure.Flags |= 1 << (int)req.Flag;
                UpdateAchievements(s.Account, 0);
                return new S_Achieve { Account = s.Account };
            });
            On<C_Rename>("Rename", Rename);
            On<C_Bind>("Bind", Bind);
            On<C_SocialInfo>("SocialInfo", (s, req) => { SetSocialInfo(s.Account, req.SocialInfo); return new S_SocialInfo(); });
            On<C_RegPush>("RegPush", (s, req) => { s.Account.PushId = req.Id; return new S_RegPush { RegId = req.Id }; });
        }

        static string NewId()
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant();
        }

        //------------------------------------------------ Login, accounts

        // The account of the platform id wins, then the account id; otherwise a new account.
        object Login(C_Login req)
        {
            GunAccount account = null;
            if (string.IsNullOrEmpty(req.PlatformId) == false)
                account = mAccounts.Values.FirstOrDefault(x => x.PlatformIds.Contains(req.PlatformId));
            if (account == null && string.IsNullOrEmpty(req.AccountId) == false)
                mAccounts.TryGetValue(req.AccountId, out account);
            if (account == null)
                account = NewAccount(req.PlatformName);
            if (string.IsNullOrEmpty(req.PlatformId) == false && account.PlatformIds.Contains(req.PlatformId) == false)
                account.PlatformIds.Add(req.PlatformId);

            var session = new Session { Id = NewId(), Account = account };
            mSessions[session.Id] = session;

            var rsp = new S_Login
            {
                SessionId = session.Id,
                CipherKey = Convert.ToBase64String(RandomNumberGenerator.GetBytes(16)),
                Account = account,
                Datasheet = req.DatasheetHash2 == mData.Sheet.Hash2 ? null : mData.Sheet,
                ServerNow = LDateTime.LocalNow,
                Token = mDevAccounts.Contains(account.Id) ? DevResultOk : 0,
            };
            // Only the ranking difficulties have boards.
            if (StageId.IsRanking(req.LastRankingStageId) && StageId.GetDifficulty(req.LastRankingStageId) != StageDifficulty.Easy)
                rsp.RankingData = Board(account, StageId.GetDifficulty(req.LastRankingStageId), 0, 0);
            return rsp;
        }

        GunAccount NewAccount(string name, string id = null)
        {
            var account = new GunAccount { Id = id ?? NewId(), Gold = mData.StartGold };
            account.UserInfo.Name = string.IsNullOrEmpty(name) == false && NameTaken(name, null) == false ? name : NewName();
            account.Guns[DefaultGunKey] = 1;
            account.Shapes.Add(DefaultShapeId);
            account.Backgrounds.Add(Data.BackgroundList.GetDefaultBackground());
            UpdateAchievements(account, 0);
            mAccounts[account.Id] = account;
            return account;
        }

        string NewName()
        {
            for (int n = mAccounts.Count + 1; ; ++n)
            {
                string name = "Player" + n;
                if (NameTaken(name, null) == false)
                    return name;
            }
        }

        bool NameTaken(string name, GunAccount except)
        {
            return mAccounts.Values.Any(x => x != except && string.Equals(x.UserInfo.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        object Rename(Session s, C_Rename req)
        {
            string name = UserNameValidator.Validate(req.NewName ?? string.Empty).Trim();
            if (name.Length == 0)
                throw new ServerError(ErrGeneric);
            if (NameTaken(name, s.Account))
                throw new ServerError(ErrNameTaken);
            s.Account.UserInfo.Name = name;
            s.Account.SetNameChanged();
            return new S_Rename { NewName = name };
        }

        object Bind(Session s, C_Bind req)
        {
            if (string.IsNullOrEmpty(req.PlatformId) == false)
            {
                if (mAccounts.Values.Any(x => x != s.Account && x.PlatformIds.Contains(req.PlatformId)))
                    throw new ServerError(ErrLoginAgain);
                if (s.Account.PlatformIds.Contains(req.PlatformId) == false)
                    s.Account.PlatformIds.Add(req.PlatformId);
            }
            SetSocialInfo(s.Account, req.SocialInfo);
            return new S_Bind { Account = s.Account };
        }

        void SetSocialInfo(GunAccount account, SocialInfo info)
        {
            if (info == null)
                return;
            account.UserInfo.Thumbnail = info.Thumbnail;
            mFriends[account.Id] = info.Friends ?? new List<string>();
        }

        //------------------------------------------------ Stages

        object StageStart(Session s, C_StageStart req)
        {
            var account = s.Account;
            var info = req.StartInfo;
            GunGameData.GunDataT gun;
            if (Data.GunData.TryGetValue(GunGameData.MergeKeyLevel(info.GunKey, account.GetGunLevel(info.GunKey)), out gun) == false)
                gun = Data.GunData[GunGameData.MergeKeyLevel(DefaultGunKey, 1)];
            var extra = info.VideoAdsId == null ? null : Data.StageVideoAds.Find(x => x.id == info.VideoAdsId);
            GunGameData.ShapeDataT shape;
            Data.PlayerData.TryGetValue(info.ShapeId ?? DefaultShapeId, out shape);
            var stat = GetPlayerStat(account, gun, shape, extra);

            var run = new Run { Account = account, StartInfo = info, GoldBonus = stat.goldBonus };
            string runId = NewId();
            mRuns[runId] = run;
            return new S_StageStart { RunInfo = new StageRunInfo { RunId = runId, StartInfo = info }, PlayerStat = stat };
        }

        // As PlayerStat.FromAccount: the gun, the shape, the extra (a video ad's) and the account's advances.
        PlayerStat GetPlayerStat(GunAccount account, GunGameData.GunDataT gun, GunGameData.ShapeDataT shape, GunGameData.StatValues extra)
        {
            var stat = new PlayerStat();
            stat.Add(gun);
            stat.Add(shape);
            stat.Add(extra);
            foreach (var advance in account.Advances)
                stat.Add(Data.PlayerAdvanceData.GetAdvanceData(advance.Key, advance.Value));
            return stat;
        }

        Run GetRun(Session s, string runId)
        {
            Run run;
            if (runId == null || mRuns.TryGetValue(runId, out run) == false || run.Account != s.Account)
                throw new ServerError(ErrGeneric);
            return run;
        }

        object StageResult(Session s, C_StageResult req)
        {
            var run = GetRun(s, req.RunId);
            if (run.Finished)
                throw new ServerError(ErrGeneric);
            run.Finished = true;

            var account = s.Account;
            int stageId = run.StartInfo.StageId;
            bool ranking = StageId.IsRanking(stageId);
            var prev = account.GetStageRecord(stageId);
            bool cleared = account.Records.ContainsKey(stageId);
            var rsp = new S_StageResult { Account = account, GoldInfo = new StageGoldInfo { GoldBonus = run.GoldBonus } };

            if (req.StageFailed == false)
            {
                int gold, firstClearGold;
                mData.GetStageGold(stageId, out gold, out firstClearGold);
                run.PureGold = gold;
                rsp.GoldInfo.Gold = gold * (100 + run.GoldBonus) / 100;
                rsp.FirstClear = ranking == false && cleared == false;
                rsp.GoldInfo.FirstClearGold = rsp.FirstClear ? firstClearGold : 0;
                account.Gold += rsp.GoldInfo.Gold + rsp.GoldInfo.FirstClearGold;

                rsp.PrevRank = RankOf(account, stageId);
                rsp.IsNewRecord = cleared == false || req.Record.Point > prev.Point;
                if (rsp.IsNewRecord)
                    account.Records[stageId] = req.Record;
                rsp.CurrRank = RankOf(account, stageId);
            }
            account.BitFlags = req.BitFlags;
            UpdateAchievements(account, req.Record.TotalKill);
            return rsp;
        }

        // The video ad after a cleared run pays the run's gold once more.
        object StageVideo(Session s, C_StageVideoAds req)
        {
            var run = GetRun(s, req.RunId);
            if (run.Finished == false || run.VideoGiven)
                throw new ServerError(ErrGeneric);
            run.VideoGiven = true;
            s.Account.Gold += run.PureGold;
            return new S_StageVideoAds { Account = s.Account, Gold = run.PureGold };
        }

        //------------------------------------------------ Ranking

        List<GunAccount> Ranked(int stageId)
        {
            return mAccounts.Values.Where(x => x.GetStageRecord(stageId).Point > 0)
                .OrderByDescending(x => x.GetStageRecord(stageId).Point).ThenBy(x => x.Id, StringComparer.Ordinal).ToList();
        }

        int RankOf(GunAccount account, int stageId)
        {
            return Ranked(stageId).IndexOf(account) + 1;
        }

        // Global ranks start..stop (without them, a page around the player's rank), the player and
        // the friends who have a record.
        LeaderBoardData Board(GunAccount me, StageDifficulty difficulty, int start, int stop)
        {
            int stageId = StageId.Ranking(difficulty);
            var ranked = Ranked(stageId);
            List<string> friends;
            mFriends.TryGetValue(me.Id, out friends);

            var data = new LeaderBoardData { Difficulty = difficulty, MyRank2 = ranked.IndexOf(me) + 1 };
            if (start <= 0)
            {
                start = Math.Max(1, data.MyRank2 - LeaderBoardPage / 2);
                stop = start + LeaderBoardPage - 1;
            }
            for (int i = 0; i < ranked.Count; ++i)
            {
                var account = ranked[i];
                var entry = new LeaderBoardData.Entry
                {
                    Rank = i + 1,
                    Item = new LeaderBoardData.Item { User = account.UserInfo, Record = account.GetStageRecord(stageId) },
                };
                if (start <= i + 1 && i + 1 <= stop)
                    data.Globals[account.Id] = entry;
                if (account == me || (friends != null && account.PlatformIds.Any(friends.Contains)))
                    data.Friends[account.Id] = entry;
            }
            return data;
        }

        //------------------------------------------------ Shop, upgrades

        GunGameData.ShopDataT ShopItem(string productId)
        {
            GunGameData.ShopDataT item;
            if (productId == null || Data.ShopData.TryGetValue(productId, out item) == false)
                throw new ServerError(ErrGeneric);
            return item;
        }

        // A paid product (one with the store's receipt) is granted once; the ad item pays its gold
        // once its cool-down (data, seconds) has passed.
        object Purchase(Session s, C_Purchase req)
        {
            var account = s.Account;
            var item = ShopItem(req.ProductId);
            if (item.type == ShopItemType.Ads)
            {
                if (account.AdShownTime + int.Parse(item.data) > LDateTime.LocalNow)
                    throw new ServerError(ErrGeneric);
                account.AdShownTime = LDateTime.LocalNow;
                account.Gold += item.bonusGold;
                return new S_Purchase { Account = account, BonusGold = item.bonusGold };
            }

            if (string.IsNullOrEmpty(req.Receipt))
                throw new ServerError(ErrGeneric);
            if (account.AlreadyPurchased(item.productId))
                return new S_Purchase { Account = account };
            account.Purchases.Add(item.productId);
            switch (item.type)
            {
                case ShopItemType.PC:
                    if (account.Shapes.Contains(item.data) == false)
                        account.Shapes.Add(item.data);
                    break;
                case ShopItemType.Gun:
                    account.Guns[item.data] = Math.Max(1, account.GetGunLevel(item.data));
                    break;
                case ShopItemType.Muffler:
                    account.Flags |= GunAccount.AccountFlags.Muffler;
                    break;
            }
            account.PaidGold += item.bonusGold;
            return new S_Purchase { Account = account, BonusGold = item.bonusGold };
        }

        // Buys the next level of a gun or an advance with gold; a level sold in the shop can't be.
        GunAccount Buy<T>(GunAccount account, string id, Dictionary<string, T> data, Dictionary<string, int> levels) where T : GunGameData.StatValues
        {
            int level;
            string key = GunGameData.SplitKeyLevel(id ?? string.Empty, out level);
            T row;
            int current;
            levels.TryGetValue(key, out current);
            if (data.TryGetValue(id ?? string.Empty, out row) == false || level != current + 1)
                throw new ServerError(ErrGeneric);
            var gun = row as GunGameData.GunDataT;
            if (gun != null && gun.isInAppPurchase)
                throw new ServerError(ErrGeneric);
            int price = gun != null ? gun.price : (row as GunGameData.PlayerAdvanceDataT).price;
            if (account.TotalGold < price)
                throw new ServerError(ErrLowGold);
            int fromGold = Math.Min(account.Gold, price);
            account.Gold -= fromGold;
            account.PaidGold -= price - fromGold;
            levels[key] = level;
            return account;
        }

        //------------------------------------------------ Achievements

        // Counts each achievement's measure and completes the steps the count reaches.
        void UpdateAchievements(GunAccount account, int kills)
        {
            foreach (var pair in Data.AchievementData.GroupByIds())
            {
                string measure = mData.GetMeasure(pair.Key);
                int count;
                account.AchieveMeasure.Counts.TryGetValue(pair.Key, out count);
                AchievementCondition condition;
                if (measure == "EnemyKill")
                    count += kills;
                else if (measure == "StageClear")
                    count = account.GetMaxClearedStageId();
                else if (Enum.TryParse(measure, out condition))
                    count = account.AchieveMeasure.HaveFlag(condition) ? 1 : 0;
                account.AchieveMeasure.Counts[pair.Key] = count;

                var steps = pair.Value;
                int completed = 0;
                while (completed < steps.Count && steps[completed].value <= count)
                    ++completed;
                var info = account.GetAchievementStepInfo(pair.Key);
                account.Achievements[pair.Key] = new AchievementStepInfo(Math.Max(completed, info.CompletedStep), info.RewardReceivedStep).Value;
            }
        }

        object Achieve(Session s, C_Achieve req)
        {
            var account = s.Account;
            var step = Data.AchievementData.Find(x => x.id == req.AchieveId && x.step == req.Step);
            var info = account.GetAchievementStepInfo(req.AchieveId);
            if (step == null || step.rewardType == AchievementReward.None || req.Step <= info.RewardReceivedStep || req.Step > info.CompletedStep)
                throw new ServerError(ErrGeneric);
            if (step.rewardType == AchievementReward.Gold)
                account.Gold += int.Parse(step.rewardValue);
            else if (account.HaveBackgroundAsset(step.rewardValue) == false)
                account.Backgrounds.Add(step.rewardValue);
            account.Achievements[req.AchieveId] = new AchievementStepInfo(info.CompletedStep, req.Step).Value;
            return new S_Achieve { Account = account };
        }

        //------------------------------------------------ Developer commands

        object Dev(Session s, C_Dev req)
        {
            var account = s.Account;
            if (req.Command == "AuthDev")
            {
                if (DevCode != null && req.IntArg == DevCode.Value)
                    mDevAccounts.Add(account.Id);
                else
                    mDevAccounts.Remove(account.Id);
                return new S_Dev { Result = mDevAccounts.Contains(account.Id) ? DevResultOk : 0 };
            }
            if (mDevAccounts.Contains(account.Id) == false)
                throw new ServerError(ErrGeneric);

            switch (req.Command)
            {
                case "ResetAccount":
                    // a new account under the same id, name and platform ids
                    var fresh = NewAccount(null, account.Id);
                    fresh.UserInfo = account.UserInfo;
                    fresh.PlatformIds = account.PlatformIds;
                    foreach (var session in mSessions.Values.Where(x => x.Account == account))
                        session.Account = fresh;
                    account = fresh;
                    break;
                case "AddGold":
                    account.Gold += AddGoldAmount;
                    break;
                case "StageAllClear":
                    foreach (var stage in Data.StageData.Where(x => StageId.IsStaging(x.Key) && account.Records.ContainsKey(x.Key) == false))
                        account.Records[stage.Key] = new StageRecord { Point = 1000, TotalKill = 10, Seconds = stage.Value.endTime, ShapeId = DefaultShapeId };
                    UpdateAchievements(account, 0);
                    break;
                case "RevokeDev":
                    mDevAccounts.Remove(account.Id);
                    break;
                case "GetAllBg":
                    account.Backgrounds = Data.BackgroundList.Select(x => x.asset).ToList();
                    break;
                case "GetAllChar":
                    account.Shapes = Data.PlayerData.Keys.ToList();
                    break;
                case "ResetPurchases":
                    account.Purchases.Clear();
                    break;
                case "ResetCooltime":
                    account.AdShownTime = 0;
                    break;
                case "ResetRenameCool":
                    account.Flags &= ~GunAccount.AccountFlags.NameChanged;
                    break;
                default:
                    throw new ServerError(ErrGeneric);
            }
            return new S_Dev { Result = mDevAccounts.Contains(account.Id) ? DevResultOk : 0, Account = account };
        }
    }
}
