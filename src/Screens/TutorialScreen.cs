/*
 * Builds a paged tutorial from the language-specific tutorial table, one page per sorted key, each
 * with a background image and a set of positioned text lines, and lets the player step through the
 * pages with next and previous buttons. The constructor parses every page into TutorialData up
 * front. Show and _CreateText then turn only the current page's lines into TextObj instances, and
 * Hide removes them. _PageChange updates the buttons and the page counter, then starts
 * _PageChangeAnim, which slides the old page out, swaps in the new image and text, and slides it
 * back in.
 */
using System.Collections;
using System.Collections.Generic;
using OBTANEX.DFont;
using OBTANEX.Data;
using OBTANEX.DGUI;
using OBTANEX.Lib;
using UnityEngine;


namespace OBTANEX.Screens
{
	/// <summary>
	/// Tutorial screen.
	/// </summary>
	public class TutorialScreen : GUIScreen
	{

		/// <summary>
		/// Page navigation buttons.
		/// </summary>
		 ImageObj _NextBt;
		 /// <summary>
		 /// Button IDs matter: _item_bt_Click pages forward for ID 0 (_NextBt) and back for ID 1
		 /// (_PrevBt).
		 /// </summary>
		 ImageObj _PrevBt;

		/// <summary>
		/// Describes the page number.
		/// </summary>
		 TextObj _PageIndexTxt;
	
		/// <summary>
		/// Means page number.
		/// </summary>
		 int _PageIndex;

		/// <summary>
		/// Tutorial array list.
		/// </summary>
		List<TutorialData> _TutorialList;

		/// <summary>
		/// Image object to display the tutorial.
		/// </summary>
		ImageObj _DescImage;

		/// <summary>
		/// Display the text object list in a tutorial.
		/// </summary>
		List<TextObj> _DescTxtList;


		/// <summary>
		/// 作成する
		/// </summary>
		public TutorialScreen():base("tutorial_back",true)
		{
			// タイトル部分を作成する
			SpriteFont sf;
			
			// 見出し
			sf = OBTANEX.Data.DataManager.GetFont(SpriteFont.Type.Multi_M);
			// The heading is added to the controller without keeping a reference, so it is never
			// updated later.
			_ImageObjController.Add(
				new TextObj(new Rect(400,60,230,sf.LineHeight),
					OBTANEX.Lib.MsgLib.get("city/tutorial", null, null, null), 
					sf, Color.white,2000)
				);
			
			
			// オブジェクトを作成
			Texture btex_up,btex_down;

			// 次へ
			btex_up=OBTANEX.Data.DataManager.GetTexture("s_bt2_up");

			btex_down=OBTANEX.Data.DataManager.GetTexture("s_bt2_down");


			_NextBt=_ImageObjController.Add(
				new ImageObj(0,
					new Rect(762,135,199,90),
					btex_up,btex_down,1000))
					as ImageObj;


			// The label is a separate TextObj on a higher layer (2000 versus the button's 1000),
			// so it draws over the button texture.
			_NextBt.Label=
				_ImageObjController.Add(
					new TextObj(
						new Rect(816,160,100,sf.LineHeight),
						OBTANEX.Lib.MsgLib.get("menu/next", null, null, null),
						sf, Color.white,2000)) as TextObj;
			
			_NextBt.Click+=_item_bt_Click;


			// 前へ
			_PrevBt=_ImageObjController.Add(
				new ImageObj(1,
					new Rect(762,235,199,90),
					btex_up,btex_down,1000))
					as ImageObj;

			_PrevBt.Label=
				_ImageObjController.Add(
					new TextObj(
						new Rect(816,263,100,sf.LineHeight),
						OBTANEX.Lib.MsgLib.get("menu/prev", null, null, null),
						sf, Color.white,2000)) as TextObj;
			
			_PrevBt.Click+=_item_bt_Click;
			// The first page is shown at start, so there is nothing to go back to.
			_PrevBt.IsMouseEnabled=false;
			_PrevBt.SetDisableColor(true);


			Rect description_rect;
			
			//説明部分を作成する
			description_rect=new Rect(18,138,735,490);

			_TutorialList=new List<TutorialData>();

			Hash hash;
			// Japanese uses the "ja" table; every other system language falls back to "en".
			if(Data.DataManager.Conf.Lang==SystemLanguage.Japanese)
			{
				hash=OBTANEX.Data.DataManager.TutorialData.get("ja") as Hash;
			}else{
				hash=OBTANEX.Data.DataManager.TutorialData.get("en") as Hash;
			}


			List<string> list_key=new List<string>();
			// Keys are copied out and sorted as strings, which gives the page order. Zero-padded
			// keys such as "01".."10" keep numeric order, while "10" would sort before "2".
			foreach(string key in hash.Keys)
			{
				list_key.Add(key);
			}
			list_key.Sort();

			foreach(string key in list_key)
			{
				Hash hash_a=hash[key] as Hash;
				
				TutorialData td=new TutorialData();
				// The "img" value becomes a Resources path under "tutorial/", which is loaded when
				// the page is shown.
				td.TextureKey="tutorial/" + hash_a["img"].ToString();

				_TutorialList.Add(td);

				
				// テキストが書かれていれば作成させる
				if(hash_a.Contains("txt"))
				{

					string raw_line=hash_a["txt"].ToString();
					// "txt" holds comma-separated entries. Each entry is colon-separated as
					// message key, size, colour, position "XxY" and width, for example
					// "key:M:red:10x20:300".
					string[] raw_entry_list=raw_line.Split(new char[]{','});

					for(int i=0;i<raw_entry_list.Length;i++)
					{
						string[] arr=raw_entry_list[i].Split(new char[]{':'});

						// Every entry needs all five fields; a shorter entry makes the array
						// indexing below throw.
						string msg=OBTANEX.Lib.MsgLib.get(arr[0],null,null,null);
						string size_key=arr[1];
						string color_key=arr[2];
						string[] pos_list=arr[3].Split(new char[]{'x'});
						string width=arr[4];

						Color color;
						// An unknown colour name falls back to white.
						switch(color_key){
						case "white":
							color=Color.white;
							break;
						case "red":
							color=Color.red;
							break;
						case "green":
							color=Color.green;
							break;
						case "blue":
							color=Color.blue;
							break;
						case "yellow":
							color=Color.yellow;
							break;
						default:
							color=Color.white;
							break;
						}

						SpriteFont.Type font_type;
						// An unknown size key falls back to the medium font.
						switch(size_key)
						{
						case "S":
							font_type=SpriteFont.Type.Multi_S;
							break;
						case "S2":
							font_type=SpriteFont.Type.Multi_S2;
							break;
						case "M":
							font_type=SpriteFont.Type.Multi_M;
							break;
						case "L":
							font_type=SpriteFont.Type.Multi_L;
							break;
						default:
							font_type=SpriteFont.Type.Multi_M;
							break;
						}

						SpriteFont font=OBTANEX.Data.DataManager.GetFont(font_type);

						// A height of 1000 is only a measuring bound; it is replaced by the
						// measured wrapped height. Non-numeric position or width values make
						// int.Parse throw.
						Rect rect=new Rect(int.Parse(pos_list[0]),int.Parse(pos_list[1]),int.Parse(width),1000);
						rect.height=font.GetRect(msg,rect).height;
						// Positions are relative to the description area. For example, 10x20
						// becomes x=28, y=158 on screen.
						rect.x+=description_rect.x;
						rect.y+=description_rect.y;
						// The four lists are filled in step so that index i in each describes the
						// same text line.
						td.FontList.Add(font_type);

						td.MsgList.Add(msg);
						td.RectList.Add(rect);
						td.ColorList.Add(color);
					}
				}
			}
			
			// A single page has no next one.
			_NextBt.IsMouseEnabled=_TutorialList.Count>1;
			// With one page or none, next is greyed out as well as unclickable.
			_NextBt.SetDisableColor(_TutorialList.Count<=1);

			// The first page's image is loaded immediately, so the tutorial table must contain at
			// least one page.
			_DescImage=_ImageObjController.Add(
					new ImageObj(2,description_rect,
							Resources.Load(_TutorialList[_PageIndex].TextureKey) as Texture,null,1000))
				as ImageObj;
			
			_DescTxtList=new List<TextObj>();
			
			//ページインデックスを作成する
			Rect text_rect;
			// Page numbers are shown zero-padded to two digits, starting at "01".
			_PageIndexTxt=_ImageObjController.Add(
				new TextObj(
					new Rect(825,570,40,sf.LineHeight),
					"01",sf, Color.white,2000))
				as TextObj;


			// The total page count is measured so that its box is exactly as wide as the text,
			// placed just right of the current page number.
			string page_m="/"+_TutorialList.Count;
			text_rect=sf.GetRect(page_m,OBTANEX.DGUI.DScreen.Rect);
			_ImageObjController.Add(
				new TextObj(
					new Rect(867,570,text_rect.width,sf.LineHeight),
					page_m,sf, Color.white,2000)
				);
		}
		
		
		/// <summary>
		/// 表示する
		/// </summary>
		/// <param name="scroll_type">Scroll_type.</param>
		public override void Show(GUIScreen.ScrollType scroll_type)
		{
			base.Show(scroll_type);
			// Text objects are created only while the screen is visible, and Hide removes them
			// again.
			_CreateText();
		}
		
		/// <summary>
		/// 隠す
		/// </summary>
		/// <param name="scroll_type">Scroll_type.</param>
		public override void Hide(GUIScreen.ScrollType scroll_type)
		{
			// Description text is removed from the controller and disposed before the base hide,
			// so the next Show starts with an empty list.
			for(int i=0;i<_DescTxtList.Count;i++)
			{
				TextObj o=_DescTxtList[i];
				_ImageObjController.Remove(o);
				o.Dispose(true);
			}
			_DescTxtList.Clear();
			base.Hide(scroll_type);
		}

		/// <summary>
		/// テキストオブジェクトを作成する
		/// </summary>
		void _CreateText()
		{
			// Clears the previous page's text before building the current one, so repeated calls
			// never stack text objects.
			for(int i=0;i<_DescTxtList.Count;i++)
			{
				TextObj o=_DescTxtList[i];
				o.Dispose(true);
				_ImageObjController.Remove(o);
			}
			_DescTxtList.Clear();

			TutorialData td=_TutorialList[_PageIndex];

			for(int i=0;i<td.MsgList.Count;i++)
			{
				SpriteFont font=OBTANEX.Data.DataManager.GetFont(td.FontList[i]);
				string msg=td.MsgList[i];
				Rect rect=td.RectList[i];
				Color color=td.ColorList[i];
				
				TextObj to=_ImageObjController.Add(
					new TextObj(rect,msg,font, color,2000))
						as TextObj;
				_DescTxtList.Add(to);
			}
		}

		/// <summary>
		/// ページを変える
		/// </summary>
		/// <param name="page">Page.</param>
		void _PageChange(int page)
		{

			// page is a relative step (+1 or -1). The button states below keep the index within
			// 0..Count-1.
			_PageIndex+=page;
			
			// For example, with 3 pages and index 2, next is disabled; at index 0, prev is
			// disabled.
			bool next=_PageIndex<_TutorialList.Count-1;
			bool prev=_PageIndex>=1;
			
			_NextBt.SetDisableColor(!next);
			_NextBt.IsMouseEnabled=next;
			
			_PrevBt.SetDisableColor(!prev);
			_PrevBt.IsMouseEnabled=prev;
			
			string index;
			// Pads single-digit pages with a zero, so index 4 shows "05" and index 11 shows "12".
			if(_PageIndex+1>=10)
			{
				index=(_PageIndex+1).ToString();
			}else{
				index="0"+(_PageIndex+1);
			}
			
			_PageIndexTxt.SetText(index);
			
			// The animation runs on the MainBehaviour singleton, and the index is already updated,
			// so the coroutine loads the new page.
			MainBehaviour.Singleton.StartCoroutine(_PageChangeAnim());

		}


		/// <summary>
		/// ページ変更スクリーンを実行する
		/// </summary>
		IEnumerator _PageChangeAnim()
		{

			// Positions are captured once, so the image slides out 100 px to the left and then in
			// from 100 px to the right, ending back where it started.
			Vector2 start_pos1=new Vector2(_DescImage.Rect.x,_DescImage.Rect.y);
			Vector2 end_pos1=new Vector2(_DescImage.Rect.x-100,_DescImage.Rect.y);
			Vector2 start_pos2=new Vector2(_DescImage.Rect.x+100,_DescImage.Rect.y);
			Vector2 end_pos2=new Vector2(_DescImage.Rect.x,_DescImage.Rect.y);

			// Eleven steps (value 0.0 to 1.0 in 0.1 steps), each at least 0.01 s apart, fade the
			// page out while it moves.
			for(int i=0;i<=10;i++)
			{
				float value=(float)i/10;
				float alpha=1-value;
				Vector2 pos=Vector2.Lerp(start_pos1, end_pos1, value);
				
				
				
				_DescImage.x=pos.x;
				_DescImage.y=pos.y;
				_DescImage.Color.a=alpha;
				
				for(int k=0;k<_DescTxtList.Count;k++)
				{
					TextObj txtObj=_DescTxtList[k];
					
					txtObj.Color.a=alpha;
				}
				
				yield return new WaitForSeconds(0.01f);
			}

			_DescImage.SetTexture(
				Resources.Load(_TutorialList[_PageIndex].TextureKey) as Texture,null
			);

			_CreateText();



			// The new text and image start fully transparent so that they do not flash before the
			// fade-in.
			_DescImage.Color.a=0;
			
			for(int k=0;k<_DescTxtList.Count;k++)
			{
				TextObj txtObj=_DescTxtList[k];
				
				txtObj.Color.a=0f;
			}


			// Waits until unused assets, such as the previous page's texture, have been unloaded
			// before fading in.
			AsyncOperation sync=Resources.UnloadUnusedAssets();

			while(!sync.isDone)
			{
				yield return new WaitForSeconds(0.0001f);
			}






			for(int i=0;i<=10;i++)
			{
				float value=(float)i/10;
				float alpha=value;
				Vector2 pos=Vector2.Lerp(start_pos2, end_pos2, value);

				
				_DescImage.x=pos.x;
				_DescImage.y=pos.y;
				_DescImage.Color.a=alpha;
				
				for(int k=0;k<_DescTxtList.Count;k++)
				{
					TextObj txtObj=_DescTxtList[k];
					
					txtObj.Color.a=alpha;
				}
				
				yield return new WaitForSeconds(0.01f);
			}

			// Clearing this flag only after the fade-in ends keeps button input blocked for the
			// whole transition.
			_IsButtonClick=false;
		}
		


		/// <summary>
		/// ボタンを長押しされた時
		/// </summary>
		/// <param name="sender">Sender.</param>
		protected override void _item_bt_HoldDown(ImageObj sender)
		{
			switch(sender.ID)
			{
			// A button with ID -1 returns to the city screen, for a long press as well as a click.
			case -1:
					//戻る
				MainBehaviour.AddScreen(ScreenBase.ScreenType.CityScreen,GUIScreen.ScrollType.None);
				Hide(ScrollType.Right);
				break;
			}
		}	

		
		/// <summary>
		/// ボタンが押された時
		/// </summary>
		/// <param name="sender">Sender.</param>
		protected override void _item_bt_Click(ImageObj sender)
		{
			base._item_bt_Click(sender);

			switch(sender.ID)
			{
			case -1:
				MainBehaviour.AddScreen(ScreenBase.ScreenType.CityScreen,GUIScreen.ScrollType.None);
				Hide(ScrollType.Right);
				break;
			case 0:
				_PageChange(1);
				break;
			case 1:
				_PageChange(-1);
				break;
			
			}
		}

		/// <summary>
		/// アンロードする
		/// </summary>
		public override void UnRegisterScreen ()
		{
			base.UnRegisterScreen ();

			_NextBt=null;
			_PrevBt=null;
			
			_PageIndexTxt=null;
			
			// Each page's lists are cleared and nulled, so the screen cannot be shown again after
			// this.
			foreach(TutorialData td in _TutorialList)
			{
				td.Dispose();
			}

			_TutorialList=null;
			
			_DescImage=null;
			
			_DescTxtList.Clear();
			_DescTxtList=null;
			
		}
	}


	/// <summary>
	/// Tutorial のデータクラス
	/// </summary>
	class TutorialData
	{
		/// <summary>
		/// テキストのリスト
		/// </summary>
		public List<string> MsgList;

		/// <summary>
		/// テキストの表示位置のリスト
		/// </summary>
		public List<Rect> RectList;
		
		/// <summary>
		/// フォントのリスト
		/// </summary>
		public List<OBTANEX.DFont.SpriteFont.Type> FontList;

		/// <summary>
		/// 色のリスト
		/// </summary>
		public List<Color> ColorList;

		/// <summary>
		/// テクスチャのキー
		/// </summary>
		public string TextureKey;

		/// <summary>
		/// 作成する
		/// </summary>
		public TutorialData()
		{
			// All four lists are created here, so the constructor's Add calls never meet null.
			MsgList=new List<string>();
			RectList=new List<Rect>();
			FontList=new List<OBTANEX.DFont.SpriteFont.Type>();
			ColorList=new List<Color>();
		}

		/// <summary>
		/// ディスポーズする
		/// </summary>
		public void Dispose()
		{
			// After Dispose, the lists are null and the instance must not be used again.
			ColorList.Clear();
			ColorList=null;

			FontList.Clear();
			FontList=null;
			
			MsgList.Clear();
			MsgList=null;
			
			RectList.Clear();
			RectList=null;

			TextureKey=null;
		}
	}
}
