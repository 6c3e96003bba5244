/*
 * Serves as a base for screens that show 3D objects behind a full-screen black mask, which fades
 * in or out with a sine ease. Show sets up a fade from opaque to clear after a delay that depends
 * on the scroll type. Hide either removes the screen at once (Fast) or fades to black first, then
 * marks it for removal and calls _HideX3DObject. Update calls _ShowX3DObject on the first masked
 * frame after the delay.
 */
using UnityEngine;

using OBTANEX.Data;



	namespace OBTANEX.Screens{
	/// <summary>
	/// X3D screen base.
	/// </summary>
	public class X3DScreenBase : ScreenBase{

		/// <summary>
		/// X3Dを表示するか
		/// </summary>
		bool _IsShowX3DObject;

		/// <summary>
		/// X3Dの初期化
		/// </summary>
		protected bool _IsX3DInited;
		
		/// <summary>
		/// 処理時間
		/// </summary>
		float _MaskTime;
		
		/// <summary>
		/// 作成する
		/// </summary>
		public X3DScreenBase():base()
		{
			_MaskTexture=DataManager.GetTexture("blank_black");
			_MaskRect=OBTANEX.DGUI.DScreen.Rect;
			_MaskColor=new Color(1,1,1,1);
		}
		
		
		/// <summary>
		/// 表示する
		/// </summary>
		/// <param name="scroll_type">Scroll_type.</param>
		public override void Show(GUIScreen.ScrollType scroll_type)
		{
			base.Show(scroll_type);
			_IsX3DInited=false;

			_IsShowX3DObject=false;
			_MaskTimer=0;
			_IsMask=true;
			_IsHide=false;
			
			// 暗幕の値を明るくする
			_MaskValue=1;
			_MaskNextValue=-1;
			
			_MaskTime=MASK_TIME;
			
			_WaitTimer=0;


			// Other scroll types leave the previous _WaitTimeMax unchanged.
			switch(scroll_type)
			{
			case GUIScreen.ScrollType.Fast:
				_WaitTimeMax=MASK_TIME;
				break;
			case GUIScreen.ScrollType.None:
				_WaitTimeMax=SCROLL_TIME;
				break;
			case GUIScreen.ScrollType.NoWait:
				_WaitTimeMax=0;
				break;
			}
		}
		
		/// <summary>
		/// 暗幕をアウトにする
		/// </summary>
		protected void _FadeOut(float time)
		{
			// Fades to black like Hide, but over a caller-chosen time and without removing the
			// screen afterwards.
			_MaskTimer=0;
			_IsMask=true;
			_IsHide=false;
			
			// 暗幕の値を暗くする
			_MaskValue=0;
			_MaskNextValue=1;
			
			_MaskTime=time;
			
			_WaitTimer=0;
			_WaitTimeMax=0;
		}
		
		/// <summary>
		/// 隠す
		/// </summary>
		/// <param name="scroll_type">Scroll_type.</param>
		public override void Hide(GUIScreen.ScrollType scroll_type)
		{
			if(scroll_type == GUIScreen.ScrollType.Fast){
				IsRemove=true;

				// スタートスクリーンは処理を飛ばす
				_HideX3DObject();
				return ;
			}
			
			//ここではスクリーンを隠さない
			_MaskTimer=0;
			_IsMask=true;
			_IsHide=true;

			// 暗幕の値を暗くする
			_MaskValue=0;
			_MaskNextValue=1;

			_MaskTime=MASK_TIME;

			_WaitTimer=0;
			_WaitTimeMax=0;
		}
		
		/// <summary>
		/// 画像表示
		/// </summary>
		public override void OnGUI(){

			base.OnGUI();

			// Nothing is drawn until the wait delay has passed.
			if(_WaitTimer < _WaitTimeMax)
			{
				return ;
			}

			if(_IsMask)
			{
				// マスクの表示
				GUI.color=_MaskColor;
				GUI.DrawTexture(_MaskRect, _MaskTexture);
				GUI.color=Color.white;
			}


		}
		
		/// <summary>
		/// Raises the update event.
		/// </summary>
		public override void Update()
		{

			base.Update ();

			_WaitTimer += Time.deltaTime;
			if(_WaitTimer < _WaitTimeMax)
			{
				return ;
			}
			
			// マスク処理
			if(_IsMask)
			{

				// This runs at most once per Show, because the flag is reset only there.
				if(!_IsShowX3DObject){
					_IsShowX3DObject=true;
					_ShowX3DObject();
				}

				_MaskTimer+=Time.deltaTime;

				float value=0;
				if(_MaskTimer > _MaskTime)
				{


					// 終了
					
					value=1;
					
					if(_IsHide){
						IsRemove=true;

						_HideX3DObject();

					}
					
					_IsMask=false;
				}else{

					
					// Sine easing starts quickly and slows at the end. At half time, sin(π/4) ≈
					// 0.71.
					value=Mathf.Sin((_MaskTimer/_MaskTime) * (Mathf.PI/2));
				}
				
				// A fade-in gives alpha 1 − value (≈0.29 at half time); a fade-out gives alpha 0 +
				// value.
				_MaskColor.a=_MaskValue + (_MaskNextValue*value);
				
			}			
			
		}

		/// <summary>X3Dの表示を行う
		/// スクリーン遷移時に1度のみ呼ばれます
		/// 初期化を行う場合は_IsX3DInit=trueにして処理を抜けます
		/// この場合は_ShowX3DObjectがもう一度呼ばれます
		/// </summary>
		protected virtual void _ShowX3DObject(){
			_IsX3DInited=true;
		}

		/// <summary>スクリーンが反転(非表示に移動)する時に1回呼ばれる</summary>
		protected virtual void _HideX3DObject(){
		}
	}
}
