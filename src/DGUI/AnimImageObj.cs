using UnityEngine;

namespace OBTANEX.DGUI
{
    public class AnimImageObj : ImageObj, IUpdateUI
    {
		Vector2 _PosStart;
		Vector2 _PosEnd;
		float _AlphaStart;
		float _AlphaChange;
		
		float _CurrentTime;
		float _TimeMax;
		
		bool _IsRemove;
		bool _IsRemoving;
		
        public AnimImageObj(int id, Rect rect, Texture up_tex, float time, Vector2 start_pos, Vector2 end_pos, float alpha_start, float alpha_end, int depth = 1000) : base(id, rect, up_tex, null, depth)
        {
 			_PosStart = start_pos;
			_PosEnd = end_pos;
			_AlphaStart = alpha_start;
			// Stores the alpha change rather than the end value, so alpha is start plus change
			// times progress.
			_AlphaChange = alpha_end - _AlphaStart;
			
			_CurrentTime = 0;
			_TimeMax = time;
			
			x = _PosStart.x;
			y = _PosStart.y;
			Color.a = _AlphaStart;
		}
		public bool Update() {
			
			// Progress uses the time before this frame is added, so the first frame shows the
			// start state.
			float progress = (_TimeMax > 0) ? _CurrentTime / _TimeMax : float.PositiveInfinity; 
			_CurrentTime += Time.deltaTime;
			
			// Removal is reported only after a Hide and only once progress passes 1.
			if(progress > 1)
			{
				progress = 1;
				if(_IsRemoving)
				{
					_IsRemove = true;
				}
			}
			
			Vector2 pos = Vector2.Lerp(_PosStart, _PosEnd, progress);
			// Positions are base-screen coordinates scaled to the device here.
			x = pos.x * DScreen.ScreenScaleX;
			y = pos.y * DScreen.ScreenScaleY;
			Color.a = _AlphaStart + _AlphaChange * progress;
			
			return _IsRemove;
		}
		
		/// <summary>
		/// 사라지게 하기
		/// </summary>
		public void Hide(float time) {
			// Restarts the timer as a fade from 1 to 0 over time seconds; the position lerps again
			// from _PosStart to _PosEnd, since unlike AnimTextObj the start is not moved to the end.
			_CurrentTime = 0;
			_TimeMax = time;
			_IsRemoving = true;
			_AlphaStart = 1;
			_AlphaChange = -1;
		}
		
		/// <summary>
		/// 애니메션을 강제로 끝맺음
		/// </summary>
		public void AnimEnd() {
			// Progress reaches 1 next frame; it has to exceed 1 before removal is reported.
			_CurrentTime = _TimeMax;
		}
    }
}
