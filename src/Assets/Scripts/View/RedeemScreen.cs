/*
 * Screen for entering a redeem code. While the user types, it reduces the input field to uppercase
 * letters and digits. The execute button sends the text to AY_Redeem.FetchRedeem, and the screen
 * stays disabled behind a loading HUD until the callback arrives. The input listeners are attached
 * in OnLoad and detached in OnUnload, so they exist only while the screen is loaded. The field's
 * background Image, fetched in OnInit, is tinted to mark the empty, pending and idle states.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using SYVORIX.UIFrame;
using RalbeVex.Public;

public class RedeemScreen : AY_ScreenView {

	public InputField CodeInputField;

	private Image inputImage;
	public Color NormalColor = new Color(1,1,1,1);
	public Color NullColor = new Color(1,1,1,1);
	public Color InputColor = new Color(1,1,1,1);

	public override void OnInit()
	{
		base.OnInit();

		AY_ViewUtil.TransformFullParent(rectTransform);

		inputImage = CodeInputField.GetComponent<Image>();
	}	

	public override void OnLoad(object args)
	{
		base.OnLoad(args);
		CodeInputField.onValueChanged.AddListener(OnInputChanged);
		CodeInputField.onEndEdit.AddListener(OnInputEndEdit);
	}

	public override void OnUnload()
	{
		base.OnUnload();
		CodeInputField.onValueChanged.RemoveListener(OnInputChanged);
		CodeInputField.onEndEdit.RemoveListener(OnInputEndEdit);
	}

	void OnInputEndEdit(string s)
	{
		// Workaround for Unity bug: after pressing ESC to cancel editing, 
		// placeholder message is not restored as the text is unchanged
		if(CodeInputField.placeholder != null && string.IsNullOrEmpty(s))
		{
			CodeInputField.placeholder.enabled = true;
		}
	}

	void OnInputChanged(string input)
	{
		if(string.IsNullOrEmpty(input))
		{
			return;
		}

		// Uppercases the text, then keeps only A–Z and 0–9; for example "ab-1 c" becomes "AB1C".
		string upper = input.ToUpper();
		string str = string.Empty;
		for(int i=0; i<upper.Length; i++)
		{
			if( (upper[i]>='A' && upper[i]<='Z') || (upper[i]>='0' && upper[i]<='9'))
			{
				str += upper[i];
			}
		}

		// Assigning the text below raises onValueChanged again with the filtered string, and this
		// equality check ends that second call, so the filter runs at most twice per edit.
		if(str == input)
		{
			return;
		}

		CodeInputField.text = str;
	}
	
	protected override void InitButton()
	{
		BtnActions.Add("btn_ExcuteRedeem", BtnExcuteRedeem);
			
		BtnActions.Add("btn_Back", BtnBack);

		BtnActions.Add("btn_AndroidBack", BtnBack);

		base.InitButton();
	}

	void BtnBack()
	{
		viewManager.GotoScreen("SettingScreen", GetEffectParam("SettingScreen", viewName, SCREEN_FORWARD));
	}

	void BtnExcuteRedeem()
	{
		string input = CodeInputField.text;
		// An empty field only flashes NullColor and sends nothing.
		if(input == string.Empty)
		{
			StartCoroutine(SetNullColor());
			return;
		}

		if(inputImage != null)
		{
			inputImage.color = InputColor;
		}

		SetDisable();
		AY_ViewManager.SetLoadingHud(true);
		AY_Redeem.FetchRedeem(

			input,

			delegate(int ret){ 
				
				SetEnable();
				AY_ViewManager.main.SetEnable();
				AY_ViewManager.SetLoadingHud(false, 8f);
				
				if(inputImage != null)
				{
					inputImage.color = NormalColor;
				}
			}
		);	
	}

	/// <summary>
	/// Shows NullColor for 0.3 seconds, then NormalColor; does nothing when the field has no Image.
	/// </summary>
	IEnumerator SetNullColor()
	{
		if(inputImage != null)
		{
			inputImage.color = NullColor;

			yield return new WaitForSeconds(0.3f);

			inputImage.color = NormalColor;
		}
	}
}
