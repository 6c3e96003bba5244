/*
 * Handles one trap placement at a maze cell. With a trap, it spawns the trap's model under the
 * given parent with every renderer's material set to the "Constant" shader. Without a trap, it
 * sets IsDelete, and OnGUI draws the "batu" texture at the cell's projected screen point. Each
 * call to Next advances CurrentMode through the Down, Right, Up and Left facings, skipping some
 * for wall traps, and returns true when the cycle ends. Hide destroys the model and resets the
 * mode and trap, and Dispose also drops the parent.
 */
using UnityEngine;
using OBTANEX;
using OBTANEX.DGraphics;
using OBTANEX.Data;
using OBTANEX.DGUI;
using OBTANEX.Lib;
using OBTANEX.Explore;
using OBTANEX.Explore.Maze;

/// <summary>
/// 罠アイテム.
/// </summary>
public class TrapItem
{
	/// <summary>
	/// 座標.
	/// </summary>
	public DPoint Pos;
	
	/// <summary>
	/// ゲームオブジェクト.
	/// </summary>
	public GameObject GameObject;
	
	/// <summary>
	/// 今の設置モード.
	/// </summary>
	public int CurrentMode;
	
	/// <summary>
	/// Parent transform that the spawned model is attached to.
	/// </summary>
	private GameObject _Parent;
	
	/// <summary>
	/// 罠本体.
	/// </summary>
	public Trap Trap;
	
	/// <summary>
	/// 向き.
	/// </summary>
	public AG04Lib.Dir Dir;
	
	/// <summary>
	/// 削除フラグ.
	/// </summary>
	public bool IsDelete;
	
	/// <summary>
	/// Created only for the delete case; OnGUI repositions it every frame.
	/// </summary>
	private ImageObj _DeleteIcon;
	
	private Vector3 _Position;
	
	private MazeElement _Maze;

	public TrapItem (GameObject parent, DPoint pos, Trap trap = null, MazeElement maze = null)
	{
		this.Pos = pos;
		_Parent = parent;
		this.Trap = trap;
		// World point (X, 0, Y): grid X maps to world x and grid Y to world z. OnGUI projects this
		// point.
		_Position = new Vector3 (Pos.X, 0.0f, Pos.Y);
		
		_Maze = maze;

		// Without a trap no model is created, so GameObject stays null.
		if (this.Trap == null) {
			SoundController.EffPlay ("sys_cancel");
			
			IsDelete = true;

			//原画はないので適当なアイコンで代用
			_DeleteIcon = new ImageObj (0, new Rect (0, 0, 128, 128), DataManager.GetTexture ("batu"), null);
		} else {
			SoundController.EffPlay ("sys_select5");
			
			GameObject = (GameObject)GameObject.Instantiate (Resources.Load (this.Trap.modelKey) as GameObject);
			DisplayObjectController.SetTextureAll (GameObject, Resources.Load (this.Trap.textureKey) as Texture);
			
			GameObject.transform.position = new Vector3 (Pos.X, 0.0f, Pos.Y);
			GameObject.transform.localScale = new Vector3 (Trap.scale, Trap.scale, Trap.scale);
			GameObject.transform.parent = _Parent.transform;
			
			// Every renderer under the model gets the "Constant" shader, a white color and a
			// "_ColorEff" value with 0.3 alpha.
			foreach (Renderer ren in GameObject.GetComponentsInChildren<Renderer>()) {
				ren.material.shader = Shader.Find ("Constant");
				ren.material.color = Color.white;
				ren.material.SetColor ("_ColorEff", new Color (1.0f, 1.0f, 1.0f, 0.3f));
			}
		}
	}
	
	public void OnGUI ()
	{
		if (!IsDelete) {
			return;
		}
		
		// Centres the icon on the projected point; a point at (400, 300) puts the 128-unit icon's
		// corner at (336, 236).
		Vector2 screenPoint = DCamera.GetScreenPoint (_Position);
		
		_DeleteIcon.x = screenPoint.x - _DeleteIcon.Rect.width / 2;
		_DeleteIcon.y = screenPoint.y - _DeleteIcon.Rect.height / 2;
		
		GUI.DrawTexture (_DeleteIcon.Rect, _DeleteIcon.Texture);
	}

	/// <summary>
	/// 次にボタンが押された時.
	/// </summary>
	public bool Next ()
	{
		//削除の時
		if (Trap == null) {
			// Without a trap, the first press returns false, the second plays a sound and returns
			// true, and later presses return false.
			switch (CurrentMode++) {
			case 0:
				return false;
			case 1:
				SoundController.EffPlay ("sys_select4");
				return true;
			}
			
			return false;
		}
		
		switch (CurrentMode++) {
		case 0:
			//回転しないならすっとばす
			if (!Trap.isRotate) {
				// With no rotation allowed, setting 3 and recursing runs case 3: the trap is set
				// facing Left, and the next press (case 4) takes it away again.
				CurrentMode = 3;
				return Next ();
			}
			
			// A wall trap skips a facing when GetMoveGridFlag is true for the neighbour on that
			// side (here Y - 1). Because CurrentMode was already incremented, the recursion runs
			// the next case and reaches case 4 if no facing qualifies.
			if (Trap.put_wall && _Maze.GetMoveGridFlag (Pos.X, Pos.Y - 1)) {
				return Next ();
			}
			
			Dir = AG04Lib.Dir.Down;
			// Down, Right, Up and Left map to rotations of 0, 90, 180 and 270 degrees about the Y
			// axis.
			GameObject.transform.rotation = Quaternion.AngleAxis (0, new Vector3 (0, 1, 0));
			SoundController.EffPlay ("sys_select2");
			return false;
		case 1:
			if (Trap.put_wall && _Maze.GetMoveGridFlag (Pos.X - 1, Pos.Y)) {
				return Next ();
			}
			
			Dir = AG04Lib.Dir.Right;
			GameObject.transform.rotation = Quaternion.AngleAxis (90, new Vector3 (0, 1, 0));
			SoundController.EffPlay ("sys_select2");
			return false;
		case 2:
			if (Trap.put_wall && _Maze.GetMoveGridFlag (Pos.X, Pos.Y + 1)) {
				return Next ();
			}
			
			Dir = AG04Lib.Dir.Up;
			GameObject.transform.rotation = Quaternion.AngleAxis (180, new Vector3 (0, 1, 0));
			SoundController.EffPlay ("sys_select2");
			return false;
		case 3:
			if (Trap.put_wall && _Maze.GetMoveGridFlag (Pos.X + 1, Pos.Y)) {
				return Next ();
			}
			
			Dir = AG04Lib.Dir.Left;
			GameObject.transform.rotation = Quaternion.AngleAxis (270, new Vector3 (0, 1, 0));
			SoundController.EffPlay ("sys_select2");
			return false;
		case 4:
			SoundController.EffPlay ("sys_select4");
			// Ends the cycle. Hide resets CurrentMode to 0 and clears Trap, so any further call to
			// Next takes the no-trap path.
			Hide ();
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// 表示を隠す.
	/// </summary>
	public void Hide ()
	{
		if (GameObject != null) {
			GameObject.Destroy (GameObject);
		}
		GameObject = null;
		CurrentMode = 0;
	
		Trap = null;
	}

	/// <summary>
	/// Hides the model, then drops the parent reference.
	/// </summary>
	public void Dispose ()
	{
		Hide ();
		
		_Parent = null;
	}
}
