/*
 * Fills in defaults for an empty shape, gun key or background, then sends a single stage-start
 * request while the UI is blocked. The static instance makes later Start calls return until a
 * reply arrives. A successful reply removes the menu and starts the stage. An error sends the
 * player to the lobby and passes the error to the network error handler.
 */
using UnityEngine;
using IxriVo;

namespace GunStrider
{
    public class GunStageStarter
    {
        static GunStageStarter mStarter;

        public static void Start(StageStartInfo startInfo)
        {
            // A request is still in flight, so this call is dropped.
            if (mStarter != null)
                return;

            if (startInfo.ShapeId.IsEmpty())
                startInfo.ShapeId = "PC_Male";

            if (startInfo.GunKey.IsEmpty())
                startInfo.GunKey = "Default";

            if (startInfo.BackgroundId.IsEmpty())
                startInfo.BackgroundId = Gun.GameData.BackgroundList.GetDefaultBackground();

            mStarter = new GunStageStarter();
            mStarter.SendStartPacket(startInfo);
        }

        private void SendStartPacket(StageStartInfo startInfo)
        {
            C_StageStart packet = new C_StageStart();
            packet.StartInfo = startInfo;

            Gun.UIManager.BlockUI();
            Gun.ServerComm.Send<S_StageStart>("StageStart", packet, OnStageStartSuccess, OnStageStartError);
        }

        private void OnStageStartSuccess(S_StageStart pkt, object userData)
        {	
            Gun.UIManager.UnblockUI();
            // Clearing the instance in both callbacks lets Start send a new request afterwards.
            mStarter = null;

            //Remove Menu UI before stage starts
            Gun.MainUI.OnStageStart();
            GunStage.StartStage(pkt);
        }

        private void OnStageStartError(int error, object userData)
        {
            Gun.UIManager.UnblockUI();
            mStarter = null;

            GunDebug.Log("OnStageStartError : {0}", error);

            // ! 서버 통신에 문제가 나면 밖으로 나가기
            if (Gun.Stage != null)
                Gun.Stage.GotoLobby();
            else
                Gun.MainUI.StartLobby();

            GunNetworkHandler.HandleError(error);
        }
    }
}
