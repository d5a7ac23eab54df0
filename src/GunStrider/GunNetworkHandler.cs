/*
 * Turns server error codes into user popups. It returns true when a popup was shown. In that case
 * followAction, or askRetry for code -996, is handed to the popup instead of being run.
 */
using System;
using UnityEngine;
using IxriVo;
using IxriVo.Unity;

namespace GunStrider
{
    public class GunNetworkHandler
    {
        public static bool HandleError(int error, Action followAction = null, Action askRetry = null)
        {
            switch (error)
            {
                //일반에러 - 팝업으로 에러코드 보여줌
                case -997:
                case (int)ResponseError.ERR_UNKNOWN:
                    GunPopupUI.MsgBox(Gun.String.Get("System_GenericFailure", new LStringParam("errorCode", error)), followAction);
                    return true;

                //네트워크 에러 - 팝업으로 알리고 follow
                case (int)ResponseError.ERR_DATASERVER_CONNCETFAIL:
                case (int)ResponseError.ERR_NOCONNECT_INTERNET:
                    GunPopupUI.MsgBox(Gun.String.Get("System_Network"), followAction);
                    return true;
                case -996:
                    if (askRetry != null)//재시도 묻기
                        GunPopupUI.YesNo(Gun.String.Get("System_Retry"), askRetry);
                    else//일반에러 처리
                        GunPopupUI.MsgBox(
                            Gun.String.Get("System_GenericFailure", new LStringParam("errorCode", error)), followAction);
                    return true;
            }

            // For codes not handled here, followAction runs right away and the method returns
            // false, so the caller goes on normally.
            if (followAction != null)
                followAction();
            return false;
        }
        

    }
}
