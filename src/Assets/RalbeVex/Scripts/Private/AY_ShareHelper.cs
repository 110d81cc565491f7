/*
 * Keeps a static table of callbacks that take an integer result, keyed by string ids, and fires
 * each one once when a result for its id arrives. The static constructor creates a GameObject
 * named by unityReceiver that carries this component. Awake keeps the first such component alive
 * across scene loads. AddAction hands out ids. The four private handlers and InvokeAction look the
 * id up, call the callback with a result code, then drop the entry.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using RalbeVex.Public;

namespace RalbeVex.Private
{
	public class AY_ShareHelper : MonoBehaviour
	{
		const string logTag = "share";
		public static string unityReceiver = "AY_ShareHelper";
        private static AY_ShareHelper instance;
        /// <summary>
        /// Keys are the decimal text of actionId, so the third callback added is stored under "3".
        /// </summary>
        private static Dictionary<string, Action<int>> actionsDic = new Dictionary<string, Action<int>>();
        private static int actionId = 0;

        static AY_ShareHelper()
        {
            if (instance == null)
            {
                new GameObject(unityReceiver, typeof(AY_ShareHelper));
            }
        }

        /// <summary>
        /// A null action takes no id and gets -1. Real ids start at 1 and only grow.
        /// </summary>
        public static int AddAction(Action<int> action)
		{
			if (action != null) {
				actionId++;
				actionsDic [actionId.ToString ()] = action;
				return actionId;
			}
			return -1;
		}

		public static void InvokeAction(string actionId, int actionRet)
		{
			if (actionsDic.ContainsKey(actionId) && actionsDic[actionId] != null) 
			{
				actionsDic[actionId](actionRet);
			}

			// Removal also runs when the id is absent or its callback is null, so a repeated id
			// does nothing.
			actionsDic.Remove (actionId);
		}

        private void Awake()
        {
            if (instance != null)
            {
                // Destroy(this) removes only this component, not its GameObject.
                Destroy(this);
            }
            else
            {
                instance = this;
                DontDestroyOnLoad(gameObject);
            }
        }
			
        private void OnNegative(string id)
        {
			AY_DebugForAY.Log(logTag, "AY_ShareHelper OnNegative: id: " + id);
			if (id != null && actionsDic.ContainsKey(id))
            {
				if (actionsDic[id] != null)
	            {
                    actionsDic[id](AY_Share.RESULT_CODE_FAILED);
				}
				actionsDic.Remove (id);
			}
        }

        private void OnPositive(string id)
        {
			AY_DebugForAY.Log(logTag, "AY_ShareHelper OnPositive: id: " + id);
			if (id != null && actionsDic.ContainsKey(id))
            {
				if (actionsDic[id] != null)
				{
	                actionsDic[id](AY_Share.RESULT_CODE_SUCCESSED);
				}

				actionsDic.Remove (id);
			}
        }

		private void OnGrantPermissionFailed(string id)
		{
			AY_DebugForAY.Log(logTag, "AY_ShareHelper OnGrantPermissionFailed: id: " + id);
			if (id != null && actionsDic.ContainsKey(id))
			{
				if (actionsDic[id] != null)
				{
					actionsDic[id](AY_Share.RESULT_GRANT_EXTERNAL_FAILED);
				}

				actionsDic.Remove (id);
			}
		}

		private void OnGrantPermissionSuccessed(string id)
		{
			AY_DebugForAY.Log(logTag, "AY_ShareHelper OnGrantPermissionSuccessed: id: " + id);
			if (id != null && actionsDic.ContainsKey(id))
			{
				if (actionsDic[id] != null)
				{
					actionsDic[id](AY_Share.RESULT_GRANT_EXTERNAL_SUCCESSED);
				}

				actionsDic.Remove (id);
			}
		}
    }
}
