using System;

using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

using UnityEngine;

using Debug = UnityEngine.Debug;
using IxriVo;
using IxriVo.Packet;

namespace GunStrider
{
	public class GunServerComm : MonoBehaviour
	{
		private const string ServerHost = "game-server.example";
		private const int Port = 5679;
		private const float RequestTimeoutSec = 10f;

		private string mServerUrl;
		private string mSessionId;
		private byte[] mCipherKey;
		private bool mSending;

		private void Awake()
		{
			mServerUrl = string.Format("http://{0}:{1}/", ServerHost, Port);
		}

		public void SetToDevServer()
		{
			mServerUrl = string.Format("http://192.168.0.2:{0}/", Port);
		}

		public void ResetSession()
		{
			mSessionId = string.Empty;
			mCipherKey = PacketConst.InitialCipherKey;
		}

		#region IEnumerator

		public void Send<TResponse>(string path, object request, System.Action<TResponse, object> onResponse = null, System.Action<int, object> onError = null, object userData = null)
		{
			StartCoroutine(SendRoutine(path, request, onResponse, onError, userData));
		}

		IEnumerator SendRoutine<TResponse>(string path, object request, System.Action<TResponse, object> onResponse, System.Action<int, object> onError, object userData)
		{
			string fullUrl = mServerUrl + path;
			string reqType = request.PType();
			string rspType = typeof(TResponse).PType();

			byte[] reqBin = request.ToBinary();
			byte[] encReqBin = mCipherKey.Encrypt(reqBin);

			Dictionary<string, string> reqHeader = new Dictionary<string, string>();
			reqHeader.Add("x-dm-sid", mSessionId);
			reqHeader.Add("x-dm-c", mCipherKey.FromBytesToBase64());

			try
			{
				LDebug.Log("REQUEST SEND", reqType, fullUrl, request.ToDebugString());

				using WWW www = new WWW(fullUrl, encReqBin, reqHeader);

				// 응답 대기
				for (float waitSec = 0; www.isDone == false; waitSec += Time.deltaTime)
				{
					if (waitSec < RequestTimeoutSec)
					{
						yield return null;
						continue;
					}
					// time out!
					if (onError != null)
						onError((int)ResponseError.ERR_NOCONNECT_INTERNET, userData);
					mSending = false;
					yield break;
				}

				// 응답 완료
				byte[] wwwBytes = www.bytes;

                if (string.IsNullOrEmpty(www.error) == false)
                {
                    LDebug.LogError("REQEUST FAIL", reqType, rspType, www.error);

					#if UNITY_EDITOR
					// 500 에러는 에디터 이외에서 볼 수 없다!
					if (www.error.Contains("500"))
					{
						if (onError != null)
						{
							onError (9999, userData);
							yield break;
						}
					}
					#endif

                    int errorNum = GetResponseErrorNum(www.error, www.responseHeaders);
					if (onError != null)
						onError(errorNum, userData);
					else
						Exception.ProcessServerErrorGlobal(errorNum);

					mSending = false;
					yield break;
				}
				else
				{
					byte[] rspBin = mCipherKey.Decrypt(wwwBytes);

					string detail = PacketUtility.ToProtoBufString(rspBin, rspType);

					LDebug.Log("REQEUST DONE", reqType, rspType, detail);

					TResponse rsp = Activator.CreateInstance<TResponse>();
					rsp.CopyFromBinary(rspBin);
					if (onResponse != null)
						onResponse(rsp, userData);
				}
			}
			finally
			{
				mSending = false;
			}
		}
		#endregion

		public void SetLoginData(string sessionId, string cipherKey)
		{
			mSessionId = sessionId;
			mCipherKey = Convert.FromBase64String(cipherKey);
		}


        /// <summary>
        /// 리스폰스오류
        /// ERR_UNKNOWN = -1000, // 알수없는 에러
        /// ERR_NOCONNECT_INTERNET = -999, // 인터넷 연결실패 (WWW src == string.EMpty)
        /// ERR_DATASERVER_CONNCETFAIL = -998, // 데이터서버 접속 실패 (WWW src -> "Failed to connect to game-server.example:5679")
        /// </summary>
        /// <param name="errorMsg"> 리스폰스 "dm.ern"을 파싱불가능한경우.</param>
        private int GetResponseErrorNum(string errorMsg, Dictionary<string, string> responseHeader)
        {
            var dic = new Dictionary<string, string>(responseHeader, StringComparer.OrdinalIgnoreCase);
            string val;
            dic.TryGetValue("dm.ern", out val);

            int num;
            if (int.TryParse(val, out num))
            {
                return num;
            }

            //인터넷연결실패
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                return (int)ResponseError.ERR_NOCONNECT_INTERNET;
            }

            if (errorMsg.ToLower().Contains("failed to connect to"))
            {
                return (int)ResponseError.ERR_DATASERVER_CONNCETFAIL;
            }

            return (int)ResponseError.ERR_UNKNOWN;
        }
    }
}
