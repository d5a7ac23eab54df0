/*
 * Runs the end-of-stage sequence for one finished stage. Init must supply the stage and outcome
 * before Unity calls Start. The coroutine sends the stage record to the server and fades the
 * music. It then plays either a death slowdown or a clear slowdown. After that it waits until a
 * result has been settled and no popup is flagged as shown, and only then despawns everything and
 * opens the result layer. The server callbacks and the retry popup write mStageResultReceived and
 * mPopupUIShown, and the coroutine polls both flags to decide when it may continue.
 */
using UnityEngine;
using System;
using System.Collections;
using IxriVo;

namespace GunStrider
{
    public class GunStageFinish : MonoBehaviour
    {
        const float ResultPacketWaitSec = 10f;

        /// <summary>
        /// Start reads these fields straight away, so Init has to run before Unity calls Start on
        /// this component.
        /// </summary>
        GunStage mStage;
        GunEnemy mPlayerKiller;
        bool mSuccess;

        bool mStageResultReceived;
        StageRecord mStageRecord;
        S_StageResult mStageResultPacket;

        bool mPopupUIShown;

        public GunStageFinish()
        {
        }

        //-----------------------------------------------------------
        // ! Init
        //-----------------------------------------------------------
        public void Init(GunStage stage, bool success, GunEnemy playerKiller)
        {
            mStage = stage;
            mSuccess = success;
            mPlayerKiller = playerKiller;
        }

        //-----------------------------------------------------------
        // ! 실행
        // 죽었으면, 나머지 Despawn
        // 성공 시, 남은 몹 죽이고, 스테이지 종료 연출
        //-----------------------------------------------------------
        void Start()
        {
            StartCoroutine(ProcessFinish());
        }

        IEnumerator ProcessFinish()
        {
            mStage.Stat.ResetChainKillScale();

            // The request goes out before the slowdown, so the server round trip overlaps the 3.5
            // to 5 seconds of presentation below.
            SendStageResult();

            mStage.Bgm.FadeAndStop(0.5f);

            // A non-null killer wins over mSuccess. If there is no killer and no success, no
            // presentation plays and the coroutine goes straight to waiting for the result.
            if (mPlayerKiller != null)
            {
                mStage.Spawner.DespawnExcept(mPlayerKiller);

                // On death the player animation slows down along with the spawner, and the 5
                // second wait lets the 3 second slowdown finish first.
                FinishSlow(3f, true);
                yield return new WaitForSeconds(5f);
            }
            else if (mSuccess)
            {
                KillRemainEnemies();

                mStage.Player.Anim.Success();

                FinishSlow(3f, false);
                yield return new WaitForSeconds(3.5f);
            }

            //-----------------------------------------------------------
            // ! 서버에서 결과 패킷이 올때까지 기다린다.	
            //-----------------------------------------------------------
            // Only the success, failure and give-up handlers set this flag, so the result UI never
            // opens before one of them runs.
            while (!mStageResultReceived)
            {
                yield return new WaitForSeconds(0.1f);
            }

            // This flag can still be set after a result arrives, for example while a popup is
            // open. Waiting one frame at a time keeps the result layer from opening underneath
            // that popup.
            while (mPopupUIShown)
                yield return null;

            mStage.Spawner.DespawnAll();

            GunStageResultUI stageResultUI = Gun.UIManager.AddLayer<GunStageResultUI>("StageClear");
            // The packet is null when the stage failed and the send failed, or when the player
            // gave up after an error. The result UI gets that null alongside the locally built
            // record.
            stageResultUI.Init(mStage, mSuccess, mStageRecord, mStageResultPacket);

            mStage.Hud.OnClearStage();
        }

        /// <summary>
        /// Only enemies not already finished get the clear-death call. Civilians are despawned
        /// directly instead of being killed.
        /// </summary>
        void KillRemainEnemies()
        {
            foreach (var enemy in mStage.SpawnList.EnemyList)
            {
                if (!enemy.Finished)
                {
                    enemy.DeathOnStageClear();
                }
            }

            // 민간인 초기화
            foreach (var civilian in mStage.SpawnList.CivialianList)
            {
                mStage.Spawner.Despawn(civilian);
            }
        }

        /// <summary>
        /// The lerp feeds f from 0 to 1 over slowTime through the FinishSlowTime curve. The
        /// resulting amount becomes the spawner time rate, and also the player animation speed when
        /// playerSlow is true.
        /// </summary>
        void FinishSlow(float slowTime, bool playerSlow)
        {
            AnimationCurve slowCurve = Gun.Assets.FinishSlowTime;
            this.FloatLerp(0, 1, slowTime, (f) =>
            {
                float amount = slowCurve.Evaluate(f);
                if (playerSlow)
                {
                    mStage.Player.Anim.SetSpeed(amount);
                }
                mStage.Spawner.SetTimeRate(amount);
            });

            // The clear sound plays only on the success path. Its asset key is built from the
            // player's shape id.
            if (!playerSlow)
                GunAudioAsset.Play("UI/Sound_UI_ETC_ClearDirecting_" + mStage.Player.ShapeId, 1f);
        }

        /// <summary>
        /// The retry popup also calls this. It clears the received flag and raises the popup flag,
        /// so the coroutine stays blocked until a callback settles the result again.
        /// </summary>
        void SendStageResult()
        {
            mStageResultReceived = false;

            mPopupUIShown = true;
            GunStageStat stat = mStage.Stat;
            StageRecord record = default(StageRecord);
            record.Point = stat.Point;
            record.TotalKill = stat.EnemyKill;
            record.ChainKill = stat.ChainKillMax;
            record.NpcKill = stat.CivilianKill;
            record.MissShot = stat.MissShot;
            // Stage time is rounded to whole seconds for the record.
            record.Seconds = LMath.Round(mStage.Time);
            record.ShapeId = mStage.Player.ShapeId;

            C_StageResult pkt = new C_StageResult();
            pkt.RunId = mStage.RunId;
            pkt.StageFailed = !mSuccess;
            pkt.Record = record;
            pkt.PlayLog = mStage.PlayLog;
            // After a successful Staging clear of stage id 8, a local guide flag is set and saved.
            // This happens before BitFlags is copied into the packet, so the server receives the
            // updated flags.
            if (mSuccess && mStage.StageType == StageType.Staging)
            {
                if (mStage.StartInfo.StageId == 8)
                {
                    LocalBitFlags.Guide_RankingMode.Set(true);
                    Gun.LocalData.Save();
                }
            }
            pkt.BitFlags = Gun.LocalData.BitFlags;

            Gun.ServerComm.Send<S_StageResult>("StageResult",
                pkt, OnStageResultSuccess, OnStageResultError);

            // The record is kept here so the result UI can show it even when no response packet
            // arrives.
            mStageRecord = record;
        }

        /// <summary>
        /// This marks the result settled and lowers the popup flag, which releases the coroutine's
        /// two wait loops. Ranking data is refreshed only for ranking stages that report a new
        /// record.
        /// </summary>
        private void OnStageResultSuccess(S_StageResult pkt, object userData)
        {
            mStageResultReceived = true;
            mStageResultPacket = pkt;

            mPopupUIShown = false;

            Gun.Account.UpdateWithEvent(pkt.Account);

            if (mStage.StageType == StageType.Ranking)
            {
                if (pkt.IsNewRecord)
                {
                    GunRankingModeUI.UpdateMyRank(mStage.Difficulty, pkt.CurrRank);
                    GunRankingModeUI.ResetUpdateTime();
                }
            }
        }

        /// <summary>
        /// For a failed stage an error counts as a settled result with a null packet, and no retry
        /// is offered. For a successful stage the player gets a buzz, the network error handling,
        /// and then a retry or give-up choice.
        /// </summary>
        private void OnStageResultError(int error, object userData)
        {
            // ! 초기 처리 : 스테이지 클리어 실패 ( StageFail ) + 스테이지 결과 실패는 시도하지 않음
            if (!mSuccess)
            {
                mStageResultReceived = true;
                mStageResultPacket = null;

                mPopupUIShown = false;
                return;
            }

            // ! 성공시 : 스테이지 결과 전송 실패 + 다시시도, 포기
            Gun.Assets.BuzzSound.Play(1f);

            // The flag stays up through error handling and the Yes/No popup, so the coroutine
            // cannot open the result layer underneath them.
            mPopupUIShown = true;
            GunNetworkHandler.HandleError(error,
                () => // ! 다시 패킷 요청, 포기하지 않을 경우에 대한 처리
                {
                    mPopupUIShown = true;
                    GunPopupUI.YesNo(Gun.String.Get("System_Retry"),
                        () => // ! re try
                        {
                            mPopupUIShown = false;
                            // A retry resends only if no result has been settled in the meantime.
                            if (!mStageResultReceived)
                                SendStageResult();
                        },
                        () => // ! give up
                        {
                            mPopupUIShown = false;
                            mStageResultReceived = true;
                            mStageResultPacket = null;
                        });
                });
        }
    }
}
