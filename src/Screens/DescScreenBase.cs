/*
 * Builds a column of large buttons, one for each string passed in, stacked 125 px apart and each
 * with a text label. Subclasses reach them through _Buttons, where each button's list index equals
 * its ID. A click on any button goes to _item_bt_Click.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using OBTANEX.DGUI;
using OBTANEX.DFont;
using OBTANEX.Data;
using OBTANEX.Lib;

namespace OBTANEX.Screens
{
	// 説明画面ベース
	public class DescScreenBase : GUIScreen
	{
		/// <summary>
		/// Buttons in creation order, so _Buttons[i] has ID i.
		/// </summary>
		protected List<ImageObj>		_Buttons = null;

		public DescScreenBase( string[] list ) :
			base( "list_back", true )
		{
			this._Buttons = new List<ImageObj>();

			SpriteFont font_m = DataManager.GetFont( SpriteFont.Type.Multi_M );

			for( int i = 0; i < list.Length; i++ )
			{
				string text = list[i];

				// ボタン
				ImageObj bt = new ImageObj( i, new Rect( 10, 184 + 125 * i, 328, 122 ), DataManager.GetTexture( "bt_up" ), DataManager.GetTexture( "bt_down" ) );
				bt.Click += _item_bt_Click;
				_ImageObjController.Add( bt );

				// The label sits 46 px below its button's top; for example, button 2 has y 434 and
				// its label has y 480.
				Rect text_rect = new Rect( 40, 230 + 125 * i, 200, font_m.LineHeight );
				// A null entry still gets a TextObj, created without text, so every button in
				// _Buttons has a Label.
				if( text != null )
				{
					bt.Label = _ImageObjController.Add( new TextObj( text_rect, text, font_m, Color.white ) ) as TextObj;
				}
				else
				{
					bt.Label = _ImageObjController.Add( new TextObj( text_rect, font_m, Color.white ) ) as TextObj;
				}
				this._Buttons.Add( bt );
			}
		}
		
		public override void UnRegisterScreen ()
		{
			base.UnRegisterScreen ();
			_Buttons.Clear();
			_Buttons = null;
		}
	}
}
