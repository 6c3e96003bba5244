/*
 * Base class for every screen. It holds the mask, click-wait and scroll state that subclasses
 * share, and it carries the show/hide handshake through IsRemove. Show and Hide only record the
 * scroll type and set or clear IsRemove. Update and OnGUI are empty hooks for subclasses to fill.
 * UnRegisterScreen releases the mask texture and marks the instance disposed. GetInstance is the
 * factory that turns a ScreenType into a new screen object.
 */
using UnityEngine;

namespace OBTANEX.Screens
{
	/// <summary>
	/// 各画面の基本クラス
	/// </summary>
	public class ScreenBase
	{
		//=========================================================================
		// 定数、列挙型
		//=========================================================================
		/// <summary>
		/// Values are used as keys for GetInstance and screen registration; adding a type also
		/// needs a matching case in GetInstance or it yields null.
		/// </summary>
		public enum ScreenType{
			WaitScreen,
			TitleScreen,
			GameScreen,
			MenuScreen,
			ItemScreen,
			ItemSelectScreen,
			TrapScreen,
			CityScreen,
			HomeScreen,
			ShopScreen,
			ShopGroupScreen,
			ShopListScreen,
			ShopDescScreen,
			TutorialScreen,
			RequestScreen,
			RequestSelectScreen,
			LoadScreen,
			EquipScreen,
			EquipListScreen,
			EquipDescScreen,
			ConfScreen,
			SaveScreen,
			StoreScreen,
			LogTextScreen,
			StoreItemVaultScreen,
			StoreItemListScreen,
			StoreItemScreen,
			TrapSetupScreen,
			DropItemScree,
			ScripterScreen,
			ErrorScreen
		}

		//=========================================================================
		// 変数
		//=========================================================================
		protected const float SCROLL_TIME = 0.2f;
		/// <summary>
		/// Length of a mask fade in seconds. ScripterScreen divides its mask timer by this to get a
		/// 0-to-1 ratio, so 0.075 s elapsed is half faded.
		/// </summary>
		protected const float MASK_TIME = 0.15f;

		/// <summary>
		/// Cleared by Show and set by Hide; callers read it to drop the screen.
		/// </summary>
		public bool IsRemove;
		/// <summary>
		/// マスクフラグ
		/// </summary>
		protected bool _IsMask;
		/// <summary>
		/// マスク明度
		/// </summary>
		protected float _MaskValue;
		/// <summary>
		/// 次のマスク明度
		/// </summary>
		protected float _MaskNextValue;
		/// <summary>
		/// マスクタイマ
		/// </summary>
		protected float _MaskTimer;
		/// <summary>
		/// マスクカラー
		/// </summary>
		protected Color _MaskColor;
		/// <summary>
		/// Mask drawing state shared with subclasses; UnRegisterScreen nulls only the texture.
		/// </summary>
		protected Texture _MaskTexture;
		protected Rect _MaskRect;
		/// <summary>
		/// クリックウェイトタイマ
		/// </summary>
		protected float _WaitTimer;
		/// <summary>
		/// クリックウェイト時間
		/// </summary>
		protected float _WaitTimeMax;
		/// <summary>
		/// 終了フラグ
		/// </summary>

		protected bool _IsHide;
		/// <summary>
		/// Written by both Show and Hide, so subclasses can read which transition was last
		/// requested.
		/// </summary>
		protected GUIScreen.ScrollType _CurrentScrollType;

		//=========================================================================
		// プロパティ
		//=========================================================================
		public bool IsDisposed{get; private set;}

		//=========================================================================
		// 関数
		//=========================================================================
	
		public virtual void Show(GUIScreen.ScrollType scroll_type){
			// Show only clears IsRemove. A subclass does its own setup in an override that calls
			// this base first, as SaveScreen and ScripterScreen do.
			_CurrentScrollType = scroll_type;
			IsRemove = false;
		}

		public virtual void Hide(GUIScreen.ScrollType scroll_type){
			_CurrentScrollType = scroll_type;
			// Hide tears nothing down. Setting IsRemove is the whole signal, and a later Show
			// clears it again.
			IsRemove = true;
		}

		public virtual void Update(){}
		public virtual void OnGUI(){}

		/// <summary>
		/// Overrides call this to set IsDisposed. It nulls only the mask texture, so each subclass
		/// must release its own objects.
		/// </summary>
		public virtual void UnRegisterScreen(){
			_MaskTexture = null;
			IsDisposed = true;
		}

		public static ScreenBase GetInstance(ScreenBase.ScreenType screenType)
		{
			// Each call builds a new instance. Every current enum value has a case, so null comes
			// back only for an integer cast outside the enum.
			switch (screenType)
			{
				case ScreenType.WaitScreen:
                    return new WaitScreen();
				case ScreenType.TitleScreen:
                    return new TitleScreen();
                case ScreenType.GameScreen:
                    return new GameScreen();
                case ScreenType.MenuScreen:
                    return new MenuScreen();
                case ScreenType.ItemScreen:
                    return new ItemScreen();
				case ScreenType.ItemSelectScreen:
                    return new ItemSelectScreen();
                case ScreenType.TrapScreen:
                    return new TrapScreen();
                case ScreenType.CityScreen:
                    return new CityScreen();
                case ScreenType.HomeScreen:
                    return new HomeScreen();
                case ScreenType.ShopScreen:
                    return new ShopScreen();
                case ScreenType.ShopGroupScreen:
                    return new ShopGroupScreen();
                case ScreenType.ShopListScreen:
                    return new ShopListScreen();
                case ScreenType.ShopDescScreen:
                    return new ShopDescScreen();
                case ScreenType.RequestScreen:
                    return new RequestScreen();
                case ScreenType.EquipDescScreen:
                    return new EquipDescScreen();
                case ScreenType.TutorialScreen:
                    return new TutorialScreen();
                case ScreenType.RequestSelectScreen:
                    return new RequestSelectScreen();
                case ScreenType.LoadScreen:
                    return new LoadScreen();
                case ScreenType.EquipScreen:
                    return new EquipScreen();
                case ScreenType.EquipListScreen:
                    return new EquipListScreen();
                case ScreenType.ConfScreen:
                    return new ConfScreen();
				case ScreenType.SaveScreen:
                    return new SaveScreen();
				case ScreenType.StoreItemScreen:
                    return new StoreItemScreen();
				case ScreenType.StoreItemListScreen:
                    return new StoreItemListScreen();
				case ScreenType.StoreItemVaultScreen:
                    return new StoreItemVaultScreen();
				case ScreenType.TrapSetupScreen:
                    return new TrapSetupScreen();
				// The enum value DropItemScree maps to the DropItemScreen class.
				case ScreenType.DropItemScree:
                    return new DropItemScreen();
				case ScreenType.ScripterScreen:
					return new ScripterScreen();
				case ScreenType.StoreScreen:
				    return new StoreScreen();
				case ScreenType.LogTextScreen:
				    return new LogTextScreen();
				case ScreenType.ErrorScreen:
				    return new ErrorScreen();
				default:
					return null;
			}
		}
	}
}
