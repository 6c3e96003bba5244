/*
 * Shows a confirmation dialog after an error and, if the user agrees, uploads the error text with
 * app and platform details as a form post, then returns to the title flow. Init opens dialog 1000,
 * and _MessageBox_Click picks the next step from the open dialog's ID. Yes starts the _SendMsg
 * coroutine, which reports progress through _SysMsg and then opens dialog 2000. No, or OK on
 * dialog 2000, calls _GoTitle. Hiding fades the screen out, and then _RemoveAfter unregisters this
 * screen and any screen given to Init.
 */
using System.Collections;
using OBTANEX.Data;
using OBTANEX.DFont;
using OBTANEX.DGUI;
using UnityEngine;
using OBTANEX.Lib;

namespace OBTANEX.Screens {
	/// <summary>エラー画面</summary>
	public class ErrorScreen : GUIScreen {
		/// <summary>送信先</summary>
		private const string SEND_URL = "http://crash-report.example/__rec_app/__crash_report.php";

		/// <summary>メセージボックス</summary>
		private MessageBox _MessageBox;
		/// <summary>エラー</summary>
		private string _ErrorMsg;

		private string _SysMsg;
		private Rect _SysMsgRect;

		/// <summary>終了後に削除する画面</summary>
		private ScreenType? _UnregScreen;

		/// <summary>コンストラクタ</summary>
		public ErrorScreen() : base( "blank_black", false ) {
			// メセージボックスの初期化
			this._MessageBox = new MessageBox( this._ImageObjController );
			this._MessageBox.Click += new MessageBox.MouseEventHandler( this._MessageBox_Click );

			// A 100x50 label box centred along the bottom edge; on a 1280x720 screen it sits at
			// x=590, y=670.
			var w = 100;
			var h = 50;
			this._SysMsgRect = new Rect( ( Screen.width - w ) / 2, Screen.height - h, w, h );
		}

		/// <summary>初期化</summary>
		public void Init( string error_msg, ScreenType? unreg_screen ) {
			// Both values are kept until the dialog closes: _ErrorMsg is sent by _SendMsg, and
			// _UnregScreen is read by _RemoveAfter after the hide fade ends.
			this._ErrorMsg = error_msg;
			this._UnregScreen = unreg_screen;
			// 送信確認
			this._MessageBox.Show(
				1000,
				MsgLib.get( "confirm_send_error?" ),
				MessageBox.Buttons.Yes | MessageBox.Buttons.No,
				MessageBox.TextAlign.Left | MessageBox.TextAlign.VCenter,
				true,
				true
			);
		}

		/// <summary>メセージボックス選択コールバック</summary>
		private void _MessageBox_Click( MessageBox.Buttons button ) {
			// The IDs 1000 (send confirmation) and 2000 (thank-you) are the ones passed to Show in
			// Init and _SendMsg, so any other ID is ignored.
			switch ( this._MessageBox.ID ) {
				case 1000:
					// 送信確認
					if ( button == MessageBox.Buttons.Yes ) {
						// The dialog is hidden so that only the progress label shows while
						// uploading; the coroutine reopens it as dialog 2000.
						this._MessageBox.Hide();
						MainBehaviour.Singleton.StartCoroutine( this._SendMsg() );
					} else {
						this._GoTitle();
					}
					break;
				case 2000:
					// 送信終了
					this._GoTitle();
					break;
			}
		}

		/// <summary>エラー送信</summary>
		private IEnumerator _SendMsg() {
			var webPost = new WWWForm();
			webPost.AddField( "error", this._ErrorMsg );
			webPost.AddField( "app_version", CommonLib.GetBundleVersion() );
			webPost.AddField( "identifier", CommonLib.GetBundleIdentifier() );
			webPost.AddField( "lang", CommonLib.GetLang().ToString() );
			webPost.AddField( "is_demo", CommonLib.IsDemoVersion().ToString() );
			webPost.AddField( "platform", Application.platform.ToString() );
			webPost.AddField( "unityVersion", Application.unityVersion );
			// The setting CRASH_REPORT_URL, when set, sends the report to that address instead of
			// SEND_URL.
			var result = new WWW( System.Environment.GetEnvironmentVariable( "CRASH_REPORT_URL" ) ?? SEND_URL, webPost );

			// The shown percentage is the rounded sum of the real progress and a counter that
			// grows by 0.001 each loop, capped at 100; with progress 0.5 after ten loops it reads
			// 51%.
			float dummy = 0.0f;
			while ( !result.isDone ) {
				dummy += 0.001f;
				float p = Mathf.Round( ( result.progress + dummy ) * 100.0f );
				if ( p > 100.0f ) {
					p = 100.0f;
				}
				this._SysMsg = "sending... " + p + "%";
				yield return new WaitForSeconds( 0.001f );
			}
			this._SysMsg = "sending... complete!";
			yield return new WaitForSeconds( 0.5f );
			this._SysMsg = null;

			// A failed upload is only logged and still ends in the thank-you dialog, so the user
			// takes the same path either way.
			if ( result.error != null ) {
				Debug.LogError( "WWW Form Error : " + result.error );
			} else {
				Debug.LogWarning( "Upload Sent : \n" + result.text );
			}

			// 送信終了
			this._MessageBox.Show(
				2000,
				MsgLib.get( "thanks_send_error" ),
				MessageBox.Buttons.OK,
				MessageBox.TextAlign.Left | MessageBox.TextAlign.VCenter,
				true,
				true
			);
		}

		/// <summary>
		/// A ScrollType.None hide fades the mask out with no scroll, and _RemoveAfter runs when the
		/// fade ends.
		/// </summary>
		private void _GoTitle() {
			// WaitScreenを表示
			MainBehaviour.RegisterScreen( ScreenType.WaitScreen );
			MainBehaviour.AddScreen( ScreenType.WaitScreen, GUIScreen.ScrollType.None );

			// エラー画面を削除
			this.Hide( ScrollType.None );

			// メイン画面に戻る
			MainBehaviour.Error( null );	// とりあえずエラーを解除しないと遷移しない
		}

		/// <summary>終了後に削除する画面</summary>
		protected override void _RemoveAfter() {
			base._RemoveAfter();

			// 終了後に削除する画面
			if ( this._UnregScreen.HasValue ) {
				MainBehaviour.UnRegisterScreen( this._UnregScreen.Value );
			}

			// エラー画面を削除
			MainBehaviour.UnRegisterScreen( ScreenType.ErrorScreen );
		}

		/// <summary>描画</summary>
		public override void OnGUI() {
			base.OnGUI();

			// エラーメッセージボードの送信時に表示されるメッセージ
			if ( this._SysMsg != null ) {
				GUI.Label( this._SysMsgRect, this._SysMsg );
			}
		}

		/// <summary>画面の削除</summary>
		public override void UnRegisterScreen() {
			base.UnRegisterScreen();

			// エラーメッセージボードを削除
			this._MessageBox.Click -= new MessageBox.MouseEventHandler( this._MessageBox_Click );
			this._MessageBox.Dispose();
			this._MessageBox = null;

			// エラーメッセージを削除
			this._ErrorMsg = null;
			this._SysMsg = null;
		}	// UnRegisterScreen()
	}	// ErrorScreen
}	// OBTANEX.Screens
