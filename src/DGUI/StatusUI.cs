/*
 * Shows a small icon above a battle character for its active statuses, cycling through them.
 * ChangeStatus rebuilds the texture list, bad statuses first and then good ones, loading each
 * texture from Resources by its status key. Update advances the shown texture every TEXTURE_TIME
 * seconds and centres the rect above the character's screen point, and OnGUI draws it. Both return
 * early when the target has none of the listed statuses or IsVisible is false.
 */
using OBTANEX.Data;
using OBTANEX.Explore;
using OBTANEX.Lib;
using System.Collections.Generic;
using UnityEngine;

namespace OBTANEX.DGUI
{
	/// <summary>
	/// 戦闘時に状態を表示するUI
	/// </summary>
	public class StatusUI
	{
		#region Field
		const float				TEXTURE_TIME = 0.8f;

		private Chr				_Target;
		private Rect			_Rect;
		private Texture			_Texture;
		private List<Texture>	_Textures;
		private float			_Timer;
		private int				_TextureIndex;
		private bool			_HasStatus;

		public bool				IsVisible;
		#endregion
		#region Constructor
		/// <summary>
		/// 戦闘時に状態を表示するUIを作成します
		/// </summary>
		public StatusUI(Chr target)
		{
			this._Target = target;
			// A square icon: both sides use the X scale.
			this._Rect = new Rect(0f, 0f, 46f * DScreen.ScreenScaleX, 46f * DScreen.ScreenScaleX);
			this._Textures = new List< Texture >();
			this.IsVisible = true;
		}
		#endregion

		#region Function


		private static Vector3 OFFSET = new Vector3(0.0f, 1.0f, 0.0f);

		/// <summary>
		/// 必ずOnGUIで呼び出す必要あり
		/// </summary>
		public void Update()
		{
			if(!this._HasStatus) return;
			if(!IsVisible) return;

			// Frame time accumulates; once it passes 0.8 s the next texture shows, wrapping back
			// to the first, and the timer restarts at 0.
			this._Timer += Time.deltaTime;
			if(this._Timer > TEXTURE_TIME)
			{
				this._TextureIndex++;
				if(this._TextureIndex >= this._Textures.Count)
				{
					this._TextureIndex = 0;
				}
				this._Timer = 0f;
				this._Texture = this._Textures[this._TextureIndex];
			}
			// The point is one world unit above the character; the icon sits 50 scaled units
			// higher on screen, centred horizontally on it.
			Vector2 point = DCamera.GetScreenPoint(this._Target.graphic.GameObject.transform.position + OFFSET);
			
			this._Rect.x = (point.x - this._Rect.width / 2f);
			this._Rect.y = (point.y - ( 50f * DScreen.ScreenScaleY ) );
		}
		/// <summary>
		/// 必ずOnGUIで呼び出す必要あり
		/// </summary>
		public void OnGUI()
		{
			if(!this._HasStatus) return;
			if(!IsVisible) return;
			GUI.DrawTexture(this._Rect, this._Texture);
		}

		public void ChangeStatus()
		{
			this._Textures.Clear();
			
			for(int i=0; i<AG04Lib.BADSTATUS.Count; ++i)
			{
				string key = AG04Lib.BADSTATUS[i];
				if( this._Target.hasStatus(key) )
				{
					var tex = Resources.Load("res/ui/attr/"+key) as Texture;
					this._Textures.Add(tex);
				}
			}
			for(int i=0; i<AG04Lib.GOODSTATUS.Count; ++i)
			{
				string key = AG04Lib.GOODSTATUS[i];
				if( this._Target.hasStatus(key) )
				{
					var tex = Resources.Load("res/ui/attr/"+key) as Texture;
					this._Textures.Add(tex);
				}
			}

			this._HasStatus = this._Textures.Count > 0;
			if(this._HasStatus)
			{
				// The position in the cycle is kept while it is still in range, otherwise the
				// cycle restarts at the first icon.
				if( this._TextureIndex >= this._Textures.Count )
				{
					this._TextureIndex = 0;
				}
				
				this._Timer = 0;
				this._Texture = this._Textures[this._TextureIndex];
			}
		}

		public void Dispose()
		{
			_Target = null;

			_Texture = null;
			
			_Textures.Clear();
			_Textures = null;
		}
		#endregion
	}
}
