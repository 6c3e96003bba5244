/*
 * Text that slides between two positions while its alpha changes linearly, driven by Update each
 * frame. Update returns true once a fade started by Hide has finished, which tells its owner to
 * remove it.
 */
using UnityEngine;

namespace OBTANEX.DGUI
{
    public class AnimTextObj : TextObj, IUpdateUI
    {
		Vector2 _PosStart;
		Vector2 _PosEnd;
		float _AlphaStart;
		float _AlphaChange;
		
		float _CurrentTime;
		float _TimeMax;
		
		bool _IsRemove;
		bool _IsRemoving;
		
        public AnimTextObj(Rect rect, string text, DFont.SpriteFont font, Color color, 
                          float time, Vector2 start_pos, Vector2 end_pos, float alpha_start, float alpha_end, int depth = 2000)
            : base(rect, text, font, color, depth)
        {
			
			_PosStart = start_pos;
			_PosEnd = end_pos;
			_AlphaStart = alpha_start;
			_AlphaChange = alpha_end - _AlphaStart;
			
			_CurrentTime = 0;
			_TimeMax = time;
			
			x = _PosStart.x;
			y = _PosStart.y;
			Color.a = _AlphaStart;
		}
		
		public bool Update() {
			
			// Progress uses the time before this frame's delta, so the first call gives 0, and a
			// duration of zero or less jumps straight to the end. With time 0.5, at 0.25 s the
			// progress is 0.5.
			float progress = (_TimeMax > 0) ? _CurrentTime / _TimeMax : float.PositiveInfinity; 
			_CurrentTime += Time.deltaTime;
			
			if(progress > 1)
			{
				progress = 1;
				if(_IsRemoving)
				{
					_IsRemove = true;
				}
			}
			
			Vector2 pos = Vector2.Lerp(_PosStart, _PosEnd, progress);
			x = pos.x * DScreen.ScreenScaleX;
			y = pos.y * DScreen.ScreenScaleY;
			Color.a = _AlphaStart + _AlphaChange * progress;
			
			return _IsRemove;
		}
		
		/// <summary>
		/// 사라지게 하기
		/// </summary>
		public void Hide(float time) {
			_CurrentTime = 0;
			_TimeMax = time;
			_IsRemoving = true;
			_AlphaStart = 1;
			_AlphaChange = -1;
			// The fade-out holds the text at its end position, because start and end become equal.
			_PosStart = _PosEnd;
		}
		
		/// <summary>
		/// 애니메션을 강제로 끝맺음
		/// </summary>
		public void AnimEnd() {
			_CurrentTime = _TimeMax;
		}
    }
}
