/*
 * Runs the dungeon exploration screen. The constructor builds the HUD, the message box and the
 * helpers; Init and ChangeFloor then load the other screens and a GameManager in coroutines,
 * reporting progress through a LoaderInfo. Once loaded, the game manager sends GMCallQueue items
 * into QueueProc. QueueProc turns them into display and effect queues, log lines, message boxes,
 * grids and sounds, and reports each finished effect back through GameManager.notifyEffect. Taps
 * become move, attack or throw calls, and the message box IDs 1000–1006 chain the stair prompt and
 * the end-of-scenario flow. Singleton and LogList are static and are reset in UnRegisterScreen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using OBTANEX.AI;
using OBTANEX.Data;
using OBTANEX.DFont;
using OBTANEX.DGraphics;
using OBTANEX.DGraphics.Queue;
using UnityEngine;

namespace OBTANEX.Screens {
	
	public class GameScreen : GameScreenBase {
		/// <summary>
		/// Newest message first, trimmed to 10 entries by the DispMsg case. It is static, so it is
		/// shared across instances; it is cleared on InitComplete and in UnRegisterScreen.
		/// </summary>
		public static List<string> LogList = new List<string>();
		
		private InputController _InputController;
		/// <summary>
		/// Set by the first accepted button click so that repeat clicks are ignored. It is cleared
		/// again by _ShowX3DObject when the screen returns, or right away by the stay/pickup
		/// button, which does not leave the screen.
		/// </summary>
		private bool _IsSelectedMenu;
		/// <summary>
		/// Set on the first pass of _GameManagerInitAfter. Later floor changes skip the one-time
		/// setup because of it. Update does no display or map work until it is set, and newly
		/// created objects stay hidden until then.
		/// </summary>
		private bool _IsGameManagerInited;
		private MapController _MapController;
		/// <summary>
		/// The camera rotation and zoom the player last chose with the right analog stick. They are
		/// restored whenever the screen is shown again and after camera productions end.
		/// </summary>
		private Vector3 _GameCameraRot = new Vector3(-70, 45, 0);
		private float _GameCameraZ = 5.125F; // 5.125

		private DGUI.TextObj _FloorTxt;
		protected DGUI.TextObj _StatusTxt;
		protected DGUI.ImageObj _HPBarImg;

		/// <summary>
		/// Pads single-digit floors with a leading zero: fnum 7 gives "07", while 12 gives "12".
		/// </summary>
		private void _RefreshFloorTxt() {
			string floor_str;
			if (GameManager.dm.fnum < 10) {
				floor_str = "0" + GameManager.dm.fnum;
			} else {
				floor_str = GameManager.dm.fnum.ToString();
			}
			_FloorTxt.SetText(floor_str);
		}
		/// <summary>
		/// The bar width scales the default width by hp/mhp. With the 158-pixel rect used in the
		/// constructor, hp 30 and mhp 120 give 158 * 0.25 = 39.5.
		/// </summary>
		private void _RefreshStatus() {
			_StatusTxt.SetText(GameManager.dm.player.hp + "/" + GameManager.dm.player.mhp);
			_HPBarImg.width = _HPBarImg.DefaultRect.width * ((float)GameManager.dm.player.hp / (float)GameManager.dm.player.mhp);
		}

		/// <summary>
		/// Receives display queues; its QueueComplete event drives effect completion back to the
		/// game manager.
		/// </summary>
		public DisplayObjectController DisplayObjects;
		/// <summary>
		/// Wraps Queue, so Queue must exist first; the constructor builds them in that order.
		/// </summary>
		public Screens.GameScreenHelpers.GMCallHelper GMCall;
		public Screens.GameScreenHelpers.GMCallQueueHelper Queue;
		private AnalogStick _AnalogStick_R;
		public GameObject Light;

		/// <summary>
		/// Set in the constructor and cleared in UnRegisterScreen, so it is null between game
		/// sessions.
		/// </summary>
		public static GameScreen Singleton;

		private DGUI.ImageObj _StayBt;
		private ArrowController _Arrow;
		/// <summary>
		/// While true, the next tap in the 3D area is read as a throw direction for _CurrentItem
		/// rather than as a move or attack.
		/// </summary>
		private bool _IsShowThrowMenu;
		private Explore.Item _CurrentItem;
		private MiniMap _MiniMap;
		
		public ChrAIController ChrAI;
		
		public DGUI.MessageBox MessageBox;
		
		public GridController GridController;
		
		/// <summary>
		/// Builds the fixed HUD: an HP back bar with the fill bar added after it, status and floor
		/// text, the menu/trap button labels, and the stay button. Input starts disabled and is
		/// turned back on only through a ChangeAvailableInput queue item.
		/// </summary>
		public GameScreen() : base("game_status_bottom") {
			Singleton = this;
			
			DFont.SpriteFont font_status = DataManager.GetFont(SpriteFont.Type.Multi_S2);
			DFont.SpriteFont font_floor = DataManager.GetFont(SpriteFont.Type.Multi_L2);
			DGUI.ImageObj img_hpbar_back2 = new DGUI.ImageObj(0, new Rect(372, 565, 158, 15), DataManager.GetTexture("hp_bar_back2"), null, 0);
			img_hpbar_back2.IsMouseEnabled = false;
			_ImageObjController.Add(img_hpbar_back2);
			_HPBarImg = new DGUI.ImageObj(0, new Rect(372, 565, 158, 15), DataManager.GetTexture("hp_bar_back1"), null, 1);
			_HPBarImg.IsMouseEnabled = false;
			_ImageObjController.Add(_HPBarImg);
			_StatusTxt = new DGUI.TextObj(new Rect(392, 589, 140, font_status.LineHeight), font_status, Color.white, false, 2000);
			_ImageObjController.Add(_StatusTxt);
			_FloorTxt = _ImageObjController.Add(new DGUI.TextObj(new Rect(304, 572, 50, font_floor.LineHeight), font_floor, Color.white, false, 2000)) as DGUI.TextObj;

			_InputController = new InputController();
			_InputController.MouseUp += _InputController_MouseUp;
			_InputController.MouseDown += _InputController_MouseDown;
	
			DFont.SpriteFont font1 = DataManager.GetFont(SpriteFont.Type.Multi_M);
			// GMCallHelper takes the queue helper, so the queue helper is created first.
			Queue = new Screens.GameScreenHelpers.GMCallQueueHelper(this);
			GMCall = new Screens.GameScreenHelpers.GMCallHelper(Queue);
			DGUI.TextObj left_txt = new DGUI.TextObj(
				new Rect(40, 575, 190, font1.LineHeight), 
				Lib.MsgLib.get("menu/menu"), 
				font1, 
				Color.white,
				2000
			);
			_ImageObjController.Add(left_txt);
			_Button_Left.Label = left_txt;
			DGUI.TextObj right_txt = new DGUI.TextObj(
				new Rect(745, 575, 100, font1.LineHeight), 
				Lib.MsgLib.get("menu/trap"), 
				font1, 
				Color.white,
				2000
			);
			_ImageObjController.Add(right_txt);
			_Button_Right.Label = right_txt;
			
			_MapController = new MapController();
			DisplayObjects = new DisplayObjectController();
			// Resolves to the DisplayQueue overload of _DisplayObjectController_QueueComplete,
			// because the event's delegate type picks it.
			DisplayObjects.QueueComplete += _DisplayObjectController_QueueComplete;
			
			// ID 2 routes clicks to the stay/pickup case of _item_bt_Click; its textures are
			// swapped between stay and pickup in QueueProc and _GameManagerInitAfter.
			_StayBt = new DGUI.ImageObj(2, new Rect(800, 250, 147, 165), DataManager.GetTexture("stay_bt_up"), DataManager.GetTexture("stay_bt_down"), 1000);
			_StayBt.Click += _item_bt_Click;
			_ImageObjController.Add(_StayBt);
			
			ChrAI = new ChrAIController();
			
			// Shares the HUD controller and the 3D area rect, so the box is drawn through the same
			// controller as the other HUD objects.
			MessageBox = new DGUI.MessageBox(_ImageObjController, _3DRect);
			MessageBox.Click += _MessageBox_Click;
			MessageBox.Closed += _MessageBox_Closed;
			
			GridController = new GridController();
			
			_MiniMap = new MiniMap();

			// Created here because _ShowX3DObject and UnRegisterScreen iterate these lists
			// unconditionally.
			_ShowX3DQueue = new List<Screens.GameScreenHelpers.GMCallQueue>();
			_StopEfxQueues = new List<Explore.EfxQueue>();
			
			_SetInputEnabled(false);
		}

		/// <summary>
		/// Chains the message boxes that close by ID. 1001, the start message, goes on to the floor
		/// message. 1003, the scenario result, shows rewards or lost items and then opens 1004 or
		/// 1005. 1004 starts the experience tally, 1005 opens 1006, and 1006 opens the drop-item
		/// screen.
		/// </summary>
		private void _MessageBox_Closed(DGUI.MessageBox.Buttons button) {
			switch (MessageBox.ID) {
			case 1001:
				MainBehaviour.Singleton.StartCoroutine(_FloorMsg());
				break;
			case 1003:
				string msg;
				int next_msg = 1004;
				// The true branch is scenario success; the else branch is failure or time over.
				if (GameManager.dm.sce.isSatisfied(true)) {
					msg = Lib.MsgLib.get("sce_comp/reward1") + "\n\n";
					string[] rewards;
					// The clear rewards are chosen when the scenario was already complete before.
					// is_complete is set only after the choice, so a first clear gets
					// reward_first.
					if (GameManager.dm.sce.is_complete) {
						rewards = GameManager.dm.sce.reward_clear;
					} else {
						rewards = GameManager.dm.sce.reward_first;
					}
					GameManager.dm.sce.is_complete = true;
					for (int i = 0; i < rewards.Length; i++) {
						// Each reward is "id:count". For example "gold:500" adds 500 gold and
						// shows "500G"; any other id shows the item name followed by "x" and the
						// count.
						string[] reward = rewards[i].Split(':');
						string id = reward[0];
						int num = int.Parse(reward[1]);
						Explore.Item item = Lib.AG04Lib.itemDB[id].clone(true, false);
						item.stackNum = num;
						if (item.id == "gold") {
							msg += item.stackNum + "G\n";
						} else {
							msg += item.getName() + "x" + item.stackNum + "\n";
						}
						// A single reward that does not fit switches the follow-up to 1005, the
						// drop-item notice. The item is still added either way.
						if (!Data.DataManager.PlayerData.CheckAddItem(item)) {
							next_msg = 1005;
						}
						Data.DataManager.PlayerData.AddItem(item);
					}
					msg += "\n" + Lib.MsgLib.get("sce_comp/reward2");
				} else {
					// On failure, each equipment item that is not equipped is collected when the
					// random roll is above 50. Removal happens in a second loop, so the Items list
					// is not changed while it is being scanned.
					List<Explore.Item> lost_item = new List<Explore.Item>();
					for (int i = 0; i < Data.DataManager.PlayerData.Items.Count; i++) {
						Explore.Item item = Data.DataManager.PlayerData.Items[i];
						if (item.eq_type == Lib.AG04Lib.Equip.none) continue;
						if (item.isEquiped) continue;
						if (Lib.DRandom.Range(0, 100) > 50) {
							lost_item.Add(item);
						}
					}
					for (int i = 0; i < lost_item.Count; i++) {
						Explore.Item item = lost_item[i];
						// Removes one unit of each selected item, not the whole stack.
						Data.DataManager.PlayerData.SubItem(item, 1);
					}
					if (lost_item.Count > 0) {
						msg = Lib.MsgLib.get("sce_comp/item_lost1");
					} else {
						msg = Lib.MsgLib.get("sce_comp/item_lost2");
					}
				}
				MessageBox.Show(next_msg, msg, DGUI.MessageBox.Buttons.OK, DGUI.MessageBox.TextAlign.Center | DGUI.MessageBox.TextAlign.Middle, true, true);
				break;
			case 1004:
				MainBehaviour.Singleton.StartCoroutine(_ScenarioComplete2());
				break;
			case 1005:
				MessageBox.Show(1006, Lib.MsgLib.get("sce_comp/drop_item"), DGUI.MessageBox.Buttons.OK, DGUI.MessageBox.TextAlign.Center | DGUI.MessageBox.TextAlign.Middle, true, true);
				break;
			case 1006:
				// The screen is about to be hidden, so the exp tally is queued and runs in
				// _ShowX3DObject when the player comes back from the drop-item screen.
				_ShowX3DQueue.Add(new Screens.GameScreenHelpers.GMCallQueue(Screens.GameScreenHelpers.GMCallQueue.Types.ScenarioComplete2));
				MainBehaviour.AddScreen(ScreenBase.ScreenType.DropItemScree, GUIScreen.ScrollType.Left);
				Hide();
				break;
			}
		}
		
		/// <summary>
		/// Only the stair prompt (1000) is handled on click here. IDs 1001–1006 are left to
		/// _MessageBox_Closed. Any other ID is a game manager dialog: the box is closed and the
		/// pressed button is passed on through notifyDialog.
		/// </summary>
		private void _MessageBox_Click(DGUI.MessageBox.Buttons button) {
			switch (MessageBox.ID) {
			case 1000:
				_ShowMessageBox(false, -1, null, DGUI.MessageBox.Buttons.None, DGUI.MessageBox.TextAlign.Left);
				switch (button) {
				case DGUI.MessageBox.Buttons.Yes:
					SoundController.EffPlay("sys_stair", 0, 0);
					// Yes on the stair prompt switches to the load screen with a floor-change
					// loader. Both bottom buttons are then disabled so nothing can be pressed
					// while the screen leaves.
					MainBehaviour.AddScreen(ScreenBase.ScreenType.LoadScreen, GUIScreen.ScrollType.None);
					(MainBehaviour.GetScreen(ScreenBase.ScreenType.LoadScreen) as LoadScreen).SetLoaderInfo(new Screens.LoadScreenHelpers.ChangeFloorLoaderInfo());
					Hide(GUIScreen.ScrollType.None);
					SoundController.BGMStop(_CurrentBGM_Key, 0, 1);
					_Button_Right.IsMouseEnabled = false;
					_Button_Left.IsMouseEnabled = false;
					break;
				case DGUI.MessageBox.Buttons.No:
					break;
				}
				break;
			case 1001:
			case 1002:
			case 1003:
			case 1004:
			case 1005:
			case 1006:
				break;
			default:
				_ShowMessageBox(false, -1, null, DGUI.MessageBox.Buttons.None, DGUI.MessageBox.TextAlign.Left);
				GameManager.notifyDialog(MessageBox.ID, button);
				break;
			}
		}

		/// <summary>
		/// Actions deferred until the screen is next shown; they are run and cleared in
		/// _ShowX3DObject.
		/// </summary>
		private List<Screens.GameScreenHelpers.GMCallQueue> _ShowX3DQueue;

		/// <summary>
		/// While true, finished effects are held in _StopEfxQueues instead of being reported, and
		/// QueueProc refuses incoming items. This is used during the target-found production.
		/// </summary>
		private bool _IsStopEfxQueue;
		private List<Explore.EfxQueue> _StopEfxQueues;
		
		/// <summary>
		/// Only display queues that carry an EfxQueue are reported. Queues created locally, such as
		/// those in _TargetFound, have none and end silently.
		/// </summary>
		private void _DisplayObjectController_QueueComplete(DisplayQueue queue) {
			if (queue.IsDisposed) {
				Debug.LogError(queue + " is disposed!");
			}
			if (queue.EfxQueue != null) {
				if (_IsStopEfxQueue) {
					_StopEfxQueues.Add(queue.EfxQueue);
				} else {
					GameManager.notifyEffect(queue.EfxQueue);
				}
			}
		}

		/// <summary>
		/// Overload for effects that complete immediately without going through a display queue.
		/// </summary>
		private void _DisplayObjectController_QueueComplete(Explore.EfxQueue queue) {
			if (_IsStopEfxQueue) {
				_StopEfxQueues.Add(queue);
			} else {
				GameManager.notifyEffect(queue);
			}
		}
		/// <summary>
		/// Reports the held effects in the order they finished, then empties the buffer.
		/// </summary>
		private void _StartEfxQueue() {
			_IsStopEfxQueue = false;
			for (int i = 0; i < _StopEfxQueues.Count; i++) {
				Explore.EfxQueue queue = _StopEfxQueues[i];
				GameManager.notifyEffect(queue);
			}
			_StopEfxQueues.Clear();
		}

		/// <summary>
		/// Button IDs: 0 menu, 1 trap placement, 2 stay/pickup, 3 OK at the end of the exp tally, 4
		/// log text. The click is ignored while a message box is up or after another click has
		/// already been taken.
		/// </summary>
		protected override void _item_bt_Click(DGUI.ImageObj sender) {
			base._item_bt_Click(sender);

			if (_IsSelectedMenu) return;
			
			if (MessageBox.IsShow) return;
			
			_IsSelectedMenu = true;
			
			switch (sender.ID) {
			// メニュー画面へ
			case 0:
				Hide();
				SoundController.EffPlay("sys_select1", 0, 0);
				MainBehaviour.AddScreen(ScreenBase.ScreenType.MenuScreen, GUIScreen.ScrollType.Left);
				break;
			// トラップ設置画面へ
			case 1:
				Hide();
				(MainBehaviour.GetScreen(ScreenBase.ScreenType.TrapScreen) as TrapScreen).Init(GameManager, GridController, new Rect(0, 0, GameManager.dm.maze.Width, GameManager.dm.maze.Height));
				MainBehaviour.AddScreen(ScreenBase.ScreenType.TrapScreen, GUIScreen.ScrollType.Fast);
				break;
			// 足下調査
			case 2:
				_IsSelectedMenu = false;
				// Flags the pick-up before calling pickUpItem. The material label is refreshed on
				// success; otherwise only a footstep sound plays.
				GMCall.IsPickUp = true;
				if (GameManager.pickUpItem()) {
					_RefreshMaterialLabel();
				} else {
					SoundController.EffPlay("sys_footstep", 0, 0);
				}
				break;
			// 街に戻る (クリア)
			case 3:
				SoundController.EffPlay("sys_select5", 0, 0);
				Finish(ScreenBase.ScreenType.CityScreen);
				break;
			// ログテキスト
			case 4:
				Hide();
				SoundController.EffPlay("sys_select1", 0, 0);
				MainBehaviour.AddScreen(ScreenBase.ScreenType.LogTextScreen, GUIScreen.ScrollType.Left);
				break;
			}
		}

		/// <summary>
		/// Reserves three more loader steps beyond the game manager's own progress. It then polls
		/// every s_time until load_progress_count reaches load_progress_max or the screen is
		/// disposed.
		/// </summary>
		public IEnumerator ChangeFloor(Screens.LoadScreenHelpers.LoaderInfo loaderInfo) {
			float s_time = 0.001F;
			
			loaderInfo.SessionCount = GameManager.load_progress_max + 3;
			// Cleared so that the new floor plays its normal music and the target can be found
			// again.
			GameManager.dm.IsTargetFound = false;
			_MiniMap.UnLoad();
			GameManager.changeFloor();
			
			while (!IsDisposed) {
				yield return new WaitForSeconds(s_time);
				loaderInfo.SessionIndex = _GameManager.load_progress_count;
				if (GameManager.load_progress_count == GameManager.load_progress_max) break;
			}
		}
		
		/// <summary>
		/// SessionCount 11 matches the steps taken: five screen registrations plus two here make 7,
		/// and the first pass of _GameManagerInitAfter adds 4. Each step sits in its own try/catch
		/// because C# forbids yield return inside a try that has a catch; on error the message goes
		/// to MainBehaviour.Error and the coroutine ends.
		/// </summary>
		public IEnumerator Init(Screens.LoadScreenHelpers.LoaderInfo loaderInfo) {
			float s_time = 0.0001F;
			
			List<ScreenType> load_screens = new List<ScreenType>();
			load_screens.Add(ScreenType.MenuScreen);
			load_screens.Add(ScreenType.TrapScreen);
			load_screens.Add(ScreenType.ScripterScreen);
			load_screens.Add(ScreenType.LogTextScreen);
			load_screens.Add(ScreenType.DropItemScree);
			
			try {
				loaderInfo.SessionCount = 11;
				DCamera.SetPos(2.5F, 0, 2.5F);
				DCamera.SetZoom(_GameCameraZ);
				DCamera.SetRot(_GameCameraRot.x, _GameCameraRot.y);
			} catch (Exception e1) {
				MainBehaviour.Error(e1.Message + "\n" + e1.StackTrace);
				yield break;
			}
			
			foreach (ScreenType screenType in load_screens) {
				loaderInfo.SessionIndex++;
				yield return new WaitForSeconds(s_time);
				try {
					MainBehaviour.RegisterScreen(screenType);
				} catch (Exception e2) {
					MainBehaviour.Error(e2.Message + "\n" + e2.StackTrace);
					yield break;
				}
			}
			
			try {
				// The game manager lives under its own parent object, so UnRegisterScreen can
				// destroy both by destroying the parent.
				GameObject gm_parent = new GameObject("game_manager_parent");
				GameObject game_manager_obj = new GameObject("game_manager");
				game_manager_obj.transform.parent = gm_parent.transform;
				GameManager = game_manager_obj.AddComponent("GameManager") as global::GameManager;
			} catch (Exception e3) {
				MainBehaviour.Error(e3.Message + "\n" + e3.StackTrace);
				yield break;
			}
			
			loaderInfo.SessionIndex++;
			yield return new WaitForSeconds(s_time);
			
			try {
				EffectController.Init();
				
				Lib.Hash continue_data = null;
				
				// Falls back to the default scenario file when none is selected, and stores it as
				// the selection.
				Explore.Scenario selected_sce = Data.DataManager.Scenario.GetSelected();
				if (selected_sce == null) {
					selected_sce = new Explore.Scenario();
					selected_sce.read(Lib.AG04Lib.DEFAULT_SCENARIO_PATH);
					Data.DataManager.Scenario.SetSelected(selected_sce);
				}
				selected_sce.resetClearStatus();
				
				// Continue data is a stored XML string. It is trimmed, parsed, and its "data" hash
				// is handed to GameManager.init, then cleared so that it is used only once.
				_IsContinueGame = Data.DataManager.ExploreContinueData != null;
				if (_IsContinueGame) {
					XmlDocument xml = new XmlDocument();
					xml.LoadXml(Lib.Hash.trimString(Data.DataManager.ExploreContinueData, false));
					continue_data = (Lib.Hash.xmlToHash(xml)["data"] as Lib.Hash);
					Data.DataManager.ExploreContinueData = null;
				}
				
				GameManager.init(this, selected_sce, continue_data);
				
				loaderInfo.SessionIndex++;
			} catch (Exception e4) {
				MainBehaviour.Error(e4.Message + "\n" + e4.StackTrace);
				yield break;
			}

			yield return new WaitForSeconds(s_time);
		}

		/// <summary>
		/// True from the start of _GameManagerInitAfter until _FloorMsg ends. A target found in
		/// that window is stored in _TargetFoundQueue and replayed afterwards; only the last one is
		/// kept.
		/// </summary>
		private bool _IsStartProduction;
		private Explore.Chr _TargetFoundQueue;
		/// <summary>
		/// Does nothing once the target has been found. Otherwise it stops any held movement,
		/// blocks input, starts holding effect completions, and runs the production coroutine.
		/// </summary>
		public void TargetFound(Explore.Chr target, bool is_notify) {
			if (GameManager.dm.IsTargetFound) return;
			
			if (_IsStartProduction) {
				_TargetFoundQueue = target;
				return;
			}
			
			_GameManager.setHold(Lib.AG04Lib.Dir.None);
			
			GameManager.dm.IsTargetFound = true;
			GameManager.isAvailableInput = false;
			GMCall.ChangeAvailableInput(false);
			_IsStopEfxQueue = true;
			MainBehaviour.Singleton.StartCoroutine(_TargetFound(target, is_notify));
		}

		/// <summary>
		/// Scripted target reveal. It raises the queue wait time, shows a bang icon, zooms the
		/// camera to the target at 5.75, and raises the light. The boss BGM and name message
		/// follow; then the light is lowered by the same offset and the camera returns to the
		/// player at _GameCameraZ. Finally the held effects are released and the wait time is reset
		/// with -1.
		/// </summary>
		private IEnumerator _TargetFound(Explore.Chr target, bool is_notify) {
			global::GameManager.setQueueWaitTime(10000);
			SoundController.BGMStop(_CurrentBGM_Key, 0, 1);
			yield return new WaitForSeconds(1f);
			DisplayObjects.AddQueue(new IconEffect(GameManager.dm.player, "ico_bang", IconEffect.AnimType.Shake));
			SoundController.EffPlay("sys_up1", 0, 0);
			yield return new WaitForSeconds(1f);
			Explore.EfxQueue efx_queue = new Explore.EfxQueue(Explore.EfxQueue.Types.Camera);
			efx_queue.scale = 0.5f;
			efx_queue.target = target;
			efx_queue.value = 5.75f;
			DisplayObjects.AddQueue(new DGraphics.Queue.CameraQueue(efx_queue));
			Light.transform.localPosition += new Vector3(0, 1, 0.4F);
			yield return new WaitForSeconds(0.8F);
			DisplayObjects.AddQueue(new DGraphics.Queue.Effect.ColorEffectQueue(target, null, 1, 0, Color.white));
			yield return new WaitForSeconds(0.3F);
			_CurrentBGM_Key = "bgm_boss";
			SoundController.BGMPlay(_CurrentBGM_Key, 0, 0);
			MessageBox.Show(-1, Lib.MsgLib.get("target_found", null, target.getName()), DGUI.MessageBox.Buttons.None, DGUI.MessageBox.TextAlign.Large | DGUI.MessageBox.TextAlign.Center, true, false);
			yield return new WaitForSeconds(1);
			MessageBox.Hide(DGUI.MessageBox.HideType.Alpha);
			yield return new WaitForSeconds(0.5F);
			Light.transform.localPosition -= new Vector3(0, 1, 0.4F);
			efx_queue = new Explore.EfxQueue(Explore.EfxQueue.Types.Camera);
			efx_queue.scale = 0.5f;
			efx_queue.target = Singleton.GameManager.dm.player;
			efx_queue.value = _GameCameraZ;
			DisplayObjects.AddQueue(new DGraphics.Queue.CameraQueue(efx_queue));
			yield return new WaitForSeconds(0.8F);
			_ShowMessageBox(false, -1, null, DGUI.MessageBox.Buttons.None, DGUI.MessageBox.TextAlign.Left);
			_StartEfxQueue();
			yield return new WaitForSeconds(SCROLL_TIME);
			global::GameManager.setQueueWaitTime(-1);
			
			// is_notify resumes the game manager loop, as in the deferred replay from _FloorMsg;
			// otherwise input is simply re-enabled.
			if (is_notify) {
				GameManager.notify();
			} else {
				_GameManager.isAvailableInput = true;
				GMCall.ChangeAvailableInput(true);
			}
		}
		
		/// <summary>
		/// Runs when the SetTrap deferred action fires on return from the trap screen. It plays the
		/// set animation and two knock sounds, then hands the trap screen's TrapQueue to the game
		/// manager.
		/// </summary>
		private IEnumerator _SetTrap() {
			yield return new WaitForSeconds(0.3F);
			Explore.EfxQueue efx_queue = new Explore.EfxQueue(Explore.EfxQueue.Types.SetAnimation);
			efx_queue.key = "set_trap";
			efx_queue.target = GameManager.dm.player;
			efx_queue.direction = GameManager.dm.player.direction;
			GMCall.AddEfxQueue(efx_queue);
			yield return new WaitForSeconds(0.5F);
			SoundController.EffPlay("efx_knock1", 0, 0);
			yield return new WaitForSeconds(0.5F);
			SoundController.EffPlay("efx_knock2", 0, 0);
			TrapScreen trap_screen = MainBehaviour.GetScreen(ScreenType.TrapScreen) as TrapScreen;
			GameManager.isAvailableInput = true;
			GameManager.setTrap(trap_screen.TrapQueue);
		}
		
		public void AddShowQueue(Screens.GameScreenHelpers.GMCallQueue queue) {
			_ShowX3DQueue.Add(queue);
		}

		/// <summary>
		/// Runs each deferred action once, then clears the list. EquipChanged writes its own log
		/// line, so the newest log entry is not restored over it. The game speed, camera, light and
		/// material label are restored every time.
		/// </summary>
		protected override void _ShowX3DObject() {
			base._ShowX3DObject();
			
			bool is_init_log_text = true;

			for (int i = 0; i < _ShowX3DQueue.Count; i++) {
				Screens.GameScreenHelpers.GMCallQueue queue = _ShowX3DQueue[i];
				switch (queue.Type) {
				case Screens.GameScreenHelpers.GMCallQueue.Types.UseItem:
					// Gets the screen through MainBehaviour rather than this instance to reach its
					// GameManager.
					GameScreen game_screen = MainBehaviour.GetScreen(ScreenBase.ScreenType.GameScreen) as GameScreen;
					game_screen.GameManager.setUseItem(queue.Item, Lib.AG04Lib.Dir.None);
					break;
				case Screens.GameScreenHelpers.GMCallQueue.Types.SetTrap:
					MainBehaviour.Singleton.StartCoroutine(_SetTrap());
					break;
				case Screens.GameScreenHelpers.GMCallQueue.Types.GameManagerNotify:
					GameManager.notify();
					break;
				case Screens.GameScreenHelpers.GMCallQueue.Types.StartFloorMsg:
					_ShowMessageBox(true, 1001, GameManager.dm.sce.getStart(), DGUI.MessageBox.Buttons.OK, DGUI.MessageBox.TextAlign.Center | DGUI.MessageBox.TextAlign.Middle);
					break;
				case Screens.GameScreenHelpers.GMCallQueue.Types.FloorMsg:
					MainBehaviour.Singleton.StartCoroutine(_FloorMsg());
					break;
				case Screens.GameScreenHelpers.GMCallQueue.Types.ScenarioComplete2:
					MainBehaviour.Singleton.StartCoroutine(_ScenarioComplete2());
					break;
				case Screens.GameScreenHelpers.GMCallQueue.Types.EquipChanged:
					GameManager.addLog(Lib.MsgLib.get("change_eq"), DPoint.getNull(), DPoint.getNull(), true);
					DisplayObjectController.RefreshAppend(Data.DataManager.PlayerData.Player, DisplayObjectController.AppendRefreshType.EquipList);
					GameManager.setPlayerWait();
					is_init_log_text = false;
					break;
				}
			}
			_ShowX3DQueue.Clear();

			// Game speed comes from the configuration while this screen is visible; _HideX3DObject
			// resets it to 1.
			Time.timeScale = Data.DataManager.Conf.GameSpeedValue;
			_IsSelectedMenu = false;

			DCamera.Main.rect = DCamera.RectGame;
			DCamera.Main.gameObject.active = true;
			DCamera.Anim(0.5f, _GameCameraRot.x, _GameCameraRot.y, _GameCameraZ);
			Light.transform.parent = DCamera.RootObject.transform;
			Light.transform.position = DCamera.RootObject.transform.position + new Vector3(0, 0.7F, 0);
			_RefreshMaterialLabel();
			
			string log = string.Empty;
			// Shows the newest log entry, or an empty string when there is none.
			if (LogList.Count > 0) {
				log = LogList[0];
			}
			if (is_init_log_text) {
				_LogText.SetText(log);
			}
		}

		protected override void _HideX3DObject() {
			Time.timeScale = 1;
			base._HideX3DObject();
			DCamera.Main.gameObject.active = false; // ロードシーンを重くしない為、3D表示しない
		}

		/// <summary>
		/// Tears down everything the constructor, Init and _GameManagerInitAfter created. clean is
		/// skipped when _Finish has already flagged it. The five screens registered in Init are
		/// unregistered, handlers are detached before their sources are disposed, and pending
		/// deferred items and held effects are disposed.
		/// </summary>
		public override void UnRegisterScreen() {
			base.UnRegisterScreen();
			if (!_IsGameManagerCleanCall) _GameManager.clean();
			UnityEngine.Object.Destroy(_GameManager.transform.parent.gameObject);
			_GameManager = null;
			Data.DataManager.PlayerData.Player.resetTemporaryStatus();
			Singleton = null;
			DCamera.Target = null;
			MainBehaviour.UnRegisterScreen(ScreenBase.ScreenType.MenuScreen);
			MainBehaviour.UnRegisterScreen(ScreenBase.ScreenType.TrapScreen);
			MainBehaviour.UnRegisterScreen(ScreenBase.ScreenType.ScripterScreen);
			MainBehaviour.UnRegisterScreen(ScreenBase.ScreenType.LogTextScreen);
			MainBehaviour.UnRegisterScreen(ScreenBase.ScreenType.DropItemScree);
			_MapController.Reset();
			_MapController = null;
			DisplayObjects.QueueComplete -= _DisplayObjectController_QueueComplete;
			DisplayObjects.Reset();
			DisplayObjects = null;
			_Arrow.Dispose();
			_Arrow = null;
			GridController.Destroy();
			GridController = null;
			UnityEngine.Object.Destroy(Light);
			Light = null;
			if (SoundController.IsPlaying(_CurrentBGM_Key)) SoundController.BGMStop(_CurrentBGM_Key, 0, 1);
			_InputController.MouseUp -= _InputController_MouseUp;
			_InputController.MouseDown -= _InputController_MouseDown;
			_InputController.Dispose();
			_InputController = null;
			GMCall.Dispose();
			GMCall = null;
			Queue.Dispose();
			Queue = null;
			_AnalogStick_R.Dispose();
			_AnalogStick_R = null;
			_StayBt = null;
			_CurrentItem = null;
			_MiniMap.Dispose();
			_MiniMap = null;
			ChrAI.clean();
			ChrAI = null;
			MessageBox.Click -= _MessageBox_Click;
			MessageBox.Closed -= _MessageBox_Closed;
			MessageBox.Dispose();
			MessageBox = null;
			for (int i = 0; i < _ShowX3DQueue.Count; i++) {
				Screens.GameScreenHelpers.GMCallQueue queue = _ShowX3DQueue[i];
				queue.Dispose();
			}
			_ShowX3DQueue.Clear();
			_ShowX3DQueue = null;
			for (int i = 0; i < _StopEfxQueues.Count; i++) {
				Explore.EfxQueue queue = _StopEfxQueues[i];
				queue.clean();
			}
			_StopEfxQueues.Clear();
			_StopEfxQueues = null;
			_TargetFoundQueue = null;
			_CurrentBGM_Key = null;
			_FloorTxt = null;
			_StatusTxt = null;
			_HPBarImg = null;
			LogList.Clear();
			EffectController.Dispose();
		}

		/// <summary>
		/// The 3D-side HUD is drawn only after X3D init; the base screen is drawn every time.
		/// </summary>
		public override void OnGUI() {
			if (_IsX3DInited) {
				DisplayObjects.OnGUI();
				_ImageObjController.OnGUI();
				_AnalogStick_R.OnGUI();
				_MiniMap.OnGUI();
			}
			base.OnGUI();
		}
		
		/// <summary>
		/// Dispatches one game manager item. While effects are stopped, the item is only logged and
		/// is neither processed nor disposed. Every handled item is disposed at the end.
		/// </summary>
		public void QueueProc(Screens.GameScreenHelpers.GMCallQueue queue) {
			if (_IsStopEfxQueue) {
				Debug.LogWarning("queue stoping error [" + queue.Type + "]");
			} else {
				switch (queue.Type) {
				// Arrives after both the first load and each floor change, and starts the
				// post-init loading steps.
				case Screens.GameScreenHelpers.GMCallQueue.Types.InitComplete:
					LogList.Clear();
					MainBehaviour.Singleton.StartCoroutine(_GameManagerInitAfter());
					break;
				case Screens.GameScreenHelpers.GMCallQueue.Types.CreateDisplayObject:
					// New objects become visible only after first init, and only where the minimap
					// reports the tile active. Characters are also registered with the AI
					// controller.
					DisplayObjects.Add(queue.DisplayObject, _IsGameManagerInited && _MiniMap.IsActive(queue.DisplayObject.pos));
					if (queue.DisplayObject is Explore.Chr) ChrAI.Add(queue.DisplayObject);
					break;
				case Screens.GameScreenHelpers.GMCallQueue.Types.AddEfxQueue:
					// A target whose GameObject is already gone is reported finished at once, so
					// the game manager does not wait on it.
					if (queue.EfxQueue.target != null && queue.EfxQueue.target.graphic.GameObject == null) { // NULL target 対策
						_DisplayObjectController_QueueComplete(queue.EfxQueue);
					} else {
						switch (queue.EfxQueue.type) {
						// Visibility toggles act at once and report completion immediately.
						case Explore.EfxQueue.Types.DispHide:
							queue.EfxQueue.target.graphic.GameObject.renderer.enabled = false;
							_DisplayObjectController_QueueComplete(queue.EfxQueue);
							break;
						case Explore.EfxQueue.Types.DispShow:
							queue.EfxQueue.target.graphic.GameObject.renderer.enabled = true;
							_DisplayObjectController_QueueComplete(queue.EfxQueue);
							break;
						// The move animation is queued but completion is reported right away, so
						// the game manager does not wait for the animation. The pos X and Y map to
						// world x and z.
						case Explore.EfxQueue.Types.MovePos:
							MoveQueue move_queue = new MoveQueue(queue.EfxQueue.target, new Vector3(queue.EfxQueue.pos.X, 0, queue.EfxQueue.pos.Y), queue.EfxQueue.direction, queue.EfxQueue.scale, queue.EfxQueue.key, true);
							DisplayObjects.AddQueue(move_queue);
							_DisplayObjectController_QueueComplete(queue.EfxQueue);
							break;
						case Explore.EfxQueue.Types.SetAnimation:
							// The second argument is true for every target other than the player.
							AnimationQueue anim_queue = new AnimationQueue(queue.EfxQueue, queue.EfxQueue.target != GameManager.dm.player);
							DisplayObjects.AddQueue(anim_queue);
							if (anim_queue.Target != null && !anim_queue.Target.graphic.IsDestroyed) {
								// アニメーション開始直後だとモデルの方向が変わって見えたので再度方向を適応
								DisplayObjects.AddQueue(new MoveQueue(queue.EfxQueue.target, Vector3.zero, queue.EfxQueue.direction, 0.3f, null, false));
							}
							break;
						case Explore.EfxQueue.Types.Effect:
							// Completion comes from the display queues when the effect has any.
							// With no queues it is reported at once.
							List<DGraphics.Queue.Effect.EffectQueue> efx_queues = EffectController.GetQueues(queue.EfxQueue);
							if (efx_queues.Count > 0) {
								for (int i = 0; i < efx_queues.Count; i++) {
									DisplayObjects.AddQueue(efx_queues[i]);
								}
							} else {
								_DisplayObjectController_QueueComplete(queue.EfxQueue);
							}
							break;
						case Explore.EfxQueue.Types.Effect_ON:
							DisplayObjects.AddEffect(queue.EfxQueue, EffectSet.Types.Action);
							_DisplayObjectController_QueueComplete(queue.EfxQueue);
							break;
						case Explore.EfxQueue.Types.Effect_OFF:
							DisplayObjects.RemoveEffect(queue.EfxQueue, EffectSet.Types.Action);
							_DisplayObjectController_QueueComplete(queue.EfxQueue);
							break;
						case Explore.EfxQueue.Types.Text:
							DisplayObjects.AddQueue(new DGraphics.Queue.Effect.TextEffectQueue(queue.EfxQueue.target, queue.EfxQueue, DGraphics.Queue.Effect.TextEffectQueue.GetTime(queue.EfxQueue.EffectType), 0, DGraphics.Queue.Effect.TextEffectQueue.GetScale(queue.EfxQueue.EffectType), DataManager.GetFont(SpriteFont.Type.Multi_M), queue.EfxQueue.text, queue.EfxQueue.color));
							_DisplayObjectController_QueueComplete(queue.EfxQueue);
							break;
						case Explore.EfxQueue.Types.Camera:
							// Already following the target means nothing to animate. A camera move
							// to the player uses the player's chosen zoom instead of the requested
							// value.
							if (DCamera.Target == queue.EfxQueue.target) {
								_DisplayObjectController_QueueComplete(queue.EfxQueue);
							} else {
								if (queue.EfxQueue.target == GameManager.dm.player) queue.EfxQueue.value = _GameCameraZ;
								DisplayObjects.AddQueue(new DGraphics.Queue.CameraQueue(queue.EfxQueue));
							}
							break;
						case Explore.EfxQueue.Types.StartInput:
							// At the player's turn start, the minimap is refreshed and, if the
							// player is alive, the trap gauge is refilled. Standing on the stairs
							// opens the stair prompt; otherwise the stay button shows pickup
							// textures when element 3 of getExistUnit is true.
							if (queue.EfxQueue.target == GameManager.dm.player) {
								_MiniMap.Refresh(queue.EfxQueue.target.pos);
								if (queue.EfxQueue.target.isAlive) {
									Data.DataManager.PlayerData.TrapGauge = Data.DataManager.PlayerData.TrapGaugeMax;
									if (GameManager.dm.player.pos == GameManager.dm.maze.StairPos) {
										_GameManager.setHold(Lib.AG04Lib.Dir.None);
										MainBehaviour.Singleton.StartCoroutine(_ShowStairMessageBox());
									} else if (GameManager.dm.getExistUnit(GameManager.dm.player.pos)[3]) {
										_StayBt.SetTexture(DataManager.GetTexture("pickup_bt_up"), DataManager.GetTexture("pickup_bt_down"));
									} else {
										_StayBt.SetTexture(DataManager.GetTexture("stay_bt_up"), DataManager.GetTexture("stay_bt_down"));
									}
								}
							}
							_DisplayObjectController_QueueComplete(queue.EfxQueue);
							break;
						case Explore.EfxQueue.Types.TurnEnd:
							_MiniMap.Refresh(GameManager.dm.player.pos);
							_DisplayObjectController_QueueComplete(queue.EfxQueue);
							break;
						// This is the only effect type that is never reported as finished.
						case Explore.EfxQueue.Types.SoundEffPlay:
							SoundController.EffPlay(queue.EfxQueue.key, 0, 0);
							break;
						}
					}
					break;
				case Screens.GameScreenHelpers.GMCallQueue.Types.RemoveDisplayObject:
					DisplayObjects.Destroy(queue.DisplayObject);
					if (queue.DisplayObject is Explore.Chr) ChrAI.Remove(queue.DisplayObject);
					break;
				case Screens.GameScreenHelpers.GMCallQueue.Types.DispMsg:
					// The newest entry goes first and the list is trimmed from the end: an 11th
					// message drops the oldest.
					LogList.Insert(0, queue.String);
					while (LogList.Count > 10) LogList.RemoveAt(LogList.Count - 1);
					_LogText.SetText(queue.String);
					break;
				case Screens.GameScreenHelpers.GMCallQueue.Types.ChangeStatus:
					// The HP text and bar are refreshed only for the player; every object gets its
					// display status updated.
					if (queue.DisplayObject == GameManager.dm.player) _RefreshStatus();
					DisplayObjects.ChangeStatus(queue.DisplayObject);
					break;
				case Screens.GameScreenHelpers.GMCallQueue.Types.MessageBox:
					// The queue's Index becomes the box ID, which _MessageBox_Click later passes
					// back through notifyDialog.
					_ShowMessageBox(true, queue.Index, queue.String, (DGUI.MessageBox.Buttons)queue.Bit, (DGUI.MessageBox.TextAlign)queue.Bit);
					break;
				case Screens.GameScreenHelpers.GMCallQueue.Types.MessageBoxHide:
					MessageBox.Hide(DGUI.MessageBox.HideType.Alpha);
					_ShowMessageBox(false, -1, null, DGUI.MessageBox.Buttons.None, DGUI.MessageBox.TextAlign.Left);
					break;
				case Screens.GameScreenHelpers.GMCallQueue.Types.ShowGrid:
					GridController.Add(queue.String, queue.Points, queue.Index, queue.Color);
					break;
				case Screens.GameScreenHelpers.GMCallQueue.Types.HideGrid:
					GridController.Clear(queue.String);
					break;
				case Screens.GameScreenHelpers.GMCallQueue.Types.RefreshAppend:
					DisplayObjectController.RefreshAppend(queue.DisplayObject, (DisplayObjectController.AppendRefreshType)queue.Bit);
					break;
				case Screens.GameScreenHelpers.GMCallQueue.Types.ScenarioComplete:
					// Normal speed and disabled input before the ending. A scripted "sce_complete"
					// block runs when the scripter screen has one; otherwise the built-in ending
					// runs.
					Time.timeScale = 1;
					_SetInputEnabled(false);
					ScripterScreen script_screen = MainBehaviour.GetScreen(ScreenType.ScripterScreen) as ScripterScreen;
					string start_block_name = "sce_complete";
					if (script_screen.Check(start_block_name)) {
						_StartScripterEvent(start_block_name);
					} else {
						StartScenarioComplete();
					}
					break;
				case Screens.GameScreenHelpers.GMCallQueue.Types.ChangeAvailableInput:
					// While a message box is up, only disabling is applied, so enabling waits
					// until the box is gone.
					if (!MessageBox.IsShow || !GameManager.isAvailableInput) _SetInputEnabled(GameManager.isAvailableInput);
					break;
				case Screens.GameScreenHelpers.GMCallQueue.Types.SoundPlay:
					// Bit selects BGM or effect sound. For BGM, Flag chooses between play and
					// stop; for effects, only play is done.
					DSound.SoundItem.Types sound_type = (DSound.SoundItem.Types)queue.Bit;
					switch (sound_type) {
					case DSound.SoundItem.Types.BGM:
						if (queue.Flag) {
							SoundController.BGMPlay(queue.String, queue.Value1, queue.Value2);
						} else {
							SoundController.BGMStop(queue.String, queue.Value1, queue.Value2);
						}
						break;
					case DSound.SoundItem.Types.Eff:
						if (queue.Flag) {
							SoundController.EffPlay(queue.String, queue.Value1, queue.Value2);
						}
						break;
					}
					break;
				}
				queue.Dispose();
			}
		}

		/// <summary>
		/// Waits half a second, then opens the stair prompt with ID 1000, which _MessageBox_Click
		/// handles.
		/// </summary>
		private IEnumerator _ShowStairMessageBox() {
			yield return new WaitForSeconds(0.5F);
			_ShowMessageBox(true, 1000, Lib.MsgLib.get("sys_stair"), DGUI.MessageBox.Buttons.Yes | DGUI.MessageBox.Buttons.No, DGUI.MessageBox.TextAlign.Center | DGUI.MessageBox.TextAlign.Middle);
		}

		private bool _IsContinueGame;
		private string _CurrentBGM_Key;
		/// <summary>
		/// The while loop makes a single pass: it is there so that break can exit on any error, and
		/// the final break ends it. The first pass builds the stick, arrows, minimap and AI; later
		/// passes for floor changes only advance the loader. A fresh game queues the start message,
		/// while a continued game or a floor change queues the floor message.
		/// </summary>
		private IEnumerator _GameManagerInitAfter() {
			while (!IsDisposed) {
				bool is_error = false;
				float s_time = 0.001F;
				LoadScreen loadScreen = MainBehaviour.GetScreen(ScreenType.LoadScreen) as LoadScreen;
				bool is_start_floor_msg = false;

				_IsStartProduction = true;
				
				if (!_IsGameManagerInited) {
					try {
						_IsGameManagerInited = true;
						if (!_IsContinueGame) {
							_ShowX3DQueue.Add(new Screens.GameScreenHelpers.GMCallQueue(Screens.GameScreenHelpers.GMCallQueue.Types.StartFloorMsg));
							is_start_floor_msg = true;
						}
						_AnalogStick_R = new AnalogStick(785, 5, false, "analog_stick_2");
						_Arrow = new ArrowController(DisplayObjects.GetParent());
						DCamera.Anim(0.5f, _GameCameraRot.x, _GameCameraRot.y, _GameCameraZ);
						DCamera.SetLimit(true);
						DCamera.Main.fieldOfView = 35f;
					} catch (Exception e) {
						MainBehaviour.Error(e.Message + "\n" + e.StackTrace);
						is_error = true;
					}
					if (is_error) break;
					
					loadScreen.LoaderInfo.SessionIndex++;
					yield return new WaitForSeconds(s_time);
					
					try {
						_MiniMap.Init(GameManager, GameManager.dm.maze, _MapController);
						ChrAI.Init(GameManager.dm);
						
						_RefreshMaterialLabel();
						
						// The trap gauge maximum comes from the player's TP boost, and the gauge
						// starts full.
						Data.DataManager.PlayerData.TrapGaugeMax = GameManager.dm.player.getTpBoost();
						Data.DataManager.PlayerData.TrapGauge = Data.DataManager.PlayerData.TrapGaugeMax;
						
						if (GameManager.dm.getExistUnit(GameManager.dm.player.pos)[3]) {
							_StayBt.SetTexture(DataManager.GetTexture("pickup_bt_up"), DataManager.GetTexture("pickup_bt_down"));
						}
					} catch (Exception e) {
						MainBehaviour.Error(e.Message + "\n" + e.StackTrace);
						is_error = true;
					}
					if (is_error) break;
				} else {
					loadScreen.LoaderInfo.SessionIndex++;
					yield return new WaitForSeconds(s_time);
				}
				
				string maptex = null;
				try {
					if (!is_start_floor_msg) {
						_ShowX3DQueue.Add(new Screens.GameScreenHelpers.GMCallQueue(Screens.GameScreenHelpers.GMCallQueue.Types.FloorMsg));
					}
					
					_RefreshFloorTxt();
					
					// 灯用オブジェクトを生成
					if (Light == null) {
						Light = new GameObject("light");
						Light.AddComponent<Light>();
					}
					Light.light.intensity = 1.5f; // 光の強さ
					Light.light.range = 5; // 光の届く範囲
					Light.light.type = LightType.Point; // 照明の形
					Light.light.renderMode = LightRenderMode.ForceVertex; // ライトの処理方法
					Light.transform.parent = DCamera.RootObject.transform;
					Light.transform.position = DCamera.RootObject.transform.position + new Vector3(0, 0.7F, 0);

					// Points the camera at the player with scale 0 and the player's chosen zoom.
					Explore.EfxQueue camqueue = new Explore.EfxQueue(Explore.EfxQueue.Types.Camera);
					camqueue.target = GameManager.dm.player;
					camqueue.scale = 0;
					camqueue.value = _GameCameraZ;
					DisplayObjects.AddQueue(new DGraphics.Queue.CameraQueue(camqueue));

					// The floor texture defaults to the scenario's and is overridden per floor by
					// key "f" plus the floor number, for example "f3". The music key appends it:
					// maptex "2" gives "bgm_d02". After the target is found, the boss track plays
					// instead.
					maptex = GameManager.dm.sce.maptex_default;
					if (GameManager.dm.sce.floorDB.ContainsKey("f" + GameManager.dm.fnum)) {
						Lib.Hash floorInfo = GameManager.dm.sce.floorDB["f" + GameManager.dm.fnum] as Lib.Hash;
						if (floorInfo.ContainsKey("maptex")) {
							maptex = floorInfo["maptex"].ToString();
						}
					}
					
					if (GameManager.dm.IsTargetFound) {
						_CurrentBGM_Key = "bgm_boss";
					} else {
						_CurrentBGM_Key = "bgm_d0" + maptex;
					}
					SoundController.BGMPlay(_CurrentBGM_Key, 0, 0);
				} catch (Exception e) {
					MainBehaviour.Error(e.Message + "\n" + e.StackTrace);
					is_error = true;
				}
				if (is_error) break;
				
				loadScreen.LoaderInfo.SessionIndex++;
				yield return new WaitForSeconds(s_time);

				// Text effect register
				DGraphics.Queue.Effect.TextEffectQueue.Register("50");
				DGraphics.Queue.Effect.TextEffectQueue.Register("EXP +50");
				DGraphics.Queue.Effect.TextEffectQueue.Register("LEVEL UP");

				//buffering
				while (EffectController.Register() && !IsDisposed) {
					yield return new WaitForSeconds(s_time);
				}
				
				// The arrows are shown in all four directions and hidden once while the loader is
				// still up, then updated.
				_Arrow.Show(DCamera.RootObject.transform.position, ArrowController.DPointToDir(DPoint.Left), ArrowController.COLOR_ATTACK, true);
				_Arrow.Show(DCamera.RootObject.transform.position, ArrowController.DPointToDir(DPoint.Right), ArrowController.COLOR_ATTACK, true);
				_Arrow.Show(DCamera.RootObject.transform.position, ArrowController.DPointToDir(DPoint.Forward), ArrowController.COLOR_ATTACK, true);
				_Arrow.Show(DCamera.RootObject.transform.position, ArrowController.DPointToDir(DPoint.Back), ArrowController.COLOR_ATTACK, true);
				yield return new WaitForSeconds(s_time);
				_Arrow.Hide();
				yield return new WaitForSeconds(s_time);
				_Arrow.Update();
	
				loadScreen.LoaderInfo.SessionIndex++;
				yield return new WaitForSeconds(s_time);
				
				try {
					_MapController.Init(GameManager.dm.maze, maptex);
					_MiniMap.Create();
	
					_RefreshStatus();
				} catch (Exception e) {
					MainBehaviour.Error(e.Message + "\n" + e.StackTrace);
					is_error = true;
				}
				if (is_error) break;

				loadScreen.LoaderInfo.SessionIndex++;
				yield return new WaitForSeconds(s_time);
				
				try {
					DisplayObjectController.RefreshAppend(GameManager.dm.player, DisplayObjectController.AppendRefreshType.EquipList);
					foreach (string key in GameManager.dm.chrs.Keys) {
						Explore.DisplayObject dobj = GameManager.dm.chrs[key];
						if (dobj is Explore.Chr) {
							Explore.Chr chr = dobj as Explore.Chr;
							DisplayObjects.ChangeStatus(chr);
						}
					}
					
					// After the loading mask starts, the game autosaves with the game manager
					// snapshot and opens the save screen. The save screen returns to this screen.
					loadScreen.StartMask();
					
					// オート保存
					Data.DataManager.Save(Data.DataManager.SaveSlot.Slot1, Data.DataManager.GetSaveData(Singleton.GameManager.getSnapShotString(), Singleton.GameManager.dm.player.getSnapshotString(true, 0)), 1);
					(MainBehaviour.GetScreen(ScreenType.SaveScreen) as SaveScreen).Init(SaveScreen.Types.Save);
					(MainBehaviour.GetScreen(ScreenType.SaveScreen) as SaveScreen).SaveToScreen = ScreenType.GameScreen;
					MainBehaviour.AddScreen(ScreenType.SaveScreen, GUIScreen.ScrollType.None);
				} catch (Exception e) {
					MainBehaviour.Error(e.Message + "\n" + e.StackTrace);
					is_error = true;
				}
				if (is_error) break;
				
				break;
			}
		}
		
		/// <summary>
		/// Called when a move finishes. Other characters are shown only on active minimap tiles;
		/// the player stays visible.
		/// </summary>
		public void MoveQueueEnd(Explore.DisplayObject target, DPoint goal_pos) {
			if (target != GameManager.dm.player) {
				DisplayObjects.SetVisible(target, _MiniMap.IsActive(goal_pos));
			}
		}

		/// <summary>
		/// Toggles both the enabled look and the mouse input of the bottom buttons, their labels,
		/// the stay button and the top image together.
		/// </summary>
		private void _SetInputEnabled(bool flag) {
			_Button_Left.SetDisableColor(!flag);
			_Button_Right.SetDisableColor(!flag);
			_StayBt.SetDisableColor(!flag);
			_Button_Left.Label.SetDisableColor(!flag);
			_Button_Right.Label.SetDisableColor(!flag);
			_Button_Left.IsMouseEnabled = flag;
			_Button_Right.IsMouseEnabled = flag;
			_StayBt.IsMouseEnabled = flag;
			_TopImage.IsMouseEnabled = flag;
		}

		/// <summary>
		/// Shows the floor number as ID 1002 and fades it out after a second, which ends the start
		/// production. A target found during it is replayed now with notify; otherwise the game
		/// manager resumes and the HUD is restored.
		/// </summary>
		private IEnumerator _FloorMsg() {
			_ShowMessageBox(true, 1002, Lib.MsgLib.get("floor_msg", null, null, GameManager.dm.fnum.ToString()), DGUI.MessageBox.Buttons.None, DGUI.MessageBox.TextAlign.Large | DGUI.MessageBox.TextAlign.Center);
			
			yield return new WaitForSeconds(1);
			MessageBox.Hide(DGUI.MessageBox.HideType.Alpha);
			yield return new WaitForSeconds(0.5F);
	
			_IsStartProduction = false;
			
			if (_TargetFoundQueue != null) {
				TargetFound(_TargetFoundQueue, true);
				_TargetFoundQueue = null;
			} else {
				GameManager.notify();
				_ShowMessageBox(false, -1, null, DGUI.MessageBox.Buttons.None, DGUI.MessageBox.TextAlign.Left);
			}
		}

		private void _StartScripterEvent(string start_block_name) {
			MainBehaviour.Singleton.StartCoroutine(_StartScripterProc(start_block_name));
		}
		
		private IEnumerator _StartScripterProc(string start_block_name) {
			// WaitForSeconds uses scaled time, so at 0.3 a one-second wait lasts about 3.3 real
			// seconds. The scripter ends by going to the city.
			Time.timeScale = 0.3f;
			SoundController.BGMStop(_CurrentBGM_Key, 0, 0.5F);
			if (GameManager.dm.sce.isSatisfied(true)) {
				yield return new WaitForSeconds(SCROLL_TIME);
				SoundController.EffPlay("efx_ko_boss", 0, 0);
				yield return new WaitForSeconds(1);
				SoundController.EffPlay("efx_ko", 0, 0);
				yield return new WaitForSeconds(0.4F);
			} else {
				yield return new WaitForSeconds(0.7F);
				SoundController.EffPlay("efx_ko", 0, 0);
				yield return new WaitForSeconds(0.3F);
			}
			
			ScripterScreen script_screen = MainBehaviour.GetScreen(ScreenType.ScripterScreen) as ScripterScreen;
			script_screen.Script.Goto = Lib.Script.Scripter.GotoTypes.City;
			script_screen.StartBlockName = start_block_name;
			MainBehaviour.AddScreen(ScreenType.ScripterScreen, GUIScreen.ScrollType.None);
			Hide();
		}

		public void StartScenarioComplete() {
			MainBehaviour.Singleton.StartCoroutine(_ScenarioComplete());
		}
		
		/// <summary>
		/// Built-in ending. It hides the minimap, stick and stay button, slows time, and plays KO
		/// sounds. On success, the mission clear image fades in over 21 steps (alpha i/20) and out
		/// over 51. Normal speed is restored before the result box with ID 1003, and the 1003 case
		/// in _MessageBox_Closed continues from there.
		/// </summary>
		private IEnumerator _ScenarioComplete() {
			SoundController.BGMStop(_CurrentBGM_Key, 0, 0.5F);
			_MiniMap.SetVisible(false);
			_AnalogStick_R.SetVisible(false);
			_StayBt.IsVisible = false;
			Time.timeScale = 0.3f;
			string msg;
			DGUI.MessageBox.TextAlign align;
			if (GameManager.dm.sce.isSatisfied(true)) {
				// 攻撃エフェクト
				yield return new WaitForSeconds(SCROLL_TIME);
				SoundController.EffPlay("efx_ko_boss", 0, 0);
				yield return new WaitForSeconds(1);
				SoundController.EffPlay("efx_ko", 0, 0);
				yield return new WaitForSeconds(0.4F);
				//Mission complete
				DGUI.ImageObj mission_clear = _ImageObjController.Add(new DGUI.ImageObj(0, new Rect(233.5f, 228.5f, 493, 183), Data.DataManager.GetTexture("mission_clear"), null, 1000)) as DGUI.ImageObj;
				mission_clear.Color.a = 0;
				float max = 20;
				for (int i = 0; i <= max; i++) {
					yield return new WaitForSeconds(0.01F);
					mission_clear.Color.a = i / max;
				}
				SoundController.EffPlay("jingle_clear", 0, 0);
				yield return new WaitForSeconds(1);
				max = 50;
				for (int i = 0; i <= max; i++) {
					yield return new WaitForSeconds(0.01F);
					mission_clear.Color.a = (max - i) / max;
				}
				_ImageObjController.Remove(mission_clear);
				msg = Lib.MsgLib.get("sys_finish");
				align = DGUI.MessageBox.TextAlign.Large | DGUI.MessageBox.TextAlign.Center;
			} else {
				// 攻撃エフェクト
				yield return new WaitForSeconds(0.7F);
				SoundController.EffPlay("efx_ko", 0, 0);
				yield return new WaitForSeconds(0.3F);
				SoundController.EffPlay("jingle_failed", 0, 0);
				// A living player at failure means time ran out; otherwise the player was
				// defeated.
				if (GameManager.dm.player.isAlive) {
					msg = Lib.MsgLib.get("sys_time_over");
				} else {
					msg = Lib.MsgLib.get("sys_failed");
				}
				align = DGUI.MessageBox.TextAlign.Center | DGUI.MessageBox.TextAlign.Middle;
			}
			Time.timeScale = 1;
			MessageBox.Show(1003, msg, DGUI.MessageBox.Buttons.None, align, true, true);
			yield return new WaitForSeconds(1);
			MessageBox.Hide(DGUI.MessageBox.HideType.Alpha);
		}

		///  <summary>
		/// 入手アイテム表示　次のメッセージ
		/// </summary>
		private IEnumerator _ScenarioComplete2() {
			// Shows the exp tally with a level-up banner and new trap icons, then an OK button
			// with ID 3 that leads to _Finish.
			DFont.SpriteFont font_m = DataManager.GetFont(SpriteFont.Type.Multi_M);
			DFont.SpriteFont font_s = DataManager.GetFont(SpriteFont.Type.Multi_S);
			
			int sce_exp = GameManager.dm.sce.exp;
			if (!GameManager.dm.sce.isSatisfied(true)) {
				// On failure, half the exp is scaled by the floors cleared: exp 200, floor 4 of 10
				// gives floor(200 * 0.5 * 3/10) = 30. The first floor gives 0.
				sce_exp = (int)Mathf.Floor(sce_exp * 0.5f * ((float)(GameManager.dm.fnum - 1) / (float)GameManager.dm.sce.maxFloor));
			}
			
			DGUI.TextObj msg1 = _ImageObjController.Add(new DGUI.TextObj(
				new Rect(145, 90, 660, font_m.LineHeight), 
				font_m,
				Color.white,
				false,
				3001
			)) as DGUI.TextObj;
			msg1.SetText(Lib.MsgLib.get("sce_comp/msg1", null, null, sce_exp.ToString()));
			
			DGUI.ImageObj img_box_back = _ImageObjController.Add(new DGUI.ImageObj(0, DGUI.DScreen.BaseRect, Data.DataManager.GetTexture("blank_black"), null, 2999)) as DGUI.ImageObj;
			img_box_back.Color.a = 0;
			DGUI.ImageObj img_box = _ImageObjController.Add(new DGUI.ImageObj(0, new Rect(76, 36, 807, 567), Data.DataManager.GetTexture("message_box"), null, 3000)) as DGUI.ImageObj;
			img_box.Color.a = 0;
			// Fades the box and the first line to alpha 1 and the dark backdrop to 0.5 over 11
			// steps.
			for (int i = 0; i <= 10; i++) {
				yield return new WaitForSeconds(0.01F);
				img_box.Color.a = i * 0.1f;
				msg1.Color.a = i * 0.1f;
				img_box_back.Color.a = i * 0.05f;
			}
			
			yield return new WaitForSeconds(0.5F);
			
			DGUI.ImageObj img_exp1 = _ImageObjController.Add(new DGUI.ImageObj(0, new Rect(135, 217, 692, 38), Data.DataManager.GetTexture("exp_bar1"), null, 3002)) as DGUI.ImageObj;
			DGUI.ImageObj img_exp2 = _ImageObjController.Add(new DGUI.ImageObj(0, new Rect(144, 227, 1, 17), Data.DataManager.GetTexture("exp_bar2"), null, 3001)) as DGUI.ImageObj;
			img_exp1.Color.a = 0;
			img_exp2.Color.a = 0;
			img_exp2.width = 672 * DGUI.DScreen.ScreenScaleX * ((float)Data.DataManager.Scenario.Exp / (float)Data.DataManager.Scenario.GetNextExp());
			for (int i = 0; i <= 10; i++) {
				yield return new WaitForSeconds(0.01F);
				img_exp2.Color.a = i * 0.1f;
				img_exp1.Color.a = i * 0.1f;
			}
			
			DGUI.ImageObj img_lvup = _ImageObjController.Add(new DGUI.ImageObj(0, new Rect(322, 150, 310, 48), Data.DataManager.GetTexture("level_up_txt"), null, 3003)) as DGUI.ImageObj;
			img_lvup.Color.a = 0;
			
			DGUI.TextObj msg2 = _ImageObjController.Add(new DGUI.TextObj(
				new Rect(145, 265, 660, font_m.LineHeight),
				font_m,
				Color.white,
				false,
				3001
			)) as DGUI.TextObj;
			
			DGUI.TextObj msg3 = _ImageObjController.Add(new DGUI.TextObj(
				new Rect(145, 430, 660, font_m.LineHeight),
				Lib.MsgLib.get("sce_comp/msg3"),
				font_m,
				Color.white,
				3001
			)) as DGUI.TextObj;

			msg2.IsVisible = false;
			msg3.IsVisible = false;
			
			List<DGUI.UIObj> trap_icons = new List<DGUI.UIObj>();
			
			// Experience span of the current level, used to scale the bar inside the loop.
			int next_exp = Data.DataManager.Scenario.GetNextExp() - Data.DataManager.Scenario.GetCurrentExp();
			int add_exp_count = 0;
			bool is_exp_complete = false;
			// Runs until all of sce_exp is credited or the stored exp reaches its cap.
			while (add_exp_count < sce_exp && Data.DataManager.Scenario.Exp < Data.CounterStop.sce_exp) {
				yield return new WaitForSeconds(0.01F);
				// Step size is 5% of GetNextExp() less the points already added in this run, at
				// least 1 per wait.
				// For example, with GetNextExp() at 200 and 100 points already added, 5 points are
				// added per wait.
				float procNum = (Data.DataManager.Scenario.GetNextExp() - add_exp_count) * 0.05f;
				if (procNum < 1) procNum = 1;
				// Adds one point per iteration. On reaching the cap, add_exp_count is forced to
				// sce_exp so that the loop ends on the check below.
				for (int p = 0; p < procNum; p++) {
					Data.DataManager.Scenario.Exp += 1;
					if (Data.DataManager.Scenario.Exp >= Data.CounterStop.sce_exp) {
						// 永続経験値が Data.CounterStop.sce_exp を超えないように
						Data.DataManager.Scenario.Exp = Data.CounterStop.sce_exp;
						add_exp_count = sce_exp;
					}
					// The bar shows progress within the level: with current 100, next 300 and Exp
					// 150, the width is 672 * ScreenScaleX * 50/200.
					img_exp2.width = 672 * DGUI.DScreen.ScreenScaleX * ((float)(Data.DataManager.Scenario.Exp - Data.DataManager.Scenario.GetCurrentExp()) / (float)next_exp);
					// On level-up, the span is recomputed and TrapDB.Refresh returns the traps
					// just unlocked. The banner fades in only if it is not yet fully visible, and
					// the previous level's icons are replaced.
					if (Data.DataManager.Scenario.Exp >= Data.DataManager.Scenario.GetNextExp()) {
						Data.DataManager.Scenario.Lv += 1;
						next_exp = Data.DataManager.Scenario.GetNextExp() - Data.DataManager.Scenario.GetCurrentExp();
						
						// New trap 取得
						List<Explore.Trap> new_traps = Data.DataManager.TrapDB.Refresh();
						
						if (img_lvup.Color.a != 1) {
							for (int i = 0; i <= 10; i++) {
								yield return new WaitForSeconds(0.01F);
								img_lvup.Color.a = i * 0.1f;
							}
						}
						SoundController.EffPlay("jingle_scelvup", 0, 0);
						yield return new WaitForSeconds(1);
						msg2.SetText(Lib.MsgLib.get("sce_comp/msg2", null, null, Data.DataManager.Scenario.Lv.ToString()));
						msg2.IsVisible = true;
						for (int i = 0; i < trap_icons.Count; i++) {
							DGUI.UIObj obj = trap_icons[i];
							_ImageObjController.Remove(obj);
						}
						trap_icons.Clear();
						for (int i = 0; i < new_traps.Count; i++) {
							Explore.Trap trap = new_traps[i];
							// Icons are spaced 160 pixels apart: the first at x 160, the second at
							// x 320, each with its name below.
							DGUI.ImageObj trap_ico = _ImageObjController.Add(new DGUI.ImageObj(0, new Rect(160 + i * 160, 316, 64, 64), Resources.Load(trap.iconKey) as Texture, null, 3001)) as DGUI.ImageObj;
							DGUI.TextObj trap_txt = _ImageObjController.Add(new DGUI.TextObj(new Rect(144 + i * 160, 392, 140, font_s.LineHeight), trap.getName(), font_s, Color.white, 3001)) as DGUI.TextObj;
							trap_ico.Color.a = 0;
							trap_txt.Color.a = 0;
							trap_icons.Add(trap_ico);
							trap_icons.Add(trap_txt);
							for (int k = 0; k <= 10; k++) {
								yield return new WaitForSeconds(0.01F);
								trap_ico.Color.a = k * 0.1f;
								trap_txt.Color.a = k * 0.1f;
							}
						}
						
						// The "new trap" line shows only when this level unlocked at least one
						// trap.
						msg3.IsVisible = new_traps.Count > 0;
						
						// Lv is clamped to the cap, and crediting ends there.
						if (Data.DataManager.Scenario.Lv >= Data.CounterStop.sce_lv) {
							Data.DataManager.Scenario.Lv = Data.CounterStop.sce_lv;
							is_exp_complete = true;
							break;
						}
					}
					// Counts credited points; crediting stops once sce_exp have been added.
					add_exp_count += 1;
					if (add_exp_count >= sce_exp) {
						is_exp_complete = true;
						break;
					}
				}
				if (is_exp_complete) break;
			}
			
			// ID 3 routes the click to _item_bt_Click, which finishes to the city.
			DGUI.ImageObj okBt = _ImageObjController.Add(new DGUI.ImageObj(3, new Rect(350, 485, 252, 90), Data.DataManager.GetTexture("s_bt_up"), Data.DataManager.GetTexture("s_bt_down"), 3003)) as DGUI.ImageObj;
			okBt.Click += _item_bt_Click;
			okBt.Label = _ImageObjController.Add(new DGUI.TextObj(new Rect(390, 515, 200, font_m.LineHeight), Lib.MsgLib.get("select/ok"), font_m, Color.white, 4000)) as DGUI.TextObj;
			okBt.Color.a = 0;
			okBt.Label.Color.a = 0;
			for (int i = 0; i <= 10; i++) {
				yield return new WaitForSeconds(0.01F);
				okBt.Color.a = i * 0.1f;
				okBt.Label.Color.a = i * 0.1f;
			}
			
			Data.DataManager.Scenario.Refresh();
		}
		
		public void Finish(ScreenType goto_screen) {
			MainBehaviour.Singleton.StartCoroutine(_Finish(goto_screen));
		}

		private bool _IsGameManagerCleanCall;
		/// <summary>
		/// Ends the run. It stops the game manager loop and flags clean as done for
		/// UnRegisterScreen, restores full HP, and removes every important item entirely. It
		/// autosaves without a game manager snapshot and hands off to the save screen, which goes
		/// to goto_screen and unregisters this screen.
		/// </summary>
		private IEnumerator _Finish(ScreenType goto_screen) {
			yield return new WaitForSeconds(0.1F);
			
			// ゲームマネージャーループ停止
			GameManager.notify();
			_IsGameManagerCleanCall = true;
			
			// 体力回復
			Data.DataManager.PlayerData.Player.hp = Data.DataManager.PlayerData.Player.mhp;
			
			// 重要を持って行かれる
			List<Explore.Item> important_item = new List<Explore.Item>();
			// Important items are collected first and removed in a second loop, so the Items list
			// is not changed while it is scanned.
			for (int i = 0; i < Data.DataManager.PlayerData.Items.Count; i++) {
				Explore.Item item = Data.DataManager.PlayerData.Items[i];
				if (item.important) {
					important_item.Add(item);
				}
			}
			for (int i = 0; i < important_item.Count; i++) {
				Explore.Item item = important_item[i];
				Data.DataManager.PlayerData.SubItem(item, item.stackNum);
			}
			
			// オート保存
			Data.DataManager.Save(Data.DataManager.SaveSlot.Slot1, Data.DataManager.GetSaveData(null, Singleton.GameManager.dm.player.getSnapshotString(true, 0)), 1);
			Hide(GUIScreen.ScrollType.Fast);
			
			(MainBehaviour.GetScreen(ScreenType.SaveScreen) as SaveScreen).Init(SaveScreen.Types.Save);
			(MainBehaviour.GetScreen(ScreenType.SaveScreen) as SaveScreen).SaveToScreen = goto_screen;
			(MainBehaviour.GetScreen(ScreenType.SaveScreen) as SaveScreen).SaveToUnregScreen = ScreenType.GameScreen;
			MainBehaviour.AddScreen(ScreenType.SaveScreen, GUIScreen.ScrollType.None);
		}

		/// <summary>
		/// Input is read only while the camera is not animating. Escape acts as a left-button click
		/// when that button is enabled. Otherwise the right stick rotates at 100 degrees per second
		/// per unit of x and zooms at -5 per second per unit of y, so a y of 0.5 for 0.1 s changes
		/// zoom by -0.25. The result is stored for later restores.
		/// </summary>
		public override void Update() {
			if (_IsX3DInited) {
				if (!DCamera.IsAnimation) {
					if (_Button_Left.IsMouseEnabled && Input.GetKey(KeyCode.Escape)) {
						_item_bt_Click(_Button_Left);
					} else {
						_InputController.Update();
						_AnalogStick_R.Update(_InputController.MousePos);
						
						// 視点移動
						if (_AnalogStick_R.IsInput) {
							DCamera.MoveRot(0, _AnalogStick_R.Value.x * 100 * Time.deltaTime);
							DCamera.MoveZoom(_AnalogStick_R.Value.y * -5 * Time.deltaTime);
							_GameCameraRot = DCamera.Rotation;
							_GameCameraZ = DCamera.Zoom;
						}
					}
				}
				
				_Arrow.Update();
			}
			
			base.Update();

			// Display and map updates wait until the first init pass has run.
			if (!_IsGameManagerInited) return;

			DisplayObjects.Update();
			
			// センターをカメラに合わせる
			if (DCamera.Target != null && !DCamera.Target.graphic.IsDestroyed && !DGraphics.Queue.CameraQueue.IsAnimation) {
				DCamera.SetPos(DCamera.Target.graphic.GameObject.transform.position);
			}
			_MapController.Update();
		}

		/// <summary>
		/// Disables the bottom buttons and hides the minimap and stick while a box is shown. The 3D
		/// camera stays on only for a small box, and it is always switched back on when hiding.
		/// </summary>
		private void _ShowMessageBox(bool is_show, int id, string msg, DGUI.MessageBox.Buttons button, DGUI.MessageBox.TextAlign txt_align) {
			_Button_Right.IsMouseEnabled = !is_show;
			_Button_Left.IsMouseEnabled = !is_show;
			_Button_Right.SetDisableColor(is_show);
			_Button_Left.SetDisableColor(is_show);
			_Button_Left.Label.SetDisableColor(is_show);
			_Button_Right.Label.SetDisableColor(is_show);
			_MiniMap.SetVisible(!is_show);
			_AnalogStick_R.SetVisible(!is_show);
			
			if (is_show) {
				MessageBox.Show(id, msg, button, txt_align, true, true);
			}
			
			if (is_show) {
				DCamera.Main.gameObject.active = MessageBox.IsSmall;
			} else {
				DCamera.Main.gameObject.active = true;
			}
		}
		
		/// <summary>
		/// A release ends stick input when the stick is active; otherwise it clears any held move
		/// direction and passes the release to the HUD.
		/// </summary>
		private void _InputController_MouseUp() {
			if (_AnalogStick_R.IsInput) {
				_AnalogStick_R.MouseUp(_InputController.MousePos);
			} else {
				_GameManager.setHold(Lib.AG04Lib.Dir.None);
				_ImageObjController.MouseUp(_InputController.MousePos);
			}
		}
		
		private void _InputController_MouseDown() {
			// Taps are ignored while a game manager exists and is not waiting for input.
			if (_GameManager != null && !_GameManager.isWaiting) return;
			if (!_AnalogStick_R.MouseDown(_InputController.MousePos)) {
				if (!MessageBox.IsShow && GameManager.isAvailableInput) {
					// Holds when the stay button is hidden or the tap is outside it.
					if (_StayBt.IsVisible && !_StayBt.Rect.Contains(_InputController.MousePos) || !_StayBt.IsVisible) {
						if (_3DRect.Contains(_InputController.MousePos)) {
							DPoint dir = _InputController.GetPlayerMoveDir(GameManager.dm.player.pos);
							// In throw mode, only a tap on one of the four tiles next to the
							// player throws; any tap in the 3D area leaves throw mode.
							if (_IsShowThrowMenu) {
								// 矢の方向をTAPした時
								if (_InputController.Grid == GameManager.dm.player.pos + DPoint.Left
									|| _InputController.Grid == GameManager.dm.player.pos + DPoint.Right
									|| _InputController.Grid == GameManager.dm.player.pos + DPoint.Forward
									|| _InputController.Grid == GameManager.dm.player.pos + DPoint.Back
								) {
									_Arrow.Show(GameManager.dm.player.graphic.GameObject.transform.position, ArrowController.DPointToDir(dir), ArrowController.COLOR_SELECT, true);
									GameManager.setUseItem(_CurrentItem, Lib.AG04Lib.DPointToDir(dir));
								}
								_HideThrowItemMenu();
							} else {
								// An object on the adjacent tile is attacked. Otherwise a movable
								// tile gets a held move in that direction.
								DPoint target_pos = GameManager.dm.player.pos + dir;
								Explore.DisplayObject dobj = GameManager.getDisplayObject(target_pos);
								if (dobj != null) {
									_Arrow.Show(GameManager.dm.player.graphic.GameObject.transform.position, ArrowController.DPointToDir(dir), ArrowController.COLOR_ATTACK, true);
									GameManager.setAttack(dobj, true);
								} else if (GameManager.isMovable(target_pos)){
									_GameManager.setHold(Lib.AG04Lib.DPointToDir(dir));
									_Arrow.Show(GameManager.dm.player.graphic.GameObject.transform.position, ArrowController.DPointToDir(dir), ArrowController.COLOR_DEFAULT, true);
									GameManager.setPlayerMove(target_pos, true);
								}
							}
						}
					}
				}
				// The HUD receives the press whenever the stick did not take it, including after a
				// move or attack.
				_ImageObjController.MouseDown(_InputController.MousePos);
			}
		}
		
		/// <summary>
		/// Enters throw mode: it shows arrows in all directions, fixes the log line to the throw
		/// hint, and hides the bottom and stay buttons. _InputController_MouseDown consumes the
		/// next tap.
		/// </summary>
		public void ShowThrowItemMenu(Explore.Item item) {
			_CurrentItem = item;
			_Arrow.Show(GameManager.dm.player.graphic.GameObject.transform.position, ArrowController.Dir.All, ArrowController.COLOR_DEFAULT, false);
			_LogText.IsScroll = false;
			_LogText.SetText(Lib.MsgLib.get("info/throw"));
			_StayBt.IsVisible = false;
			_Button_Left.IsVisible = false;
			_Button_Left.Label.IsVisible = false;
			_Button_Right.IsVisible = false;
			_Button_Right.Label.IsVisible = false;
			_IsShowThrowMenu = true;
		}

		/// <summary>
		/// Undoes ShowThrowItemMenu and clears the log line.
		/// </summary>
		private void _HideThrowItemMenu() {
			_Arrow.Hide();
			_LogText.IsScroll = true;
			_LogText.SetText(string.Empty);
			_StayBt.IsVisible = true;
			_Button_Left.IsVisible = true;
			_Button_Left.Label.IsVisible = true;
			_Button_Right.IsVisible = true;
			_Button_Right.Label.IsVisible = true;
			_IsShowThrowMenu = false;
		}
	}
}
