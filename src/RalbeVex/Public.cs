/*
 * Provides static calls for three features. Puzzle create, fetch and pass requests and redeem-code
 * requests each post one JSON form field of device and app data to a server, then turn the reply
 * into a result for the caller's callback and an AY_GTA tracking event. Sharing calls wrap the
 * caller's callback with CreateCallback and register it with AY_ShareHelper for a sequence number.
 * That number is passed first to a static method of a native Java class, so the reply can be
 * matched back, as the editor fallback in NativeShareClassCallStatic does. A shared tag dictionary
 * records which share flows are still waiting for that reply.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Collections.Generic;

using SimpleJSON;
using RalbeVex.Private;

namespace RalbeVex.Public {
		/// <summary>
		/// Every request here sends the same base fields: target, device model and type, device id
		/// without hyphens, and aid and ver from the appcfg store. Each posts them under its own
		/// form field name to one server address.
		/// </summary>
		public class AY_Puzzle {
				private const string logTag = "puzzle";

				private const string serverUrl = "https://api.example/p/";

				public static void CreatePuzzle(string puzzleJson, Action<string> callback) {
						JSONNode posJson = JSONNode.Parse("{}");
						posJson["puzzle"] = puzzleJson;
						posJson["target"].AsInt = AY_Utils.GetTargetType();
						posJson["device_model"] = SystemInfo.deviceModel;
						posJson["device_type"].AsInt = AY_Utils.GetDeviceType();
						// Hyphens are stripped, so a device id of a-b-c is sent as abc.
						posJson["did"] = AY_Utils.GetDeviceId().Replace("-", string.Empty);
						posJson["aid"] = AY_Data.GetString("appcfg", "aid", string.Empty);
						posJson["ver"] = AY_Data.GetString("appcfg", "ver", string.Empty);

						// The word count comes from the caller's JSON before sending; a words
						// array of 12 entries gives "12". It stays empty when there is no words
						// entry, and it goes to tracking on both success and failure.
						string puzzleInfo = string.Empty;
						JSONNode jsonData = JSONNode.Parse(puzzleJson);
						if (jsonData != null && jsonData["words"] != null) {
								puzzleInfo = jsonData["words"].Count.ToString();
						}

						int timeout = 10;
						WWWForm form = new WWWForm();
						form.AddField("createpuzzle", posJson.ToString());
						// ret ends as 0 when the reply holds puzzle_id, 1 when the request
						// finished but had an error or no puzzle_id, and 2 when it did not finish.
						// On 0 the callback receives the id.
						AY_Helper.NetworkHelper(serverUrl, timeout, form, (WWW www) => {
								int ret = 1;
								if (www.isDone) {
										AY_DebugForAY.Log(logTag, "CreatePuzzle: " + www.text);
										if (string.IsNullOrEmpty(www.error)) {
												JSONNode json = JSONNode.Parse(www.text);
												if (json != null && json["puzzle_id"] != null) {
														ret = 0;
														if (callback != null) {
																callback(json["puzzle_id"].Value);
														}
														AY_GTA.TrackeventPuzzleCreate(json["puzzle_id"].Value, 1, puzzleInfo);
												}
										}
								} else {
										ret = 2;
								}

								// One failure path serves codes 1 and 2: it logs whether the
								// request timed out, gives the callback null, and tracks id "0"
								// with status 0.
								if (ret != 0) {
										if (www.isDone) {
												AY_DebugForAY.Log(logTag, "CreatePuzzle error: " + www.text + " E:  " + www.error);
										} else {
												AY_DebugForAY.Log(logTag, "CreatePuzzle error: TIMEOUT");
										}
										if (callback != null) {
												callback(null);
										}
										AY_GTA.TrackeventPuzzleCreate("0", 0, puzzleInfo);
								}
						});
				}

				/// <summary>
				/// The callback gets (0, puzzle text) on success, or (1 or 2, null) on failure.
				/// </summary>
				public static void FetchPuzzle(string puzzleId, Action<int, string> callback) {
						JSONNode posJson = JSONNode.Parse("{}");
						posJson["puzzle_id"] = puzzleId;
						posJson["target"].AsInt = AY_Utils.GetTargetType();
						posJson["device_model"] = SystemInfo.deviceModel;
						posJson["device_type"].AsInt = AY_Utils.GetDeviceType();
						posJson["did"] = AY_Utils.GetDeviceId().Replace("-", string.Empty);
						posJson["aid"] = AY_Data.GetString("appcfg", "aid", string.Empty);
						posJson["ver"] = AY_Data.GetString("appcfg", "ver", string.Empty);

						int timeout = 10;
						WWWForm form = new WWWForm();
						form.AddField("fetchpuzzle", posJson.ToString());
						AY_Helper.NetworkHelper(serverUrl, timeout, form, (WWW www) => {
								// Codes: 0 when result is 1 and a puzzle is present, 1 when the
								// reply parsed but lacked either, and 2 on a request error or an
								// unfinished request.
								int ret = 1;
								string puzzleInfo = string.Empty;
								if (www.isDone) {
										if (string.IsNullOrEmpty(www.error)) {
												JSONNode json = JSONNode.Parse(www.text);
												if (json != null && json["result"] != null && json["result"].AsInt == 1 && json["puzzle"] != null) {
														ret = 0;
														if (callback != null) {
																callback(ret, json["puzzle"].Value);
														}

														// The puzzle arrives as a JSON string inside the
														// reply, so it is parsed again only to count its
														// words for tracking; the callback already has the
														// raw string.
														JSONNode jsonData = JSONNode.Parse(json["puzzle"].Value);
														if (jsonData != null && jsonData["words"] != null) {
																puzzleInfo = jsonData["words"].Count.ToString();
														}
														AY_GTA.TrackeventPuzzleFetch(puzzleId, 1, puzzleInfo);
												}
										} else {
												ret = 2;
										}
								} else {
										ret = 2;
								}

								if (ret != 0) {
										if (www.isDone) {
												AY_DebugForAY.Log(logTag, "FetchPuzzle error: " + www.text + " E:  " + www.error);
										} else {
												AY_DebugForAY.Log(logTag, "FetchPuzzle error: TIMEOUT");
										}
										if (callback != null) {
												callback(ret, null);
										}
										AY_GTA.TrackeventPuzzleFetch(puzzleId, 0, puzzleInfo);
								}
						});
				}

				/// <summary>
				/// Uses the NetworkHelper overload without a timeout and does not check isDone, so
				/// success depends only on an empty error and a result of 1.
				/// </summary>
				public static void PassPuzzle(string puzzleId, Action<bool> callback) {
						JSONNode posJson = JSONNode.Parse("{}");
						posJson["puzzle_id"] = puzzleId;
						posJson["target"].AsInt = AY_Utils.GetTargetType();
						posJson["device_model"] = SystemInfo.deviceModel;
						posJson["device_type"].AsInt = AY_Utils.GetDeviceType();
						posJson["did"] = AY_Utils.GetDeviceId().Replace("-", string.Empty);
						posJson["aid"] = AY_Data.GetString("appcfg", "aid", string.Empty);
						posJson["ver"] = AY_Data.GetString("appcfg", "ver", string.Empty);

						WWWForm form = new WWWForm();
						form.AddField("passpuzzle", posJson.ToString());
						AY_Helper.NetworkHelper(serverUrl, form, (WWW www) => {
								bool ret = false;
								if (string.IsNullOrEmpty(www.error)) {
										JSONNode json = JSONNode.Parse(www.text);
										if (json != null && json["result"] != null && json["result"].AsInt == 1) {
												ret = true;
												if (callback != null) {
														callback(true);
												}
												AY_GTA.TrackeventPuzzleEnd(puzzleId, 1);
										}
								}

								// Any other outcome logs the reply and error, calls back false and
								// tracks status 0.
								if (!ret) {
										AY_DebugForAY.Log(logTag, "PassPuzzle error: " + www.text + " E:" + www.error);
										if (callback != null) {
												callback(false);
										}
										AY_GTA.TrackeventPuzzleEnd(puzzleId, 0);
								}
						});
				}
		}


		/// <summary>
		/// A redeem makes one request and then always shows an alert; the caller's callback runs
		/// from the alert's dismiss action.
		/// </summary>
		public class AY_Redeem {
				private const string logTag = "redeem";
				private const string serverUrl = "https://api.example/r/";

				/// <summary>
				/// Passed as NetworkHelper's timeout argument, in place of the 10 used by the
				/// puzzle requests.
				/// </summary>
				private const int connectTimeout = 8;

				/// <summary>
				/// Actions listed here are applied both locally and by the game app. Other actions
				/// go to the app only when DealRedeemAction did not handle them.
				/// </summary>
				private static List<string> superActions = new List<string>() {
						"super",
				};

				/// <summary>
				/// Codes passed to callback: 0 success, 1 empty redeemId, 2 request not finished, 3
				/// request error, 4 server result other than 1. The alert starts with the network
				/// error text and is replaced once the outcome is known.
				/// </summary>
				public static void FetchRedeem(string redeemId, Action<int> callback = null) {
						string alertTitle = AY_LocalizationForAY.GetText("redeem_error_title", string.Empty);
						string alertMessage =  AY_LocalizationForAY.GetText("redeem_error_msg_net", string.Empty);
						string okLabel = AY_LocalizationForAY.GetText("btn_ok", string.Empty);

						int ret = 1;
						// An empty id never reaches the network: the alert shows the null-id
						// message, callback gets 1 after dismissal, and nothing is tracked.
						if (string.IsNullOrEmpty(redeemId)) {
								alertMessage = AY_LocalizationForAY.GetText("redeem_error_msg_null_id", string.Empty);
								AY_Utils.OpenAlertDialog(alertTitle, alertMessage, okLabel, () => {
										if (callback != null) {
												callback(ret);
										}
								});
								return;
						}

						WWWForm form = new WWWForm();

						JSONNode posJson = JSONNode.Parse("{}");
						posJson["target"].AsInt = AY_Utils.GetTargetType();
						posJson["device_model"] = SystemInfo.deviceModel;
						posJson["device_type"].AsInt = AY_Utils.GetDeviceType();
						posJson["did"] = AY_Utils.GetDeviceId().Replace("-", string.Empty);
						posJson["aid"] = AY_Data.GetString("appcfg", "aid", string.Empty);
						posJson["ver"] = AY_Data.GetString("appcfg", "ver", string.Empty);
						posJson["redeem_id"] = redeemId;

						AY_DebugForAY.Log(logTag,"FetchRedeem: " + posJson.ToString());

						form.AddField("fetchredeem", posJson.ToString());
						// ret, alertTitle and alertMessage are captured locals that this handler
						// overwrites. The dialog action below reads ret on dismissal, when it
						// already holds the final code.
						AY_Helper.NetworkHelper(serverUrl, connectTimeout, form, (WWW www) => {
								if (www.isDone) {
										AY_DebugForAY.Log(logTag,"FetchRedeem: " + www.text);
										if (string.IsNullOrEmpty(www.error)) {
												JSONNode json = JSONNode.Parse(www.text);
												if (json != null && json["result"] != null && json["result"].AsInt == 1) {
														ret = 0;
														alertTitle = AY_LocalizationForAY.GetText("redeem_success_title", string.Empty);
														alertMessage =  AY_LocalizationForAY.GetText("redeem_success_msg", string.Empty);
														// A non-empty complete_msg from the server replaces
														// the localized success message.
														if (json["redeem_data"] != null) {
																if (json["redeem_data"]["complete_msg"] != null 
																&& !string.IsNullOrEmpty(json["redeem_data"]["complete_msg"].Value)) {
																		alertMessage = json["redeem_data"]["complete_msg"].Value;
																}
																if (json["redeem_data"]["actions"] != null) {
																		// actions is a string holding JSON, so it is parsed
																		// again before its children are walked.
																		JSONNode actionsJson = JSONNode.Parse(json["redeem_data"]["actions"].Value);
																		if (actionsJson != null) {
																				foreach (JSONNode actionJson in actionsJson.Childs) {
																						// Example: "super" runs both DealRedeemAction and
																						// the app handler. "get_item" is handled locally and
																						// stops there. An unknown name returns false locally
																						// and falls through to the app handler.
																						if (superActions.Contains(actionJson["action"].Value)) {
																								DealRedeemAction(actionJson);
																								AY_BaseGameApp.DealRedeemActionInter(actionJson);
																						} else {
																								if (!DealRedeemAction(actionJson)) {
																										AY_BaseGameApp.DealRedeemActionInter(actionJson);
																								}
																						}
																				}
																		}
																}
														}

												} else {
														// A non-empty error_msg from the server replaces the
														// network error text in the alert.
														ret = 4;
														if (json != null && json["error_msg"] != null && !string.IsNullOrEmpty(json["error_msg"].Value)) {
																alertMessage = json["error_msg"].Value;
														}
												}
										} else {
												ret = 3;
										}

								} else {
										ret = 2;
								}

								// The alert is shown for every outcome of the request, including
								// unfinished ones, which keep the initial network error message.
								AY_Utils.OpenAlertDialog(alertTitle, alertMessage, okLabel, () => {
										if (callback != null) {
												callback(ret);
										}
								});

								// Tracking runs right after the alert opens, not on dismissal, and
								// reports 1 only for code 0.
								AY_GTA.TrackeventRedeem(redeemId, (ret == 0 ? 1 : 0));
						});
				}

				/// <summary>
				/// Returns whether the action name is one this class knows; FetchRedeem uses that
				/// result to decide whether the app handler also sees the action.
				/// </summary>
				private static bool DealRedeemAction(JSONNode actionJson) {
						bool ret = false;
						if(actionJson != null && actionJson["action"] != null && actionJson["action"] != null) {
								string action = actionJson["action"].Value;
								if (action == "get_item") {
										// get_item counts as handled even when item_name or value
										// is missing, so such an entry is not passed on to the
										// app.
										if(actionJson["item_name"] != null && actionJson["value"] != null) {
												AY_ItemMgr.ReceiveItem(actionJson["item_name"].Value, actionJson["value"].AsInt, null, AY_ItemMgr.GET_ITEM_SOURCE_REDEEM);
										}
										ret = true;
								} else if (action == "remove_ad") {
										// remove_ad and super have the same local effect: they set
										// is_removeads to 1 if it is not already 1, then hide the
										// banner.
										if (AY_Data.GetInt("sys", "is_removeads", 0) != 1) {
												AY_Data.SetInt("sys", "is_removeads", 1, true);
										}
										AY_AdsUtils.HideADBanner(false);
										ret = true;
								} else if(action == "super") {
										if (AY_Data.GetInt("sys", "is_removeads", 0) != 1) {
												AY_Data.SetInt("sys", "is_removeads", 1, true);
										}
										AY_AdsUtils.HideADBanner(false);
										ret = true;
								}
						}
						return ret;
				}
		}

		/// Share

		public class AY_Share {
				/// <summary>
				/// Most share entry points also use this as their busy tag, and every wrapper uses
				/// it as the audio mute key.
				/// </summary>
				public const string logTag = "share";

				/// <summary>
				/// Result code of a successful share.
				/// </summary>
				public const int RESULT_CODE_SUCCESSED = 0;

				/// <summary>
				/// Result code of a failed share.
				/// </summary>
				public const int RESULT_CODE_FAILED = 1;

				/// <summary>
				/// External permission grant successed.
				/// </summary>
				public const int RESULT_GRANT_EXTERNAL_SUCCESSED = 0;

				/// <summary>
				/// External permission grant failed.
				/// </summary>
				public const int RESULT_GRANT_EXTERNAL_FAILED = 1;

				/// <summary>
				/// Maps each tag to true from CreateCallback until its wrapper runs. Entries are
				/// set but never removed, so a finished tag stays with value false.
				/// </summary>
				private static Dictionary<string, bool> shareBusyingTags;

				private static string nativeShareClassName;

				/// <summary>
				/// Null in the Windows and macOS editors, where every native call takes its
				/// fallback.
				/// </summary>
				private static AndroidJavaClass nativeShareClass;

				static AY_Share() {
						shareBusyingTags = new Dictionary<string, bool>();
						nativeShareClassName = "com.unity.nativeshare.NativeShare";
						if (Application.platform != RuntimePlatform.WindowsEditor && Application.platform != RuntimePlatform.OSXEditor) {
								nativeShareClass = new AndroidJavaClass(nativeShareClassName);
						}	
				}

				/// <summary>
				/// A null or empty tag is ignored and adds no entry.
				/// </summary>
				private static void SetBusyingTag(string tag, bool isBusying) {
						if (!string.IsNullOrEmpty(tag)) {
								shareBusyingTags[tag] = isBusying;
						}
				}

				/// <summary>
				/// Determine if the busying state is true.
				/// </summary>
				/// <returns><c>true</c>, if busying state is true <c>false</c> otherwise.</returns>
				public static bool IsBusying() {
						if (AY_Utils.isEditor()) {
								return false;
						}
						// True while any tag still maps to true, meaning some wrapped share
						// callback has not run yet.
						return shareBusyingTags.ContainsValue(true);
				}
				

	/// <summary>
  /// Shares the with texture.
  /// </summary>
  /// <param name="title">Title.</param>
  /// <param name="message">Message.</param>
  /// <param name="url">URL.</param>
  /// <param name="texture">Texture.</param>
  /// <param name="callback">Callback.</param>
  public static void ShareWithTexture(string title, string message, string url, Texture2D texture,Action<int> callback = null)
  {
		// The url is joined to the message after a newline, so ShareAllContent receives a null url
		// argument.
		AY_GTA.TrackeventShare("classics", message, string.Empty);
    // This outer wrapper marks its own tag busy, and the inner calls wrap again under the share
    // tag. Both tags are cleared only after the final native reply.
    callback =  CreateCallback("classsic",callback);
    ShareAllContent(title,message+"\n"+url,null,texture,callback);
    return;
  }

  public static void ShareWithStreamingAssets(string title, string message, string url, string imageName, Action<int> callback = null)
  {
	AY_GTA.TrackeventShare("classics", message, string.Empty);
    callback = CreateCallback("classsic",callback);

    // Passes the path of an image inside StreamingAssets straight to the native call, without
    // saving a copy first.
    ShareAllContentAndroid(title,message+"\n"+url,null,Path.Combine(Application.streamingAssetsPath, imageName),callback);
    return;
  }

 
	/// <summary>
	/// Without a texture the share takes the internal path with no image. With one, the image is
	/// saved only after the permission result arrives, so the file goes to the storage that matches
	/// the native method chosen.
	/// </summary>
	private static void ShareAllContent(string title, string message, string url, Texture2D texture, Action<int> callback = null) {
			if (texture == null) {
					ShareAllContentFromInternal(title, message, url, null, callback);
			} else {
					Action<int> grantResultCallback = (int ret) => {
							// A granted permission (0) picks external storage and the external
							// share call; any other result picks internal storage.
							string storagePath = (ret == RESULT_GRANT_EXTERNAL_SUCCESSED) ? AY_File.GetExternalStoragePath() : AY_File.GetInternalStoragePath();
							string imagePath = SaveImage(texture, storagePath);
							if (ret == RESULT_GRANT_EXTERNAL_SUCCESSED) {
									ShareAllContentFromExternal(title, message, url, imagePath, callback);
							} else {
									ShareAllContentFromInternal(title, message, url, imagePath, callback);
							}
					};
					RequestExternalPermission(grantResultCallback);
			}
	}

  /// <summary>
  /// Share the texture.
  /// </summary>
  /// <param name="message">Message.</param>
  /// <param name="texture">Texture.</param>
  /// <param name="callback">Callback.</param>
	public static void ShareTexture(string message, Texture2D texture, Action<int> callback = null) {
			// Follows the same permission-then-save flow as ShareAllContent, but ends in the
			// message-and-image share calls.
			Action<int> grantResultCallback = (int ret) => {
					string storagePath = (ret == RESULT_GRANT_EXTERNAL_SUCCESSED) ? AY_File.GetExternalStoragePath() : AY_File.GetInternalStoragePath();
					string imagePath = SaveImage(texture, storagePath);
					if (ret == RESULT_GRANT_EXTERNAL_SUCCESSED) {
							ShareFromExternal(message, imagePath, callback);
					} else {
							Share(message, imagePath, callback);
					}
			};
			RequestExternalPermission(grantResultCallback);
	}

	/// <summary>
  /// Saves the image of texture 2d.
  /// </summary>
  /// <returns>The image.</returns>
  /// <param name="texture">Texture.</param>
  /// <param name="storagePath">Storage path.</param>
  public static string SaveImage(Texture2D texture,string storagePath)
  {
    // Example: if GetUtcDtSec returns 1000, the file is images/share_image_1000.png under
    // storagePath, so names are unique only per second.
    string path = Path.Combine(storagePath, string.Format("images/share_image_{0}.png", AY_Utils.GetUtcDtSec()));
    string dirPath = Path.GetDirectoryName(path);
  
    if (!Directory.Exists(dirPath))
    {
      Directory.CreateDirectory(dirPath);
    }
		// The clearing call runs after the directory exists and before the new PNG is written, so
		// it cannot touch the file returned here.
		AY_File.DirectoryClear(dirPath);
		
			
    // Unity's EncodeToPNG needs a readable texture; WriteAllBytes replaces any existing file with
    // the same name.
    byte[] bytes = texture.EncodeToPNG();
    File.WriteAllBytes(path, bytes);
		
    return path;
  }
  
	public static void ShareFromExternal(string message, string imagePath, Action<int> callback = null)
  {
		AY_GTA.TrackeventShare("classics", message, string.Empty);
    callback = CreateCallback(AY_Share.logTag,callback);
    
    ShareFromExternalAndroid(message,imagePath,callback);
  }

  
  /// <summary>
  /// The grant result also comes back through a sequence-numbered callback, so callers act on it
  /// only inside that callback.
  /// </summary>
  public static void RequestExternalPermission(Action<int> callback = null)
  {

    callback = CreateCallback(AY_Share.logTag,callback);

		RequestExternalPermissionAndroid(callback);
  }

  /// <summary>
  /// A synchronous check that returns true when no native class is loaded, as in the editors.
  /// </summary>
  public static bool CheckExternalPermission()
  {
    
    return CheckExternalPermissionAndroid();
  }

  
  /// <summary>
  /// Returns 0 when no native class is loaded.
  /// </summary>
  public static int GetDeviceBuildVersion()
  {
    return GetDeviceBuildVersionAndroid();
  }



  /// <summary>
  /// Shares all content from internal.
  /// </summary>
  /// <param name="title">Title.</param>
  /// <param name="message">Message.</param>
  /// <param name="url">URL.</param>
  /// <param name="imagePath">Image path.</param>
  /// <param name="callback">Callback.</param>
	private static void ShareAllContentFromInternal(string title,string message, string url, string imagePath, Action<int> callback = null)
  {
    callback = CreateCallback(AY_Share.logTag,callback);

    ShareAllContentAndroid(title,message,url,imagePath,callback);
  }

  /// <summary>
  /// Shares all content from external.
  /// </summary>
  /// <param name="title">Title.</param>
  /// <param name="message">Message.</param>
  /// <param name="url">URL.</param>
  /// <param name="imagePath">Image path.</param>
  /// <param name="callback">Callback.</param>
	private static void ShareAllContentFromExternal(string title,string message, string url, string imagePath, Action<int> callback = null)
  {
    callback = CreateCallback(AY_Share.logTag,callback);
    ShareAllContentFromExternalAndroid(title,message,url,imagePath,callback);
  }
	
  /// <summary>
  /// Share the specified message, imagePath and callback.
  /// </summary>
  /// <param name="message">Message.</param>
  /// <param name="imagePath">Image path.</param>
  /// <param name="callback">Callback.</param>
  public static void Share(string message, string imagePath, Action<int> callback = null)
  {
	AY_GTA.TrackeventShare("classics", message, string.Empty);
    callback = CreateCallback(AY_Share.logTag,callback);

    ShareAndroid(message,imagePath,callback);
  }

  /// <summary>
  /// Sends only the share link built from mode and level as the message, with no image.
  /// </summary>
  public static void ShareWithFacebook(Action<int> callback = null,string mode = "app",int level=0)
  {
	AY_GTA.TrackeventShare("fb", string.Empty, string.Empty);
    callback = CreateCallback(AY_Share.logTag,callback);
    string message = GetShareLink(mode,level);
    ShareWithFacebookAndroid(message,null,callback);
  }

  public static void ShareWithFacebook(string imagePath, Action<int> callback = null)
  {
	AY_GTA.TrackeventShare("fb", string.Empty, string.Empty);
    callback = CreateCallback(AY_Share.logTag,callback);
    ShareWithFacebookAndroid(string.Empty,imagePath,callback);
  }

  /// <summary>
  /// The share link is appended after the caller's message on a new line.
  /// </summary>
  public static void ShareWithTwitter(string message, Action<int> callback = null,string mode = "app",int level=0)
  {
 
	AY_GTA.TrackeventShare("tw", message, string.Empty);
 
    callback = CreateCallback(AY_Share.logTag,callback);
    
    ShareWithTwitterAndroid(message+"\n"+GetShareLink(mode,level),null,callback);
  }

  public static void ShareWithTwitter(string message, string imagePath, Action<int> callback = null)
  {
	AY_GTA.TrackeventShare("tw", message, string.Empty);
    callback = CreateCallback(AY_Share.logTag,callback);
    
    ShareWithTwitterAndroid(message,imagePath,callback);
  }

  public static void ShareWithEMail(string subject, string message, string imagePath, Action<int> callback = null)
  {
	AY_GTA.TrackeventShare("email", message, string.Empty);
    callback = CreateCallback(AY_Share.logTag,callback);
    ShareWithEMailAndroid(subject,message,imagePath,callback);
  }

  public static void ShareWithEMail(string subject, string message, string link, string imagePath, Action<int> callback = null)
  {
	AY_GTA.TrackeventShare("email", message, string.Empty);
    callback = CreateCallback(AY_Share.logTag,callback);

    ShareWithEMailAndroid(subject,message,link,imagePath,callback);
  }

  public static void ShareWithSMS(string message, string imagePath, Action<int> callback = null)
  {
	AY_GTA.TrackeventShare("sms", message, string.Empty);
    callback = CreateCallback(AY_Share.logTag,callback);
    
    ShareWithSMSAndroid(message,imagePath,callback);
  }

  /// <summary>
  /// Fills in aid, ver and target type from app data, then mode, level and the URL-escaped tracking
  /// parameters. Example: mode "app" and level 3 give the _mapp_l3 part of the page name.
  /// </summary>
  public static string GetShareLink(string mode = "app", int level = 0)
  {

    string baseShareUrl = "http://share.example/nfs/a{0}_v{1}_t{2}_m{3}_l{4}.html?rt={5}";

    return string.Format(baseShareUrl,AY_Data.GetString("appcfg","aid",string.Empty),AY_Data.GetString("appcfg","ver",string.Empty),AY_Utils.GetTargetType(),mode,level,WWW.EscapeURL(AY_GTA.GetBase64Params()));
  }

  /// <summary>
  /// Builds the same page name as GetShareLink, without the rt query parameter.
  /// </summary>
  public static string GetBaseShareLink(string mode = "app", int level = 0)
  {
    string baseShareUrl = "http://share.example/nfs/a{0}_v{1}_t{2}_m{3}_l{4}.html";
    return string.Format(baseShareUrl,AY_Data.GetString("appcfg","aid",string.Empty),AY_Data.GetString("appcfg","ver",string.Empty),AY_Utils.GetTargetType(),mode,level);
  }

  /// <summary>
  /// Marks the tag busy and mutes audio now, and returns a delegate that undoes both before calling
  /// the caller's callback. The mute key is always the share tag, whatever busyingTag is. A null
  /// callback still gets a wrapper that clears the busy state.
  /// </summary>
  private static Action<int> CreateCallback(string busyingTag, Action<int> callback) {
			SetBusyingTag(busyingTag, true);
			AY_AudioMgr.SetAudioMute(AY_Share.logTag, true);
			return delegate(int ret) {
					SetBusyingTag(busyingTag, false);
					AY_AudioMgr.SetAudioMute(AY_Share.logTag, false);
					if (callback != null) {
							callback(ret);
					};
			};
	}

  /// <summary>
  /// With no native class, the first argument is read as the sequence number, and its registered
  /// action is invoked with RESULT_CODE_FAILED. Every caller here passes the sequence string first;
  /// with no arguments nothing happens.
  /// </summary>
  private static void NativeShareClassCallStatic(string methodName, params object[] args) {
			if (nativeShareClass != null) {
					nativeShareClass.CallStatic(methodName, args);
			} else {
					if (args.Length > 0) {
							AY_ShareHelper.InvokeAction(args[0].ToString(), RESULT_CODE_FAILED);
					}
			}
	}

  /// <summary>
  /// Returns false in the editors. On a device, a null launch intent or an exception from the
  /// lookup both mean the app is not installed.
  /// </summary>
  private static bool IsAppInstalled (string bundleID)
  {
    
    if(Application.platform != RuntimePlatform.WindowsEditor && Application.platform != RuntimePlatform.OSXEditor) {

      AndroidJavaObject currentActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
      
      AndroidJavaObject packageManager = currentActivity.Call<AndroidJavaObject>("getPackageManager");
      
      AndroidJavaObject appLaunchIntent  = null;
      
      try
      {
        appLaunchIntent = packageManager.Call<AndroidJavaObject>("getLaunchIntentForPackage", bundleID);    
      }
      catch
      {
        Debug.Log(bundleID + " is not installed");
      }
      
      if(appLaunchIntent==null){
        return false;
      }
      
      return true;
    }
    
    return false;
  }
  private static void RequestExternalPermissionAndroid(Action<int> callback)
  {
    // AddAction returns the number that identifies this callback; it is sent as text as the first
    // native argument.
    int sequence = AY_ShareHelper.AddAction(callback);
    NativeShareClassCallStatic("RequestExternalPermission",sequence.ToString());
  }

  private static bool CheckExternalPermissionAndroid()
  {
   if (nativeShareClass != null) {
			return nativeShareClass.CallStatic<bool>("CheckExternalPermission");
		} else {
			return true;		
		}
  }

  private static int GetDeviceBuildVersionAndroid()
  {
     if (nativeShareClass != null) {
			return nativeShareClass.CallStatic<int>("GetDeviceBuildVersion");
		} else {
			return 0;
		}
  }

  private static void ShareAllContentAndroid(string title,string message, string url, string imagePath,Action<int> callback = null)
  {
    int sequence = AY_ShareHelper.AddAction(callback);
    
    // A fixed chooser prompt text is passed as the last argument.
    NativeShareClassCallStatic("ShareAllContent",sequence.ToString(),title,message,url,imagePath,"Choose to share...");
    
  }

  private static void ShareAllContentFromExternalAndroid(string title,string message,string url,string imagePath,Action<int> callback=null)
  {
    int sequence = AY_ShareHelper.AddAction(callback);
    NativeShareClassCallStatic("ShareAllContentFromExternal", sequence.ToString(), title, message, url, imagePath, "Choose to share...");
  }

  private static void ShareFromExternalAndroid(string message, string imagePath, Action<int> callback)
  {
    int sequence = AY_ShareHelper.AddAction(callback);
    
    NativeShareClassCallStatic("ShareFromExternal",sequence.ToString(),message,imagePath,"Choose to share...");
    
  }

  private static void ShareAndroid(string message, string imagePath, Action<int> callback)
  {
    int sequence = AY_ShareHelper.AddAction(callback);
    
    NativeShareClassCallStatic("Share",sequence.ToString(),message,imagePath,"Choose to share...");
  }
  /// <summary>
  /// When the app is missing, no sequence is registered and no native call is made. The callback
  /// gets RESULT_CODE_FAILED only after the alert is dismissed.
  /// </summary>
  private static void ShareWithFacebookAndroid(string message, string imagePath, Action<int> callback)
  {
    string uri = "com.facebook.katana";
    if(IsAppInstalled(uri)) {
      
      int sequence = AY_ShareHelper.AddAction(callback);
      NativeShareClassCallStatic("ShareWithFacebook",sequence.ToString(),message,imagePath);

    }else{
     
      AY_Android.OpenAlertDialog(AY_LocalizationForAY.GetText("fb_account_title", string.Empty),AY_LocalizationForAY.GetText("fb_account_msg", string.Empty),AY_LocalizationForAY.GetText("btn_ok", string.Empty),() => {
        if (callback != null)
        {
          callback(RESULT_CODE_FAILED);
        }
      });

      return;
    }
  }

  /// <summary>
  /// Uses the same installed-app check and failure alert as the Facebook path, with the tw
  /// localization keys.
  /// </summary>
  private static void ShareWithTwitterAndroid(string message, string imagePath, Action<int> callback)
  {
    string uri = "com.twitter.android";
    
    if(IsAppInstalled(uri)) {
      
      int sequence = AY_ShareHelper.AddAction(callback);
      NativeShareClassCallStatic("ShareWithTwitter",sequence.ToString(),message,imagePath);
    }else{
     
      AY_Android.OpenAlertDialog(AY_LocalizationForAY.GetText("tw_account_title", string.Empty),AY_LocalizationForAY.GetText("tw_account_msg", string.Empty),AY_LocalizationForAY.GetText("btn_ok", string.Empty),() => {
        if (callback != null)
        {
          callback(RESULT_CODE_FAILED);
        }
      });
    }
  }

  private static void ShareWithEMailAndroid(string subject, string message, string imagePath, Action<int> callback)
  {
    int sequence = AY_ShareHelper.AddAction(callback);
    NativeShareClassCallStatic("ShareWithEMail",sequence.ToString(),subject,message,imagePath,"Choose to share...");
  }

  /// <summary>
  /// This overload adds a link argument before the image path but calls the same native method
  /// name.
  /// </summary>
  private static void ShareWithEMailAndroid(string subject, string message, string link, string imagePath, Action<int> callback)
  {
    int sequence = AY_ShareHelper.AddAction(callback);
    NativeShareClassCallStatic("ShareWithEMail",sequence.ToString(),subject,message,link,imagePath,"Choose to share...");
  }

  private static void ShareWithSMSAndroid(string message, string imagePath, Action<int> callback)
  {
    // Like every share call here, the callback is registered before the native call, so both the
    // reply and the editor fallback can find it by number.
    int sequence = AY_ShareHelper.AddAction(callback);
    NativeShareClassCallStatic("ShareWithSMS",sequence.ToString(),message,imagePath,"Choose to share...");
  }

		}
}
