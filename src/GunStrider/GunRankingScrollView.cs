/*
 * Builds a ranking list that can grow both upward and downward. mMinIndex and mMaxIndex bound the
 * rows placed so far, each new row goes one cell beyond them, and two margin widgets mark the two
 * ends. A coroutine started in the constructor checks the margins once a second and asks the
 * ranking UI for more rows on whichever end is visible. Clear removes the rows and restores the
 * empty state.
 */
using UnityEngine;
using System.Collections;
using IxriVo;

namespace GunStrider
{
	public class GunRankingScrollView : GunScrollView
	{
		const float MarginHeight = 70f;
		const float RefreshThredhold = 100f;

		float mCellHeight;
		int mMinIndex;
		int mMaxIndex;
		UIWidget mTopMargin;
		UIWidget mBottomMargin;
		GunRankingModeUI mRankingUI;

		public GunRankingScrollView(GunRankingModeUI rankingUI, GameObject go, string path) : base(go, path)
		{
			mCellHeight = mGrid.cellHeight;
			mMinIndex = 0;
			// Min 0 and max -1 mean there are no rows yet, so the first bottom attach uses index 0
			// and the first top attach uses index -1.
			mMaxIndex = -1;
			mTopMargin = CreateMargin();
			mBottomMargin = CreateMargin();
			mRankingUI = rankingUI;
			mRankingUI.StartCoroutine(CheckLoadingMarginVisible());
		}

		public GameObject AttachItem(bool top)
		{
			int index = top ? --mMinIndex : ++mMaxIndex;
			GameObject obj = Object.Instantiate<GameObject>(mItemPrefab);
			obj.SetActive(true);
			Transform tm = obj.transform;
			tm.SetParent(mGridTm, false);
			tm.localPosition = GetPosition(index);
			return obj;
		}

		public void ShowLoadingMargin(bool hideTop = false, bool hideBottom = false)
		{
			if (hideTop)
			{
				mTopMargin.gameObject.SetActive(false);
			}
			if (hideBottom)
			{
				mBottomMargin.gameObject.SetActive(false);
			}
			// Each margin's centre sits half a cell plus half a margin beyond its end row. With a
			// cell height of 100 the offset is 85, so with mMinIndex 0 the top margin sits at y
			// 85.
			float offset = (mCellHeight+MarginHeight)*0.5f;
			mTopMargin.transform.localPosition = GetPosition(mMinIndex, offset);
			mBottomMargin.transform.localPosition = GetPosition(mMaxIndex, -offset);
		}

		UIWidget CreateMargin()
		{
			GameObject margin = LUtil.Instantiate("NGUI/RankingMargin");
			Transform tm = margin.transform;
			tm.SetParent(mGridTm, false);
			return margin.GetComponent<UIWidget>();
		}

		Vector3 GetPosition(float index, float offset = 0)
		{
			// Rows go downward as the index rises. With a cell height of 100, index 2 lies at y
			// -200 and index -1 at y 100.
			return new Vector3(0, -index*mCellHeight+offset, 0);
		}

		IEnumerator CheckLoadingMarginVisible()
		{

			while (true)
			{
				yield return new WaitForSeconds(1f);

				// The top margin takes precedence. While a margin stays visible, the load request
				// repeats every second.
				if (mTopMargin.isVisible)
				{
					mRankingUI.LoadAdditionalRank(true);
				}
				else if (mBottomMargin.isVisible)
				{
					mRankingUI.LoadAdditionalRank(false);
				}
			}
		}

		public void Clear()
		{
			// Walks backward so that removing a child does not shift the indices still to visit.
			// The prefab and both margins are kept.
			for (int i = mGridTm.childCount - 1; i >= 0; --i)
			{
				var child = mGridTm.GetChild(i).gameObject;
				if (child == mItemPrefab)
				{
					continue;
				}
				if (child == mTopMargin.gameObject ||
					child == mBottomMargin.gameObject)
				{
					continue;
				}
				child.transform.parent = null;
				child.Destroy();
			}
			mMinIndex = 0;
			mMaxIndex = -1;
			// Re-shows margins that ShowLoadingMargin may have hidden.
			mTopMargin.gameObject.SetActive(true);
			mBottomMargin.gameObject.SetActive(true);

			mGrid.Reposition();
			mScroll.ResetPosition();
		}
	}
}
