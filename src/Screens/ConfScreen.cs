/*
 * Builds a settings screen with four rows of choices (message speed, game speed, BGM volume and
 * effect volume) and keeps them in sync with DataManager.Conf. Every choice is a clickable
 * ImageObj sharing one click handler, which switches on the object's ID to write the matching
 * setting and then calls _UpdateChecked. _UpdateChecked moves each row's check mark next to the
 * stored value; it also runs on every Show. Volume changes also refresh the sound controller.
 * Leaving through ID -1 adds BackScreen before hiding this screen, and the settings are saved only
 * when the screen is removed.
 */
using UnityEngine;
using OBTANEX.DGUI;
using OBTANEX.DFont;
using OBTANEX.Data;
using OBTANEX.Lib;

namespace OBTANEX.Screens
{
	// 設定画面
	public class ConfScreen : GUIScreen
	{
		/// <summary>
		/// Check marks, one per settings row, that _UpdateChecked moves sideways to point at the
		/// current value. They are created with ID -1 and sit at x 0 until the first update.
		/// </summary>
		private ImageObj _Checked_Msg = null;
		private ImageObj _Checked_GameSpeed = null;
		private ImageObj _Checked_BGMVolume = null;
		private ImageObj _Checked_EffVolume = null;
	
		/// <summary>
		/// Screen type added when leaving through ID -1, so the caller decides where the back
		/// action returns to.
		/// </summary>
		public ScreenBase.ScreenType BackScreen;
		
		public ConfScreen() :
			base( "list_back", true )
		{
			SpriteFont font_m = DataManager.GetFont( SpriteFont.Type.Multi_M );
		
			// 設定テキスト
			_ImageObjController.Add( new TextObj( new Rect( 50f, 80 + 150f, 150f, font_m.LineHeight ), MsgLib.get( "menu/conf" ), font_m, Color.white ) );
		
			// メッセージ速度
			int y = 113;
			// Each row uses the same layout: an orange heading 59 px above the row, white labels
			// at the row's y, and clickable frames 5 px higher and 5 px taller than a text line so
			// each frame surrounds its label.
			_ImageObjController.Add( new TextObj( new Rect( 406, y - 59, 330f, font_m.LineHeight ), MsgLib.get( "conf/msg_speed" ), font_m, new Color( 1f, 0.68f, 0f ) ) );
			_ImageObjController.Add( new TextObj( new Rect( 463, y, 88, font_m.LineHeight ), MsgLib.get( "conf/speed_slow" ), font_m, Color.white ) );
			_ImageObjController.Add( new TextObj( new Rect( 630, y, 88, font_m.LineHeight ), MsgLib.get( "conf/speed_normal" ), font_m, Color.white ) );
			_ImageObjController.Add( new TextObj( new Rect( 810, y, 88, font_m.LineHeight ), MsgLib.get( "conf/speed_fast" ), font_m, Color.white ) );
		
			// Button IDs are the keys _item_bt_Click switches on: 0 to 2 set message speed, 4 and
			// 5 game speed, 6 to 9 BGM volume and 10 to 13 effect volume. Each frame is given two
			// textures, blank_alpha and blank_orange.
			ImageObj bt_slow = _ImageObjController.Add( new ImageObj( 0, new Rect( 458, y - 5, 88, font_m.LineHeight + 5 ), DataManager.GetTexture( "blank_alpha" ), DataManager.GetTexture( "blank_orange" ) ) ) as ImageObj;
			ImageObj bt_normal = _ImageObjController.Add( new ImageObj( 1, new Rect( 625, y - 5, 88, font_m.LineHeight + 5 ), DataManager.GetTexture( "blank_alpha" ), DataManager.GetTexture( "blank_orange" ) ) ) as ImageObj;
			ImageObj bt_fast = _ImageObjController.Add( new ImageObj( 2, new Rect( 805, y - 5, 88, font_m.LineHeight + 5 ), DataManager.GetTexture( "blank_alpha" ), DataManager.GetTexture( "blank_orange" ) ) ) as ImageObj;
			bt_slow.Click += _item_bt_Click;
			bt_normal.Click += _item_bt_Click;
			bt_fast.Click += _item_bt_Click;
		
			// The marker sits 2 px below the row's y; its x is left at 0 here and set later by
			// _UpdateChecked.
			_Checked_Msg = _ImageObjController.Add( new ImageObj( -1, new Rect( 0, y + 2, 51, 38 ), DataManager.GetTexture( "checked" ) ) ) as ImageObj;
		
			// ゲームスピード
			int y2 = 250;
			_ImageObjController.Add( new TextObj( new Rect( 406, y2 - 59, 330f, font_m.LineHeight ), MsgLib.get( "conf/game_speed" ), font_m, new Color( 1f, 0.68f, 0f ) ) );
			_ImageObjController.Add( new TextObj( new Rect( 630, y2, 88, font_m.LineHeight ), MsgLib.get( "conf/speed_normal" ), font_m, Color.white ) );
			_ImageObjController.Add( new TextObj( new Rect( 810, y2, 88, font_m.LineHeight ), MsgLib.get( "conf/speed_fast" ), font_m, Color.white ) );
		
			// Game speed has two buttons, IDs 4 and 5, which the click handler maps to Normal and
			// Fast.
			ImageObj bt_g_normal = _ImageObjController.Add( new ImageObj( 4, new Rect( 625, y2 - 5, 88, font_m.LineHeight + 5 ), DataManager.GetTexture( "blank_alpha" ), DataManager.GetTexture( "blank_orange" ) ) ) as ImageObj;
			ImageObj bt_g_fast = _ImageObjController.Add( new ImageObj( 5, new Rect( 805, y2 - 5, 88, font_m.LineHeight + 5 ), DataManager.GetTexture( "blank_alpha" ), DataManager.GetTexture( "blank_orange" ) ) ) as ImageObj;
			bt_g_normal.Click += _item_bt_Click;
			bt_g_fast.Click += _item_bt_Click;
		
			_Checked_GameSpeed = _ImageObjController.Add( new ImageObj( -1, new Rect( 0, y2 + 2, 51, 38 ), DataManager.GetTexture( "checked" ) ) ) as ImageObj;
		
			// BGM 音量
			int y3 = 390;
			_ImageObjController.Add( new TextObj( new Rect( 406, y3 - 59, 330f, font_m.LineHeight ), MsgLib.get( "conf/bgm_volume" ), font_m, new Color( 1f, 0.68f, 0f ) ) );
			// Volume rows have four choices, so their columns start further left and sit closer
			// together than the three-choice speed columns.
			_ImageObjController.Add( new TextObj( new Rect( 426, y3, 88, font_m.LineHeight ), MsgLib.get( "conf/volume_none" ), font_m, Color.white ) );
			_ImageObjController.Add( new TextObj( new Rect( 570, y3, 88, font_m.LineHeight ), MsgLib.get( "conf/volume_small" ), font_m, Color.white ) );
			_ImageObjController.Add( new TextObj( new Rect( 705, y3, 88, font_m.LineHeight ), MsgLib.get( "conf/volume_medium" ), font_m, Color.white ) );
			_ImageObjController.Add( new TextObj( new Rect( 845, y3, 88, font_m.LineHeight ), MsgLib.get( "conf/volume_big" ), font_m, Color.white ) );
		
			ImageObj bt_b_none = _ImageObjController.Add( new ImageObj( 6, new Rect( 421, y3 - 5, 88, font_m.LineHeight + 5 ), DataManager.GetTexture( "blank_alpha" ), DataManager.GetTexture( "blank_orange" ) ) ) as ImageObj;
			ImageObj bt_b_slow = _ImageObjController.Add( new ImageObj( 7, new Rect( 565, y3 - 5, 88, font_m.LineHeight + 5 ), DataManager.GetTexture( "blank_alpha" ), DataManager.GetTexture( "blank_orange" ) ) ) as ImageObj;
			ImageObj bt_b_normal = _ImageObjController.Add( new ImageObj( 8, new Rect( 700, y3 - 5, 88, font_m.LineHeight + 5 ), DataManager.GetTexture( "blank_alpha" ), DataManager.GetTexture( "blank_orange" ) ) ) as ImageObj;
			ImageObj bt_b_fast = _ImageObjController.Add( new ImageObj( 9, new Rect( 840, y3 - 5, 88, font_m.LineHeight + 5 ), DataManager.GetTexture( "blank_alpha" ), DataManager.GetTexture( "blank_orange" ) ) ) as ImageObj;
			bt_b_none.Click += _item_bt_Click;
			bt_b_slow.Click += _item_bt_Click;
			bt_b_normal.Click += _item_bt_Click;
			bt_b_fast.Click += _item_bt_Click;
		
			_Checked_BGMVolume = _ImageObjController.Add( new ImageObj( -1, new Rect( 0, y3 + 2, 51, 38 ), DataManager.GetTexture( "checked" ) ) ) as ImageObj;
		
			// 効果音 音量
			int y4 = 540;
			_ImageObjController.Add( new TextObj( new Rect( 406, y4 - 59, 330f, font_m.LineHeight ), MsgLib.get( "conf/eff_volume" ), font_m, new Color( 1f, 0.68f, 0f ) ) );
			_ImageObjController.Add( new TextObj( new Rect( 426, y4, 88, font_m.LineHeight ), MsgLib.get( "conf/volume_none" ), font_m, Color.white ) );
			_ImageObjController.Add( new TextObj( new Rect( 570, y4, 88, font_m.LineHeight ), MsgLib.get( "conf/volume_small" ), font_m, Color.white ) );
			_ImageObjController.Add( new TextObj( new Rect( 705, y4, 88, font_m.LineHeight ), MsgLib.get( "conf/volume_medium" ), font_m, Color.white ) );
			_ImageObjController.Add( new TextObj( new Rect( 845, y4, 88, font_m.LineHeight ), MsgLib.get( "conf/volume_big" ), font_m, Color.white ) );
		
			ImageObj bt_e_none = _ImageObjController.Add( new ImageObj( 10, new Rect( 421, y4 - 5, 88, font_m.LineHeight + 5 ), DataManager.GetTexture( "blank_alpha" ), DataManager.GetTexture( "blank_orange" ) ) ) as ImageObj;
			ImageObj bt_e_slow = _ImageObjController.Add( new ImageObj( 11, new Rect( 565, y4 - 5, 88, font_m.LineHeight + 5 ), DataManager.GetTexture( "blank_alpha" ), DataManager.GetTexture( "blank_orange" ) ) ) as ImageObj;
			ImageObj bt_e_normal = _ImageObjController.Add( new ImageObj( 12, new Rect( 700, y4 - 5, 88, font_m.LineHeight + 5 ), DataManager.GetTexture( "blank_alpha" ), DataManager.GetTexture( "blank_orange" ) ) ) as ImageObj;
			ImageObj bt_e_fast = _ImageObjController.Add( new ImageObj( 13, new Rect( 840, y4 - 5, 88, font_m.LineHeight + 5 ), DataManager.GetTexture( "blank_alpha" ), DataManager.GetTexture( "blank_orange" ) ) ) as ImageObj;
			bt_e_none.Click += _item_bt_Click;
			bt_e_slow.Click += _item_bt_Click;
			bt_e_normal.Click += _item_bt_Click;
			bt_e_fast.Click += _item_bt_Click;
		
			_Checked_EffVolume = _ImageObjController.Add( new ImageObj( -1, new Rect( 0, y4 + 2, 51, 38 ), DataManager.GetTexture( "checked" ) ) ) as ImageObj;
		}
		public override void Show(ScrollType scroll_type)
		{
			// Markers are repositioned after the base Show so they reflect the settings as stored
			// at the moment the screen appears.
			base.Show(scroll_type);

			this._UpdateChecked();
		}
	
		/// <summary>
		/// Maps each stored setting to a marker x in base layout units, multiplied by
		/// DScreen.ScreenScaleX. For example, at a scale of 1.5 a Normal message speed puts the
		/// marker at 580 × 1.5 = 870. Speeds use three slots at 415, 580 and 760; volumes use four
		/// at 380, 525, 660 and 800. A value with no matching case leaves that marker where it
		/// already was.
		/// </summary>
		private void _UpdateChecked()
		{
			switch( DataManager.Conf.MessageSpeed )
			{
				case ConfData.Value.Slow:
					_Checked_Msg.x = DScreen.ScreenScaleX * 415;
					break;
				case ConfData.Value.Normal:
					_Checked_Msg.x = DScreen.ScreenScaleX * 580;
					break;
				case ConfData.Value.Fast:
					_Checked_Msg.x = DScreen.ScreenScaleX * 760;
					break;
			}
			switch( DataManager.Conf.GameSpeed )
			{
				case ConfData.Value.Slow:
					_Checked_GameSpeed.x = DScreen.ScreenScaleX * 415;
					break;
				case ConfData.Value.Normal:
					_Checked_GameSpeed.x = DScreen.ScreenScaleX * 580;
					break;
				case ConfData.Value.Fast:
					_Checked_GameSpeed.x = DScreen.ScreenScaleX * 760;
					break;
			}
			// Volume settings reuse the same Value enum: Slow, Normal and Fast are the small,
			// medium and large volume choices.
			switch( DataManager.Conf.BGMVolume )
			{
				case ConfData.Value.None:
					_Checked_BGMVolume.x = DScreen.ScreenScaleX * 380;
					break;
				case ConfData.Value.Slow:
					_Checked_BGMVolume.x = DScreen.ScreenScaleX * 525;
					break;
				case ConfData.Value.Normal:
					_Checked_BGMVolume.x = DScreen.ScreenScaleX * 660;
					break;
				case ConfData.Value.Fast:
					_Checked_BGMVolume.x = DScreen.ScreenScaleX * 800;
					break;
			}
			switch( DataManager.Conf.EffVolume )
			{
				case ConfData.Value.None:
					_Checked_EffVolume.x = DScreen.ScreenScaleX * 380;
					break;
				case ConfData.Value.Slow:
					_Checked_EffVolume.x = DScreen.ScreenScaleX * 525;
					break;
				case ConfData.Value.Normal:
					_Checked_EffVolume.x = DScreen.ScreenScaleX * 660;
					break;
				case ConfData.Value.Fast:
					_Checked_EffVolume.x = DScreen.ScreenScaleX * 800;
					break;
			}
		}

		protected override void _RemoveAfter()
		{
			base._RemoveAfter();
			// Saving happens once when the screen is removed rather than on each click, so all
			// changes made while the screen is open are written together.
			DataManager.Conf.Save();
		}

		/// <summary>
		/// Holding ID -1 leaves the screen the same way a click does, but without setting
		/// _IsButtonClick.
		/// </summary>
		protected override void _item_bt_HoldDown(ImageObj sender)
		{
			switch( sender.ID )
			{
				case -1:	// 戻る
					MainBehaviour.AddScreen( BackScreen, ScrollType.None );	// 先に追加（Z値が深くなる）
					Hide( ScrollType.Right );
					break;
			}
		}

		protected override void _item_bt_Click(ImageObj sender)
		{
            base._item_bt_Click(sender);

            // Cleared after the base handler so setting buttons can be pressed again and again;
            // only the back case sets it back to true.
            _IsButtonClick = false;

			switch( sender.ID )
			{
				case -1:	// 戻る
					_IsButtonClick = true;
					MainBehaviour.AddScreen( BackScreen, ScrollType.None );	// 先に追加（Z値が深くなる）
					Hide( ScrollType.Right );
					break;
				case 0:		// メッセージスピード：遅い
					DataManager.Conf.MessageSpeed = ConfData.Value.Slow;
					break;
				case 1:		// メッセージスピード：普通
					DataManager.Conf.MessageSpeed = ConfData.Value.Normal;
					break;
				case 2:		// メッセージスピード：速い
					DataManager.Conf.MessageSpeed = ConfData.Value.Fast;
					break;
				case 3:		// ゲームスピード：普通
					DataManager.Conf.GameSpeed = ConfData.Value.Slow;
					break;
				case 4:		// ゲームスピード：速い
					DataManager.Conf.GameSpeed = ConfData.Value.Normal;
					break;
				case 5:		// ゲームスピード：超速い
					DataManager.Conf.GameSpeed = ConfData.Value.Fast;
					break;
				case 6:		// BGM 音量：無し
					DataManager.Conf.BGMVolume = ConfData.Value.None;
					break;
				case 7:		// BGM 音量：小
					DataManager.Conf.BGMVolume = ConfData.Value.Slow;
					break;
				case 8:		// BGM 音量：中
					DataManager.Conf.BGMVolume = ConfData.Value.Normal;
					break;
				case 9:		// BGM 音量：大
					DataManager.Conf.BGMVolume = ConfData.Value.Fast;
					break;
				case 10:	// 効果音 音量：無し
					DataManager.Conf.EffVolume = ConfData.Value.None;
					break;
				case 11:	// 効果音 音量：小
					DataManager.Conf.EffVolume = ConfData.Value.Slow;
					break;
				case 12:	// 効果音 音量：中
					DataManager.Conf.EffVolume = ConfData.Value.Normal;
					break;
				case 13:	// 効果音 音量：大
					DataManager.Conf.EffVolume = ConfData.Value.Fast;
					break;
			}
			// IDs 6 to 13 are exactly the BGM and effect volume buttons, so only volume choices
			// call SoundController.Refresh.
			if( 6 <= sender.ID && sender.ID <= 13 )
			{
				// サウンドコントローラーに変更通知
				SoundController.Refresh();
			}

			// チェック位置
			this._UpdateChecked();
		}
		public override void UnRegisterScreen ()
		{
			base.UnRegisterScreen ();
			// Marker references are released after the base unregisters the screen, so calling
			// _UpdateChecked after this point would dereference null.
			_Checked_Msg = null;
			_Checked_GameSpeed = null;
			_Checked_BGMVolume = null;
			_Checked_EffVolume = null;
		}
	}
}
