/*
 * Lists the player's items so the player can drop one whole stack. Materials, gold and equipped
 * items are left out of the list. _RefreshList rebuilds the labels and a parallel _ItemList, and a
 * clicked button's ID indexes into that list. The click opens a Yes/No message box and disables
 * mouse input until the box answers. On Yes the stack is removed; then the screen either moves to
 * GameScreen or rebuilds the list, depending on PlayerData.CheckHaveItem. The back button is
 * removed from the controller in the constructor.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using OBTANEX.DGUI;
using OBTANEX.DFont;
using OBTANEX.Data;
using OBTANEX.Lib;
using OBTANEX.Explore;

namespace OBTANEX.Screens
{
	// ドロップアイテム画面
	public class DropItemScreen : ListScreenBase
	{
		/// <summary>
		/// Items in the same order as the displayed labels, so a list button's ID is its index
		/// here.
		/// </summary>
		List<Item>		_ItemList = new List<Item>();
		MessageBox		_MessageBox = null;
		Item			_SelectItem = null;
		TextObj			_NumText = null;

		public DropItemScreen()
		{
			SpriteFont font_m = DataManager.GetFont( SpriteFont.Type.Multi_M );
			
			// テキスト
			_ImageObjController.Add( new TextObj( new Rect( 30, 50, 300f, font_m.LineHeight ), MsgLib.get( "drop_item/title" ), font_m, Color.white ) );
			_ImageObjController.Add( new TextObj( new Rect( 30, 145, 300f, font_m.LineHeight * 3 ), MsgLib.get( "drop_item/help1" ), font_m, Color.red ) );
			
			// メッセージボックス
			_MessageBox = new MessageBox( this._ImageObjController );
			_MessageBox.Click += _MessageBox_Click;

			// ボタンの削除
			_ImageObjController.Remove( _BackButton.Label );
			_ImageObjController.Remove( _BackButton );

			this._NumText = _ImageObjController.Add( new TextObj( new Rect( 30, 300, 300f, font_m.LineHeight ), font_m, Color.white ) ) as TextObj;
		}
		
		void _MessageBox_Click(MessageBox.Buttons button)
		{
			switch( button )
			{
				case MessageBox.Buttons.Yes:
					// Yes removes the selected item's entire stackNum, not a single unit.
					DataManager.PlayerData.SubItem( _SelectItem, _SelectItem.stackNum );

					// When CheckHaveItem reports true the screen hands over to GameScreen;
					// otherwise the list is rebuilt from the remaining items.
					if( DataManager.PlayerData.CheckHaveItem() )
					{
						MainBehaviour.AddScreen( ScreenBase.ScreenType.GameScreen, ScrollType.None );
						Hide( ScrollType.Right );
					}
					else
					{
						_RefreshList();
					}
					break;
			}

			// ボタン有効化
			_IsButtonClick = false;
			_SetMouseEnabled( true );
		}

		public override void Show(ScrollType scroll_type)
		{
			base.Show(scroll_type);
			
			_RefreshList();
		}

		private void _RefreshList()
		{
			SpriteFont font_m = DataManager.GetFont( SpriteFont.Type.Multi_M );

			// リストを更新する
			this._ItemList = new List<Item>();
			// Sorting before filtering fixes the display order, and with it the mapping from
			// button ID to item.
			DataManager.PlayerData.SortItemList( DataManager.PlayerData.Items );
			List<string> list = new List<string>();
			foreach( Item wk_item in DataManager.PlayerData.Items )
			{
				if( wk_item.id == "mat1" || wk_item.id == "mat2" || wk_item.id == "mat3" || wk_item.id == "mat4" || wk_item.id == "gold" )
				{
					continue;	// 素材、お金は表示しない
				}
				if( wk_item.isEquiped )
				{
					continue;	// 装備は表示しない
				}
				list.Add( font_m.TrimString( wk_item.getName(), LIST_LABEL_WIDTH ) + " x " + wk_item.stackNum );
				this._ItemList.Add( wk_item );
			}
			this.SetList( list, "list_bt_up", "list_bt_down", 0 );
			// The count uses all items, including the filtered ones, minus CounterStop.item_type.
			this._NumText.SetText( MsgLib.get( "drop_item/num", null, null, (DataManager.PlayerData.Items.Count - CounterStop.item_type).ToString() ) );
		}

		private void _SetMouseEnabled(Boolean flag)
		{
			for( int i = 0; i < _UIObjs.Count; i++ )
			{
				UIObj uiobj = _UIObjs[i];
				if( uiobj is ImageObj )
				{
					ImageObj obj = uiobj as ImageObj;
					obj.IsMouseEnabled = flag;
				}
			}
			// _BackButton is set directly as well as through the _UIObjs loop.
			_BackButton.IsMouseEnabled = flag;
		}

		protected override void _item_bt_Click(ImageObj sender)
		{
            base._item_bt_Click(sender);
	
			switch( sender.ID )
			{
				case -1:
					MainBehaviour.AddScreen( ScreenBase.ScreenType.MenuScreen, ScrollType.None );	// 先に追加（Z値が深くなる）
					Hide( ScrollType.Right );
					break;
				default:
					_IsButtonClick = false;
					// The index is taken before the box opens and kept in _SelectItem for the Yes
					// branch. Input stays disabled until _MessageBox_Click runs.
					this._SelectItem = this._ItemList[sender.ID];
					this._MessageBox.Show( 1000, MsgLib.get( "drop_item/confirm?", null, this._SelectItem.getName() ), MessageBox.Buttons.YesNo, MessageBox.TextAlign.Center, true, true );
					this._SetMouseEnabled( false );
					break;
			}
		}

        public override void UnRegisterScreen ()
        {
                base.UnRegisterScreen ();
                this._ItemList.Clear();
                this._ItemList = null;
                // The handler is detached before Dispose, so the released box no longer points
                // back at this screen.
                this._MessageBox.Click -= this._MessageBox_Click;
                this._MessageBox.Dispose();
                this._MessageBox = null;
                this._SelectItem = null;
                this._NumText = null;
        }
	}
}
