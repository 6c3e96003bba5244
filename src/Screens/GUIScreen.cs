/*
 * Base for screens that animate in and out and route mouse input to their images. Show and Hide
 * only set up state: scroll start and distance, a brightness fade, and a start delay. Update
 * advances these each frame with a clamped time step and applies the horizontal offset. OnGUI
 * draws the mask and the images. When a hide finishes, Update either shows the screen again for
 * the AfterShow types or calls _RemoveAfter. After one button press, further input is ignored
 * until the next Show.
 */
using System;
using OBTANEX.Data;
using OBTANEX.DFont;
using OBTANEX.DGUI;
using OBTANEX.Lib;
using UnityEngine;

namespace OBTANEX.Screens {
	/// <summary>ボタン処理のあるGUI表示画面</summary>
	public class GUIScreen : ScreenBase {
		/// <summary>ボタンが押されたフラグ</summary>
		protected bool _IsButtonClick;

		/// <summary>入力処理</summary>
		protected InputController _InputController;
		/// <summary>画像</summary>
		protected ImageObjController _ImageObjController;

		/// <summary>
		/// The image offset is _ScrollX + _ScrollNextX * t, where t runs from 0 to 1. A Left show
		/// on a 1280-wide screen therefore goes from 1280 to 0.
		/// </summary>
		private float _ScrollX;
		private float _ScrollNextX;
		private float _ScrollTimer;
		private bool _IsScrolling;
		private bool _IsAfterShow;

		/// <summary>戻るボタン</summary>
		protected ImageObj _BackButton;

		/// <summary>マスク更新用</summary>
		private bool _IsMaskUpdate;

		/// <summary>
		/// Images are shown only on the second Update after the delay ends. The first Update clears
		/// the wait flag and the second calls Show; until then OnGUI draws only the black mask.
		/// </summary>
		private bool _IsImageShow;
		private bool _IsImageShowWait;

		public GUIScreen( string back_tex, bool is_back_bt = true ) {

			this._InputController = new InputController();
			this._InputController.MouseUp += this._InputController_MouseUp;
			this._InputController.MouseDown += this._InputController_MouseDown;
			this._InputController.MouseHoldDown += this._InputController_MouseHoldDown;

			this._ImageObjController = new ImageObjController();

			var font = DataManager.GetFont( SpriteFont.Type.Multi_M );
			if ( is_back_bt ) {
				// 戻るボタン
				this._BackButton = new ImageObj(
					-1,
					new Rect( 10, 9, 328, 122 ),
					DataManager.GetTexture( "bt_up" ),
					DataManager.GetTexture( "bt_down" ),
					1000
				);
				this._BackButton.Click += this._item_bt_Click;
				this._BackButton.HoldDown += this._item_bt_HoldDown;
				// 画像オブジェクトコントローラー画像追加
				this._ImageObjController.Add( this._BackButton );
				// ラベル追加
				this._BackButton.Label = this._ImageObjController.Add(
					new TextObj(
						new Rect( 40, 55, 100, font.LineHeight ),
						MsgLib.get( "menu/back" ),
						font,
						Color.white,
						2000
					)
				) as TextObj;
			}

			// 背景
			var back = this._ImageObjController.Add( new ImageObj(
				-1000,
				DScreen.BaseRect,
				DataManager.GetTexture( back_tex )
			) ) as ImageObj;
			back.IsMouseEnabled = false;

			// マスク
			this._MaskColor = new Color( 1, 1, 1, 1 );
			this._MaskTexture = DataManager.GetTexture( "blank_black" );
			this._MaskRect = new Rect( 0, 0, Screen.width, Screen.height );
		}//GUIScreen()

		/// <summary>表示</summary>
		public override void Show( ScrollType scroll_type ) {
			base.Show( scroll_type );

			// 初期化
			this._InputController.Reset();
			// Show clears the button latch, so input works again on every new showing.
			this._IsButtonClick = false;
			this._IsImageShow = false;
			this._IsImageShowWait = true;

			// スクロール
			this._ScrollTimer = 0;
			this._IsScrolling = true;
			this._IsHide = false;

			// 非表示後に表示
			this._IsAfterShow = false;

			//マスク
			this._IsMask = false;
			this._MaskColor = new Color( 1, 1, 1, 1 );
			this._ImageObjController.Color = this._MaskColor;

			this._WaitTimer = 0;
			this._WaitTimeMax = 0;

			// スクロール設定
			if ( scroll_type == ScrollType.Left ) {
				this._WaitTimeMax = MASK_TIME;
				this._ScrollX = Screen.width;
				this._ScrollNextX = -Screen.width;
			} else if ( scroll_type == ScrollType.Right ) {
				this._WaitTimeMax = MASK_TIME;
				this._ScrollX = -Screen.width;
				this._ScrollNextX = Screen.width;
			} else if ( scroll_type == ScrollType.AfterShowLeft ) {
				this._WaitTimeMax = 0;
				this._ScrollX = Screen.width;
				this._ScrollNextX = -Screen.width;

				this._MaskValue = 0;
				this._MaskNextValue = 1.0f;
				this._MaskTimer = 0;
				this._IsMask = true;
			} else if ( scroll_type == ScrollType.AfterShowRight ) {
				this._WaitTimeMax = 0;
				this._ScrollX = -Screen.width;
				this._ScrollNextX = Screen.width;

				this._MaskValue = 0;
				this._MaskNextValue = 1.0f;
				this._MaskTimer = 0;
				this._IsMask = true;
			} else {
				// Types that match no branch above wait SCROLL_TIME and then fade in from black
				// with no left or right scroll.
				this._WaitTimeMax = SCROLL_TIME;
				this._ScrollNextX = this._ScrollX;

				this._MaskValue = 0;
				this._MaskNextValue = 1.0f;
				this._MaskTimer = 0;
				this._IsMask = true;
			}

			this._ImageObjController.MouseUpAll();
		}//Show()

		/// <summary>隠す</summary>
		public override void Hide( ScrollType scroll_type = ScrollType.None ) {
			base.Hide( scroll_type );

			this._ImageObjController.Hide();

			// Hide turns IsRemove off, so Update and OnGUI keep running until the hide animation
			// ends.
			this.IsRemove = false;

			this._ScrollTimer = 0;
			this._IsScrolling = true;

			this._IsHide = true;
			this._ScrollX = 0;

			// 非表示後表示
			this._IsAfterShow = false;

			//マスク
			this._IsMask = false;

			this._WaitTimer = 0;
			this._WaitTimeMax = 0;

			// スクロール設定
			if ( scroll_type == ScrollType.Left ) {
				this._ScrollNextX = -Screen.width;
			} else if ( scroll_type == ScrollType.Right ) {
				this._ScrollNextX = Screen.width;
			} else {
				// With no scroll the brightness is 1 + (-1) * t and falls to black; the end of the
				// fade decides removal or re-show.
				this._IsScrolling = false;
				// マスク設定
				this._MaskValue = 1;
				this._MaskNextValue = -1;
				this._MaskTimer = 0;
				this._IsMask = true;
			}

			// 非表示後表示
			if ( scroll_type == ScrollType.AfterShowLeft || scroll_type == ScrollType.AfterShowRight ) {
				this._IsAfterShow = true;
			}
		}//Hide()

		/// <summary>ボタンが押された</summary>
		protected virtual void _item_bt_HoldDown( ImageObj sender ) {
			// Setting the latch blocks all further mouse handling and the Escape shortcut, so one
			// press cannot fire twice.
			this._IsButtonClick = true;
			SoundController.EffPlay( "sys_select1" );
		}

		/// <summary>ボタンが押された</summary>
		protected virtual void _item_bt_Click( ImageObj sender ) {
			this._IsButtonClick = true;
			SoundController.EffPlay( "sys_select1" );
		}

		/// <summary>MouseDownイベント</summary>
		protected virtual void _InputController_MouseDown() {
			if ( this._IsButtonClick ) {
				return;
			}
			this._ImageObjController.MouseDown( this._InputController.MousePos );
		}

		/// <summary>MouseUpイベント</summary>
		protected virtual void _InputController_MouseUp() {
			if ( this._IsButtonClick ) {
				return;
			}
			this._ImageObjController.MouseUp( this._InputController.MousePos );
		}

		/// <summary>MouseHoldDownイベント</summary>
		private void _InputController_MouseHoldDown() {
			if ( this._IsButtonClick ) {
				return;
			}
			this._ImageObjController.MouseHoldDown( this._InputController.MousePos );
		}

		/// <summary>描画</summary>
		public override void OnGUI() {
			if ( this.IsRemove ) {
				return;
			}

			if ( this._WaitTimer < this._WaitTimeMax ) {
				return;
			}

			// While the screen is not hiding and its images are not shown yet, only the black mask
			// is drawn.
			if ( !this._IsHide && !this._ImageObjController.IsShow ) {
				GUI.DrawTexture( DScreen.Rect, this._MaskTexture );
				return;
			}

			if ( this._IsScrolling ) {
				GUI.DrawTexture( DScreen.Rect, this._MaskTexture );
			}

			// Update only records the new colour; it is applied here, in the GUI pass.
			if ( this._IsMaskUpdate ) {
				GUI.color = this._MaskColor;
				this._ImageObjController.Color = this._MaskColor;
				this._IsMaskUpdate = false;
			}

			this._ImageObjController.OnGUI();
		}//OnGUI()

		/// <summary>非表示後</summary>
		protected virtual void _RemoveAfter() {
			this.IsRemove = true;
		}

		/// <summary>更新</summary>
		public override void Update() {
			if ( this.IsRemove ) {
				return;
			}

			// 遅延
			this._WaitTimer += _GetTime();
			if ( this._WaitTimer < this._WaitTimeMax ) {
				return;
			}

			if ( !this._IsHide ) {
				if ( !this._IsImageShow ) {
					if ( !this._IsImageShowWait ) {
						// 表示を可能にする
						this._ImageObjController.Show();
						this._IsImageShow = true;
					}
					this._IsImageShowWait = false;
				}
			}

			// マスク
			if ( this._IsMask ) {
				this._MaskTimer += _GetTime();
				// The fade progress is capped at 1. Brightness is _MaskValue + _MaskNextValue * t,
				// so a show goes 0 to 1 and a hide goes 1 to 0. At half of MASK_TIME both are at
				// 0.5.
				float time = this._MaskTimer / MASK_TIME;
				if ( time > 1 ) {
					time = 1;

					// 隠す
					if ( this._IsHide ) {

						// 非表示後表示
						if ( this._IsAfterShow ) {
							this.Show( this._CurrentScrollType );
						} else {
							// 画面削除
							this._RemoveAfter();
							return;
						}
					}

					this._IsMask = false;
				}
				this._MaskColor.r = this._MaskValue + this._MaskNextValue * time;
				this._MaskColor.g = this._MaskColor.r;
				this._MaskColor.b = this._MaskColor.r;
				this._IsMaskUpdate = true;
			}

			// スクロール
			if ( this._IsScrolling ) {
				this._ScrollTimer += _GetTime();
				float time = 0;
				if ( this._ScrollTimer > SCROLL_TIME ) {
					time = 1;
					this._IsScrolling = false;

					// 隠す
					if ( this._IsHide ) {

						// 非表示後表示
						if ( this._IsAfterShow ) {
							this.Show( this._CurrentScrollType );
						} else {
							// 画面削除
							this._RemoveAfter();
							return;
						}
					}
				} else {
					// A sine ease-out: halfway through SCROLL_TIME, t is sin(pi/4), about 0.71, so
					// most of the movement happens early.
					time = Mathf.Sin( this._ScrollTimer / SCROLL_TIME * (Mathf.PI / 2) );
				}
				this._ImageObjController.Offset.x = this._ScrollX + this._ScrollNextX * time;

			} else {
				// エスケープキー対応
				if ( this._BackButton != null && !this._IsMask && !this._IsButtonClick && this._BackButton.IsMouseEnabled && Input.GetKey( KeyCode.Escape ) ) {
					this._item_bt_Click( this._BackButton );
					return;
				}
				this._InputController.Update();
			}
		}//Update()

		///<summary>1フレームの設定時間の取得</summary>
		private static float _GetTime() {
			// Clamps long frames: a 0.2 s stall counts as 0.08 s, so animations slow down instead
			// of jumping.
			return (Time.deltaTime > 0.08f) ? 0.08f : Time.deltaTime;
		}

		/// <summary>画面の削除</summary>
		public override void UnRegisterScreen() {
			base.UnRegisterScreen();

			// 入力処理削除
			this._InputController.MouseUp -= this._InputController_MouseUp;
			this._InputController.MouseDown -= this._InputController_MouseDown;
			this._InputController.MouseHoldDown -= this._InputController_MouseHoldDown;
			this._InputController.Dispose();
			this._InputController = null;

			// 画像オブジェクトコントローラー削除
			foreach ( ImageObj img in this._ImageObjController.Images ) {
				img.Click -= this._item_bt_Click;
				img.HoldDown -= this._item_bt_HoldDown;
			}
			this._ImageObjController.Dispose();
			this._ImageObjController = null;

			this._BackButton = null;
		}	// UnRegisterScreen()

		/// <summary>画面の遷移タイプ</summary>
		public enum ScrollType {
			/// <summary>スクロールなしで切り替える</summary>
			None,

			/// <summary>右からスクロールして切り替える</summary>
			Right,

			/// <summary>左からスクロールして切り替える</summary>
			Left,

			/// <summary>早くスクロールして切り替える</summary>
			Fast,

			/// <summary>消した後に表示、右からスクロールして切り替える</summary>
			AfterShowRight,

			/// <summary>消した後に表示、左からスクロールして切り替える</summary>
			AfterShowLeft,

			/// <summary>
			/// In Show this falls to the default branch: a SCROLL_TIME delay, then a fade-in.
			/// </summary>
			NoWait
		}
	}
}
