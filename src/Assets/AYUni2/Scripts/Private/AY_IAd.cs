/*
 * Sets up a hidden receiver object for iOS ad attribution and turns the attribution JSON it gets
 * into a tracking event. Touching AY_IAd, for example through Init, runs its static constructor,
 * which creates the receiver. The receiver takes a JSON string in OnReceiveAttribution, finds an
 * ad group name and a keyword, and sends them to AY_GTA.TrackeventAdjust.
 */
using UnityEngine;

using RalbeVex.Public;
using SimpleJSON;

namespace RalbeVex.Private
{
    /// <summary>
    /// Helper for iOS ad attribution
    /// </summary>
    public class AY_IAd
    {
        #region ============ IAd.cs ============
        /// <summary>
        /// Helper for unity receiver.
        /// </summary>
        private class AY_IAdHelper : MonoBehaviour
        {
            /// <summary>
            /// Awake renames the object to this value, so messages sent to an object of this name
            /// reach the instance.
            /// </summary>
            public const string unityReceiver = "AY_IAdHelper";
            private static AY_IAdHelper instance;

            private void Awake()
            {
                if (instance != null)
                {
                    Destroy(this);
                    return;
                }

                instance = this;
                this.name = unityReceiver;
                DontDestroyOnLoad(this.gameObject);
            }

            private void OnReceiveAttribution(string attribution)
            {
                // {"Version3.1":{"iad-adgroup-organic":false,"iad-keyword-organic":false,"iad-campaign-id":"312321","iad-lineitem-id":"12312321","iad-campaign-name":"unity_test_campaign","iad-attribution":true,"iad-adgroup-name":"thisisit2","iad-organic":false,"iad-conversion-date":"2015-04-12T05:54:03Z"}}
                // unity_test_campaign|thisisit2|test_keyword

                // Extract attribution result
                string attributionWithKeyword = string.Empty;
                AY_DebugForAY.Log(AY_CONST.ADS_DEBUG_TAG, "OnReceiveAttribution: " + attribution);

                if (!string.IsNullOrEmpty(attribution))
                {
                    JSONNode adArray = JSONNode.Parse(attribution);

                    if(attribution != null)
                    {
                        // Top-level keys are checked in order and the first one that has both
                        // iad-adgroup-name and iad-keyword wins; for example
                        // {"v":{"iad-adgroup-name":"g","iad-keyword":"k"}} gives "sads|g|k".
                        foreach (string version in adArray.Keys)
                        {
                            if (adArray[version]["iad-adgroup-name"] != null && adArray[version]["iad-keyword"] != null)
                            {
                                attributionWithKeyword = string.Format("sads|{0}|{1}", adArray[version]["iad-adgroup-name"].Value, adArray[version]["iad-keyword"].Value);
                                break;
                            }
                        }
                    }
                }

                // No event is sent when the input is empty or when no version has both fields.
                if (!string.IsNullOrEmpty(attributionWithKeyword))
                {
                    RalbeVex.Public.AY_GTA.TrackeventAdjust(attributionWithKeyword);
                }
            }
        }
        #endregion




        #region ============ Api entry ============
        static AY_IAd()
        {
            // Create object to be UnityScript.
            new GameObject("AY_IAdHelper", typeof(AY_IAdHelper));
        }

        /// <summary>
        /// Calling Init is the first use of AY_IAd, so it runs the static constructor that creates
        /// the receiver object.
        /// </summary>
        public static void Init()
        {
            IAdRequestAttribution();
        }
        #endregion




        #region ============ IAd.cs ============
        #region Unity Core
        private static void IAdRequestAttribution()
        {
        }
        #endregion
        #endregion
    }
}
