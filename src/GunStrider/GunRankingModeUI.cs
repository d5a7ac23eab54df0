/*
 * Runs the ranking-mode lobby screen. It shows a Normal or Hard leaderboard on a friends or global
 * tab, lets the player pick a character shape and a background, and starts the ranking stage,
 * sometimes after a video ad. Leaderboards live in a static per-difficulty cache that outlives the
 * screen. RefreshLeaderBoard either redraws from that cache or sends a server request. A server
 * reply either replaces the whole board (SetLeaderBoardData, then UpdateScrollView) or adds one
 * page of global ranks (AppendGlobalRanking), which LoadAdditionalRank requests from the top or
 * bottom of the list. Start must run first, because it creates the scroll views, the model viewer
 * and the equipment that every later call uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using IxriVo;

namespace GunStrider
{
/// <summary>
/// Leaderboard and loadout screen; its per-instance state is built in Start, while the cache,
/// thumbnails and the player's ranks are static and shared with code that has no screen open.
/// </summary>
public class GunRankingModeUI : GunUIBase
{
	//==========================================
	// SortedEntry / LeaderBoardCache
	//==========================================
	private class SortedEntry
	{
		public string AccountId;
		public int Rank;
		public UserInfo UserInfo;
		public StageRecord Record;

		public SortedEntry()
		{
		}

		/// <summary>
		/// The account id comes from the key of the board entry, because GetEntries passes the key
		/// and value separately.
		/// </summary>
		public SortedEntry(string accountId, LeaderBoardData.Entry entry)
		{
			AccountId = accountId;
			Rank = entry.Rank;
			UserInfo = entry.Item.User;
			Record = entry.Item.Record;
		}
	}

	/// <summary>
	/// Reloading stops duplicate requests, DataLoaded stays false until a full board arrives or
	/// after an error, and LastUpdateTime is compared with LeaderBoardReloadIntervalSec to decide
	/// on a reload.
	/// </summary>
	private class LeaderBoardCache
	{
		public StageDifficulty Difficulty;
		public bool Reloading;
		public int LastUpdateTime;
		public bool DataLoaded;

		public List<SortedEntry> Globals;
		public List<SortedEntry> Friends;
	}

	//==========================================
	// Private
	//==========================================
	private const int LeaderBoardReloadIntervalSec = 1800;

	/// <summary>
	/// Only Normal and Hard have entries, so every lookup by difficulty must use one of these two
	/// keys.
	/// </summary>
	static private Dictionary<StageDifficulty, LeaderBoardCache> mLeaderBoardCache = new Dictionary<StageDifficulty, LeaderBoardCache>() {
		{ StageDifficulty.Normal, new LeaderBoardCache()
			{
				Difficulty = StageDifficulty.Normal,
			}
		},
		{ StageDifficulty.Hard, new LeaderBoardCache()
			{
				Difficulty = StageDifficulty.Hard,
			}
		},
	};

	private StageDifficulty mSelectedDifficulty = StageDifficulty.Normal;
	private GunRankingScrollView mLeaderBoardScroll;
	/// <summary>
	/// Maps account id to its row object so UpdateScrollView can find a row to scroll to; it is
	/// rebuilt on each redraw and extended when a page is appended.
	/// </summary>
	private Dictionary<string, GameObject> mScrollItems;

	private Transform mDifficultyScroll;

	private GunRadioUI mRankListBackgroundRadio;

	private GunRadioUI mTabSeparator;
	private GunUIItemList mTabLabel;
	private bool mShowFriends;

	private EquipmentData mEquipment;
	private GunModelViewer mModelViewer;

	private GunScrollView mBgScroll;
	private string mSelectedBgAsset;
	private Dictionary<string, GameObject> mBgItems;

	private UIWidget mReloadIcon;
	/// <summary>
	/// Set when Start is pressed; it blocks a second start and keeps network error dialogs from
	/// showing during the stage transition.
	/// </summary>
	private bool mStarting = false;

	private SortedEntry mScrollFirstItem;

	/// <summary>
	/// Account id to thumbnail. It is filled only from friends lists and the player, so a global
	/// row gets a thumbnail only for an account seen in some friends list.
	/// </summary>
	private static Dictionary<string, string> mThumbnails = new Dictionary<string, string>();

	/// <summary>
	/// Each row's icon background is picked by hashing the account id modulo these four names, so
	/// an account keeps the same colour across redraws.
	/// </summary>
	private static readonly string[] IconBack = { "Red", "Blue", "Green", "Yellow" };

	//==========================================
	// Public
	//==========================================
	static public StageDifficulty MyRankType;
	/// <summary>
	/// Set by UpdateMyRank; MyRankType records which difficulty these two ranks belong to.
	/// </summary>
	static public int MyGlobalRank;
	static public int MyFriendRank;

	//==========================================
	// Public
	//==========================================
	public override void LocalizeDynamic()
	{
		SetAccountInfo();
	}

	void Start()
	{
		// The equipment must exist before ChangePlayerShape and SetAccountInfo run below, because
		// both read and change it.
		mEquipment = EquipmentData.FromInventory(Gun.Account, Gun.LocalData.RecentGunKey, Gun.LocalData.RecentShapeId);
		
		ButtonAction("Navigation/Back", ()=>OnBackButton());
		ButtonAction("Select_Difficulty/Button_Arrow_L", ()=>OnDifficultyButton(-1));
		ButtonAction("Select_Difficulty/Button_Arrow_R", ()=>OnDifficultyButton(+1));
		ButtonAction("Button_Start/Label", ()=>OnStartButton());
		ButtonAction("Shop_Button/Background", ()=>OnShopButton());

		ButtonAction("Ranking/Tab/Friend/Label", ()=>OnTabButton(true));
		ButtonAction("Ranking/Tab/Global/Label", ()=>OnTabButton(false));

		// mScrollItems is created here, before RefreshLeaderBoard, because UpdateScrollView clears
		// and fills it.
		mLeaderBoardScroll = new GunRankingScrollView(this, gameObject, "Ranking/ScrollView");
		mScrollItems = new Dictionary<string, GameObject>();
		mDifficultyScroll = gameObject.FindChild<Transform>("Select_Difficulty/ScrollView/Content");
		mRankListBackgroundRadio = new GunRadioUI(gameObject,
			"Ranking/Background_Diehard", "Ranking/Background_Nightmare");
		mTabSeparator = new GunRadioUI(gameObject,
			"Ranking/Tab/SeparateLine L", "Ranking/Tab/SeparateLine R");
		mTabLabel = new GunUIItemList(gameObject,
			"Ranking/Tab/Friend/Label", "Ranking/Tab/Global/Label");
		
		mModelViewer = new GunModelViewer(gameObject.FindChild("Character_Model"),ChangePlayerShape);
		mModelViewer.InitPlayerList();
		
		InitBgScroll();

		// Applies the saved shape, which also decides whether the start button or the shop button
		// is shown.
		ChangePlayerShape(0, mEquipment.ShapeData.id);

		// Zero means no difficulty has been saved yet.
		if (Gun.LocalData.RecentRankingDifficulty == 0)
		{
			// NormalModeへの切り替え
			Gun.LocalData.RecentRankingDifficulty = StageDifficulty.Normal;
		}

		// Difficulty and tab must be restored before RefreshLeaderBoard, which reads both.
		mSelectedDifficulty = Gun.LocalData.RecentRankingDifficulty;
		mShowFriends = Gun.LocalData.RecentLeaderBoardFriends;

		RefreshLeaderBoard();
		SetAccountInfo();

		Gun.UserGuide.OnRankingModeUI(gameObject);
		mModelViewer.EnableNameClick();
	}

	public override void Close(bool immediate = false)
	{
		mModelViewer.Clear();
		base.Close(immediate);
	}

	public override void OnAccountUpdated(GunAccount prevAccount)
	{
		// Runs the shape check again, so start, shop and lock visibility follow the updated
		// inventory.
		ChangePlayerShape(0, mEquipment.ShapeData.id);
		SetAccountInfo();
	}

	private void OnDifficultyButton(int change)
	{
		// At either end of the range the click only buzzes; UpdateScrollUIStatus also disables
		// those arrows.
		if ((mSelectedDifficulty == StageDifficulty.Normal && change < 0)
			|| (mSelectedDifficulty == StageDifficulty.Hard   && change > 0))
		{
			Gun.Assets.BuzzSound.Play();
			return;
		}

		Gun.Assets.UISound1.Play();

		// Steps by one between neighbouring difficulties, for example Normal with +1 gives Hard.
		var next = (StageDifficulty)((int)mSelectedDifficulty + change);

		if (mSelectedDifficulty == next)
		{
			return;
		}

		mSelectedDifficulty = next;

		RefreshLeaderBoard();

		Gun.UserGuide.OnChangeDifficulty(gameObject);
	}

	private void OnTabButton(bool friends)
	{
		Gun.Assets.UISound1.Play();

		// Clicking the tab already shown plays the sound but does not reload or redraw.
		if (mShowFriends != friends)
		{
			mShowFriends = friends;
			RefreshLeaderBoard();
		}
	}

	private void UpdateScrollUIStatus()
	{
		// The index is the difficulty value minus one; it positions the content and selects the
		// matching entry of the two-entry background radio.
		int difficultyIndex = (int)mSelectedDifficulty - 1;

		float currX = mDifficultyScroll.localPosition.x;
		// Each difficulty panel is 250 units wide, so index 1 slides the content to x = -250.
		float destX = -250f * difficultyIndex;

		if (LMath.IsEqual(currX, destX) == false)
		{
			var scrollCurve = Gun.Assets.StageViewScroll;

			// Tweens over 0.3 seconds from the position captured now, shaped by the scroll curve;
			// no tween runs if the content is already in place.
			this.FloatLerp(0f, 1f, 0.3f,
				(f) =>
				{
					float t = scrollCurve.Evaluate(f);
					var x = LMath.Lerp(currX, destX, t);
					mDifficultyScroll.localPosition = new Vector3(x, 0f, 0f);
				});
		}

		mRankListBackgroundRadio.Change(difficultyIndex);

		// Index 0 is the friends tab and 1 the global tab, matching the order of the separator and
		// label lists.
		int tabIndex = mShowFriends ? 0 : 1;
		mTabSeparator.Change(tabIndex);
		mTabLabel.ScaleTabLabel(tabIndex);

		gameObject.FindChild<UIButton>("Select_Difficulty/Button_Arrow_L").isEnabled = (StageDifficulty.Normal < mSelectedDifficulty);
		gameObject.FindChild<UIButton>("Select_Difficulty/Button_Arrow_R").isEnabled = (mSelectedDifficulty < StageDifficulty.Hard);
	}

	private void RefreshLeaderBoard()
	{
		UpdateScrollUIStatus();

		var cache = mLeaderBoardCache[mSelectedDifficulty];

		// Reloads when nothing has been loaded or the data is older than the interval; data loaded
		// at time T is reused until T + 1800 and reloaded after that.
		bool mustReload = cache.DataLoaded == false
			|| cache.LastUpdateTime + LeaderBoardReloadIntervalSec < LDateTime.Now;

		if (mustReload)
		{
			// A request already in flight will redraw the list when it answers, so no second
			// request is sent.
			if (cache.Reloading == false)
			{
				ReloadLeaderBoard(cache);
			}
		}
		else
		{
			UpdateScrollView();
		}
	}

	/// <summary>
	/// The paging fields are sent only when all three are set; the defaults ask for the full board.
	/// The cache travels as userData so the error handler can reset its flags.
	/// </summary>
	private void ReloadLeaderBoard(
		LeaderBoardCache cache, int additionalRank = 0, int rankStart = 0, int rankStop = 0)
	{
		var pkt = new C_LeaderBoard();
		pkt.Difficulty = cache.Difficulty;

		if (additionalRank != 0 && rankStart > 0 && rankStop > 0)
		{
			pkt.AdditionalRank = additionalRank;
			pkt.RankStart = rankStart;
			pkt.RankStop = rankStop;
		}

		cache.Reloading = true;

		Gun.ServerComm.Send<S_LeaderBoard>("LeaderBoard",
			pkt, OnLeaderBoardSuccess, OnLeaderBoardError, cache);
	}

	private void OnLeaderBoardSuccess(S_LeaderBoard pkt, object userData)
	{
		// A nonzero AdditionalRank marks a paging reply; anything else replaces the whole board
		// and redraws it.
		if (pkt.AdditionalRank != 0)
		{
			AppendGlobalRanking(pkt.Data, pkt.AdditionalRank);
		}
		else
		{
			SetLeaderBoardData(pkt.Data);
			UpdateScrollView();
		}
	}

	private void OnLeaderBoardError(int e, object userData)
	{
		// Clearing DataLoaded makes the next refresh try again; the redraw then shows whatever
		// lists the cache still holds.
		var cache = (LeaderBoardCache)userData;
		cache.Reloading = false;
		cache.DataLoaded = false;
		UpdateScrollView();

		// The reset above still runs when the screen is closed or starting; only the dialog is
		// skipped.
		if (Gun.UIManager.IsValid(this) == false || mStarting)
		{
			// ダイアログが閉じられていたり、ゲーム開始処理に入っていたら表示しない
			return;
		}

		GunNetworkHandler.HandleError(e);
	}

	/// <summary>
	/// Static so a board can be stored without this screen. The time stamp and both lists come
	/// first, UpdateMyRank then merges the player into the friends list and reranks it, and
	/// thumbnails are gathered last.
	/// </summary>
	public static void SetLeaderBoardData(LeaderBoardData data)
	{
		var difficulty = data.Difficulty;
		var cache = mLeaderBoardCache[difficulty];
		cache.Reloading = false;
		cache.DataLoaded = true;
		cache.LastUpdateTime = LDateTime.Now;

		cache.Friends = GetEntries(data, true);
		cache.Globals = GetEntries(data, false);

		UpdateMyRank(difficulty, data.MyRank2);

		SetThumbnailData(cache);
	}

	/// <summary>
	/// Reloading is cleared before the checks below, so a dropped page does not block later paging.
	/// </summary>
	public void AppendGlobalRanking(LeaderBoardData data, int addDir)
	{
		var difficulty = data.Difficulty;
		var cache = mLeaderBoardCache[difficulty];
		cache.Reloading = false;

		// A page for a board that is no longer shown, or for a closed screen, is dropped.
		if (Gun.UIManager.IsValid(this) == false || mShowFriends || difficulty != mSelectedDifficulty)
		{
			return;
		}

		var entries = GetEntries(data, false);

		if (entries.Count == 0)
		{
			// An empty page marks the side it was requested for as an edge, the same way
			// UpdateScrollView marks the ends of a list.
			mLeaderBoardScroll.ShowLoadingMargin(addDir == -1, addDir == +1);
			return;
		}

		var currEntries = cache.Globals;

		// 表示上は反転して追加する
		if (addDir == -1)
		{
			// A top page arrives in ascending order; reversing it lets each entry be inserted at
			// index 0. Ranks 1..6 become 6..1, and inserting each at the front leaves 1..6 ahead
			// of 7.
			entries.Reverse();
		}

		foreach (var entry in entries)
		{
			var item = mLeaderBoardScroll.AttachItem(addDir == -1);
			SetRankItem(item, entry);
			mScrollItems[entry.AccountId] = item;

			if (addDir == -1)
			{
				currEntries.Insert(0, entry);
			}
			else
			{
				currEntries.Add(entry);
			}
		}

		// After appending, the top is an edge once the list starts at rank 1; the bottom is always
		// passed false here.
		bool topEdge = (currEntries.Count == 0) || (currEntries[0].Rank == 1);
		mLeaderBoardScroll.ShowLoadingMargin(topEdge, false);
	}
	
	/// <summary>
	/// Friend thumbnails are stored only when valid, but the player's own thumbnail is always
	/// written.
	/// </summary>
	private static void SetThumbnailData(LeaderBoardCache cache)
	{
		if (cache.Friends != null)
		{
			foreach (var entry in cache.Friends)
			{
				if (entry.UserInfo.Thumbnail.IsValid())
				{
					mThumbnails[entry.AccountId] = entry.UserInfo.Thumbnail;
				}
			}
		}

		mThumbnails[Gun.Account.Id] = Gun.Account.UserInfo.Thumbnail;
	}
	
	/// <summary>
	/// Rebuilds every row of the current tab from the cache and then scrolls to the requested
	/// account, or to the player if none is given; nothing scrolls if that account has no row.
	/// </summary>
	private void UpdateScrollView(string scrollToId = null)
	{
		if (Gun.UIManager.IsValid(this) == false)
		{
			// Closed
			return;
		}

		var cache = mLeaderBoardCache[mSelectedDifficulty];

		mLeaderBoardScroll.Clear();
		mScrollItems.Clear();

		var entries = (mShowFriends == false) ? cache.Globals : cache.Friends;

		if (entries == null || entries.Count == 0)
		{
			// No item.
			return;
		}

		foreach (var entry in entries)
		{
			var item = mLeaderBoardScroll.AttachItem(false);
			SetRankItem(item, entry);
			mScrollItems[entry.AccountId] = item;
		}

		// The friends list is complete, so paging margins are hidden on both sides. The global list
		// hides its top margin when it starts at rank 1.
		bool topEdge = (entries[0].Rank == 1) || mShowFriends;
		bool bottomEdge = mShowFriends;
		mLeaderBoardScroll.ShowLoadingMargin(topEdge, bottomEdge);

		if (scrollToId == null)
		{
			scrollToId = Gun.Account.Id;
		}

		GameObject target;

		if (mScrollItems.TryGetValue(scrollToId, out target))
		{
			mLeaderBoardScroll.ScrollTo(target, 0.5f);
		}
	}

	/// <summary>
	/// Each key becomes the entry's account id, and the rows keep the order in which the board's
	/// collection enumerates them.
	/// </summary>
	private static List<SortedEntry> GetEntries(LeaderBoardData data, bool friends)
	{
		var leaderBoard = (friends == false) ? data.Globals : data.Friends;

		return leaderBoard.Select(x => new SortedEntry(x.Key, x.Value))
			.ToList();
	}

	/// <summary>
	/// A record with Point of zero or less counts as no record: score, time and kills show "-" and
	/// the rank icon shows "-". A missing shape id falls back to the PC_Male icon, and the player's
	/// own row gets the highlighted background.
	/// </summary>
	private static void SetRankItem(GameObject itemObj, SortedEntry entry)
	{
		var record = entry.Record;
		bool valid = (0 < record.Point);

		SetRankIcon(itemObj, entry.Rank, valid);

		SetLabel(itemObj, "ID_Label", entry.UserInfo.Name);
		SetLabel(itemObj, "Score_Label", valid ? record.Point.ToCommaString() : "-");

		SetLabel(itemObj, "Detail_Info/Time/Label", valid ? LDateTime.TimeStr(record.Seconds) : "-");
		SetLabel(itemObj, "Detail_Info/Chain_Kill/Label", valid ? record.ChainKill.ToString() : "-");
		SetLabel(itemObj, "Detail_Info/Npc_Kill/Label", valid ? record.NpcKill.ToString() : "-");

		string charIconStr = "Background_Character_Icon_" + IconBack[LUtil.Hash(entry.AccountId) % IconBack.Length];

		SetSprite(itemObj, "Character_Icon/Background", charIconStr);

		string shapeId = !record.ShapeId.IsValid() ? "PC_Male" : record.ShapeId;
		SetSprite(itemObj, "Character_Icon/Icon", "Icon_Ranking_" + shapeId);

		string thumbnail;
		if (mThumbnails.TryGetValue(entry.AccountId, out thumbnail))
		{
			GunThumbnailHelper.Load(
				thumbnail,
				itemObj.FindChild<UITexture>("Character_Icon/Thumbnail"),
				itemObj.FindChild("Character_Icon/Icon"));
		}

		if(entry.AccountId == Gun.Account.Id)
		{
			itemObj.FindChild("Background").SetActive(false);
			itemObj.FindChild("Background_MyRank").SetActive(true);
		}
	}

	/// <summary>
	/// Ranks 1 to 3 have their own objects; the fourth object shows every rank from 4 up as a
	/// number (rank 12 shows "12") and shows "-" for rank 0.
	/// </summary>
	private static void SetRankIcon(GameObject itemObj, int rank, bool valid)
	{
		if (valid == false)
		{
			// 記録無し
			rank = 0;
		}

		var rank1 = itemObj.FindChild("Rank/1st");
		var rank2 = itemObj.FindChild("Rank/2nd");
		var rank3 = itemObj.FindChild("Rank/3rd");
		var rank4 = itemObj.FindChild("Rank/4th");

		rank1.SetActive(rank == 1);
		rank2.SetActive(rank == 2);
		rank3.SetActive(rank == 3);
		rank4.SetActive(rank >= 4 || rank == 0);

		if (rank >= 4)
		{
			rank4.GetComponent<UILabel>().text = rank.ToString();
		}
		else if (rank == 0)
		{
			rank4.GetComponent<UILabel>().text = "-";
		}
	}

	/// <summary>
	/// Builds the stats twice, differing only in the last flag; each label compares the second set
	/// with the first. Heart is shown as the stored value plus one.
	/// </summary>
	public static void SetAccountStat(GameObject info, GunAccount account, EquipmentData equipment)
	{
		var user = PlayerStat.FromAccount(account, equipment.GunData, equipment.ShapeData, null, true);
		var userTree = PlayerStat.FromAccount(account, equipment.GunData, equipment.ShapeData, null, false);

		int lv;
		// Splits the gun key into its id and level for the weapon panel.
		string gunid = GunGameData.SplitKeyLevel(equipment.GunData.id, out lv);

		// 所持アイテム
		GunUpgradeUI.SetWeaponItem(gunid, lv, info.FindChild("Weapon Info"), false);

		// キャラ性能．項目ごとに独立してあるので，露骨にスクリプトに記述する．ソート済み．
		SetStatLabel(info, "Main_Info/Info_Heart/Num", user.heart + 1, userTree.heart + 1, "Heart");
		SetStatLabel(info, "Main_Info/Info_Attack/Num", user.atk, userTree.atk, "Atk");
		SetStatLabel(info, "SkillShot/Info_SkillAttack/Num", user.skillAtk, userTree.skillAtk, "SkillAtk");
		SetStatLabel(info, "SkillShot/Info_SkillCount/Num", user.skillMaxCount, userTree.skillMaxCount, "SkillCount");
		SetStatLabel(info, "SkillShot/Info_SkillRecovery/Num", user.skillRecovery, userTree.skillRecovery, "SkillRecovery");
		SetStatLabel(info, "Bullet/Info_BulletCount/Num", user.bulletTimeCount, userTree.bulletTimeCount, "BulletTimeCount");
		SetStatLabel(info, "Bullet/Info_BulletTime/Num", user.bulletTimeDuration, userTree.bulletTimeDuration, "BulletTimeDuration");
		SetStatLabel(info, "Special/Info_Exemption/Num", user.exemption, userTree.exemption, "Exemption");
		SetStatLabel(info, "Special/Info_GoldBonus/Num", user.goldBonus, userTree.goldBonus, "GoldBonus");
	}

	/// <summary>
	/// The colour is yellow only when the final value is above the base value, and a final value of
	/// zero or less shows "-"; base 10 and final 12 give "[ffff00]12" plus the unit, then "[-]".
	/// </summary>
	private static void SetStatLabel(GameObject baseObj, string path, int baseStat, int finalStat, string statName = null)
	{
		string color = (finalStat <= baseStat) ? "ffffff" : "ffff00";
		string unit = Gun.String.StatUnit(statName);
		string statStr = (finalStat <= 0) ? "-" : (finalStat + unit);
		SetLabel(baseObj, path, string.Format("[{0}]{1}[-]", color, statStr));
	}


	private void SetAccountInfo()
	{
		SetAccountStat(gameObject.FindChild("Character_Info"), Gun.Account, mEquipment);
		mModelViewer.SetAccountName(Gun.Account.UserInfo.Name);
	}

	/// <summary>
	/// The global rank is the server's value as given; the friend rank is worked out locally from
	/// points.
	/// </summary>
	public static void UpdateMyRank(StageDifficulty difficulty, int myRank)
	{
		var cache = mLeaderBoardCache[difficulty];

		MyRankType = difficulty;
		MyGlobalRank = myRank;

		// A board never loaded (login preloads one difficulty) starts its friends list with the player.
		var friends = cache.Friends ?? (cache.Friends = new List<SortedEntry>());

		var entry = new SortedEntry()
		{
			AccountId = Gun.Account.Id,
			UserInfo = Gun.Account.UserInfo,
			Rank = myRank,
			Record = Gun.Account.GetStageRecord(StageId.Ranking(difficulty)),
		};

		// Removing before adding keeps exactly one player entry even when the server list already
		// held the player.
		friends.RemoveAll(x => x.AccountId == Gun.Account.Id);
		friends.Add(entry);

		// Sorts by points, highest first; ranks then follow list position, so equal points get
		// distinct consecutive ranks.
		friends.Sort((x, y) => y.Record.Point - x.Record.Point);

		MyFriendRank = 0;

		for (int i = 0; i < friends.Count; ++i)
		{
			int point = friends[i].Record.Point;

			// Points of 500, 300 and 0 get ranks 1, 2 and 0; if the player holds the 300 entry,
			// MyFriendRank becomes 2.
			friends[i].Rank = (point <= 0) ? 0 : (i + 1);

			if (friends[i].AccountId == Gun.Account.Id)
			{
				MyFriendRank = friends[i].Rank;
			}
		}
	}

	/// <summary>
	/// Zeroing the time makes the next refresh reload once the current time is past the interval;
	/// the lists and DataLoaded stay as they are.
	/// </summary>
	public static void ResetUpdateTime()
	{
		foreach (var cache in mLeaderBoardCache)
		{
			cache.Value.LastUpdateTime = 0;
		}
	}

	/// <summary>
	/// A shape the player does not own is still shown with its stats, but it swaps the start button
	/// for the shop button, shows the lock and becomes the shop's preferred item.
	/// </summary>
	private void ChangePlayerShape(int dir, string nextShape)
	{
		if (nextShape == null)
		{
			return;
		}

		var shapeData = Gun.Account.GetInvenShapeData(nextShape);
		var available = (shapeData != null);

		if (available == false)
		{
			GunShopUI.SetPreferredItemByAsset(nextShape);
		}

		gameObject.FindChild("Button_Start").SetActive(available);
		gameObject.FindChild("Shop_Button").SetActive(!available);

		gameObject.FindChild("Character_Model/Lock").SetActive(!available);

		mEquipment.ShapeData = Gun.GameData.PlayerData[nextShape];

		SetAccountInfo();

		// Only an owned shape is saved as the recent one, and StartStage starts with that saved
		// shape.
		if (available)
		{
			if (nextShape != Gun.LocalData.RecentShapeId)
			{
				Gun.LocalData.RecentShapeId = nextShape;
				Gun.LocalData.Save();
			}
		}

		mModelViewer.SetPlayerOnList(nextShape, mEquipment.GunData);
	}

	private void InitBgScroll()
	{
		List<GunGameData.BackgroundDataT> bgDataList = Gun.GameData.BackgroundList;

		mBgItems = new Dictionary<string, GameObject>();
		mBgScroll = new GunScrollView(gameObject, "Select Background/ScrollView");

		mBgScroll.Add(
			bgDataList,
			(index, data, itemObj) =>
			{
				SetBgItem(data.asset, itemObj);
				mBgItems[data.asset] = itemObj;
			});

		// A saved background the account no longer owns falls back to the list's default.
		mSelectedBgAsset = Gun.LocalData.RecentBackgroundAsset;
		if (Gun.Account.HaveBackgroundAsset(mSelectedBgAsset) == false)
		{
			mSelectedBgAsset = bgDataList.GetDefaultBackground();
		}

		SelectBgItem(mSelectedBgAsset);
	}

	private void SetBgItem(string asset, GameObject itemObj)
	{
		SetLabel(itemObj, "Background/Label", Gun.String.BackgroundName(asset));
		// The sprite name is the asset name with "BG_" replaced by "Background_".
		var spriteName = asset.Replace("BG_", "Background_");
		SetSprite(itemObj, "Background/Image", spriteName);

		// Ownership is read once when the item is built; the click handler keeps that value.
		var inven = Gun.Account.HaveBackgroundAsset(asset);
		itemObj.FindChild("Icon_Lock").SetActive(inven == false);

		ButtonAction(itemObj, string.Empty, () =>
		{
			if (inven == false)
			{
				Gun.Assets.BuzzSound.Play();
				return;
			}

			Gun.Assets.UISound1.Play();
			SelectBgItem(asset);
		});
	}

	private void SelectBgItem(string asset)
	{
		mSelectedBgAsset = asset;

		GameObject target = null;

		// Moves the selection marker to the matching item and scrolls to it; an asset with no item
		// leaves every marker off and does not scroll.
		foreach (var item in mBgItems)
		{
			bool selected = (asset == item.Key);
			item.Value.FindChild("Select").SetActive(selected);

			if (selected)
			{
				target = item.Value;
			}
		}

		if (target != null)
		{
			mBgScroll.ScrollTo(target, 0.5f, false);
		}
	}

	public void LoadAdditionalRank(bool top)
	{
		GunDebug.Log("RankingMode: LoadAdditionalRank: {0}", top ? "top" : "bottom");

		var cache = mLeaderBoardCache[mSelectedDifficulty];

		// An empty (or unloaded) list has no rank to page from.
		if (mShowFriends == false && cache.Reloading == false && cache.Globals != null && cache.Globals.Count > 0)
		{
			var entries = cache.Globals;

			if (top)
			{
				// Each page requests up to 10 ranks. For example, with a first rank of 7, the request covers ranks 1..6.
				var first = entries[0];
				int rankStart = (LMath.Max(first.Rank - 10, 1));
				int rankStop = first.Rank - 1;

				ReloadLeaderBoard(cache, -1, rankStart, rankStop);
			}
			else
			{
				// The bottom page asks for the next ten ranks; with a last rank of 20 that is
				// ranks 21 to 30.
				var last = entries[entries.Count - 1];
				int rankStart = last.Rank + 1;
				int rankStop = last.Rank + 10;

				ReloadLeaderBoard(cache, +1, rankStart, rankStop);
			}
		}

		
	}

	private void OnShopButton()
	{
		Gun.UIManager.AddLayer<GunShopUI>("Shop");
	}

	private void OnStartButton()
	{
		if (mStarting)
		{
			// すでにScene変更始めてたら或いは始めるフラグ立ってたら
			return;
		}

		// Nothing here clears the flag, so the screen can start only once.
		mStarting = true;
		int stageId = StageId.Ranking(mSelectedDifficulty);

		AdsShowingOnStage(stageId, StartStage);
	}

	private void StartStage(string videoAdsId)
	{
		Gun.Assets.StageStart.Play();
		
		// Saving the selections lets the next visit restore the same difficulty, tab and
		// background.
		Gun.LocalData.RecentRankingDifficulty = mSelectedDifficulty;
		Gun.LocalData.RecentLeaderBoardFriends = mShowFriends;
		Gun.LocalData.RecentBackgroundAsset = mSelectedBgAsset;
		Gun.LocalData.Save();
		
		GunStageStarter.Start(new StageStartInfo()
		{
			StageId = StageId.Ranking(mSelectedDifficulty),
			GunKey = Gun.LocalData.RecentGunKey,
			ShapeId = Gun.LocalData.RecentShapeId,
			BackgroundId = mSelectedBgAsset,
			VideoAdsId = videoAdsId
		});
	}

	/// <summary>
	/// The popup ratio is looked up by "&lt;stage type&gt;_&lt;difficulty&gt;". With no entry or a
	/// failed roll the stage starts at once with no ad id. Otherwise a weighted ad is offered;
	/// watching it passes its id only if the ad reports success, and declining starts with no id.
	/// </summary>
	public static void AdsShowingOnStage(int stageId, Action<string> startStageFunc)
	{
		var stageType = StageId.GetStageType(stageId);
		var difficulty = StageId.GetDifficulty(stageId);
		string key = stageType.ToString() + "_" + difficulty.ToString();

		GunGameData.StageVideoPopupRatioT popupRatio;

		Gun.GameData.StageVideoPopupRatio.TryGetValue(key, out popupRatio);

		if (popupRatio == null || LRandom.Test(popupRatio.ratio) == false)
		{
			startStageFunc(null);
			return;
		}

		var videoAdsList = Gun.GameData.StageVideoAds;
		var videoAds = LRandom.Select(videoAdsList, t => t.ratio);

		Gun.Assets.UISound1.Play();

		GunPopupUI.VideoAds(videoAds, () =>
		{
			// The lobby music fades only when no stage is running.
			if (Gun.Stage == null)
			{
				Gun.MainUI.LobbyBgm.Fade(1f, 0f);
			}

			GunAdvertisement.StartAds(AdvertiseZone.stage_prepare, (ret) => startStageFunc(ret ? videoAds.id : null));
		},
		() => startStageFunc(null));
	}
}
}
